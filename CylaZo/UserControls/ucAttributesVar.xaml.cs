/*
 * Base grid for variable attribute editors; SaveAttributes does nothing here and is overridden by
 * editors such as ucAttrSelect.
 */
using System.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucAttributesVar : Grid
    {
        public ucAttributesVar()
        {
            InitializeComponent();
        }

        public ucAttributesVar(ucVar newVar)
        {
            InitializeComponent();

        }

        public virtual void SaveAttributes()
        {
            
        }

    }
}
