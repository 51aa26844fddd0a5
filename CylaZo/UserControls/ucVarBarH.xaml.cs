/*
 * Lays out and draws a horizontal bar gauge. OnResize sizes the paints and places the bar and
 * labels, then OnDrawVar draws the alias, value and range labels and calls PaintBar. PaintBar
 * turns the value into a fill width with Interpolate, colours it with BarColor, and outlines the
 * bar with a middle marker. OnResize must run before drawing, since it sets the fill's top and
 * bottom, which PaintBar leaves alone.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Xml;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ucVarBarH : ucVarBar
	{

		// Constructors

		public ucVarBarH()
		{
			InitializeComponent ();
		}

		public ucVarBarH(System.Xml.XmlNode newXmlNode, ucPage newPage)
			: base(newXmlNode, newPage)
		{
		}

		// Methods

		public override void PaintBar(SKCanvas varCanvas)
		{
			float myPosX = Interpolate(VarValue, myBarRect.Width);
			// -1 marks an empty range, so nothing is drawn.
			if (myPosX > -1)
			{
				double myMiddle = (MaxValue + MinValue) / 2;
				float myMidPos = Interpolate(myMiddle, myBarRect.Width);
				// The midpoint lies inside the range unless MaxValue is below MinValue.
				bool isMiddle = MinValue <= myMiddle && MaxValue >= myMiddle;

				// The fill runs between the value and the middle on whichever side the value lies:
				// in a 0..100 bar 200 wide, value 30 fills from 60 to 100 past the left edge.
				if (IsZero)
                {
					if (myPosX < myMidPos)
                    {
						myFillRect.Left = myPosX + myBarRect.Left;
						myFillRect.Right = myMidPos + myBarRect.Left;
					}
					else
                    {
						myFillRect.Left = myMidPos + myBarRect.Left;
						myFillRect.Right = myPosX + myBarRect.Left;
					}
				}
				else
                {
					// IsRight grows the fill leftward from the right edge.
					if (IsRight)

					{
						myFillRect.Left = myBarRect.Right - myPosX;
						myFillRect.Right = myBarRect.Right;
					}
					else
					{
						myFillRect.Left = myBarRect.Left;
						myFillRect.Right = myBarRect.Left + myPosX;
					}
				}
				

				// Created per draw and disposed at the end.
				SKPaint myRectPaint = new SKPaint
				{
					Color = VarForeColor.ToSKColor(),
					Style = SKPaintStyle.Stroke,
					StrokeWidth = 2,
				};

				myBarPaint.Color = BarColor();
				varCanvas.DrawRect(myFillRect, myBarPaint);
				varCanvas.DrawRect(myBarRect, myRectPaint);
				if (isMiddle) varCanvas.DrawLine(myMidPos + myBarRect.Left, myBarRect.Top, myMidPos + myBarRect.Left, myBarRect.Bottom, myRectPaint);
				varCanvas.DrawLine(myBarRect.Left, myBarRect.Bottom, myBarRect.Right, myBarRect.Bottom, myRectPaint);
				myRectPaint.Dispose();
			}
		}

		public override void OnResize()
		{

			// Skipped until the control has a size.
			if (VarWidth > 0 && VarHeight > 0)
			{ 
				base.OnResize();

				myLabPaint.TextSize = (float)LabelSize;
				myValPaint.TextSize = myLabPaint.TextSize;

				myLabPaint.Color = VarForeColor.ToSKColor();
				myValPaint.Color = VarForeColor.ToSKColor();

				float myMinWidth = myLabPaint.MeasureText(myMinStr);
				float myMaxWidth = myLabPaint.MeasureText(myMaxStr);
				
				float myValWidth = myLabPaint.MeasureText(VarValueString);

				float myHei = (float)VarHeight - myLabPaint.TextSize - 5;
				myAliPoint = new SKPoint(0, myLabPaint.TextSize);
				myValPoint = new SKPoint(((float)VarWidth - myValWidth) / 2, (float)VarHeight - 5);

				float myMar = (float)((VarHeight / 2 - myHei) * VarTextScale);

				// SKRect takes left, top, right, bottom; the bar spans x 5 to VarWidth - 10, with
				// vertical edges from myHei and the text-scaled margin.
				myBarRect = new SKRect(5, myMar + myHei, (float)VarWidth - 10, myHei);

				// IsRight swaps the range labels so the minimum sits at the right end, where the
				// fill starts.
				if (IsRight)
				{
					myMinPoint = new SKPoint((float)VarWidth - myMinWidth, (float)VarHeight - 5);
					myMaxPoint = new SKPoint(0, (float)VarHeight - 5);
				}
				else
				{
					myMinPoint = new SKPoint(0, (float)VarHeight - 5);
					myMaxPoint = new SKPoint((float)VarWidth - myMaxWidth, (float)VarHeight - 5);
				}

				// Only the fill's vertical edges are fixed here; PaintBar sets its left and right.
				myFillRect.Bottom = myBarRect.Bottom;
				myFillRect.Top = myBarRect.Top;
			}
		}

		public override void OnDrawVar(SKCanvas varCanvas)
		{
			base.OnDrawVar(varCanvas);

			// Recomputed each draw so the value stays centred as its text width changes.
			float myValWidth = myLabPaint.MeasureText(VarValueString);
			myValPoint = new SKPoint(((float)VarWidth - myValWidth) / 2, (float)VarHeight - 5);

			varCanvas.DrawText(VarAlias, myAliPoint, myLabPaint);
			varCanvas.DrawText(VarValueString, myValPoint, myValPaint);

			varCanvas.DrawText(myMinStr, myMinPoint, myLabPaint);
			varCanvas.DrawText(myMaxStr, myMaxPoint, myLabPaint);

			PaintBar(varCanvas);
		}
	}
}
