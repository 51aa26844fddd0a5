/*
 * Lays out the page's structs as side-by-side columns on the AbsoluteLayout using proportional
 * bounds. Column widths follow each struct's Size as a share of the total, and within a column the
 * vars stack top to bottom with heights following VarSize as a share of that column's total.
 */
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CylaZo;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucPageColumns : ucPage
    {
        public ucPageColumns()
        {
            InitializeComponent();
        }

        public ucPageColumns(XmlNode newXmlNode, MainPage newFM)
            : base(newXmlNode, newFM)
        {
            InitializeComponent();
            // The base constructor loads the structs but does not lay them out, so bounds are set
            // here.
            OnResize();
        }

        public override void OnResize()
        {
            double sw = 1;
            double sh = 1;
            double tSize = 0;
            double tW = 0;
            double tH = 0;

            for (int iStruct = 0; iStruct < PageStruct.Count; iStruct++)
            {
                tSize += PageStruct[iStruct].Size;
            }
            // Sizes 1 and 3 give sw 0.25, so the columns are 0.25 and 0.75 wide; the totals must
            // be positive for the bounds to be finite.
            sw = 1.0 / tSize;

            for (int iStruct = 0; iStruct < PageStruct.Count; iStruct++)
            {
                tSize = 0;
                // Each column starts again at the top, while tW carries on from the columns to its
                // left.
                tH = 0;
                for (int iVar = 0; iVar < PageStruct[iStruct].Vars.Count; iVar++)
                {
                    tSize += PageStruct[iStruct].Vars[iVar].VarSize;
                }

                sh = 1.0 / tSize;

                for (int iVar = 0; iVar < PageStruct[iStruct].Vars.Count; iVar++)
                {
                    // With All flags the rectangle is read as fractions of the layout, so values
                    // from 0 to 1 span it.
                    AbsoluteLayout.SetLayoutFlags(PageStruct[iStruct].Vars[iVar], AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(PageStruct[iStruct].Vars[iVar], new Rectangle(tW, tH, sw * PageStruct[iStruct].Size, sh * PageStruct[iStruct].Vars[iVar].VarSize));
                    tH += sh * PageStruct[iStruct].Vars[iVar].VarSize;
                }

                tW += sw * PageStruct[iStruct].Size;
            }
        }
    }
}
