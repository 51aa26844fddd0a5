/*
 * Lays out the page's structs as stacked rows on the AbsoluteLayout, the mirror of the column
 * layout. Row heights follow each struct's Size as a share of the total, and within a row the vars
 * run left to right with widths following VarSize as a share of that row's total.
 */
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CylaZo;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucPageRows : ucPage
    {
        public ucPageRows()
        {
            InitializeComponent();
        }

        public ucPageRows(XmlNode newXmlNode, MainPage newFM)
            : base(newXmlNode, newFM)
        {
            InitializeComponent();
            // Layout runs here because the base constructor only loads the structs.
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
            // Sizes 2 and 2 give sh 0.25, so each row is 0.5 high; the totals must be positive for
            // the bounds to be finite.
            sh = 1.0 / tSize;

            for (int iStruct = 0; iStruct < PageStruct.Count; iStruct++)
            {
                tSize = 0;
                // Each row starts again at the left edge, while tH carries on from the rows above.
                tW = 0;
                for (int iVar = 0; iVar < PageStruct[iStruct].Vars.Count; iVar++)
                {
                    tSize += PageStruct[iStruct].Vars[iVar].VarSize;
                }

                // Var sizes 1 and 2 give sw 1/3, so the widths are 1/3 and 2/3.
                sw = 1.0 / tSize;

                for (int iVar = 0; iVar < PageStruct[iStruct].Vars.Count; iVar++)
                {
                    AbsoluteLayout.SetLayoutFlags(PageStruct[iStruct].Vars[iVar], AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(PageStruct[iStruct].Vars[iVar], new Rectangle(tW, tH, sw * PageStruct[iStruct].Vars[iVar].VarSize, sh * PageStruct[iStruct].Size));
                    tW += sw * PageStruct[iStruct].Vars[iVar].VarSize;
                }

                tH += sh * PageStruct[iStruct].Size;
            }
        }
    }
}
