/*
 * Shows a variable as one of a list of text labels chosen by its numeric value, and stores that
 * list and two flags as attributes of the variable's XML element. The XML constructor creates the
 * paints, sets defaults, reads the attributes, then builds the XAML view. SaveAttributes writes
 * the same attribute names back. OnResize places the alias and value text from the control size.
 * OnNewValue turns the number into an option text, OnNoFound puts a dash pattern in its place, and
 * OnDrawVar paints both strings at the points OnResize computed. In configuration mode a double
 * click opens the value dialog, unless the control is read-only.
 */
using CylaZo.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ucVarSelect : ucVar
	{
        /// <summary>
        /// Paint for the alias line; OnResize refreshes its colour and sets its size from
        /// LabelSize.
        /// </summary>
        SKPaint myAliasPaint;
        /// <summary>
        /// Bold and centred, so myValuePoint.X marks the middle of the value text rather than its
        /// left edge.
        /// </summary>
        SKPaint myValuePaint;
        /// <summary>
        /// Baselines computed by OnResize and read by OnDrawVar; they stay at the origin until a
        /// resize with a positive size.
        /// </summary>
        SKPoint myAliasPoint;
        SKPoint myValuePoint;
        /// <summary>
        /// Layout figures from OnResize, rounded to whole pixels.
        /// </summary>
        int myAliasHeight;
        int myValueHeight;
        int myTop;
        int myLeft;
        /// <summary>
        /// Options in use, kept within 1..myMaxNumOptions by the NumOptions setter; the default is
        /// 2.
        /// </summary>
        int myNumOptions;
        int myMaxNumOptions;
        bool myIsReadOnly;
        bool myIsSave;
        /// <summary>
        /// LoadAttributes fills this with myMaxNumOptions entries, past myNumOptions too, so a
        /// larger NumOptions set later still finds text.
        /// </summary>
        List<string> myOptions;
        /// <summary>
        /// Builds only the XAML view; the paints, points and option list are set only by the XML
        /// constructor.
        /// </summary>
        public ucVarSelect()
		{
			InitializeComponent ();
        }
        public ucVarSelect(XmlNode newXmlNode, ucPage newPage) : base(newXmlNode, newPage)
        {
            myAliasPoint = new SKPoint();
            myValuePoint = new SKPoint();

            myAliasPaint = new SKPaint
            {
                Color = VarForeColor.ToSKColor(),
                Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Normal)
            };
            myValuePaint = new SKPaint
            {
                Color = VarForeColor.ToSKColor(),
                Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
                TextAlign = SKTextAlign.Center
            };

            //Valores por defecto
            myIsSave = false;
            myIsReadOnly = false;
            myNumOptions = 2;
            // Must be set before LoadAttributes, because the NumOptions setter clamps against it;
            // if it were still 0, every NumOptions would clamp to 1.
            myMaxNumOptions = 10;

            //Cargamos los atributos del XML
            LoadAttributes();

            InitializeComponent();
        }
        //LOAD ATTRIBUTES
        void LoadAttributes()
        {
            // Any failure is swallowed; fields set before it keep their values and the rest keep
            // defaults. A NumOptions that is not a number keeps the default.
            try
            {
                string Aux;
                XmlElement myVarElement = VarXml as XmlElement;
                Aux = myVarElement.GetAttribute("NumOptions");
                int iNumOptions;
                // An empty or missing attribute fails TryParse and keeps the default 2; a value of
                // 15 passes through the setter and becomes 10, and 0 or less becomes 1.
                if (int.TryParse(Aux, out iNumOptions))
                {
                    NumOptions = iNumOptions;
                }
                Aux = myVarElement.GetAttribute("IsReadOnly");
                // Only the exact text "1" turns the flag on; "0", "true" or a missing attribute
                // leave it false.
                if (Aux == "1")
                {
                    myIsReadOnly = true;
                }
                Aux = myVarElement.GetAttribute("IsSave");
                if (Aux == "1")
                {
                    myIsSave = true;
                }
                myOptions = new List<string>();
                // Reads Option1..Option10 for every slot, not only the first NumOptions.
                for (int j = 0; j < myMaxNumOptions; j++)
                {
                    string sOption = myVarElement.GetAttribute("Option" + (j + 1));
                    myOptions.Add(sOption);
                    // GetAttribute returns an empty string for a missing attribute, so an absent
                    // Option3, for example, becomes the placeholder "Option3".
                    if (sOption == "")
                    {
                        myOptions[j] = "Option" + (j + 1);
                    }
                }
            }
            catch
            {
            }
        }
        //SAVE ATTRIBUTES
        public override void SaveAttributes()
        {
            try
            {
                XmlElement myVarElement = VarXml as XmlElement;
                // Only the first myNumOptions texts are written; higher OptionN attributes already
                // on the element are neither updated nor removed.
                myVarElement.SetAttribute("NumOptions", myNumOptions.ToString());
                for (int i = 0; i < myNumOptions; i++)
                {
                    myVarElement.SetAttribute("Option" + (i + 1), myOptions[i]);
                }
                // The flags are always written as "1" or "0", the form LoadAttributes reads back.
                if (myIsSave)
                {
                    myVarElement.SetAttribute("IsSave", "1");
                }
                else
                {
                    myVarElement.SetAttribute("IsSave", "0");
                }
                if (myIsReadOnly)
                {
                    myVarElement.SetAttribute("IsReadOnly", "1");
                }
                else
                {
                    myVarElement.SetAttribute("IsReadOnly", "0");
                }
            }
            catch
            {
            }
        }
        //EVENT DOUBLE CLICK
        public async override void ucVar_DoubleClick(object sender, EventArgs args)
        {
            // Outside configuration mode, or while FM is locked, the double click does nothing.
            if (IsConfigMode)
            {
                if (FM.Locked == false)
                {
                    // A read-only selector gets the base double-click handling instead of the
                    // value dialog.
                    if (myIsReadOnly)
                    {
                        base.ucVar_DoubleClick(sender, args);
                    }
                    else
                    {
                        FormSetValue Frm = new FormSetValue(this);
                        // The handler is async void, so it returns once the modal page is pushed;
                        // the dialog receives this control.
                        await Navigation.PushModalAsync(new NavigationPage(Frm));
                    }
                }
            }
        }
        public override void OnResize()
        {
            // Layout waits until both sizes are positive; until then, points and paints keep their
            // last values.
            if (VarWidth > 0 && VarHeight > 0)
            {
                base.OnResize();

                myValuePaint.Color = VarForeColor.ToSKColor();
                myAliasPaint.Color = VarForeColor.ToSKColor();

                // Measures "00.0" at size 12 and scales so it spans 70% of the width; for example,
                // width 100 with a measured width of 24 gives 0.7*100*12/24 = 35.
                myValuePaint.TextSize = 12;
                float Aux = myValuePaint.MeasureText("00.0");
                myValuePaint.TextSize = 0.7f * (float)VarWidth * myValuePaint.TextSize / Aux;

                SKRect mySKRect = new SKRect();
                myValuePaint.MeasureText("00.0", ref mySKRect);
                // The value may take half the height, or all of it when there is no alias, but no
                // more than the glyph height measured at the width-fitted size.
                double myValuePerc = VarHeight / 2.0;
                if (VarAlias == "")
                {
                    myValuePerc = VarHeight;
                }
                if (mySKRect.Height < myValuePerc)
                {
                    myValuePerc = mySKRect.Height;
                }
                double myAliasPerc = LabelSize;

                myAliasPaint.TextSize = (float)LabelSize;
                myValuePaint.TextSize = (float)(myValuePerc * VarTextScale);
                mySKRect = new SKRect();
                myValuePaint.MeasureText("00.0", ref mySKRect);
                if (VarAlias == "")
                {
                    myAliasPerc = 0;
                }
                // Puts the baseline so the glyph box is centred below the label; for height 60,
                // label 12 and glyph height 20, it gives 12 + (60-12+20)/2 = 46, so the glyph
                // spans 26..46 around centre 36.
                double myAliasTop = myAliasPerc + (VarHeight - myAliasPerc + mySKRect.Height) / 2;

                this.myAliasPoint.X = 5;
                this.myAliasPoint.Y = myAliasPaint.TextSize;
                this.myValuePoint.X = (float)VarWidth / 2;
                this.myValuePoint.Y = (float)myAliasTop;

                // Convert.ToInt32 rounds to the nearest integer, and halves go to the even
                // neighbour.
                myAliasHeight = Convert.ToInt32(myAliasPerc);
                myValueHeight = Convert.ToInt32(myValuePerc);
                myTop = Convert.ToInt32(myAliasTop);
                myLeft = Convert.ToInt32(myValuePoint.X);
            }
        }
        public override void OnNoFound()
        {
            // Builds "-" plus "." and one dash per decimal; for example, VarDecimals 2 gives
            // "-.--".
            string Aux = "-";
            if (VarDecimals > 0)
            {
                Aux += ".";
                for (int i = 0; i < VarDecimals; i++)
                {
                    Aux += "-";
                }
            }
            VarValueString = Aux;
        }
        public override void OnNewValue()
        {
            // The cast truncates toward zero, so 2.9 selects index 2 and -0.5 selects 0; with 3
            // options, a value of 5 is clamped to index 2.
            int myValue = (int)VarValueDouble;
            if (myValue < 0)
            {
                myValue = 0;
            }
            if (myValue >= myNumOptions)
            {
                myValue = myNumOptions - 1;
            }
            // myOptions holds MaxNumOptions entries, and NumOptions stays within 1..MaxNumOptions.
            VarValueString = myOptions[myValue];
        }
        public override void OnDrawVar(SKCanvas varCanvas)
        {
            // The base draws first, so the alias and value text are painted over it.
            base.OnDrawVar(varCanvas);
            varCanvas.DrawText(VarAlias, myAliasPoint, myAliasPaint);
            varCanvas.DrawText(VarValueString, myValuePoint, myValuePaint);
        }
        /// <summary>
        /// Kept within 1..MaxNumOptions, the options the list and the dialog hold.
        /// </summary>
        public int NumOptions
        { get { return myNumOptions; } set { myNumOptions = Math.Max(1, Math.Min(value, myMaxNumOptions)); } }
        public bool IsReadOnly
        { get { return myIsReadOnly; } set { myIsReadOnly = value; } }
        public bool IsSave
        { get { return myIsSave; } set { myIsSave = value; } }
        public int MaxNumOptions
        { get { return myMaxNumOptions; } }
        public List<string> Options
        { get { return myOptions; } set { myOptions = value; } }
    }
}
