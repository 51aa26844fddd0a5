/*
 * Edits the settings of an artificial-horizon variable (ucVarArtificialHorizon): frame shape, roll
 * and pitch variable names, sign reversal and an optional target-roll variable. LoadAttributes
 * fills the controls from the variable, and most control events write their change straight back
 * to it, refreshing or redrawing it so the preview follows each edit. SaveAttributes writes every
 * control's value back at once, as the OK menu item does.
 */
using CylaZo.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucAttrArtificialHorizon : ucAttributesVar
    {
        /// <summary>
        /// The variable being edited. It is only set by the constructor that takes a ucVar, which
        /// casts it to ucVarArtificialHorizon.
        /// </summary>
        private ucVarArtificialHorizon myVar;
        private object myBtnSender;

        public ucAttrArtificialHorizon()
        {
            InitializeComponent();
        }

        public ucAttrArtificialHorizon(ucVar newVar)
        {
            // The cast requires newVar to be a ucVarArtificialHorizon; any other ucVar throws
            // InvalidCastException here.
            myVar = (ucVarArtificialHorizon)newVar;
            InitializeComponent();
            // LoadAttributes reads the controls created by InitializeComponent, so it must run
            // after that call.
            LoadAttributes();
        }

        private void LoadAttributes()
        {
            // Items are added in the order NONE, RECTANGLE, SQUARE, CIRCLE. SaveAttributes and
            // cmbType_IndexChanged cast the selected position directly to FrameShape, so this
            // order must match the enum's underlying values.
            cmbType.Items.Add(FrameShape.NONE.ToString());
            cmbType.Items.Add(FrameShape.RECTANGLE.ToString());
            cmbType.Items.Add(FrameShape.SQUARE.ToString());
            cmbType.Items.Add(FrameShape.CIRCLE.ToString());
            cmbType.SelectedItem = myVar.FrameShape.ToString();
            txtRollName.Text = myVar.VarRollName;
            txtPitchName.Text = myVar.VarPitchName;
            // Any negative sign counts as reversed. Zero or positive leaves the switch off.
            if (myVar.RollSign < 0)
            {
                chkReverseRollSign.IsToggled = true;
            }

            if (myVar.PitchSign < 0)
            {
                chkReversePitchSign.IsToggled = true;
            }

            // The target-roll chooser button stays disabled unless target roll is in use.
            // chkUseTgtRoll_Toggled keeps the button and the switch in step afterwards.
            btTgtRollVar.IsEnabled = false;
            if (myVar.UseTgtRoll)
            {
                btTgtRollVar.IsEnabled = true;
                txtTgtRollName.Text = myVar.VarTgtRollName;
                chkUseTgtRoll.IsToggled = true;
            }
        }

        public override void SaveAttributes()
        {
            // With nothing selected, the frame falls back to RECTANGLE rather than casting -1.
            if (cmbType.SelectedIndex < 0)
            {
                myVar.FrameShape = FrameShape.RECTANGLE;
            }
            else
            {
                myVar.FrameShape = (FrameShape)cmbType.SelectedIndex;
            }

            myVar.VarRollName = txtRollName.Text;
            myVar.VarPitchName = txtPitchName.Text;
            // Signs are reset to 1 first, so after a save they are always exactly 1 or -1.
            myVar.RollSign = 1;
            if (chkReverseRollSign.IsToggled)
            {
                myVar.RollSign = -1;
            }

            myVar.PitchSign = 1;
            if (chkReversePitchSign.IsToggled)
            {
                myVar.PitchSign = -1;
            }

            // When target roll is off, VarTgtRollName keeps its old value; only the flag is
            // cleared.
            myVar.UseTgtRoll = false;
            if (chkUseTgtRoll.IsToggled)
            {
                myVar.UseTgtRoll = true;
                myVar.VarTgtRollName = txtTgtRollName.Text;
            }
        }

        private void miOK_Click(object sender, System.EventArgs e)
        {
            SaveAttributes();
        }

        private async void btRollVar_Click(object sender, System.EventArgs e)
        {
            myBtnSender = sender;
            // The modal chooser is given the roll entry and the variable's name list.
            FormChooseVar f = new FormChooseVar(txtRollName, myVar.VarNameList);
            await Navigation.PushModalAsync(new NavigationPage(f));
        }

        private void txtRollName_TextChanged(object sender, TextChangedEventArgs e)
        {
            myVar.VarRollName = txtRollName.Text;
            // Each keystroke applies the new name at once, then refreshes names and values from
            // the variable's DataSource and rebuilds its graphics.
            myVar.UpdateNames(myVar.DataSource);
            myVar.UpdateValues(myVar.DataSource);
            myVar.InitGraphics();
        }

        private void txtPitchName_TextChanged(object sender, TextChangedEventArgs e)
        {
            myVar.VarPitchName = txtPitchName.Text;
            myVar.UpdateNames(myVar.DataSource);
            myVar.UpdateValues(myVar.DataSource);
            myVar.InitGraphics();
        }

        private async void btPitchVar_Click(object sender, System.EventArgs e)
        {
            myBtnSender = sender;
            FormChooseVar f = new FormChooseVar(txtPitchName, myVar.VarNameList);
            await Navigation.PushModalAsync(new NavigationPage(f));
        }

        private void cmbType_IndexChanged(object sender, System.EventArgs e)
        {
            myVar.FrameShape = (FrameShape)cmbType.SelectedIndex;
            // A new frame shape changes the layout, so OnResize runs before InitGraphics redraws.
            myVar.OnResize();
            myVar.InitGraphics();
        }

        private void txtTgtRollName_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            myVar.VarTgtRollName = txtTgtRollName.Text;
            myVar.UpdateNames(myVar.DataSource);
            myVar.UpdateValues(myVar.DataSource);
            myVar.InitGraphics();
        }

        private async void btTgtRollVar_Click(object sender, System.EventArgs e)
        {
            myBtnSender = sender;
            FormChooseVar f = new FormChooseVar(txtTgtRollName, myVar.VarNameList);
            await Navigation.PushModalAsync(new NavigationPage(f));
        }

        /// <summary>
        /// This applies the sign immediately, without waiting for SaveAttributes, using the same 1
        /// / -1 rule.
        /// </summary>
        private void chkReverseRollSign_Toggled(object sender, ToggledEventArgs e)
        {
            if (chkReverseRollSign.IsToggled)
            {
                myVar.RollSign = -1;
            }
            else
            {
                myVar.RollSign = 1;
            }
        }

        private void chkReversePitchSign_Toggled(object sender, ToggledEventArgs e)
        {
            if (chkReversePitchSign.IsToggled)
            {
                myVar.PitchSign = -1;
            }
            else
            {
                myVar.PitchSign = 1;
            }
        }

        private void chkUseTgtRoll_Toggled(object sender, ToggledEventArgs e)
        {
            if (chkUseTgtRoll.IsToggled)
            {
                myVar.UseTgtRoll = true;
                btTgtRollVar.IsEnabled = true;
            }
            else
            {
                myVar.UseTgtRoll = false;
                btTgtRollVar.IsEnabled = false;
            }
        }
    }
}
