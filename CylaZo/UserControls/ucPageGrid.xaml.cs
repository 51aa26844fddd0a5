/*
 * Lays out the page's structs as equal-height rows on the AbsoluteLayout, each row split into
 * equal-width cells, one per var; Size and VarSize play no part.
 */
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CylaZo;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucPageGrid : ucPage
    {
        public ucPageGrid()
        {
            InitializeComponent();
        }

        public ucPageGrid(XmlNode newXmlNode, MainPage newFM)
            : base(newXmlNode, newFM)
        {
            InitializeComponent();
            // Bounds are set once the base constructor has built the structs.
            OnResize();
        }

        public override void OnResize()
        {
            // Two structs give sh 0.5; a row with three vars gets sw 1/3, placing its third var at
            // x 2/3.
            double sh = 1.0 / PageStruct.Count;
            double sw = 1;

            for (int iStruct = 0; iStruct < PageStruct.Count; iStruct++)
            {
                sw = 1.0 / PageStruct[iStruct].Vars.Count;

                for (int iVar = 0; iVar < PageStruct[iStruct].Vars.Count; iVar++)
                {
                    AbsoluteLayout.SetLayoutFlags(PageStruct[iStruct].Vars[iVar], AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(PageStruct[iStruct].Vars[iVar], new Rectangle(iVar * sw, iStruct * sh, sw, sh));
                }
            }
        }
    }
}
