/*
 * Edits the value type and save flag of a ucVarSet with a picker and a switch. LoadAttributes
 * copies both into the controls, and SaveAttributes, run by the OK handler or by a caller, copies
 * them back.
 */
using System;
using CylaZo.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucAttrSet : ucAttributesVar
    {
        private ucVarSet myVar;

        public ucAttrSet()
        {
            InitializeComponent();
        }

        public ucAttrSet(ucVar newVar)
        {
            // The cast fails unless newVar is a ucVarSet. LoadAttributes must run after
            // InitializeComponent because it fills those controls.
            myVar = (ucVarSet)newVar;
            InitializeComponent();
            LoadAttributes();
        }

        private void LoadAttributes()
        {
            cmbType.Items.Add(ValueType.REAL.ToString());
            cmbType.Items.Add(ValueType.INTEGER.ToString());
            cmbType.Items.Add(ValueType.UNSIGNED_INT.ToString());
            cmbType.Items.Add(ValueType.TEXT.ToString());
            cmbType.SelectedItem = myVar.VarValueType.ToString();
            chkSave.IsToggled = myVar.IsSave;
        }

        public override void SaveAttributes()
        {
            // An unselected picker gives REAL. Otherwise the index is cast straight to ValueType,
            // so the item order in LoadAttributes must follow the enum's numbering.
            if (cmbType.SelectedIndex < 0)
                myVar.VarValueType = ValueType.REAL;
            else
                myVar.VarValueType = (ValueType)cmbType.SelectedIndex;
            myVar.IsSave = chkSave.IsToggled;
        }

        private void miOK_Click(object sender, EventArgs e)
        {
            SaveAttributes();
        }
    }
}
