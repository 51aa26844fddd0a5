/*
 * Lets the user lay out a page as columns, each with a width and a number of stacked elements that
 * each have a height, all picked from 1 to 10, and draws a scaled preview of that grid. Four
 * parallel lists hold one entry per column, indexed alike: the element-count picker, the width
 * picker, the element-height pickers and the row that holds them. The constructor loads these from
 * Page.PageStruct and the plus and minus buttons add or drop the last column. ValueChanged keeps
 * each column's height pickers matched to its element count, and ApplyChanges writes the pickers
 * back into PageStruct and PageXml.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucConfigPageColumns : ucConfigPage
    {
        /// <summary>
        /// Parallel per-column lists: index i in each refers to the same column, and column 0 is
        /// the numElem1, numSize1 and Stack1 set from the markup.
        /// </summary>
        List<Picker> myNumElemList;
        List<Picker> myNumSizeList;
        List<List<Picker>> myNumVarSList;
        List<StackLayout> myStackLayouts;
        float myPickerWidth = 25.0f;
        bool myIsInit;
        /// <summary>
        /// Skips the list setup, so the column methods below need the other constructor.
        /// </summary>
        public ucConfigPageColumns()
        {
            InitializeComponent();
        }
        public ucConfigPageColumns(ucPage newPage, SKCanvasView newPicBox): base(newPage, newPicBox)
        {
            InitializeComponent();
            myIsInit = false;
            myNumElemList = new List<Picker>();
            myNumSizeList = new List<Picker>();
            myNumVarSList = new List<List<Picker>>();
            myStackLayouts = new List<StackLayout>();
            // Items are the strings "1" to "10", so SelectedItem is always set and read as one of
            // these strings.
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
            // Column 0 reuses the markup pickers, while later columns are built by NewColumn
            // below.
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
                            // Height pickers are created directly here, with myIsInit still false,
                            // so that ValueChanged does not also add default ones while the counts
                            // are set.
                            NewVarSize(0, j, Page.PageStruct[0].Vars[j].VarSize);
                        }
                    }
                }
            }
            if (Page.PageStruct.Count > 1)
            {
                for (int i = 1; i < Page.PageStruct.Count; i++)
                {
                    // At this point the lists hold exactly i columns, so NewColumn appends the new
                    // one at index i.
                    NewColumn(i);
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
            // From here on, changing an element count adds or removes that column's height
            // pickers. A column with no vars gets its height picker now.
            myIsInit = true;
            ucConfigPageColumns_ValueChanged(null, null);
            numElem1.WidthRequest = myPickerWidth;
            numSize1.WidthRequest = myPickerWidth;
            numElem1.Title = "N.Elements Col " + 1;
            numSize1.Title = "Width Col " + 1;
            numElem1.BackgroundColor = Color.LightYellow;
            numSize1.BackgroundColor = Color.LightBlue;
            PictureBox.InvalidateSurface();
        }
     
        public override void ApplyChanges()
        {
            base.ApplyChanges();
            // New columns get an XML element named "Struct" plus its index, appended to PageXml
            // and paired with a VarStruct added at the same position.
            while (Page.PageStruct.Count < myNumElemList.Count)
            {
                System.Xml.XmlElement newElem = Page.PageXml.OwnerDocument.CreateElement("Struct" + Page.PageStruct.Count);
                VarStruct newVStruct = new VarStruct(newElem, Page);
                Page.PageXml.AppendChild(newElem);
                Page.PageStruct.Add(newVStruct);
            }
            // Surplus columns are dropped from the end, removing PageXml's last child together
            // with the last struct.
            while (Page.PageStruct.Count > myNumElemList.Count)
            {
                Page.PageXml.RemoveChild(Page.PageXml.LastChild);
                Page.PageStruct.RemoveAt(Page.PageStruct.Count-1);
            }
            for (int  i = 0; i < Page.PageStruct.Count; i++)
            {
                Page.PageStruct[i].Size = System.Convert.ToInt32(myNumSizeList[i].SelectedItem);
                // The height loop that follows indexes myNumVarSList[i] by Vars.Count, so it
                // expects at least that many height pickers for the column.
                Page.PageStruct[i].CheckStruct(System.Convert.ToInt32(myNumElemList[i].SelectedItem));
                    for (int j =0; j< Page.PageStruct[i].Vars.Count;j++)
                        {
                           Page.PageStruct[i].Vars[j].VarSize= System.Convert.ToInt32(myNumVarSList[i][j].SelectedItem);
                        }
            }
        }
        public override void PaintPreview(SKCanvas canvas)
        {
            base.PaintPreview(canvas);
            SKRect rectLocal=new SKRect();
            canvas.GetLocalClipBounds(out rectLocal);
            float w = rectLocal.Width;
            float h = rectLocal.Height;
            // cS is reused: first as the total of all column widths, then per column as the total
            // of its element heights.
            int cS = 0;
            int vS = 1;
            float offW = 0;
            float offH = 0;
            canvas.Clear(Color.White.ToSKColor());
            SKPaint paintRect = new SKPaint() { Style = SKPaintStyle.Stroke, Color = Color.Black.ToSKColor(),StrokeWidth=2 } ;
            canvas.DrawRect(1,1,w-4,h-4,paintRect);
            for (int i = 0; i < myNumElemList.Count; i++)
            {
                cS = cS + System.Convert.ToInt16(myNumSizeList[i].SelectedItem);
            }
            // w becomes the pixel width of one width unit. For example, widths 2 and 1 on a
            // 300-pixel canvas give cS = 3 and w = 100, so column 0 spans 0 to 200 and column 1
            // starts at 200.
            w = w / cS;
            for (int i = 0; i < myNumElemList.Count; i++)
            {
                h = rectLocal.Height;
                vS = System.Convert.ToInt16(myNumSizeList[i].SelectedItem);
                cS = 0;
                offH = 0;
                if (i > 0)
                {
                    // A vertical separator is drawn at the left edge of every column except the
                    // first.
                    canvas.DrawLine(offW, 0, offW, h, paintRect);
                }
                for (int j = 0; j < myNumVarSList[i].Count; j++)
                {
                    cS=cS + System.Convert.ToInt16(myNumVarSList[i][j].SelectedItem);
                }
                if (cS > 0)
                {
                    // h becomes the pixel height of one height unit; with no height pickers cS
                    // stays 0, so the division is skipped.
                    h = h / cS;
                }
                // Lines are drawn only between elements, each below the previous element. For
                // example, heights 1 and 3 on a 400-pixel column give h = 100 and a single line at
                // 100.
                for (int j = 1; j < myNumVarSList[i].Count; j++)
                {
                    offH = offH + h * System.Convert.ToInt16(myNumVarSList[i][j-1].SelectedItem);
                    canvas.DrawLine(offW, offH, offW + w * vS, offH, paintRect);
                }
                offW = offW + w * vS;
            }
            paintRect.Dispose();
        }
        void NewColumn( int i)
        {
            Picker newNumElem = new Picker();
            Picker newNumSize = new Picker();
            newNumElem.WidthRequest = myPickerWidth;
            newNumSize.WidthRequest = myPickerWidth;
            newNumElem.Title = "N.Elements Col "+(i+1);
            newNumSize.Title = "Width Col " + (i + 1);
            newNumElem.BackgroundColor = Color.LightYellow;
            newNumSize.BackgroundColor = Color.LightBlue;
            StackLayout newStack = new StackLayout();
            newStack.Orientation = StackOrientation.Horizontal;
            for (int j = 0; j < 10; j++)
            {
                newNumElem.Items.Add((j + 1).ToString());
                newNumSize.Items.Add((j + 1).ToString());
            }
            // The lists are filled before the selections below are set, because once myIsInit is
            // true, setting them raises ValueChanged, which indexes all four lists by column.
            newNumElem.SelectedIndexChanged += ucConfigPageColumns_ValueChanged;
            newNumSize.SelectedIndexChanged += ucConfigPageColumns_ValueChanged;
            newStack.Children.Add(newNumElem);
            newStack.Children.Add(newNumSize);
            ConfigPageCols.Children.Add(newStack);
            myNumElemList.Add(newNumElem);
            myNumSizeList.Add(newNumSize);
            myNumVarSList.Add(new List<Picker>());
            myStackLayouts.Add(newStack);
            newNumElem.SelectedItem = "1";
            newNumSize.SelectedItem = "1";
        }
        /// <summary>
        /// Column 0 is never removed. Only the last column goes, together with its height pickers
        /// and its row.
        /// </summary>
        void DelColumn()
        {
            if (myNumElemList.Count>1)
            {
                Picker nNumElem = myNumElemList[myNumElemList.Count-1];
                Picker nNumSize  = myNumSizeList[myNumSizeList.Count - 1];
                Picker nNumVarS = null;
                List<Picker> newNumVarS = myNumVarSList[myNumVarSList.Count-1];
                StackLayout nStack = myStackLayouts[myStackLayouts.Count-1];
                for (int i=newNumVarS.Count;i>0;i--)
                {
                    nNumVarS = newNumVarS[i-1];
                    newNumVarS.Remove(nNumVarS);
                }
                myNumElemList.Remove(nNumElem);
                myNumSizeList.Remove(nNumSize);
                myNumVarSList.Remove(newNumVarS);
                myStackLayouts.Remove(nStack);
                ConfigPageCols.Children.Remove(nStack);
            }
        }
        /// <summary>
        /// Adds the height picker for element j of column i, preselected to s, at the end of that
        /// column's row.
        /// </summary>
        void NewVarSize(int i, int j,int s)
        {
            Picker newNumVarS = new Picker();
            newNumVarS.WidthRequest = myPickerWidth;
            newNumVarS.Title = "Height Elem "+(j+1);
            newNumVarS.BackgroundColor = Color.LightGreen;
            for (int k = 0; k < 10; k++)
            {
                newNumVarS.Items.Add((k + 1).ToString());
            }
            newNumVarS.SelectedItem = s.ToString();
            // The handler is attached after the initial selection, so setting s does not itself
            // raise ValueChanged.
            newNumVarS.SelectedIndexChanged+=ucConfigPageColumns_ValueChanged;
            myStackLayouts[i].Children.Add(newNumVarS);
            myNumVarSList[i].Add(newNumVarS);
        }
        /// <summary>
        /// Before myIsInit is set this does nothing. After that it adds height pickers preselected
        /// to 1, or removes them from the end, until each column has as many as its element count,
        /// and then redraws the preview.
        /// </summary>
        void ucConfigPageColumns_ValueChanged(System.Object sender, System.EventArgs e)
        {
            if (myIsInit)
            {
                Picker newNumVarS = null; 
                for (int i = 0; i < myNumVarSList.Count; i++)
                {
                    while (myNumVarSList[i].Count < System.Convert.ToInt32(myNumElemList[i].SelectedItem))
                    {
                        NewVarSize(i, myNumVarSList[i].Count, 1);
                    }
                    while (myNumVarSList[i].Count > System.Convert.ToInt32(myNumElemList[i].SelectedItem))
                    {
                        newNumVarS = myNumVarSList[i][myNumVarSList[i].Count - 1];
                        myStackLayouts[i].Children.Remove(newNumVarS);
                        myNumVarSList[i].Remove( newNumVarS);
                    }
                }
                PictureBox.InvalidateSurface();
            }
        }
        void btPlus_Click(System.Object sender, System.EventArgs e)
        {
            // The current column count is the index of the new column, which also numbers its
            // picker titles.
            NewColumn(myNumElemList.Count);
            PictureBox.InvalidateSurface();
        }
        void btMinus_Click(System.Object sender, System.EventArgs e)
        {
            DelColumn();
            PictureBox.InvalidateSurface();
        }
    }
}
