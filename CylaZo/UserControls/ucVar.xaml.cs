/*
 * Shows one named value from a profile data source as a SkiaSharp-drawn tile whose settings are
 * kept in an XML element. The XML constructor reads the element, resolves the data source by its
 * SOURCE key and loads day or night colors. Afterwards UpdateValues or UpdateValue store the
 * value, call the OnNewValue or OnNoFound hooks that subclasses override, and request a repaint.
 * The paint handler records the canvas and its pixel size, which VarWidth and VarHeight then
 * report, and OnDrawVar clears the canvas. Property setters write each change back to the XML
 * element, and a ConfigVar message saves the profile.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using CylaZo.Forms;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucVar : Grid
    {
        #region Members
        ucPage myPage = null;
        MainPage myFormMain = null;
        XmlElement myXmlVar = null;
        List<string> myNameList = null;
        string myName = null;
        double myValueDbl = 0;
        string myValueStr = null;
        string myAlias = null;
        string myDecFormat;
        int myType = 0;
        int myDecimals = 0;
        int mySize = 0;
        /// <summary>
        /// Position of myName in the source's name list, or -1 when the name or source is not
        /// found; UpdateValues reads a value only when this index is inside the source's value
        /// count.
        /// </summary>
        int myIndex;
        int mySourceNumber = 0;
        bool myIsConfigMode = false;
        /// <summary>
        /// Last canvas seen by the paint handler. It is null until the first paint or after
        /// ReleaseGraphics, and repaint requests are skipped while it is null.
        /// </summary>
        SKCanvas myGraphics = null;
        Color myBackColor;
        Color myForeColor;
        double myTextScale;
        double myLabelSize;
        FDProfile myProfile = null;
        DataConnection myDataSource = null;
        /// <summary>
        /// Pixel size from the latest paint event; the default info is zero wide and zero high, so
        /// sizes read as 0 before the first paint.
        /// </summary>
        SKImageInfo myImageInfo = new SKImageInfo();
        /// <summary>
        /// Set by the XML constructor so that the first OnDrawVar runs OnResize once real pixel
        /// sizes are known.
        /// </summary>
        bool myFirstShow;
        bool myDayView;
        /// <summary>
        /// Size seen at the last update; when the current size differs, OnResize runs before new
        /// values are handled.
        /// </summary>
        double myPrevWidth = 0;
        double myPrevHeight = 0;
        #endregion
        #region Constructor and Init
        /// <summary>
        /// Builds only the visual tree: no XML element, page or profile is set, and config mode
        /// stays off.
        /// </summary>
        public ucVar() : base()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Builds a configurable tile from its XML element and owning page. A missing or
        /// non-numeric TYPE or DECIMAL throws into the outer catch, which shows an alert and skips
        /// the rest of the setup. TextScale, SIZE and SOURCE fall back to 1.0, 1 and 0.
        /// </summary>
        public ucVar(XmlNode newXmlNode, ucPage newPage) : base()
        {
            InitializeComponent();

            myPage = newPage;
            myFormMain = newPage.FM;
            myIsConfigMode = true;
            myProfile = myPage.FM.ProfileMngr.CurrentProfile;
            try
            {
                myXmlVar = (XmlElement)newXmlNode;

                myName = myXmlVar.GetAttribute("NAME");
                myAlias = myXmlVar.GetAttribute("ALIAS");
                myType = Convert.ToInt32(myXmlVar.GetAttribute("TYPE"));
                myDecimals = Convert.ToInt32(myXmlVar.GetAttribute("DECIMAL"));
                myTextScale = 1.0;
                try
                {
                    myTextScale = Convert.ToSingle(myXmlVar.GetAttribute("TextScale"));
                }
                catch { }
                try
                {
                    mySize = Convert.ToInt32(myXmlVar.GetAttribute("SIZE"));
                }
                catch
                {
                    mySize = 1;
                }
                try
                {
                    mySourceNumber = Convert.ToInt32(myXmlVar.GetAttribute("SOURCE"));
                }
                catch
                {
                    mySourceNumber = 0;
                }
                myDataSource = null;
                myIndex = -1;
                myNameList = null;
                // Finds the data source whose Key equals the SOURCE number. The loop does not stop
                // at a match, so with duplicate keys the last one wins. myIndex stays -1 here and
                // is set later by UpdateNames or the ConfigVar message.
                for(int ds=0;ds<myProfile.DataSourceList.Count;ds++)
                {
                    if (myProfile.DataSourceList[ds].Key == mySourceNumber)
                    {
                        myDataSource = myProfile.DataSourceList[ds];
                        myNameList = myDataSource.InNames;
                    }
                }
                // Lets a subclass show its not-found state before any value arrives.
                OnNoFound();
                // Builds the number format from DECIMAL, e.g. 2 gives "0.00" and 0 gives "0".
                myDecFormat = "0";
                if (myDecimals > 0)
                {
                    myDecFormat += ".";
                    for (int i = 0; i < myDecimals; i++)
                    {
                        myDecFormat += "0";
                    }
                }

                // Setting DayView loads the day or night colors from the XML and calls
                // InitGraphics.
                DayView = myFormMain.DayView;

                myFirstShow = true;
                myPrevHeight = 0;
                myPrevWidth = 0;
            }
            catch (Exception ex)
            {
                FM.DisplayAlert("Error", "Loading ucVar " + VarName + ": " + ex.Message, "ok");
            }
            // Every instance subscribes, so each one reacts to any non-null ConfigVar message, not
            // only to one about itself. It saves the profile, looks up its name again in the
            // current name list and repaints.
            MessagingCenter.Subscribe<FormConfigVar,ucVar>(this, "ConfigVar", (sender, arg) =>
            {
                if (arg == null) return;
                myProfile.SaveProfile();
                myIndex = myNameList != null ? myNameList.IndexOf(myName) : -1;
                pictureVar.InvalidateSurface();
            });
        }
        /// <summary>
        /// Recomputes sizes and requests a repaint only when the canvas view has a layout size
        /// above 1 in both directions, so calls made before layout do nothing.
        /// </summary>
        public void InitGraphics()
        {
            if (pictureVar.Width > 1.0 && pictureVar.Height > 1.0)
            {
                OnResize();
                pictureVar.InvalidateSurface();
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Clearing the stored canvas stops UpdateValue and UpdateValues from requesting repaints
        /// until the next paint event stores a canvas again.
        /// </summary>
        public void ReleaseGraphics()
        {
            myGraphics = null;
        }
        /// <summary>
        /// Pushes a value directly instead of reading it from the data source. The size check
        /// compares against the pixel size of the last paint, so OnResize runs before OnNewValue
        /// whenever the surface changed size. A repaint is requested only when the page is visible
        /// and a canvas has been seen.
        /// </summary>
        public void UpdateValue(double dValue, string sValue)
        {
            myValueDbl = dValue;
            myValueStr = sValue;
            if (myPrevWidth != VarWidth || myPrevHeight !=VarHeight)
            {
                myPrevWidth = VarWidth;
                myPrevHeight = VarHeight;
                OnResize();
            }
            OnNewValue();
            if (myPage.IsVisible && myGraphics != null)
            {
                pictureVar.InvalidateSurface();
            }
        }
        /// <summary>
        /// Hook for subclasses; the base has nothing extra to store because its setters already
        /// write to the XML.
        /// </summary>
        public virtual void SaveAttributes()
        {
        }
        /// <summary>
        /// Clones the XML element so the new tile gets its own copy of the settings, then has the
        /// main page build a tile of newType from it on the same page.
        /// </summary>
        public virtual ucVar CreateClon(int newType)
        {
            return FM.CreateVar(newType, (XmlElement)VarXml.Clone(), myPage);
        }
        /// <summary>
        /// Copies settings through the property setters, so each one is also written to this tile's
        /// XML element. Setting SourceNumber resolves the data source again and resets the index to
        /// -1.
        /// </summary>
        public virtual void CopyFromVar(ucVar newVar)
        {
            VarAlias = newVar.VarAlias;
            VarDecimals = newVar.VarDecimals;
            VarName = newVar.VarName;
            VarIntType = newVar.VarIntType;
            VarSize = newVar.VarSize;
            SourceNumber = newVar.SourceNumber;
            VarBackColor = newVar.VarBackColor;
            VarBorderColor = newVar.VarBorderColor;
            VarForeColor = newVar.VarForeColor;
        }
        /// <summary>
        /// Called when a data source reports its names. Only the source this tile resolved is
        /// handled: the tile refreshes its name list and finds myName in it, which gives -1 when
        /// the name is absent.
        /// </summary>
        public virtual void UpdateNames(DataConnection dataSource)
        {
            if (myDataSource == null) return;
            if (myDataSource != dataSource) return;
            myNameList = myDataSource.InNames;
            myIndex = myNameList.IndexOf(myName);
        }
        /// <summary>
        /// Reads this tile's value from the source that changed. Without a resolved source, the
        /// not-found state is shown and repainted; updates from other sources are ignored.
        /// </summary>
        public virtual void UpdateValues(DataConnection dataSource)
        {
            if (myDataSource == null)
            {
                OnNoFound();
                if (myPage.IsVisible && myGraphics != null)
                {
                    pictureVar.InvalidateSurface();
                }
                return;
            }
            if (myDataSource != dataSource) return;
            if (myPrevWidth != VarWidth || myPrevHeight != VarHeight)
            {
                myPrevWidth = VarWidth;
                myPrevHeight = VarHeight;
                OnResize();
            }
            // The index must fall inside the double list; the matching string is read at the same
            // index from InStrings.
            if (myIndex > -1 && myIndex < myDataSource.InDoubles.Count)
            {
                myValueDbl = myDataSource.InDoubles[myIndex];
                myValueStr = myDataSource.InStrings[myIndex];
                OnNewValue();
            }
            else
            {
                OnNoFound();
            }
            if (myPage.IsVisible && myGraphics != null)
            {
                pictureVar.InvalidateSurface();
            }
        }
        public virtual void OnNoFound()
        {
        }
        /// <summary>
        /// Sets the label size to two fifths of the smaller of half the height and a third of the
        /// width. Example: 300 wide and 120 high gives min(60, 100) = 60, so the label size is 24.
        /// </summary>
        public virtual void OnResize()
        {
            double dLimit = VarHeight / 2.0;
            double dTest = VarWidth / 3.0;
            if (dTest < dLimit)
            {
                dLimit = dTest;
            }
            myLabelSize = dLimit*2.0 / 5.0;
        }
        public virtual void OnNewValue()
        {
        }
        /// <summary>
        /// Clears the canvas with the back color; subclasses call this first and then draw on top.
        /// The first draw also runs OnResize, because the paint handler has just stored the real
        /// pixel size.
        /// </summary>
        public virtual void OnDrawVar(SKCanvas varCanvas)
        {
            varCanvas.Clear(VarBackColor.ToSKColor());
            if (myFirstShow)
            {
                OnResize();
                myFirstShow = false;
            }
        }
        /// <summary>
        /// On UWP, a double click on a locked main page unlocks it and opens nothing. On other
        /// platforms a locked page ignores the click. Otherwise the configuration page opens.
        /// </summary>
        public virtual void ucVar_DoubleClick(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "UWP" && FM.Locked)
            {
                FM.Unlock();
                return;
            }
            if (FM.Locked) return;
            LoadConfig();
        }
        /// <summary>
        /// Opens the configuration page modally, only for tiles built from XML and only while the
        /// main page is unlocked.
        /// </summary>
        public void LoadConfig()
        {
            if (myIsConfigMode && !FM.Locked)
            {
                FormConfigVar newPage = new FormConfigVar(this);
                Navigation.PushModalAsync(new NavigationPage(newPage));
            }
        }
        /// <summary>
        /// Stores the canvas and its pixel size before drawing; VarWidth, VarHeight and the repaint
        /// checks all depend on these.
        /// </summary>
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKSurface surface = args.Surface;
            myGraphics = surface.Canvas;
            myImageInfo = args.Info;

            OnDrawVar(surface.Canvas);
        }
        /// <summary>
        /// Layout size changes rerun OnResize, which still uses the pixel size from the last paint.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            OnResize();
        }
        #endregion
        #region Properties
        public double VarValueDouble
        {
            get
            {
                return myValueDbl;
            }
            set
            {
                myValueDbl = value;
            }
        }
        public string VarValueString
        {
            get
            {
                return myValueStr;
            }
            set
            {
                myValueStr = value;
            }
        }
        /// <summary>
        /// Like the other setters below, writes the value back to the XML element, so an element
        /// must be set.
        /// </summary>
        public int VarIntType
        {
            get
            {
                return myType;
            }
            set
            {
                myType = value;
                myXmlVar.SetAttribute("TYPE", myType.ToString());
            }
        }
        public string VarName
        {
            get
            {
                return myName;
            }
            set
            {
                myName = value;
                myXmlVar.SetAttribute("NAME", myName);
            }
        }
        public string VarAlias
        {
            get
            {
                return myAlias;
            }
            set
            {
                myAlias = value;
                myXmlVar.SetAttribute("ALIAS", value);
            }
        }
        public int VarSize
        {
            get
            {
                return mySize;
            }
            set
            {
                mySize = value;
                myXmlVar.SetAttribute("SIZE", value.ToString());
            }
        }
        /// <summary>
        /// Setting the index does not touch the XML; UpdateNames and the ConfigVar message
        /// recompute it.
        /// </summary>
        public int VarIndex
        {
            get
            {
                return myIndex;
            }
            set
            {
                myIndex = value;
            }
        }
        public int SourceNumber
        {
            get
            {
                return mySourceNumber;
            }
            // Stores the new source in the XML and resolves its data source the same way as the
            // constructor. The index stays -1 until the names are looked up again.
            set
            {
                mySourceNumber = value;
                myXmlVar.SetAttribute("SOURCE", value.ToString());
                myDataSource = null;
                myNameList = null;
                myIndex = -1;
                for (int ds = 0; ds < myProfile.DataSourceList.Count; ds++)
                {
                    if (myProfile.DataSourceList[ds].Key == mySourceNumber)
                    {
                        myDataSource = myProfile.DataSourceList[ds];
                        myNameList = myDataSource.InNames;
                    }
                }
            }
        }
        public DataConnection DataSource
        {
            get
            {
                return myDataSource;
            }
        }
        public virtual int VarDecimals
        {
            get
            {
                return myDecimals;
            }
            // Also rebuilds the number format, e.g. 3 gives "0.000".
            set
            {
                myDecimals = value;
                myXmlVar.SetAttribute("DECIMAL", myDecimals.ToString());
                myDecFormat = "0";
                if (myDecimals > 0)
                {
                    myDecFormat += ".";
                    for (int i = 0; i < myDecimals; i++)
                    {
                        myDecFormat += "0";
                    }
                }
            }
        }
        public string VarFormat
        {
            get
            {
                return myDecFormat;
            }
        }
        public List<string> VarNameList
        {
            get
            {
                return myNameList;
            }
        }
        public XmlNode VarXml
        {
            get
            {
                return myXmlVar;
            }
            set
            {
                myXmlVar = (XmlElement)value;
            }
        }
        public SKCanvasView VarPicture
        {
            get
            {
                return pictureVar;
            }
        }
        public bool IsConfigMode
        {
            get
            {
                return myIsConfigMode;
            }
            set
            {
                myIsConfigMode = value;
            }
        }
        /// <summary>
        /// Pixel height from the last paint event, 0 before the first paint; VarWidth works the
        /// same way.
        /// </summary>
        public double VarHeight
        {
            get
            {
                return myImageInfo.Height;
            }
        }
        public double VarWidth
        {
            get
            {
                return myImageInfo.Width;
            }
        }
        public double VarTextScale
        {
            get
            {
                return myTextScale;
            }
            set
            {
                myTextScale = value;
                myXmlVar.SetAttribute("TextScale", myTextScale.ToString());
            }
        }
        public double LabelSize
        {
            get
            {
                return myLabelSize;
            }
        }
        public MainPage FM
        {
            get
            {
                return myFormMain;
            }
        }
        public ucPage Page
        {
            get
            {
                return myPage;
            }
        }
        public bool DayView
        {
            get
            {
                return myDayView;
            }
            // Day mode keeps the current color wherever a day attribute is empty. Night mode falls
            // back to a black background, white text and a grey border when its attributes are
            // empty. The border color is the grid's own background, and InitGraphics then repaints
            // with the new colors.
            set
            {
                myDayView = value;
                if (myDayView)
                {
                    string colorBack = myXmlVar.GetAttribute("BackColor");
                    string colorFore = myXmlVar.GetAttribute("ForeColor");
                    string colorBorder = myXmlVar.GetAttribute("BorderColor");
                    if (colorBack != "") myBackColor = Color.FromHex(colorBack);
                    if (colorFore != "") myForeColor = Color.FromHex(colorFore);
                    if (colorBorder != "") BackgroundColor = Color.FromHex(colorBorder);
                }
                else
                {
                    string colorBack = myXmlVar.GetAttribute("BackNightColor");
                    string colorFore = myXmlVar.GetAttribute("ForeNightColor");
                    string colorBorder = myXmlVar.GetAttribute("BorderNightColor");
                    if (colorBack == "") colorBack = "#FF000000";
                    if (colorFore == "") colorFore = "#FFFFFFFF";
                    if (colorBorder == "") colorBorder = "#FF808080";
                    myBackColor = Color.FromHex(colorBack);
                    myForeColor = Color.FromHex(colorFore);
                    BackgroundColor = Color.FromHex(colorBorder);
                }
                InitGraphics();
            }
        }
        public virtual Color VarBackColor
        {
            get
            {
                return myBackColor;
            }
            // Stores the color under the day or night attribute depending on the current mode, so
            // each mode keeps its own colors.
            set
            {
                myBackColor = value;
                if (myDayView)
                {
                    myXmlVar.SetAttribute("BackColor", value.ToHex());
                }
                else
                {
                    myXmlVar.SetAttribute("BackNightColor", value.ToHex());
                }
            }
        }
        public virtual Color VarForeColor
        {
            get
            {
                return myForeColor;
            }
            set
            {
                myForeColor = value;
                if (myDayView)
                {
                    myXmlVar.SetAttribute("ForeColor", value.ToHex());
                }
                else
                {
                    myXmlVar.SetAttribute("ForeNightColor", value.ToHex());
                }
            }
        }
        public virtual Color VarBorderColor
        {
            get
            {
                return BackgroundColor;
            }
            // The border is the grid's BackgroundColor; like the other colors, it is saved under
            // the day or night attribute of the current mode.
            set
            {
                BackgroundColor = value;
                if (myDayView)
                {
                    myXmlVar.SetAttribute("BorderColor", value.ToHex());
                }
                else
                {
                    myXmlVar.SetAttribute("BorderNightColor", value.ToHex());
                }
            }
        }
        #endregion
    }
}
