/*
 * Lets the user choose a row count and a column count, each from 1 to 10, for a grid-style page,
 * and draws a grid preview of that choice on a SkiaSharp canvas. The constructor loads the current
 * choice from the page's structure. Picker changes redraw the preview. ApplyChanges reshapes the
 * page's XML children and struct list to the chosen size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Xml;
using SkiaSharp.Views.Forms;
using SkiaSharp;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucConfigPageGrid : ucConfigPage
    {
        public ucConfigPageGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows start as the number of structs and columns as the Vars count of the first struct.
        /// For example, 3 structs holding 4 vars each select "3" and "4".
        /// </summary>
        public ucConfigPageGrid(ucPage newPage, SKCanvasView newPicBox) : base(newPage, newPicBox)
        {
            InitializeComponent();
            for (int i = 0; i < 10; i++)
            {
                numRow.Items.Add((i+1).ToString());
                numColumn.Items.Add((i+1).ToString());
            }
            numRow.SelectedItem = "1";
            numColumn.SelectedItem = "1";
            if (Page.PageStruct.Count > 0)
            {
                numRow.SelectedItem = Page.PageStruct.Count.ToString();
                if (Page.PageStruct[0].Vars.Count > 0)
                    numColumn.SelectedItem = Page.PageStruct[0].Vars.Count.ToString();
            }
            PictureBox.InvalidateSurface();
        }

        public override void ApplyChanges()
        {
            base.ApplyChanges();
            // Each row is a VarStruct backed by its own child element. Rows are grown or trimmed
            // only at the end, so the XML children and the struct list change together. For
            // example, going from 2 rows to 4 creates Struct2 and Struct3.
            while (Page.PageStruct.Count < Convert.ToInt16(numRow.SelectedItem))
            {
                XmlElement tempXmlElement = Page.PageXml.OwnerDocument.CreateElement("Struct" + Page.PageStruct.Count);
                VarStruct tempStruct = new VarStruct(tempXmlElement, Page);
                Page.PageXml.AppendChild(tempXmlElement);
                Page.PageStruct.Add(tempStruct);
            }
            while (Page.PageStruct.Count > Convert.ToInt16(numRow.SelectedItem))
            {
                Page.PageXml.RemoveChild(Page.PageXml.LastChild);
                Page.PageStruct.RemoveAt(Page.PageStruct.Count - 1);
            }
            // Every row is set to size 1, then CheckStruct is given the chosen column count.
            for (int i = 0; i < Page.PageStruct.Count; i++)
            {
                Page.PageStruct[i].Size = 1;
                Page.PageStruct[i].CheckStruct(Convert.ToInt16(numColumn.SelectedItem));
            }
        }
        public override void PaintPreview(SKCanvas canvas)
        {
            base.PaintPreview(canvas);
            SKRect rect = new SKRect();
            canvas.GetLocalClipBounds(out rect);
            float width, height;
            width = rect.Width;
            height = rect.Height;

            canvas.Clear(Color.White.ToSKColor());

            SKPaint p = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.Black.ToSKColor(),
                StrokeWidth = 2
            };

            canvas.DrawRect(1, 1, width - 4, height - 4, p);
            int rows = Convert.ToInt16(numRow.SelectedItem);
            if(rows >1)
            {
                // For example, a height of 300 with 3 rows gives lines at 100 and 200.
                height = height / rows;
                for (int i = 1; i < rows; i++)
                    canvas.DrawLine(0, height * i, width, height * i, p);
            }
            rows = Convert.ToInt16(numColumn.SelectedItem);
            if(rows >1)
            {
                width = width / rows;
                // Height is reset here because the row step above divided it, and the column lines
                // must span the full canvas.
                height = rect.Height;
                for (int i = 1; i < rows; i++)
                    canvas.DrawLine(width * i, 0, width * i, height, p);
            }
            p.Dispose();
        }
        private void ucConfigPageGrid_ValueChanged(object sender, EventArgs e)
        {
            PictureBox.InvalidateSurface();
        }
    }
}
