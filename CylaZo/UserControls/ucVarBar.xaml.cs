/*
 * Holds the shared state of a bar gauge built from an XML node: value range, display flags, colour
 * bands and an optional reference variable. The horizontal and vertical subclasses do the layout
 * and drawing. The constructor sets defaults, LoadAttributes overrides them from the node, and
 * SaveAttributes writes the same attribute names back. UpdateNames resolves the reference
 * variable's index before UpdateValues can read its value, and OnNewValue stores the value the bar
 * is drawn from. With UseRefVar set, the range and the band comparison are both taken as
 * percentages of the reference value.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CylaZo.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ucVarBar : ucVar
	{

		// Fields

		public SKPaint myLabPaint;
		public SKPaint myValPaint;
		public SKPaint myBarPaint;

		/// <summary>
		/// Text anchors for the alias, value and range labels; the subclasses set them in OnResize
		/// and draw at them in OnDrawVar.
		/// </summary>
		public SKPoint myAliPoint;
		public SKPoint myValPoint;
		public SKPoint myMinPoint;
		public SKPoint myMaxPoint;
		/// <summary>
		/// Outline of the whole bar and its filled part; OnResize fixes the fill's cross-axis edges
		/// and PaintBar sets the other two on each draw.
		/// </summary>
		public SKRect myBarRect;
		public SKRect myFillRect;

		/// <summary>
		/// Range as stored in XML; with the reference variable these are percentages, scaled by the
		/// MinValue and MaxValue getters.
		/// </summary>
		private double myMinValue;
		private double myMaxValue;

		/// <summary>
		/// Range labels; the MinValue and MaxValue getters rewrite them on every read, so they
		/// follow the scaled range.
		/// </summary>
		public string myMinStr;
		public string myMaxStr;

		private bool myIsAbsolute;
		private bool myIsRight;
		private bool myIsZero;
		/// <summary>
		/// BarColor and SaveAttributes index both lists up to myNumColors, so it must not exceed
		/// either list's count.
		/// </summary>
		private int myNumColors;

		/// <summary>
		/// Band thresholds and colours paired by index; a band's colour applies once the value
		/// passes its threshold.
		/// </summary>
		private List<double> myValues;
		private List<Xamarin.Forms.Color> myColors;
		private double myVarValue;

		/// <summary>
		/// Reference variable: its name, its index in the data source's names (-1 when unused or
		/// not found) and its last read value.
		/// </summary>
		private bool myUseRefVar;
		private string myRefVarVar;
		private int myRefVarIndex;
		private double myRefVarValue;

		// Constructors

		public ucVarBar()
		{
			InitializeComponent ();
		}

		public ucVarBar(System.Xml.XmlNode newXmlNode, ucPage newPage)
			: base(newXmlNode, newPage)
		{
			myLabPaint = new SKPaint
			{
				Color = VarForeColor.ToSKColor(),
				Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Normal),
			};

			myValPaint = new SKPaint
			{
				Color = VarForeColor.ToSKColor(),
				Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
			};

			myBarPaint = new SKPaint
			{
				Color = VarForeColor.ToSKColor(),
				Style = SKPaintStyle.Fill,
			};

			myAliPoint = new SKPoint();
			myValPoint = new SKPoint();
			myMaxPoint = new SKPoint();
			myMinPoint = new SKPoint();
			myBarRect = new SKRect();
			myFillRect = new SKRect();

			myMinValue = 0;
			myMaxValue = 100;
			myMinStr = "0";
			myMaxStr = "100";
			myIsAbsolute = false;
			myIsRight = false;
			myIsZero = false;
			myVarValue = 0;
			myNumColors = 0;
			myValues = new List<double>();
			myColors = new List<Xamarin.Forms.Color>();

			// Paints and defaults must exist before LoadAttributes, which only overrides values
			// whose attribute is present.
			InitializeComponent();
			LoadAttributes();
		}


		// Methods

		private void LoadAttributes()
		{
			try
			{
				string myStr;
				XmlElement myXmlEle = (XmlElement)VarXml;

				myStr = myXmlEle.GetAttribute("MinValue");
				if (myStr != "")
                {
					myMinValue = Convert.ToDouble(myStr);
                    myMinStr = myMinValue.ToString(VarFormat);   
				}

				myStr = myXmlEle.GetAttribute("MaxValue");
				if (myStr != "")
                {
					myMaxValue = Convert.ToDouble(myStr);
                    myMaxStr = myMaxValue.ToString(VarFormat);
				}

				myStr = myXmlEle.GetAttribute("IsAbsolute");
				if (myStr == "1") myIsAbsolute = true;

				myStr = myXmlEle.GetAttribute("IsRight");
				if (myStr == "1") myIsRight = true;

				myStr = myXmlEle.GetAttribute("IsZero");
				if (myStr == "1") myIsZero = true;

				myStr = myXmlEle.GetAttribute("NumColors");
				if (myStr != "") myNumColors = Convert.ToInt16(myStr);

				myUseRefVar = false;
				myStr = myXmlEle.GetAttribute("UseRefVar");
				if (myStr == "1") myUseRefVar = true;

				myRefVarVar = myXmlEle.GetAttribute("RefVarVar");

				// Cleared so that loading again does not append to bands already held.
				myColors.Clear();
				myValues.Clear();

				// Attributes are numbered from 1: with NumColors 2, Color1/Value1 and
				// Color2/Value2 land at indices 0 and 1. A missing ColorN keeps the foreground
				// colour.
				for (int i = 1; i <= myNumColors; i++)
				{
					Xamarin.Forms.Color myCol = VarForeColor;
					myStr = myXmlEle.GetAttribute("Color" + i.ToString());
					if (myStr != "") myCol = Xamarin.Forms.Color.FromHex(myStr);
					myColors.Add(myCol);

					// A value that does not parse is 0 too, so the band count stays that of the
					// lists.
					double myVal = 0;
					myStr = myXmlEle.GetAttribute("Value" + i.ToString());
					if (myStr != "") double.TryParse(myStr, out myVal);
					myValues.Add(myVal);
				}
			}
			catch { }
		}

		/// <summary>
		/// Maps a value to an offset along a bar of length dRange, clamped to 0..dRange, and
		/// returns -1 only for an empty range. Example: range 0..100, dRange 200, value 25 gives 50
		/// and value 150 gives 200.
		/// </summary>
		public float Interpolate(double dValue, double dRange)
		{
			double myResult = -1;
			double myDelta = MaxValue - MinValue;

			// Negatives are folded before the range test, so -30 is placed like 30.
			if (myIsAbsolute) dValue = Math.Abs(dValue);

			double myValue = dValue - MinValue;

			if (myDelta != 0)
			{
				if (dValue > MaxValue)
				{
					myResult = dRange;
				}
				else if (dValue > MinValue)
				{
					myResult = dRange * myValue / myDelta;
				}
				else
				{
					myResult = 0;
				}
			}

			return (float)myResult;
		}

		/// <summary>
		/// Keeps the colour of the last band whose threshold the value exceeds; below every
		/// threshold the foreground colour stays. Example: thresholds 10 and 50 with yellow and
		/// green give yellow for 30, green for 60 and the foreground colour for 5.
		/// </summary>
		public SKColor BarColor()
		{
			SKColor myBarColor = VarForeColor.ToSKColor();
			double myValue = myVarValue;

			// The value is compared as a percentage of the reference; a zero reference gives 0
			// instead of dividing by zero.
			if (myUseRefVar)
			{
				if (myRefVarValue == 0)
					myValue = 0;
				else
					myValue = (myVarValue / myRefVarValue) * 100.0;
			}

			// Magnitudes are compared only when both flags are set, since OnNewValue keeps the
			// sign in that case.
			if (myIsZero && myIsAbsolute)
			{ 
				for (int i = 0; i < myNumColors; i++)
				{
					if (Math.Abs(myValue) > Math.Abs(myValues[i]))
						myBarColor = myColors[i].ToSKColor();
				}
			}
			else
			{
				for (int i = 0; i < myNumColors; i++)
				{
					if (myValue > myValues[i])
						myBarColor = myColors[i].ToSKColor();
				}
			}

			return myBarColor;
		}

		/// <summary>
		/// Appends a band. The first six get fixed colours by position and later ones grey. Each
		/// new threshold is 10 above the last, or MinValue for the first, so three adds from empty
		/// with MinValue 0 give 0, 10 and 20.
		/// </summary>
		public void AddColor()
		{
			Xamarin.Forms.Color newColor = Xamarin.Forms.Color.Gray;

			switch (myNumColors)
			{
				case 0: newColor = Xamarin.Forms.Color.Yellow; break;
				case 1: newColor = Xamarin.Forms.Color.FromRgb(0, 255, 0); break;
				case 2: newColor = Xamarin.Forms.Color.Red; break;
				case 3: newColor = Xamarin.Forms.Color.Blue; break;
				case 4: newColor = Xamarin.Forms.Color.Orange; break;
				case 5: newColor = Xamarin.Forms.Color.Purple; break;
			}

			myNumColors++;
			myColors.Add(newColor);
			double value = MinValue; 
 			if (myValues.Count > 0)   																																		
				value = myValues[myValues.Count - 1] + 10; 
			myValues.Add(value); 
		}

		public void RemoveColor()
		{
			// Decrementing first makes myNumColors the index of the last band.
			myNumColors--;
			myColors.RemoveAt(myNumColors);
			myValues.RemoveAt(myNumColors);
		}

		

		/// <summary>
		/// Empty here; ucVarBarH and ucVarBarV override it to draw the bar.
		/// </summary>
		public virtual void PaintBar(SKCanvas varCanvas)
		{
		}

		/// <summary>
		/// Writes the unscaled range and the flags as "1"/"0" to match LoadAttributes; attributes
		/// for band numbers above NumColors are left untouched.
		/// </summary>
		public override void SaveAttributes()
		{
			try
			{
				XmlElement myXmlEle = (XmlElement)VarXml;
				myXmlEle.SetAttribute("MinValue", myMinValue.ToString());
				myXmlEle.SetAttribute("MaxValue", myMaxValue.ToString());
				if (myIsAbsolute) 
					myXmlEle.SetAttribute("IsAbsolute", "1");
				else
					myXmlEle.SetAttribute("IsAbsolute", "0");
				if (myIsRight)
					myXmlEle.SetAttribute("IsRight", "1");
				else
					myXmlEle.SetAttribute("IsRight", "0");
				if (myIsZero)
					myXmlEle.SetAttribute("IsZero", "1");
				else
					myXmlEle.SetAttribute("IsZero", "0");

				myXmlEle.SetAttribute("NumColors", myNumColors.ToString());

				myXmlEle.SetAttribute("RefVarVar", myRefVarVar);
				if (myUseRefVar)
					myXmlEle.SetAttribute("UseRefVar", "1");
				else
					myXmlEle.SetAttribute("UseRefVar", "0");

				for (int i = 1; i <= myNumColors; i++)
				{
					myXmlEle.SetAttribute("Color" + i.ToString(), myColors[i - 1].ToHex());
					myXmlEle.SetAttribute("Value" + i.ToString(), myValues[i - 1].ToString());
				}
			}
			catch { }
		}

		public override void UpdateValues(DataConnection dataSource)
		{
			if (this.DataSource != dataSource) return;
			// The reference value is copied only for an index inside InDoubles; otherwise the last
			// value stays.
			if (myRefVarIndex > -1)
				if (myRefVarIndex < dataSource.InDoubles.Count)
					myRefVarValue = dataSource.InDoubles[myRefVarIndex];

			base.UpdateValues(dataSource);
		}

		public override void UpdateNames(DataConnection dataSource)
		{
			if (this.DataSource != dataSource) return;
			// IndexOf gives -1 for an absent name, which UpdateValues treats like an unused
			// reference.
			if (myUseRefVar)
				myRefVarIndex = DataSource.InNames.IndexOf(myRefVarVar);
			else 
				myRefVarIndex = -1;
			
			base.UpdateNames(dataSource);
		}

		//Events

        public override void OnResize()
        {
            base.OnResize();
		}

		/// <summary>
		/// Shows dashes in the number's shape: with VarDecimals 2 the text is "-.--".
		/// </summary>
		public override void OnNoFound()
		{
			string myStr = "-";
			if (VarDecimals > 0)
			{
				myStr += ".";
				for (int i = 0; i < VarDecimals; i++)
					myStr += "-";
			}
			VarValueString = myStr;
		}

		public override void OnNewValue()
		{
			VarValueString = VarValueDouble.ToString(VarFormat);
			// With IsAbsolute alone the magnitude is stored; with IsZero as well the sign is kept
			// so the bar can fill on either side of the middle.
			if (myIsAbsolute & !myIsZero)
				myVarValue = Math.Abs(VarValueDouble);
			else
				myVarValue = VarValueDouble; 
		}

		public override void OnDrawVar(SKCanvas varCanvas)
		{
			base.OnDrawVar(varCanvas);
		}

		//Accessors

		public double MinValue
		{
			// With the reference variable the stored value is a percentage: 20 with a reference of
			// 50 gives 10.
			get 
			{
				double myValue = myMinValue;
				if (myUseRefVar) myValue = myMinValue * myRefVarValue / 100;
				myMinStr = myValue.ToString(VarFormat);
				return myValue;
			}

			set { myMinValue = value; }
		}


		/// <summary>
		/// Unscaled values, as written to XML.
		/// </summary>
		public double MinSavedValue
        {
			get { return myMinValue; }
		}

		public double MaxSavedValue
		{
			get { return myMaxValue; }
		}

		public double MaxValue
		{
			get
			{
				double myValue = myMaxValue;
				if (myUseRefVar) myValue = myMaxValue * myRefVarValue / 100;
				myMaxStr = myValue.ToString(VarFormat);
				return myValue;
			}
			set { myMaxValue = value; }
		}

		public bool IsAbsolute 
		{ 
			get { return myIsAbsolute; } 
			set { myIsAbsolute = value; }
		}

		public bool IsRight
		{
			get { return myIsRight; }
			set { myIsRight = value; }
		}

		public bool IsZero
		{
			get { return myIsZero; }
			set { myIsZero = value; }
		}

		public double VarValue
        {
			get { return myVarValue; }
        }
		public int NumColors
		{
			get { return myNumColors; }
			set { myNumColors = value; }
		}

		public string VarRefVarName

		{
			get { return myRefVarVar; }
			set { myRefVarVar = value; }
		}

		/// <summary>
		/// Replacing either list leaves NumColors unchanged.
		/// </summary>
		public List<Xamarin.Forms.Color> Colors
		{
			get { return myColors; }
			set { myColors = value;}
		}

		public List<double> Values
		{
			get { return myValues; }
			set { myValues = value;}
		}

		public bool UseRefVar
		{
			get { return myUseRefVar; }
			set { myUseRefVar = value; }
		}

	}
}
