/*
 * Draws an aircraft-style attitude indicator on a SkiaSharp canvas. Pitch moves, and roll turns, a
 * sky fill, a sea band, a pitch ladder, heading ticks taken from the control's own value and a
 * roll scale; a fixed pointer, body symbol and frame mask sit on top, with optional target-roll
 * markers. Settings are read from XML attributes by LoadAttributes and written back by
 * SaveAttributes. UpdateNames must run before UpdateValues, because the three data indices start
 * at -1 and only UpdateNames sets them. OnResize must run before OnDrawVar, since it computes the
 * pixel-per-degree scales, the frame rectangle and the arc box that every drawing helper reads.
 */
using System;
using System.Xml;
using System.CodeDom.Compiler;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;

namespace CylaZo.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ucVarArtificialHorizon : ucVar
	{
		/// <summary>
		/// Builds only the XAML content; the paints and contour rect used by OnResize and OnDrawVar
		/// are created by the XML constructor.
		/// </summary>
		public ucVarArtificialHorizon()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Frame outline set in OnResize; ResizePatches reads its Rect and PaintContour draws it.
		/// </summary>
		private SKRoundRect myContourRect;
		private SKPaint myContourPaint;
		/// <summary>
		/// Its stroke width is set in OnResize, for the square frame only, to cover the bands
		/// beside the square.
		/// </summary>
		private SKPaint myPatchPaint;
		private SKPaint mySkyPaint;
		private SKPaint mySeaPaint;
		private SKPaint myLinePaint;
		private SKPaint myThickLinePaint;
		private SKPaint myTextPaint;
		private SKPaint myBodyPaint;
		private SKPaint myStbdPaint;
		private SKPaint myPortPaint;
		/// <summary>
		/// Bounds of the text "00" measured in OnResize, used to push the left-hand pitch labels
		/// clear of the ladder lines.
		/// </summary>
		private SKRect myRectLabels = new SKRect();
		/// <summary>
		/// Centered square with sides of 90% of the shorter side; the roll arc, roll ticks and all
		/// pointers hang from its Top.
		/// </summary>
		private SKRect myRectArc = new SKRect();
		/// <summary>
		/// End points of the two patch lines that PaintContour draws for the square frame; filled
		/// by ResizePatches.
		/// </summary>
		private SKPoint myP1Patch = new SKPoint();
		private SKPoint myP2Patch = new SKPoint();
		private SKPoint myP3Patch = new SKPoint();
		private SKPoint myP4Patch = new SKPoint();
		
		/// <summary>
		/// With a 90 px window height the scale is 90 / 30 * 0.5 = 1.5 px per degree, so the window
		/// shows 60 degrees, from -30 to +30.
		/// </summary>
		private double MAX_PITCH = 30.0; //30 grados de inclinación por defecto
		private double myPixPerDeg_Pitch;

		/// <summary>
		/// With a 190 px window width the scale is 190 / 90 ≈ 2.11 px per degree for the heading
		/// ticks.
		/// </summary>
		private double MAX_HDG = 90.0; //-45..+45 --> 90 grados de guiñada maximo,
		private double myPixPerDeg_Hdg;

		/// <summary>
		/// myMinFrame is 10% of the shorter side and serves as both frame thickness and corner
		/// radius.
		/// </summary>
		private float myMaxSize;
		private float myMinSize;
		private float myMinFrame;
		/// <summary>
		/// Inner window size left inside the frame; the pitch and heading scales are derived from
		/// it.
		/// </summary>
		private float myWinWidth;
		private float myWinHeight;

		private FrameShape myFrameShape = FrameShape.RECTANGLE;

		/// <summary>
		/// An index of -1, or one beyond InDoubles, makes UpdateValues leave the matching value
		/// unchanged.
		/// </summary>
		private int myRollIndex = -1;
		private double myRollValue;
		private string myRollVar;
		private int myRollSign = 1; //+1 o -1, multiplicador del valor del Roll
		private int myPitchIndex = -1;
		private double myPitchValue;
		private string myPitchVar;
		private int myPitchSign = 1; //+1 o -1, multiplicador del valor del Pitch
		private bool myUseTgtRoll;
		private string myTgtRollVar;
		private int myTgtRollIndex = -1;
		/// <summary>
		/// Unlike roll and pitch, the target roll gets no sign multiplier.
		/// </summary>
		private double myTgtRollValue;

		public ucVarArtificialHorizon(XmlNode newXmlNode, ucPage newPage) : base(newXmlNode, newPage)
		{
		    // The paints are built before LoadAttributes; OnResize later overwrites several stroke
		    // widths and the text size.
		    myContourRect = new SKRoundRect();
		    myContourPaint = new SKPaint()
		    {
			    Color = VarBorderColor.ToSKColor(),
			    Style = SKPaintStyle.Stroke,
			    StrokeWidth = 10.0F,
			    IsAntialias = true
		    };

		    myPatchPaint = new SKPaint()
		    {
			Color = VarBorderColor.ToSKColor(),
			Style = SKPaintStyle.Stroke,
			StrokeWidth = 10.0F,
			IsAntialias = true
		    };

		    // A fill with no style set, painted over the whole canvas by DrawPaint as the first
		    // layer.
		    mySkyPaint = new SKPaint()
		    {
			    Color = Color.Aqua.ToSKColor()
		    };

		    // Stroked rather than filled: OnDrawVar draws it as one very thick line so the area
		    // below the horizon stays covered after the roll rotation.
		    mySeaPaint = new SKPaint()
		    {
			    Color = Color.Blue.ToSKColor(),
			    Style = SKPaintStyle.Stroke,
			    IsAntialias = true
		    };

		    myLinePaint = new SKPaint()
		    {
			    Color = Color.White.ToSKColor(),
			    Style = SKPaintStyle.Stroke,
			    StrokeWidth = 2.0F,
			    IsAntialias = true
		    };

		    myThickLinePaint = new SKPaint()
		    {
			    Color = Color.White.ToSKColor(),
			    Style = SKPaintStyle.Stroke,
			    StrokeWidth = 4.0F,
			    IsAntialias = true
		    };

		    // Fill for the body shapes; each shape is outlined afterwards with myLinePaint.
		    myBodyPaint = new SKPaint()
		    {
			    Color = Color.Black.ToSKColor(),
			    Style = SKPaintStyle.Fill,
			    StrokeWidth = 2.0F,
			    IsAntialias = true
		    };

		    myStbdPaint = new SKPaint()
		    {
			    Color = Color.Green.ToSKColor(),
			    Style = SKPaintStyle.Fill,
			    StrokeWidth = 2.0F,
			    IsAntialias = true
		    };

		    myPortPaint = new SKPaint()
		    {
			    Color = Color.Red.ToSKColor(),
			    Style = SKPaintStyle.Fill,
			    StrokeWidth = 2.0F,
			    IsAntialias = true
		    };

		    myTextPaint = new SKPaint()
		    {
			    Color = Color.White.ToSKColor(),
			    Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Normal),
			    TextSize = 12.0F
		    };

		    // Matches the sky color so the background and the first drawn layer agree.
		    VarPicture.BackgroundColor = Color.Aqua;

		    InitializeComponent();
		    // Runs after InitializeComponent so the attributes are applied last.
		    LoadAttributes();
		}

		private void LoadAttributes()
		{
			try {
				string s;
				// The cast or the number parse can throw; the empty catch then ends loading, and
				// the fields not yet read keep their current values.
				XmlElement e = (XmlElement)VarXml;
				
				//tipo de frame: rectangulo o cuadrado.
				myFrameShape = FrameShape.RECTANGLE;
				s = e.GetAttribute("ShapeType");
				// An empty attribute keeps the rectangle; otherwise the number is cast straight to
				// FrameShape.
				if (s != "")
				    myFrameShape = (FrameShape)Convert.ToInt32(s);

				myRollVar = e.GetAttribute("RollVar");
				myPitchVar = e.GetAttribute("PitchVar");
				
				//inversion de valores ?
				myPitchSign = 1;
				s = e.GetAttribute("PitchSign");
				// Only the exact text "-1" inverts the sign; an empty or any other value keeps +1.
				if (s == "-1") myPitchSign = -1;
				myRollSign = 1;
				s = e.GetAttribute("RollSign");
				if (s == "-1") myRollSign = -1;

				myUseTgtRoll = false;
				s = e.GetAttribute("UseTgtRoll");
				// Only "1" enables the target roll; "0", empty or anything else disables it.
				if (s == "1") myUseTgtRoll = true;
				myTgtRollVar = e.GetAttribute("TgtRollVar");
			}
			catch
			{
			}
		}

		public override void SaveAttributes()
		{
			try {
				XmlElement e = (XmlElement)VarXml;

				// Values are written in the forms LoadAttributes reads back: the shape as an
				// integer, the signs as "1" or "-1" and the flag as "1" or "0".
				e.SetAttribute("ShapeType", ((int)myFrameShape).ToString());
				e.SetAttribute("RollVar", myRollVar);
				e.SetAttribute("PitchVar", myPitchVar);
				e.SetAttribute("PitchSign", myPitchSign.ToString());
                e.SetAttribute("RollSign", myRollSign.ToString());
				e.SetAttribute("TgtRollVar", myTgtRollVar);
				if (myUseTgtRoll)
					e.SetAttribute("UseTgtRoll", "1");
				else
					e.SetAttribute("UseTgtRoll", "0");
			}
			catch
			{
			}
		}

		public override void OnResize()
		{
			// With a zero or negative dimension nothing is recomputed and the previous geometry
			// stays in use.
			if (VarWidth > 0 && VarHeight > 0) {
				base.OnResize();
				
				myMaxSize = (float)VarWidth;
				if (VarHeight > myMaxSize) myMaxSize = (float)VarHeight;
				myMinSize = (float)VarWidth;
				if (VarHeight < myMinSize) myMinSize = (float)VarHeight;
				// Example: 200 x 100 gives myMaxSize 200, myMinSize 100 and myMinFrame 10.
				myMinFrame = (float)(myMinSize * 0.1);
				
				// Text scales with VarTextScale, while the body symbols in DrawBodyParts use
				// LabelSize * 0.3 without it.
				myTextPaint.TextSize = (float)(LabelSize * 0.3 * VarTextScale);
			
				myTextPaint.MeasureText("00", ref myRectLabels);

				// The sea line is drawn myMaxSize below the horizon with a width of twice
				// myMaxSize, so it covers from the horizon down to 2 * myMaxSize below it (400 px
				// for a 200 x 100 control).
				mySeaPaint.StrokeWidth = myMaxSize * 2;

				// For 200 x 100: side 90, Left 55, Right 145, Top 5, Bottom 95.
				float arcFakeSize = (float)(myMinSize*0.9);
				myRectArc.Left = (float)(VarWidth-arcFakeSize) / 2.0F;
				myRectArc.Right = myRectArc.Left + arcFakeSize;
				myRectArc.Top = (float)(VarHeight-arcFakeSize) / 2.0F;
				myRectArc.Bottom = myRectArc.Top + arcFakeSize;
				
				float frameWidth = myMinFrame;
				float rad = myMinFrame;
				myWinWidth = (float)VarWidth;
				myWinHeight = (float)VarHeight;

				SKRect r = new SKRect(0, 0, (float)VarWidth, (float)VarHeight);
				// Rectangle: the frame follows the full control, and the window shrinks by one
				// frame width in each direction (190 x 90 for 200 x 100).
				if (myFrameShape == FrameShape.RECTANGLE)
				{
				    r = new SKRect(0, 0, (float)VarWidth, (float)VarHeight);
				    myWinWidth = (float)(VarWidth - myMinFrame);
				    myWinHeight = (float)(VarHeight - myMinFrame);
				}
				else if (myFrameShape == FrameShape.SQUARE)
				{
				    // The final rect is the centered square of side myMinSize set by the next two
				    // lines; for 200 x 100 it spans x 50..150.
				    r = new SKRect(myMinSize, myMinSize, ((float)VarWidth-myMinSize)/2.0F, ((float)VarHeight-myMinSize)/2.0F);
				    r.Size = new SKSize(myMinSize, myMinSize);
				    r.Location = new SKPoint(((float)VarWidth - myMinSize) / 2.0F, ((float)VarHeight - myMinSize) / 2.0F);

				    //ancho del stroke, en base a los mínimos y máximos!
                    myPatchPaint.StrokeWidth = myMaxSize - myMinSize;

				    // The patches are placed beside this size's square, so it is set first.
				    myContourRect.SetRect(r, rad, rad);
				    ResizePatches();
				    myWinWidth = myMinSize - myMinFrame;
				    myWinHeight = myMinSize - myMinFrame;
				}
				else if (myFrameShape == FrameShape.CIRCLE)
				{
					// The circle keeps the full-size rect; PaintContour draws its own circle
					// instead of the round rect.
					myWinWidth = myMinSize - myMinFrame;
					myWinHeight = myMinSize - myMinFrame;
				}

				//amplitud vertical total puesta en canvas: myWinHeight
				//MAX_PITCH grados de amplitud vertical total (lo convierto a +/- MAX_PITCH )
				myPixPerDeg_Pitch = (myWinHeight / MAX_PITCH)*0.5;

				//idem anterior: MAX_HDG es la amplitud horizontal total en grados.
				myPixPerDeg_Hdg = myWinWidth / MAX_HDG;

                // PaintContour overwrites this width for the circle on every draw; the next resize
                // sets it back.
                myContourPaint.StrokeWidth = frameWidth;
                // Re-setting the square's rect repeats what was done before ResizePatches; the
                // rectangle and circle shapes need it here.
                myContourRect.SetRect(r, rad, rad);
			}
		}

		private void ResizePatches()
		{
		    // Half the width/height difference. Width 200, height 100: diffs 50, square x 50..150,
		    // vertical patches at x 0 and 200. Height 200, width 100: diffs -50, square y 50..150,
		    // horizontal patches at y 0 and 200.
		    float diffs = ((float)VarWidth - (float)VarHeight)/2.0F;
		    if (diffs > 0)
		    {
				myP1Patch.X = myContourRect.Rect.Left - diffs;
				myP2Patch.X = myP1Patch.X;
				myP1Patch.Y = myContourRect.Rect.Top;
				myP2Patch.Y = myP1Patch.Y + (float)VarHeight;

				myP3Patch.X = myContourRect.Rect.Right + diffs;
				myP4Patch.X = myP3Patch.X;
				myP3Patch.Y = myContourRect.Rect.Top;
				myP4Patch.Y = myP3Patch.Y + (float)VarHeight;
		    }
		    else
		    {
				myP1Patch.X = myContourRect.Rect.Left;
				myP2Patch.X = myP1Patch.X + (float)VarWidth;
				myP1Patch.Y = myContourRect.Rect.Top + diffs;
				myP2Patch.Y = myP1Patch.Y;

				myP3Patch.X = myContourRect.Rect.Left;
				myP4Patch.X = myP3Patch.X + (float)VarWidth;
				myP3Patch.Y = myContourRect.Rect.Bottom - diffs;
				myP4Patch.Y = myP3Patch.Y;
		    }
		}
		public override void UpdateValues(DataConnection dataSource)
		{
			// Only the data connection bound to this control is read; others are ignored.
			if (DataSource != dataSource) return;
			
			// The sign is applied at read time, so every drawing step already sees the inverted
			// value.
			if (myRollIndex > -1 && myRollIndex < DataSource.InDoubles.Count)
				myRollValue = DataSource.InDoubles[myRollIndex]*myRollSign;
			if (myPitchIndex > -1 && myPitchIndex < DataSource.InDoubles.Count)
				myPitchValue = DataSource.InDoubles[myPitchIndex]*myPitchSign;
			if (myTgtRollIndex > -1 && myTgtRollIndex < DataSource.InDoubles.Count)
				myTgtRollValue = DataSource.InDoubles[myTgtRollIndex];
			
			base.UpdateValues(dataSource);
		}
		public override void UpdateNames(DataConnection dataSource)
		{
			if (DataSource != dataSource) return;
			// Names are resolved to positions in InNames; this must be repeated after a var name
			// changes or the connection's name list changes.
			myRollIndex = DataSource.InNames.IndexOf(myRollVar);
			myPitchIndex = DataSource.InNames.IndexOf(myPitchVar);
			// With the target roll disabled the index is forced to -1, so UpdateValues stops
			// refreshing the value.
			if (myUseTgtRoll)
				myTgtRollIndex = DataSource.InNames.IndexOf(myTgtRollVar);
			else
				myTgtRollIndex = -1;
				

			base.UpdateNames(dataSource);
		}

		public override void OnDrawVar(SKCanvas varCanvas)
		{
			base.OnDrawVar(varCanvas);

			// Sky first; the sea band, lines and frame are painted over it in this order, and the
			// frame mask comes last.
			varCanvas.DrawPaint(mySkyPaint);

			//la traslación del eje de pitch (el Y).
			//todo en coordenadas escena, porque la rotacion
			//del Roll tambien se hace en scena.
			double yOffset = VarHeight / 2.0 + myPixPerDeg_Pitch * myPitchValue;
			
			//grabo el estado sin muiltiplicar la rotacion del roll.			
			varCanvas.Save();

			//transformación del Roll group.
			varCanvas.RotateDegrees((float)myRollValue, (float)VarWidth/2.0F, (float)VarHeight/2.0F);
			
			// Lines run from -VarWidth to 2 * VarWidth so they still span the view after rotation;
			// a pitch of 10 at 1.5 px per degree on a 100 px height puts the horizon at y 65.
			SKPoint p1 = new SKPoint((float)-VarWidth, (float)(yOffset + myMaxSize));
			SKPoint p2 = new SKPoint((float)VarWidth *2F, (float)(yOffset + myMaxSize));
			varCanvas.DrawLine(p1, p2, mySeaPaint);

			// The thick horizon line lies exactly on the top edge of the sea band.
			p1.X = (float)-VarWidth;
			p1.Y = (float)yOffset;
			p2.X = (float)VarWidth * 2F;
			p2.Y = (float)yOffset;
			varCanvas.DrawLine(p1, p2, myThickLinePaint);			
			
			// The ladder, heading ticks and roll arc are drawn while rotated, so they turn with
			// the roll.
			DrawPitchLines(varCanvas, yOffset);
			DrawHdgLines(varCanvas, yOffset);
			DrawRollArc(varCanvas);
		
			//restauro nuevamente solo sin la rotacion del roll, para dibujar cuerpo y contorno.
			varCanvas.Restore();

			// After Restore the body symbol and frame stay fixed on screen; the fixed pointer at
			// the arc top reads the roll against the rotated ticks.
			DrawBodyParts(varCanvas);
			PaintContour(varCanvas);

			// Applies its own rotation, inside its own Save and Restore.
			if (myUseTgtRoll)
				DrawTgtRoll(varCanvas);
		}

		private void PaintContour(SKCanvas varCanvas)
		{
		    if (myFrameShape == FrameShape.RECTANGLE)
		    {
				varCanvas.DrawRoundRect(myContourRect, myContourPaint);
				return;
		    }
		    if (myFrameShape == FrameShape.SQUARE)
		    {
				varCanvas.DrawRoundRect(myContourRect, myContourPaint);
				varCanvas.DrawLine(myP1Patch, myP2Patch, myPatchPaint);
				varCanvas.DrawLine(myP3Patch, myP4Patch, myPatchPaint);
		        return;
		    }
		    if (myFrameShape == FrameShape.CIRCLE)
		    {
				// The ring's inner edge lies at a radius of (myMinSize - myMinFrame) / 2 and its
				// outer edge beyond the corners; for 200 x 100 the width is 205, the radius 147.5
				// and the inner edge 45, leaving a 90 px window.
				myContourPaint.StrokeWidth = myMinFrame / 2.0F + myMaxSize;
				varCanvas.DrawCircle((float)VarWidth/2.0F, (float)VarHeight/2.0F, (myMinSize+myMaxSize-myMinFrame/2.0F)/2.0F,myContourPaint);
		        return;
		    }
		}

		private void DrawRollArc(SKCanvas varCanvas)
		{
			double delta;
			// Skia measures angles clockwise from +x, so 230 to 310 degrees is an arc centered on
			// the top.
			using (SKPath arcPath = new SKPath())
			{
				//el arco el posicion fija.
				arcPath.AddArc(myRectArc, 230.0F, 80F);
				varCanvas.DrawPath(arcPath, myThickLinePaint);
			}

			//algo para dibujar las rayas de Roll: fijo cada 10, dibujadas abajo del arco.
			delta = VarHeight / 25.0; //le pongo 5 lineas arriba y abajo para el eje de roll.
			varCanvas.Save();
			// Starting at -50 and stepping by 10 nine times puts ticks at -40..+40 degrees from
			// vertical, matching the arc; each tick runs from the arc top inward by VarHeight / 25
			// (4 px for a 100 px height).
			varCanvas.RotateDegrees(-50.0F, (float)VarWidth / 2.0F, (float)(VarHeight / 2.0F));
			for (int e = -4; e < 5; e++)
			{
				varCanvas.RotateDegrees(10.0F, (float)VarWidth / 2.0F, (float)(VarHeight / 2.0F));
				varCanvas.DrawLine((float)VarWidth / 2.0F, myRectArc.Top,
							(float)VarWidth / 2.0F, myRectArc.Top + (float)delta, myLinePaint);
			}
			varCanvas.Restore();
		   
		}

		private void DrawPitchLines(SKCanvas varCanvas, double yOffset)
		{
			SKPoint p1 = new SKPoint();
			SKPoint p2 = new SKPoint();

			// Each half of a long rung is 1/15 of the window width; the short rungs use half of
			// that.
			double xDelta = myWinWidth / 15.0F;
			myTextPaint.TextAlign = SKTextAlign.Left;
			// Rungs every 10 degrees, from -40 to +40, skipping 0 where the horizon line lies;
			// negative steps sit above the horizon. Both sides carry the absolute value.
			for (int a1 = -4; a1 < 5; a1++)
			{
				if (a1 != 0)
				{
					p1.X = (float)(VarWidth / 2.0 - xDelta);
					p1.Y = (float)(yOffset + myPixPerDeg_Pitch * a1 * 10);

					p2.X = (float)(VarWidth / 2.0 + xDelta);
					p2.Y = p1.Y;
					varCanvas.DrawLine(p1, p2, myThickLinePaint);
					string s = Math.Abs(a1 * 10).ToString();

					// The baseline is lowered by a third of the text size so the digits center
					// roughly on the rung.
					varCanvas.DrawText(s, p1.X - 5F - myRectLabels.Width, p2.Y + myTextPaint.TextSize / 3F, myTextPaint);
					varCanvas.DrawText(s, p2.X + 5F, p2.Y + myTextPaint.TextSize / 3F, myTextPaint);
				}
			}

			//lineas cortas a mitad entre valores.
			xDelta /= 2.0;
			// The half rungs fall at -35..+45 degrees in steps of 10.
			for (int a2 = -4; a2 < 5; a2++)
			{
				p1.X = (float)(VarWidth / 2.0 - xDelta);
				p1.Y = (float)(yOffset + myPixPerDeg_Pitch * (a2 * 10 + 5));

				p2.X = (float)(VarWidth / 2.0 + xDelta);
				p2.Y = p1.Y;
				varCanvas.DrawLine(p1, p2, myLinePaint);
			}
		}

		private void DrawHdgLines(SKCanvas varCanvas, double yOffset)
		{
			//para el sentido de las agujas del reloj.
			SKPoint p1 = new SKPoint();
			SKPoint p2 = new SKPoint();
			// The ticks hang below the horizon line by 1/30 of the window height, with their
			// labels centered beneath them.
			double yDelta = myWinHeight / 30.0F;
			
			//por las dudas inicializo estas cosas aqui.
			double startGrade = (VarValueDouble - MAX_HDG / 2.0);
			// Example with value 123: startGrade 78, indexIni 7, startDelta 8. Casting truncates
			// toward zero, so a negative startGrade gives a negative startDelta.
			int indexIni = (int)(startGrade / 10.0);
			double startDelta = startGrade - indexIni * 10;

			//son dos bordes a cada lado, de 10° cada uno, los de 45+ y 45- son fijos,
			//y dibujados en la primera y última posición fija.
			//en el medio las demas marcas, que seran relativas.
			double frameWidthSpace = ((double)VarWidth - myWinWidth) / 2.0;
			myTextPaint.TextAlign = SKTextAlign.Center; //están centradas debajo de las pitch lines.
			for (int a1 = -2; a1 <= MAX_HDG + 2.0; a1++)
			{
				// Ticks are placed leftward from the window's right edge. For 123, step 3 is 38
				// degrees in with label 130 and step 4 is 48 degrees in with label 120, so 123
				// lands at the center, 45 degrees in.
				p1.X = (float)(frameWidthSpace + myWinWidth - ((startDelta+a1 * 10)*myPixPerDeg_Hdg));
				p1.Y = (float)yOffset;
				p2.X = p1.X;
				p2.Y = (float)(yOffset + yDelta);
				varCanvas.DrawLine(p1, p2, myLinePaint);
			    
				// A single ±360 adjustment keeps the label in 0..359.
				int e = (indexIni - a1) * 10 + (int)MAX_HDG;
				if (e < 0) e += 360;
				if (e >= 360) e -= 360;

				string s = e.ToString();
				varCanvas.DrawText(s, p2.X , p2.Y + myTextPaint.TextSize, myTextPaint);
					
			}
		}

		private void DrawBodyParts(SKCanvas varCanvas)
		{
			// The base size is 0.3 of LabelSize; size2 is half of it and sets the symbol
			// proportions.
			float size = (float)(LabelSize * 0.3); //set size of pitch arc.
			float size2 = size / 2.0F;
			
			//piramide porta ruedos:
			SKPath path = new SKPath();
			// A downward triangle, size tall and size2 wide, tipped at the arc top: the fixed roll
			// pointer.
			path.MoveTo((float)VarWidth / 2.0F, myRectArc.Top);
			path.LineTo(((float)VarWidth+size2) / 2.0F, myRectArc.Top+size);
			path.LineTo(((float)VarWidth-size2) / 2.0F, myRectArc.Top+size);
			path.LineTo((float)VarWidth / 2.0F, myRectArc.Top);
			path.Close();
			varCanvas.DrawPath(path, myBodyPaint);
			varCanvas.DrawPath(path, myLinePaint);

			//rombo centro del avion
			SKRect rect = new SKRect();
			// A square of side size2 centered on the control.
			rect.Size = new SKSize(size2, size2);
			rect.Location = new SKPoint((float)VarWidth / 2.0F - size2/2.0F, (float)VarHeight / 2.0F - size2/2.0F);
			varCanvas.DrawRect(rect, myBodyPaint);
			varCanvas.DrawRect(rect, myLinePaint);

			
			//RUEDO DERECHO
			
			//plano
			float coefY = 5.0F*size2;
			float coefX = 3.0F * size2;
			float coefX2 = 2.0F * size2;

			// Right wing: a bar from W/2 + 3*size2 to W/2 + 8*size2, size2 thick, with a leg size2
			// wide dropping 2*size2 at its inner end. MoveTo starts a new contour in the same
			// path, so earlier shapes are painted again with each wing.
			path.MoveTo((float)VarWidth / 2.0F + coefX, (float)VarHeight / 2.0F - size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F + coefX + coefY, (float)VarHeight / 2.0F - size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F + coefX + coefY, (float)VarHeight / 2.0F + size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F + coefX + size2, (float)VarHeight / 2.0F + size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F + coefX + size2, (float)VarHeight / 2.0F + size2 / 2.0F + coefX2);
			path.LineTo((float)VarWidth / 2.0F + coefX, (float)VarHeight / 2.0F + size2 / 2.0F + coefX2);
			path.LineTo((float)VarWidth / 2.0F + coefX, (float)VarHeight / 2.0F - size2 / 2.0F);
			path.Close();
			varCanvas.DrawPath(path, myBodyPaint);
			varCanvas.DrawPath(path, myLinePaint);

			//RUEDO IZQUIERDO
			//plano
			path.MoveTo((float)VarWidth / 2.0F - coefX, (float)VarHeight / 2.0F - size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F - coefX - coefY, (float)VarHeight / 2.0F - size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F - coefX - coefY, (float)VarHeight / 2.0F + size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F - coefX - size2, (float)VarHeight / 2.0F + size2 / 2.0F);
			path.LineTo((float)VarWidth / 2.0F - coefX - size2, (float)VarHeight / 2.0F + size2 / 2.0F + coefX2);
			path.LineTo((float)VarWidth / 2.0F - coefX, (float)VarHeight / 2.0F + size2 / 2.0F + coefX2);
			path.LineTo((float)VarWidth / 2.0F - coefX, (float)VarHeight / 2.0F - size2 / 2.0F);
			path.Close();
			varCanvas.DrawPath(path, myBodyPaint);
			varCanvas.DrawPath(path, myLinePaint);
			path.Dispose();
		}

		private void DrawTgtRoll(SKCanvas varCanvas)
		{
			// The first rotation is target plus roll, so the red marker sits on the rolled scale
			// at the target angle.
			varCanvas.Save();

			//nuevo sistema de coordenadas, rotado en el sentido de la flecha.
			varCanvas.RotateDegrees((float)(myTgtRollValue+myRollValue), (float)VarWidth / 2.0F, (float)VarHeight / 2.0F);

			float size = (float)(LabelSize * 0.3); //set size of pitch arc.
			float size2 = size / 2.0F;
		    //piramide porta ruedos:
			SKPath path = new SKPath();
			path.MoveTo((float)VarWidth / 2.0F, myRectArc.Top);
			// Unlike the fixed pointer, these triangles point outward, above the arc top.
			path.LineTo(((float)VarWidth + size2) / 2.0F, myRectArc.Top - size);
			path.LineTo(((float)VarWidth - size2) / 2.0F, myRectArc.Top - size);
			path.LineTo((float)VarWidth / 2.0F, myRectArc.Top);
			path.Close();
			varCanvas.DrawPath(path, myPortPaint);
			varCanvas.DrawPath(path, myLinePaint);

			//otro negativo... aca quedo con signos absolutamente irreconocibles para mi.
			varCanvas.RotateDegrees((float)(-myTgtRollValue * 2.0), (float)VarWidth / 2.0F, (float)VarHeight / 2.0F);
        
			// The second rotation leaves a net angle of roll minus target, mirroring the green
			// marker about the rolled vertical.
			path.MoveTo((float)VarWidth / 2.0F, myRectArc.Top);
			path.LineTo(((float)VarWidth + size2) / 2.0F, myRectArc.Top - size);
			path.LineTo(((float)VarWidth - size2) / 2.0F, myRectArc.Top - size);
			path.LineTo((float)VarWidth / 2.0F, myRectArc.Top);
			path.Close();
			varCanvas.DrawPath(path, myStbdPaint);
			varCanvas.DrawPath(path, myLinePaint);
			path.Dispose();

			varCanvas.Restore();
		}

		/// <summary>
		/// The setters only store the value; a new name takes effect after UpdateNames, and a new
		/// shape after OnResize.
		/// </summary>
		public string VarRollName { get { return myRollVar; } set { myRollVar = value; } }
		public string VarPitchName { get { return myPitchVar; } set { myPitchVar = value; } }
		public string VarTgtRollName { get { return myTgtRollVar; } set { myTgtRollVar = value; } }
		public FrameShape FrameShape { get { return myFrameShape; } set { myFrameShape = value; } }
		public int RollSign { get { return myRollSign; } set { myRollSign = value; } }
		public int PitchSign { get { return myPitchSign; } set { myPitchSign = value; } }
		public bool UseTgtRoll { get { return myUseTgtRoll; } set { myUseTgtRoll = value; } }		
	}	
}
