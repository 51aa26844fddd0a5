/*
 * Shows a variable's numeric value as formatted text and, in configuration mode, opens a dialog on
 * double click to set it. The XML constructor creates the paints, sets defaults, reads the
 * ValueType and IsSave attributes, then builds the XAML view; SaveAttributes writes both back.
 * OnResize fits the value text to the control size, OnNewValue formats the number with VarFormat,
 * OnNoFound shows dashes, and OnDrawVar paints the alias and the value.
 */
using CylaZo.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucVarSet : ucVar
	{
        SKPaint myAliasPaint;
        SKPaint myValuePaint;
        SKPoint myAliasPoint;
        SKPoint myValuePoint;
        int myAliasHeight;
        int myValueHeight;
        int myTop;
        int myLeft;
        bool myIsSave;
        /// <summary>
        /// Defaults to REAL; it is read from and written to the XML as the integer value of the
        /// enum.
        /// </summary>
        ValueType myValueType;
        public ucVarSet()
        {
			InitializeComponent ();
        }
        /// <summary>
        /// The defaults are set before LoadAttributes, so a missing attribute leaves them in place.
        /// </summary>
        public ucVarSet(XmlNode newXmlNode, ucPage newPage) : base(newXmlNode, newPage)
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
            myValueType = ValueType.REAL;
            //Cargamos los atributos del XML
            LoadAttributes();

            InitializeComponent();
        }
        //LOAD ATTRIBUTES
        void LoadAttributes()
        {
            try
            {
                string Aux;
                XmlElement myVarElement = VarXml as XmlElement;
                Aux = myVarElement.GetAttribute("ValueType");
                // An empty or missing attribute keeps REAL; any integer is cast to the enum as is,
                // even one that matches no named member.
                if (Aux != "")
                {
                    // Text that is not an integer throws here, and the swallowed exception also
                    // skips the IsSave read below, leaving it false.
                    myValueType = (ValueType)Convert.ToInt32(Aux);
                }
                Aux = myVarElement.GetAttribute("IsSave");
                if (Aux == "1")
                {
                    // Only the exact text "1" sets the flag.
                    myIsSave = true;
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
                // The enum is written as its number, the form LoadAttributes parses.
                myVarElement.SetAttribute("ValueType", ((int)myValueType).ToString());
                // Always written as "1" or "0".
                if (myIsSave)
                {
                    myVarElement.SetAttribute("IsSave", "1");
                }
                else
                {
                    myVarElement.SetAttribute("IsSave", "0");
                }
            }
            catch
            {
            }
        }
        //EVENT DOUBLE CLICK
        public async override void ucVar_DoubleClick(object sender, EventArgs args)
        {
            // Unlike the selector, there is no read-only case here: while in configuration mode
            // and unlocked, the dialog always opens.
            if (IsConfigMode)
            {
                if (FM.Locked == false)
                {
                    FormSetValue Frm = new FormSetValue(this);
                    await Navigation.PushModalAsync(new NavigationPage(Frm));
                }
            }
        }
        public override void OnResize()
        {
            // Nothing is laid out until both sizes are positive.
            if (VarWidth > 0 && VarHeight > 0)
            {
                base.OnResize();

                myValuePaint.Color = VarForeColor.ToSKColor();
                myAliasPaint.Color = VarForeColor.ToSKColor();

                myValuePaint.TextSize = 12;
                float Aux = myValuePaint.MeasureText("00.0");
                // Scales the size so "00.0" spans 70% of the width; size 12 measuring 24 in a
                // width of 100 gives 35.
                myValuePaint.TextSize = 0.7f * (float)VarWidth * myValuePaint.TextSize / Aux;

                SKRect mySKRect = new SKRect();
                myValuePaint.MeasureText("00.0", ref mySKRect);
                double myValuePerc = VarHeight / 2.0;
                if (VarAlias == "")
                {
                    myValuePerc = VarHeight;
                }
                // Takes the smaller of the allowed share of the height and the measured glyph
                // height.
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
                // Centres the glyph box in the space under the label; height 60, label 12 and
                // glyph 20 give a baseline of 46.
                double myAliasTop = myAliasPerc + (VarHeight - myAliasPerc + mySKRect.Height) / 2;

                this.myAliasPoint.X = 5;
                this.myAliasPoint.Y = myAliasPaint.TextSize;
                this.myValuePoint.X = (float)VarWidth / 2;
                this.myValuePoint.Y = (float)myAliasTop;

                // Convert.ToInt32 rounds halves to the even neighbour.
                myAliasHeight = Convert.ToInt32(myAliasPerc);
                myValueHeight = Convert.ToInt32(myValuePerc);
                myTop = Convert.ToInt32(myAliasTop);
                myLeft = Convert.ToInt32(myValuePoint.X);
            }
        }
        public override void OnNoFound()
        {
            // Dash pattern sized by VarDecimals: 0 gives "-", and 3 gives "-.---".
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
            // Formats with VarFormat in the current culture; for example, a format "0.0" shows
            // 3.14 as "3.1".
            VarValueString = VarValueDouble.ToString(VarFormat);
        }
        public override void OnDrawVar(SKCanvas varCanvas)
        {
            base.OnDrawVar(varCanvas);
            varCanvas.DrawText(VarAlias, myAliasPoint, myAliasPaint);
            varCanvas.DrawText(VarValueString, myValuePoint, myValuePaint);
        }
        public ValueType VarValueType
        { get { return myValueType; } set { myValueType = value; } }
        public bool IsSave
        { get { return myIsSave; } set { myIsSave = value; } }
    }
}
