/*
 * Shows a modal page for changing one variable's value and sends the change through that
 * variable's data source. The constructor that takes a ucVar fills the page from it. A ucVarSet
 * keeps the text box and gets a text keyboard for TEXT values. A ucVarSelect instead gets one
 * button per option in layDetails. The Set button and every option button run btnSet_Click, which
 * sends an FRSVA frame, adds an FRESV frame when the save switch is on, and closes the page.
 * OnResize reflows the layout whenever the size changes.
 */
using CylaZo.UserControls;
using PDALib;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormSetValue : ContentPage
    {
        /// <summary>
        /// The variable being edited. Only the constructor that takes a ucVar sets it, and all the
        /// click handlers read it.
        /// </summary>
        ucVar myVar;
        public FormSetValue()
        {
            InitializeComponent();
        }

        public FormSetValue(ucVar var)
        {
            myVar = var;

            InitializeComponent();

            // Filled once, so a value typed before a rotation is kept.
            lblVarName.Text = myVar.VarName;
            txtValue.Text = myVar.VarValueString;

            // These are exact type comparisons, so a subclass of ucVarSet or ucVarSelect matches
            // neither branch and keeps the XAML defaults.
            if (myVar.GetType() == typeof(ucVarSet))
            {
                if (((ucVarSet)myVar).VarValueType == UserControls.ValueType.TEXT)
                {
                    txtValue.Keyboard = Keyboard.Text;
                }                
                chkSave.IsToggled = ((ucVarSet)myVar).IsSave;
                Title = "Set a new value";
            }
            else if (myVar.GetType() == typeof(ucVarSelect))
            {
                ucVarSelect sel = (ucVarSelect)myVar;

                // The option buttons replace whatever layDetails held, so each button's child
                // index equals its option index, which btnSet_Click relies on.
                layDetails.Children.Clear();

                for (int i = 0; i < sel.NumOptions; i++)
                {
                    Button b = new Button();
                    b.Text = sel.Options[i];
                    b.HorizontalOptions = LayoutOptions.Center;
                    b.FontSize = btnConfig.FontSize;
                    b.BorderColor = Color.Black;
                    b.Clicked += btnSet_Click;

                    layDetails.Children.Add(b);
                }

                chkSave.IsToggled = sel.IsSave;
                Title = "Select a new value";
            }
        }

        private async void btnSet_Click(object sender, EventArgs e)
        {
            byte[] frame;

            // The text is copied even for a select variable, although that branch sends the option
            // index instead.
            myVar.VarValueString = txtValue.Text;

            MainPage form = myVar.FM;
            // Only a UdpVelnonorDisplay source sends frames; for any other source nothing is sent
            // and the page stays open.
            if (myVar.DataSource.GetType() == typeof(UdpVelnonorDisplay))
            {
                UdpVelnonorDisplay velnonor = (UdpVelnonorDisplay)myVar.DataSource;

                if (myVar.GetType() == typeof(ucVarSet))
                {
                    frame = velnonor.PDAComm.CodeFrame(FrameType.FRSVA, form.LocalHost, myVar.VarName, myVar.VarValueString);
                    velnonor.Send(frame);
                }
                else if (myVar.GetType() == typeof(ucVarSelect))
                {
                    for (int i = 0; i < layDetails.Children.Count; i++)
                    {
                        // Finds the tapped button's position; for example, the third option button
                        // sends "2".
                        if (layDetails.Children[i] == sender)
                        {
                            frame = velnonor.PDAComm.CodeFrame(FrameType.FRSVA, form.LocalHost, myVar.VarName, i.ToString());
                            velnonor.Send(frame);
                        }
                    }
                }

                // The save frame is sent after the value frame and carries only the variable name.
                if (chkSave.IsToggled)
                {
                    frame = velnonor.PDAComm.CodeFrame(FrameType.FRESV, form.LocalHost, myVar.VarName);
                    velnonor.Send(frame);
                }

                await Navigation.PopModalAsync();
            }
        }

        private void OnResize()
        {
            // A square page counts as landscape and goes horizontal.
            if (Width < Height)
            {
                laySet.Orientation = StackOrientation.Vertical;
            }
            else
            {// landscaped
                laySet.Orientation = StackOrientation.Horizontal;
            }

            txtValue.WidthRequest = btnSet.Width;
            for (int i = 0; i < layDetails.Children.Count; i++)
            {
                // Each option button gets 70% of the frame width, for example 280 when the frame
                // is 400 wide.
                layDetails.Children[i].WidthRequest = frmSet.Width * 0.7;
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            OnResize();
        }

        private async void btnConfig_Click(object sender, EventArgs e)
        {
            // The page is closed before LoadConfig runs.
            await Navigation.PopModalAsync();
            myVar.LoadConfig();
        }
        private async void btnClose_Click(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
