/*
 * Edits a bar variable's display settings: its limits, three switches, an optional reference
 * variable and a list of value/color rows. The constructor copies the variable into the controls
 * through LoadAttributes, which sets myIsLoading so that change handlers fired while the controls
 * fill do not write back. Most handlers then call SaveAttributes to copy every control back into
 * the variable and InitGraphics to redraw it. Color rows are added and removed together with
 * AddColor/RemoveColor on the variable, and a "ConfigColor" message from FormChooseColor saves and
 * redraws.
 */
using CylaZo.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucAttrBar : ucAttributesVar
    {
        private ucVarBar myVar;
        /// <summary>
        /// True only while LoadAttributes fills the controls; the change handlers return early
        /// while it is set.
        /// </summary>
        private bool myIsLoading = false;

        public ucAttrBar()
        {
            InitializeComponent();
        }

        public ucAttrBar(ucVar newVar)
        {
            InitializeComponent();

            // Throws InvalidCastException if newVar is not a ucVarBar.
            myVar = (ucVarBar)newVar;
            // This is an exact type check, so subclasses of ucVarBarV keep the default label.
            if (typeof(ucVarBarV) == myVar.GetType()) lblRighToLeft.Text = "Top to Bottom";
            LoadAttributes();

            // The sent Color is not read here; SaveAttributes reads each color back from the
            // BackgroundColor of its row's Frame.
            MessagingCenter.Subscribe<FormChooseColor, Color>(
            this, "ConfigColor", (sender, arg) =>
            {
                SaveAttributes();
                myVar.InitGraphics();
            });
        }

        private void LoadAttributes()
        {
            myIsLoading = true;

            // Loads from the saved limits, while SaveAttributes writes MinValue/MaxValue.
            txtMax.Text = myVar.MaxSavedValue.ToString(myVar.VarFormat);
            txtMin.Text = myVar.MinSavedValue.ToString(myVar.VarFormat);
            chkAbs.IsToggled = myVar.IsAbsolute;
            chkRtL.IsToggled = myVar.IsRight;
            chkZero.IsToggled = myVar.IsZero;
            btReferenceVar.IsEnabled = false;

            if (myVar.UseRefVar)
            {
                btReferenceVar.IsEnabled = true;
                txtRefVarName.Text = myVar.VarRefVarName;
                chkUseRefVar.IsToggled = true;
            }

            // With no colors, the color grid and the reference-variable section are hidden;
            // btPlus_Click shows them again.
            if (myVar.NumColors == 0)
            {
                grdColors.IsVisible = false;
                layColors.IsVisible = false;
                layRefVar.IsVisible = false;
            }

            UpdateLabel();

            // Each AddRow call appends an Entry and then a Frame, so the grid children alternate
            // in row order, which SaveAttributes relies on.
            for (int i = 0; i < myVar.NumColors; i++)
            {
                AddRow(myVar.Values[i], myVar.Colors[i]);
            }

            myIsLoading = false;
        }

        private void UpdateLabel()
        {
            lblNumColors.Text = " " + myVar.NumColors.ToString() + " Color Changes   ";
        }

        public override void SaveAttributes()
        {
            // A limit box that does not hold a number, such as an empty one, keeps the last limit.
            double tmpLimit;
            if (double.TryParse(txtMin.Text, out tmpLimit)) myVar.MinValue = tmpLimit;
            if (double.TryParse(txtMax.Text, out tmpLimit)) myVar.MaxValue = tmpLimit;
            myVar.IsAbsolute = chkAbs.IsToggled;
            myVar.IsRight = chkRtL.IsToggled;
            myVar.IsZero = chkZero.IsToggled;
            myVar.UseRefVar = false;

            if (chkUseRefVar.IsToggled)
            {
                myVar.UseRefVar = true;
                myVar.VarRefVarName = txtRefVarName.Text;
            }

            // Entries and Frames are counted separately, so the nth Entry maps to Values[n] and
            // the nth Frame to Colors[n]; controls beyond the list lengths are skipped.
            int colorCount = 0, valueCount = 0;
            for (int i = 0; i < grdColors.Children.Count; i++)
            {
                if (grdColors.Children[i].GetType() == typeof(Frame))
                {
                    if (colorCount < myVar.Colors.Count)
                    {
                        myVar.Colors[colorCount] = grdColors.Children[i].BackgroundColor;
                        colorCount++;
                    }
                }
                else if (grdColors.Children[i].GetType() == typeof(Entry))
                {
                    if (valueCount < myVar.Values.Count)
                    {
                        double tmpValue = 0;
                        // On a parse failure TryParse sets tmpValue to 0, so an unreadable row
                        // stores 0. The leading space that AddRow adds is accepted by the default
                        // number style.
                        double.TryParse(((Entry)grdColors.Children[i]).Text, out tmpValue);

                        myVar.Values[valueCount] = tmpValue;
                        valueCount++;
                    }
                }

            }
        }

        private void miOK_Click(object sender, EventArgs e)
        {
            SaveAttributes();
            // Only the OK path orders the limits: Min 10 and Max 2 become Min 2 and Max 10.
            if (myVar.MaxValue < myVar.MinValue)
            {
                double tmp = myVar.MaxValue;
                myVar.MaxValue = myVar.MinValue;
                myVar.MinValue = tmp;
            }
        }

        private void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            try { Convert.ToDouble(((Entry)sender).Text); }
            catch { return; }

            if (myIsLoading) return;

            SaveAttributes();
            myVar.InitGraphics();
        }

        private void OnToggleChanged(object sender, ToggledEventArgs e)
        {
            // Right-to-left and zero are exclusive; turning one on switches the other off, which
            // raises this handler again for that switch.
            if (sender == chkRtL && chkRtL.IsToggled) chkZero.IsToggled = false;
            if (sender == chkZero && chkZero.IsToggled) chkRtL.IsToggled = false;
            if (myIsLoading) return;

            SaveAttributes();
            myVar.InitGraphics();
        }

        /// <summary>
        /// Handles the row entries created in AddRow; unlike OnValueChanged it saves even
        /// unparsable text, which becomes 0.
        /// </summary>
        private void OnTxtValueChanged(object sender, TextChangedEventArgs e)
        {
            if (myIsLoading) return;

            SaveAttributes();
            myVar.InitGraphics();
        }

        private void btPlus_Click(object sender, EventArgs e)
        {
            myVar.AddColor();
            UpdateLabel();
            grdColors.IsVisible = true;
            layColors.IsVisible = true;
            layRefVar.IsVisible = true;

            // The new row is filled from the last element of Values and Colors.
            AddRow(myVar.Values[myVar.Values.Count - 1], myVar.Colors[myVar.Colors.Count - 1]);
        }

        private void AddRow(double value, Color col)
        {
            RowDefinition rd = new RowDefinition();
            grdColors.RowDefinitions.Add(rd);

            Entry eValue = new Entry();
            eValue.Keyboard = Keyboard.Numeric;
            // The leading space still parses, because the default number style allows leading
            // whitespace.
            eValue.Text = " " + value.ToString();
            eValue.TextChanged += OnTxtValueChanged;
            Grid.SetRow(eValue, grdColors.RowDefinitions.Count - 1);
            Grid.SetColumn(eValue, 0);
            grdColors.Children.Add(eValue);

            Frame frColor = new Frame();
            frColor.HeightRequest = 10;
            frColor.BorderColor = Color.Black;
            frColor.BackgroundColor = col;
            Grid.SetRow(frColor, grdColors.RowDefinitions.Count - 1);
            Grid.SetColumn(frColor, 1);
            grdColors.Children.Add(frColor);

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, ev) =>
            {
                // The picker gets the tapped Frame itself; s is the Frame because the recognizer
                // is attached to frColor. The push is not awaited.
                FormChooseColor chooseColor = new FormChooseColor((Frame)s, myVar.VarBackColor);
                chooseColor.Title = "";
                Navigation.PushModalAsync(new NavigationPage(chooseColor));
            };
            frColor.GestureRecognizers.Add(tgr);
        }


        private void btMinus_Click(object sender, EventArgs e)
        {
            // Removal runs only while more than one row definition exists.
            if (grdColors.RowDefinitions.Count > 1)
            {
                myVar.RemoveColor();
                UpdateLabel();

                // Removes the Frame and then the Entry of the last row, in reverse of the order
                // AddRow appended them.
                grdColors.Children.Remove(grdColors.Children[grdColors.Children.Count - 1]);
                grdColors.Children.Remove(grdColors.Children[grdColors.Children.Count - 1]);
                grdColors.RowDefinitions.RemoveAt(grdColors.RowDefinitions.Count - 1);

                if (myVar.NumColors == 0)
                {
                    grdColors.IsVisible = false;
                    layColors.IsVisible = false;
                    layRefVar.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Not guarded by myIsLoading, so it also runs when LoadAttributes sets the name. It
        /// reloads names and values from DataSource before redrawing.
        /// </summary>
        private void txtRefVarNameName_TextChanged(object sender, TextChangedEventArgs e)
        {
            myVar.VarRefVarName = txtRefVarName.Text;
            myVar.UpdateNames(myVar.DataSource);
            myVar.UpdateValues(myVar.DataSource);
            myVar.InitGraphics();
        }

        /// <summary>
        /// Only sets UseRefVar and enables or disables the controls; it neither saves nor redraws.
        /// LoadAttributes also triggers it when it switches this on.
        /// </summary>
        private void chkUseRefVar_Toggled(object sender, ToggledEventArgs e)
        {
            if (chkUseRefVar.IsToggled)
            {
                myVar.UseRefVar = true;
                chkUseRefVar.IsEnabled = true;
                txtRefVarName.IsEnabled = true;
                btReferenceVar.IsEnabled = true;

            }
            else
            {
                myVar.UseRefVar = false;
                btReferenceVar.IsEnabled = false;
                txtRefVarName.IsEnabled = false;
                btReferenceVar.IsEnabled = false;
            }
        }

        private async void btReferenceVar_Click(object sender, EventArgs e)
        {
            // The chooser receives the name entry and the variable's name list.
            FormChooseVar chooseVar = new FormChooseVar(this.txtRefVarName, myVar.VarNameList);
            await Navigation.PushModalAsync(new NavigationPage(chooseVar));
        }
    }
}
