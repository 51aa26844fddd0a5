/*
 * Shows a variable's value as plain formatted text or as a clock, drawing the alias above it. The
 * control has no attributes of its own to load or save and no double-click handling. OnNewValue
 * picks one of three formatters from VarIntType, OnNoFound gives a matching dash placeholder,
 * OnResize fits the text to the control size, and OnDrawVar paints the alias and the value.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ucVarValue : ucVar
	{
        /// <summary>
        /// The bold, centred value paint is sized by OnResize; the alias paint is sized from
        /// LabelSize.
        /// </summary>
        SKPaint myAliasPaint;
        SKPaint myValuePaint;
        SKPoint myAliasPoint;
        SKPoint myValuePoint;
        int myAliasHeight;
        int myValueHeight;
        int myTop;
        int myLeft;
		/// <summary>
		/// Builds only the XAML view; the paints and points are set only by the XML constructor.
		/// </summary>
		public ucVarValue ()
		{
			InitializeComponent ();
		}
        public ucVarValue(XmlNode newXmlNode, ucPage newPage) : base(newXmlNode, newPage)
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

            InitializeComponent();
        }
        public void SetNormal()
        {
            // Formats with VarFormat in the current culture.
            VarValueString = VarValueDouble.ToString (VarFormat);
        }
        public void SetClockUTC()
        {
            // Reads the value as packed digits, hhmm or hhmmss; ':' is a literal in a custom
            // numeric format, so 945 gives "09:45" and 123045 gives "12:30:45". Six digits are
            // used from 10000 upward.
            if (VarValueDouble >= 10000)
            {
                VarValueString = VarValueDouble.ToString("00:00:00");
            }
            else
            {
                VarValueString = VarValueDouble.ToString("00:00");
            }
        }
        public void SetClockSec()
        {
            // Treats the value as a count of seconds; 3725 gives 62 minutes, then 1 hour, 5
            // seconds and 2 minutes, and packs them as 10205, shown as "01:02:05".
            double Aux = VarValueDouble;
            int Min = (int)(Aux / 60.0);
            int Hor = Min / 60;
            int Sec = (int)(Aux - Min * 60);
            Min -= Hor * 60;
            // Under an hour, only minutes and seconds are shown; 125 becomes 205, shown as
            // "02:05".
            if (Hor > 0)
            {
                Aux = Hor * 10000 + Min * 100 + Sec;
                VarValueString = Aux.ToString("00:00:00");
            }
            else
            {
                Aux = Min * 100 + Sec;
                VarValueString = Aux.ToString("00:00");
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
                // Scales so "00.0" spans 70% of the width; then the smaller of the height share
                // and the glyph height sets the final size.
                myValuePaint.TextSize = 0.7f * (float)VarWidth * myValuePaint.TextSize / Aux;

                SKRect mySKRect = new SKRect();
                myValuePaint.MeasureText("00.0", ref mySKRect);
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
                // Centres the glyph box below the label; height 60, label 12 and glyph 20 give a
                // baseline of 46.
                double myAliasTop = myAliasPerc + (VarHeight - myAliasPerc + mySKRect.Height) / 2;

                this.myAliasPoint.X = 5;
                this.myAliasPoint.Y = myAliasPaint.TextSize;
                this.myValuePoint.X = (float)VarWidth / 2;
                this.myValuePoint.Y = (float)myAliasTop;

                myAliasHeight = Convert.ToInt32(myAliasPerc);
                myValueHeight = Convert.ToInt32(myValuePerc);
                myTop = Convert.ToInt32(myAliasTop);
                myLeft = Convert.ToInt32(myValuePoint.X);
            }
        }
        public override void OnNoFound()
        {
            string Aux = "-";
            switch ((VarType)VarIntType)
            {
                // Both clock types show "--:--", matching the mm:ss layout.
                case VarType.CLOCK_UTC:
                    Aux += "-:--";
                    break;
                case VarType.CLOCK_SEC:
                    Aux += "-:--";
                    break;
                default:
                    // Other types show "-" plus one dash per decimal, for example "-.--" for 2
                    // decimals.
                    if (VarDecimals > 0)
                    {
                        Aux += ".";
                        for (int i = 0; i < VarDecimals; i++)
                        {
                            Aux += "-";
                        }
                    }
                    break;
            }
            VarValueString = Aux;
        }
        public override void OnNewValue()
        {
            // The clock types need their own formatters; every other type goes through SetNormal
            // and VarFormat.
            switch ((VarType)VarIntType)
            {
                case VarType.CLOCK_UTC:
                    SetClockUTC();
                    break;
                case VarType.CLOCK_SEC:
                    SetClockSec();
                    break;
                default:
                    SetNormal();
                    break;
            }
        }
        public override void OnDrawVar(SKCanvas varCanvas)
        {
            // The base draws first, and the text is painted over it.
            base.OnDrawVar(varCanvas);
            varCanvas.DrawText(VarAlias, myAliasPoint, myAliasPaint);
            varCanvas.DrawText(VarValueString, myValuePoint, myValuePaint);
        }
    }
}
