/*
 * Lays out and draws a vertical bar gauge on the left of the control, with the value and range
 * labels to its right. OnResize places the bar and labels and fixes the fill's left and right
 * edges. PaintBar, called at the end of OnDrawVar, turns the value into a fill height with
 * Interpolate and colours it with BarColor.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Xml;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ucVarBarV : ucVarBar
	{

		// Constructors

		public ucVarBarV()
		{
			InitializeComponent ();
		}

		public ucVarBarV(System.Xml.XmlNode newXmlNode, ucPage newPage)
			: base(newXmlNode, newPage)
		{
		}

		// Methods

		public override void PaintBar(SKCanvas varCanvas)
		{
			// Offsets run 0..Height; -1 marks an empty range and nothing is drawn.
			float myPosY = Interpolate(VarValue, myBarRect.Height);
			if (myPosY > -1)
			{
				double myMiddle = (MaxValue + MinValue) / 2;
				float myMidPos = Interpolate(myMiddle, myBarRect.Height);
				bool isMiddle = MinValue <= myMiddle && MaxValue >= myMiddle;

				// The value's offset is measured up from the bottom and the middle's down from the
				// top, which meet at the centre: in a 0..100 bar 200 high, value 30 fills 100 to
				// 140 below the top.
				if (IsZero)
				{
					if (myPosY < myMidPos)
					{
						myFillRect.Bottom = -myPosY + myBarRect.Bottom;
						myFillRect.Top = myMidPos + myBarRect.Top;
					}
					else
					{
						myFillRect.Bottom = myMidPos + myBarRect.Top;
						myFillRect.Top = -myPosY + myBarRect.Bottom;
					}
				}
				else
				{
					// IsRight grows the fill down from the top; otherwise it rises from the
					// bottom.
					if (IsRight)

					{
						myFillRect.Bottom = myBarRect.Top + myPosY;
						myFillRect.Top = myBarRect.Top;
					}
					else
					{
						myFillRect.Bottom = myBarRect.Bottom;
						myFillRect.Top = myBarRect.Bottom - myPosY;
					}
				}

				SKPaint myRectPaint = new SKPaint
				{
					Color = VarForeColor.ToSKColor(),
					Style = SKPaintStyle.Stroke,
					StrokeWidth = 2,
				};

				myBarPaint.Color = BarColor();
				varCanvas.DrawRect(myFillRect, myBarPaint);
				varCanvas.DrawRect(myBarRect, myRectPaint);
				if (isMiddle) varCanvas.DrawLine(myBarRect.Left, myMidPos + myBarRect.Top, myBarRect.Right, myMidPos + myBarRect.Top, myRectPaint);
				varCanvas.DrawLine(myBarRect.Left, myBarRect.Bottom, myBarRect.Right, myBarRect.Bottom, myRectPaint);
				myRectPaint.Dispose();
			}
		}

		public override void OnResize()
		{

			if (VarWidth > 0 && VarHeight > 0)
			{
				base.OnResize();

				myLabPaint.TextSize = (float)LabelSize;
				myValPaint.TextSize = myLabPaint.TextSize;
				myLabPaint.Color = VarForeColor.ToSKColor();
				myValPaint.Color = VarForeColor.ToSKColor();

				// The bar takes half the width scaled by VarTextScale, and labels start 5 to the
				// right of it.
				float myMar = (float)((VarWidth / 2) * VarTextScale);

				SKRect myMinBoundaries;
				myMinBoundaries = new SKRect();
				// A sample number is measured to get a text height for placing the value and range
				// labels.
				myLabPaint.MeasureText("00.0", ref myMinBoundaries);

				myAliPoint = new SKPoint(0, myLabPaint.TextSize);
				myBarRect = new SKRect(5, myAliPoint.Y * 1.5f, (float)myMar - 10, (float)VarHeight - 5);

				myValPoint = new SKPoint(myMar + 5, myBarRect.Top + ((myBarRect.Height) / 2) + (myMinBoundaries.Height / 2));
				if (IsRight)
				{
					myMinPoint = new SKPoint(myMar + 5, myBarRect.Top + myMinBoundaries.Height);
					myMaxPoint = new SKPoint(myMar + 5, (float)VarHeight - 5);
				}
				else
				{
					myMinPoint = new SKPoint(myMar + 5, (float)VarHeight - 5);
					myMaxPoint = new SKPoint(myMar + 5, myBarRect.Top + myMinBoundaries.Height);
				}

				// Only the fill's horizontal edges are fixed here; PaintBar sets its top and
				// bottom.
				myFillRect.Left = myBarRect.Left;
				myFillRect.Right = myBarRect.Right;
			}
		}

		public override void OnDrawVar(SKCanvas varCanvas)
		{
			base.OnDrawVar(varCanvas);

			// The value is left-aligned at myValPoint, so its position does not change with the
			// text width.
			varCanvas.DrawText(VarAlias, myAliPoint, myLabPaint);
			varCanvas.DrawText(VarValueString, myValPoint, myValPaint);

			varCanvas.DrawText(myMinStr, myMinPoint, myLabPaint);
			varCanvas.DrawText(myMaxStr, myMaxPoint, myLabPaint);

			PaintBar(varCanvas);
		}
	}
}
