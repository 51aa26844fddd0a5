/*
 * Edits a page layout made of stacked rows. Each row has a picker for how many elements it holds,
 * a picker for its relative height, and one width picker per element, all offering 1 to 10. Four
 * parallel lists, indexed by row, hold these pickers and each row's horizontal stack, and the
 * methods that add or remove rows keep them the same length. The constructor builds the rows from
 * Page.PageStruct, and the change handler keeps each row's width pickers in step with its element
 * count. PaintPreview draws the proportions on the canvas, and ApplyChanges writes the picker
 * values back into PageStruct and its XML.
 */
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
    public partial class ucConfigPageRows : ucConfigPage
    {
        /// <summary>
        /// Per-row pickers: index i in this list, myNumSizeList, myNumVarSList and myStackLayouts
        /// all refer to the same row.
        /// </summary>
        private List<Picker> myNumElemList;
        private List<Picker> myNumSizeList;
        /// <summary>
        /// For each row, the width pickers of its elements, in element order.
        /// </summary>
        private List<List<Picker>> myNumVarSList;
        private List<StackLayout> myStackLayouts;
        /// <summary>
        /// False while the constructor loads rows, so picker changes made during loading don't add
        /// or drop width pickers.
        /// </summary>
        private bool myIsInit;
        private float myPickerWidth = 25;

        public ucConfigPageRows()
        {
            InitializeComponent();
        }

        public ucConfigPageRows(ucPage newPage, SKCanvasView newPicBox) : base(newPage, newPicBox)
        {
            InitializeComponent();
            myIsInit = false;
            myNumElemList = new List<Picker>();
            myNumSizeList = new List<Picker>();
            myNumVarSList = new List<List<Picker>>();
            myStackLayouts = new List<StackLayout>();
            // Row 1 comes from the XAML, and this loop gives its pickers the same 1 to 10 choices
            // that NewRow gives later rows.
            for (int i = 0; i < 10; i++)
            {
                numElem1.Items.Add((i + 1).ToString());
                numSize1.Items.Add((i + 1).ToString());
            }
            myNumElemList.Add(numElem1);
            myNumSizeList.Add(numSize1);
            myNumVarSList.Add(new List<Picker>());
            myStackLayouts.Add(Stack1);
            numElem1.SelectedItem = "1";
            numSize1.SelectedItem = "1";
            // Row 0 reuses the XAML pickers, so only its values are loaded here; later rows are
            // created by NewRow below.
            if (Page.PageStruct.Count > 0)
            {
                numSize1.SelectedItem = Page.PageStruct[0].Size.ToString();
                if (Page.PageStruct[0].Vars.Count > 0)
                {
                    numElem1.SelectedItem = Page.PageStruct[0].Vars.Count.ToString();
                    if (Page.PageStruct[0].Vars.Count > 0)
                    {
                        for (int j = 0; j < Page.PageStruct[0].Vars.Count; j++)
                        {
                            NewVarSize(0, j, Page.PageStruct[0].Vars[j].VarSize);
                        }
                    }
                }
            }

            if (Page.PageStruct.Count > 1)
            {
                for (int i = 1; i < Page.PageStruct.Count; i++)
                {
                    // NewRow sets its pickers to "1", which fires the change handler, but myIsInit
                    // is still false so nothing is reconciled yet.
                    NewRow(i);
                    myNumSizeList[i].SelectedItem = Page.PageStruct[i].Size.ToString();
                    if (Page.PageStruct[i].Vars.Count > 0)
                    {
                        myNumElemList[i].SelectedItem = Page.PageStruct[i].Vars.Count.ToString();
                        if (Page.PageStruct[i].Vars.Count > 0)
                        {
                            for (int j = 0; j < Page.PageStruct[i].Vars.Count; j++)
                            {
                                NewVarSize(i, j, Page.PageStruct[i].Vars[j].VarSize);
                            }
                        }
                    }
                }
            }
            // Set only after all rows and width pickers match PageStruct, so later picker changes
            // are reconciled by the event handler. A row with no vars gets its width picker now.
            myIsInit = true;
            ucConfigPageColumns_ValueChanged(null, null);
            numElem1.WidthRequest = myPickerWidth;
            numSize1.WidthRequest = myPickerWidth;
            numElem1.Title = "N.Elements Row 1";
            numSize1.Title = "Height Row 1";
            numElem1.BackgroundColor = Color.LightYellow;
            numSize1.BackgroundColor = Color.LightBlue;

            PictureBox.InvalidateSurface();
        }

        /// <summary>
        /// Syncs Page with the pickers: PageStruct and the XML children of PageXml grow or shrink
        /// together to the row count, then each row's height, element count and element widths are
        /// copied in.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();
            while (Page.PageStruct.Count < myNumElemList.Count)
            {
                // A new row gets an element named Struct plus its index, e.g. Struct2 when two
                // rows already exist.
                XmlElement xe = Page.PageXml.OwnerDocument.CreateElement("Struct" + Page.PageStruct.Count);
                VarStruct vs = new VarStruct(xe, Page);
                Page.PageXml.AppendChild(xe);
                Page.PageStruct.Add(vs);
            }
            while (Page.PageStruct.Count > myNumElemList.Count)
            {
                // Drops the last XML child along with the last struct entry, so trimming always
                // works from the end.
                Page.PageXml.RemoveChild(Page.PageXml.LastChild);
                Page.PageStruct.RemoveAt(Page.PageStruct.Count - 1);
            }
            for (int i = 0; i < Page.PageStruct.Count; i++)
            {
                Page.PageStruct[i].Size = Convert.ToInt32(myNumSizeList[i].SelectedItem);
                // The width loop below indexes myNumVarSList[i] up to Vars.Count, so it relies on
                // the handler having kept the width pickers at the picked element count.
                Page.PageStruct[i].CheckStruct(Convert.ToInt32(myNumElemList[i].SelectedItem));
                for (int j = 0; j < Page.PageStruct[i].Vars.Count; j++)
                {
                    Page.PageStruct[i].Vars[j].VarSize = Convert.ToInt32(myNumVarSList[i][j].SelectedItem);
                }
            }
        }

        /// <summary>
        /// Draws rows as horizontal bands whose heights follow their height pickers, and splits
        /// each band with vertical lines that follow its element widths.
        /// </summary>
        public override void PaintPreview(SKCanvas canvas)
        {
            base.PaintPreview(canvas);

            SKRect myBounds;
            canvas.GetLocalClipBounds(out myBounds);
            float myWidth = myBounds.Width;
            float myHeight = myBounds.Height;
            int iTot = 0;
            int iX = 1;
            float xStep = 0;
            float oldHeight = 0;

            canvas.Clear(Color.White.ToSKColor());
            SKPaint pLine = new SKPaint { Style = SKPaintStyle.Stroke, Color = Color.Black.ToSKColor(), StrokeWidth = 2 };
            canvas.DrawRect(1, 1, myWidth - 4, myHeight - 4, pLine);


            for (int i = 0; i < myNumElemList.Count; i++)
            {
                iTot += Convert.ToInt16(myNumSizeList[i].SelectedItem);
            }
            // Height of one height unit: rows of height 2 and 1 in a 300-pixel clip give 100, so
            // the bands span 0 to 200 and 200 to 300.
            myHeight /= iTot;

            for (int i = 0; i < myNumElemList.Count; i++)
            {
                myWidth = myBounds.Width;
                iX = Convert.ToInt16(myNumSizeList[i].SelectedItem);
                iTot = 0;
                xStep = 0;
                // The first band starts at the top border, so a separator is drawn only above
                // later rows.
                if (i > 0)
                {
                    canvas.DrawLine(0, oldHeight, myWidth, oldHeight, pLine);
                }
                for (int j = 0; j < myNumVarSList[i].Count; j++)
                {
                    iTot += Convert.ToInt16(myNumVarSList[i][j].SelectedItem);
                }
                // A row with no width pickers keeps the full width and draws no vertical lines.
                if (iTot > 0)
                {
                    myWidth /= iTot;
                }

                // Each line sits after the sum of the preceding widths: widths 1, 2, 1 across 400
                // pixels give a 100-pixel unit and lines at x=100 and x=300.
                for (int j = 1; j < myNumVarSList[i].Count; j++)
                {
                    xStep += myWidth * Convert.ToInt16(myNumVarSList[i][j - 1].SelectedItem);
                    canvas.DrawLine(xStep, oldHeight, xStep, oldHeight + (myHeight * iX), pLine);
                }
                oldHeight += myHeight * iX;
            }
            pLine.Dispose();
        }

        /// <summary>
        /// Creates the pickers and horizontal stack for row i, which is 0-based and used only in
        /// the titles. It appends them to the parallel lists and to ConfigPageCols, and the new row
        /// starts with no width pickers.
        /// </summary>
        private void NewRow(int i)
        {
            Picker nNumElem = new Picker();
            Picker nNumSize = new Picker();
            nNumElem.WidthRequest = myPickerWidth;
            nNumSize.WidthRequest = myPickerWidth;
            nNumElem.Title = "N.Elements Row " + (i + 1);
            nNumSize.Title = "Height Row " + (i + 1);
            nNumElem.BackgroundColor = Color.LightYellow;
            nNumSize.BackgroundColor = Color.LightBlue;
            StackLayout nStack = new StackLayout();

            nStack.Orientation = StackOrientation.Horizontal;
            for (int j = 0; j < 10; j++)
            {
                nNumElem.Items.Add((j + 1).ToString());
                nNumSize.Items.Add((j + 1).ToString());
            }
            nNumElem.SelectedIndexChanged += ucConfigPageColumns_ValueChanged;
            nNumSize.SelectedIndexChanged += ucConfigPageColumns_ValueChanged;
            nStack.Children.Add(nNumElem);
            nStack.Children.Add(nNumSize);
            ConfigPageCols.Children.Add(nStack);
            myNumElemList.Add(nNumElem);
            myNumSizeList.Add(nNumSize);
            myNumVarSList.Add(new List<Picker>());
            myStackLayouts.Add(nStack);
            // Setting these after subscribing fires the handler, which adds the row's single width
            // picker once the control is initialised.
            nNumElem.SelectedItem = "1";
            nNumSize.SelectedItem = "1";
        }

        /// <summary>
        /// Removes the last row from all four lists and from the view; the first row is never
        /// removed.
        /// </summary>
        private void DelRow()
        {
            if (myNumElemList.Count > 1)
            {
                Picker nNumElem = myNumElemList[myNumElemList.Count - 1];
                Picker nNumSize = myNumSizeList[myNumSizeList.Count - 1];
                Picker nNumVarS = null;
                List<Picker> nNumVarSList = myNumVarSList[myNumVarSList.Count - 1];
                StackLayout nStack = myStackLayouts[myStackLayouts.Count - 1];
                for (int j = nNumVarSList.Count; j > 0; j--)
                {
                    nNumVarS = nNumVarSList[j - 1];
                    nNumVarSList.Remove(nNumVarS);
                }
                myNumElemList.Remove(nNumElem);
                myNumSizeList.Remove(nNumSize);
                myNumVarSList.Remove(nNumVarSList);
                myStackLayouts.Remove(nStack);
                // Taking the stack out of ConfigPageCols also takes the row's width pickers off
                // screen, since they are its children.
                ConfigPageCols.Children.Remove(nStack);
            }
        }

        /// <summary>
        /// Appends a width picker for element j of row i, preselected to iVarS.
        /// </summary>
        private void NewVarSize(int i, int j, int iVarS)
        {
            Picker nNumVarS = new Picker();
            nNumVarS.WidthRequest = myPickerWidth;
            nNumVarS.Title = "Width Elem " + (j + 1);
            nNumVarS.BackgroundColor = Color.LightGreen;
            for (int k = 0; k < 10; k++)
            {
                nNumVarS.Items.Add((k + 1).ToString());
            }
            // The value is selected before the handler is attached, so this first selection
            // doesn't trigger a reconcile.
            nNumVarS.SelectedItem = iVarS.ToString();
            nNumVarS.SelectedIndexChanged += ucConfigPageColumns_ValueChanged;
            myStackLayouts[i].Children.Add(nNumVarS);
            myNumVarSList[i].Add(nNumVarS);
        }

        /// <summary>
        /// Once initialised, makes each row's width-picker count equal its element picker: going
        /// from 3 to 5 elements adds two pickers set to 1, and going from 5 to 2 removes the last
        /// three. It then redraws the preview.
        /// </summary>
        private void ucConfigPageColumns_ValueChanged(object sender, System.EventArgs e)
        {
            if (myIsInit)
            {
                Picker nNumVarS = null;
                for (int i = 0; i < myNumVarSList.Count; i++)
                {
                    while (myNumVarSList[i].Count < Convert.ToInt32(myNumElemList[i].SelectedItem))
                    {
                        NewVarSize(i, myNumVarSList[i].Count, 1);
                    }
                    while (myNumVarSList[i].Count > Convert.ToInt32(myNumElemList[i].SelectedItem))
                    {
                        nNumVarS = myNumVarSList[i][myNumVarSList[i].Count - 1];
                        myStackLayouts[i].Children.Remove(nNumVarS);
                        myNumVarSList[i].Remove(nNumVarS);
                    }
                }
                PictureBox.InvalidateSurface();
            }
        }

        void btPlus_Click(object sender, System.EventArgs e)
        {
            // The current row count is the 0-based index of the new row.
            NewRow(myNumElemList.Count);
            PictureBox.InvalidateSurface();
        }

        void btMinus_Click(object sender, System.EventArgs e)
        {
            DelRow();
            PictureBox.InvalidateSurface();
        }
    }
}
