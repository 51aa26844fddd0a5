/*
 * Edits a var's settings on a working copy cloned from the var passed in, and shows that copy as a
 * live preview. A repeating 500 ms timer refreshes the preview from its data source. Each
 * control's change handler writes into the copy and calls InitGraphics to redraw it. Choosing a
 * type rebuilds the copy with CreateClon and swaps in a matching attributes panel. Save hands a
 * fresh clone of the copy to the page's UpdateVar together with the original and saves the
 * profile. Save and Cancel both stop the timer and drop the colour subscription before closing the
 * modal.
 */
using CylaZo.UserControls;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF = Xamarin.Forms;

namespace CylaZo.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FormConfigVar : ContentPage
	{

        /// <summary>
        /// The var being edited; its Page, size and current values are read, and it is passed to
        /// UpdateVar on Save.
        /// </summary>
        private ucVar myVar;
        /// <summary>
        /// Working copy shown in the preview; it is replaced on each type change, so attribute
        /// panels are built around the copy current at that moment.
        /// </summary>
        private ucVar myAuxVar;
        /// <summary>
        /// Connection names in DataSourceList order, so picker index i maps to DataSourceList[i].
        /// </summary>
        private List<string> mySources;
        /// <summary>
        /// The position of a type name in this array is the integer given to CreateClon and
        /// compared with (int)VarType values when the type changes.
        /// </summary>
        private string[] myVarTypes;
        /// <summary>
        /// Type-specific attributes panel, or null for types without one; Save calls SaveAttributes
        /// on it only when it is set.
        /// </summary>
        private ucAttributesVar myMoreConfig;
        /// <summary>
        /// Profile current at construction; it fills the source picker and is saved on Save.
        /// </summary>
        private FDProfile myProfile;
        /// <summary>
        /// Last size handled by OnSizeAllocated; both start at 0, so the first nonzero allocation
        /// sets the orientation.
        /// </summary>
        private double myWidth;
        private double myHeight;
        /// <summary>
        /// Returned by OnTimer; setting it false ends the timer at its next tick.
        /// </summary>
        private bool myRunningTimer;


        /// <summary>
        /// Only builds the XAML controls; no field is set.
        /// </summary>
        public FormConfigVar()
        {
            InitializeComponent();
        }

        public FormConfigVar(ucVar newVar)
        {
            InitializeComponent();
            myWidth = 0;
            myHeight = 0;
            myVar = newVar;
            myProfile = myVar.Page.FM.ProfileMngr.CurrentProfile;
            // Data Sources
            mySources = new List<string>();
            cmbSource.Items.Clear();
            // Stays -1 when no data source key equals the var's SourceNumber, and then no source
            // is preselected.
            int sourceAux = -1;
            for (int i = 0; i < myProfile.DataSourceList.Count; i++)
            {
                mySources.Add(myProfile.DataSourceList[i].ConnectionName);
                cmbSource.Items.Add(mySources[i]);
                // The match is by Key, not by position; for example, a key of 5 found at position
                // 1 gives sourceAux 1.
                if (myVar.SourceNumber == myProfile.DataSourceList[i].Key)
                    sourceAux = i;
            }
            // Var Types
            myVarTypes = Enum.GetNames(typeof(VarType));

            // Var Decimales

            for (int i = 0; i < 7; i++)
            {
                // Item i is the text of i, so SelectedIndex equals the decimal count, from 0 to 6.
                numDecimals.Items.Add(i.ToString());
            }
            // Clones with the same integer type, so edits go to the copy and not to myVar until
            // Save.
            myAuxVar = newVar.CreateClon(newVar.VarIntType);
            // Carga de los parámetros de la var actual
            myAuxVar.UpdateNames(newVar.DataSource);
            // cmbSource_SelectedIndexChanged resets the type list, the name and the alias toggle,
            // so the var's own name, type and alias are loaded after the source is picked.
            if (sourceAux > -1)
                cmbSource.SelectedIndex = sourceAux;
            // Nombre de la variable
            txtName.Text = myVar.VarName;
            txtAlias.Text = myVar.VarAlias;
            // Selected by name, so the type's enum name must be one of the nine names listed in
            // the type picker.
            cmbType.SelectedItem = ((VarType)myVar.VarIntType).ToString();
            numDecimals.SelectedIndex = myVar.VarDecimals;
            // An alias equal to the name means there is no separate alias, so the toggle is off
            // and the alias field is locked.
            if (txtAlias.Text == txtName.Text)
            {
                chkAlias.IsToggled = false;
                txtAlias.IsEnabled = false;
            }
            else
            {
                chkAlias.IsToggled = true;
                txtAlias.IsEnabled = true;
            }
            // Colores
            frBackColor.BackgroundColor = myVar.VarBackColor;
            frForeColor.BackgroundColor = myVar.VarForeColor;
            frBorderColor.BackgroundColor = myVar.VarBorderColor;
            // "0.##" keeps at most two decimals: 2 shows as "2", 1.5 as "1.5", 1.256 as "1.26".
            txtTextScale.Text = myVar.VarTextScale.ToString("0.##");
            rdDayView.IsChecked = myVar.DayView;
            rdNightView.IsChecked = !myVar.DayView;
            // Creamos la var auxiliar
            panelVar.Children.Add(myAuxVar);
            myAuxVar.HorizontalOptions = LayoutOptions.FillAndExpand;
            myAuxVar.VerticalOptions = LayoutOptions.FillAndExpand;
            myAuxVar.IsConfigMode = false;
            // Copying the value string lets the preview show a value before the first timer tick.
            myAuxVar.VarValueString = myVar.VarValueString;
            myAuxVar.InitGraphics();

            // Temporizador
            myRunningTimer = true;
            // Fires every 500 ms and repeats while OnTimer returns true.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), OnTimer);
            // Color change event
            MessagingCenter.Subscribe<FormChooseColor, Color>(this, "ConfigColor", (sender, arg) =>
            {
                myAuxVar.VarBackColor = frBackColor.BackgroundColor;
                myAuxVar.VarForeColor = frForeColor.BackgroundColor;
                myAuxVar.VarBorderColor = frBorderColor.BackgroundColor;
                myAuxVar.InitGraphics();
            });
        }


        // Método con el timer repetitivo para actualizar los valores de la var auxiliar
        private bool OnTimer()
        {
            // The preview reads live values from its own data source, the one picked in the
            // form. The timer repeats until Save or Cancel closes the form.
            myAuxVar.UpdateValues(myAuxVar.DataSource);
            // Returning false ends the repeating timer.
            return myRunningTimer;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Acts only on a real size change; an 800 by 400 allocation sets horizontal, and 400
            // by 800 sets vertical.
            if (width != myWidth || height != myHeight)
            {
                myWidth = width;
                myHeight = height;
                if (width > height) // landscape
                {
                    MainStack.Orientation = StackOrientation.Horizontal;
                }
                else // portrait
                {
                    MainStack.Orientation = StackOrientation.Vertical;
                }
            }

        }
        #region botonera
        private async void Save_Clicked(object sender, EventArgs e)
        {
            // The attribute panel writes into the copy first, so the copy's own SaveAttributes and
            // the clone below include those values.
            if (myMoreConfig != null)
                myMoreConfig.SaveAttributes();
            myAuxVar.SaveAttributes();
            // A fresh clone is passed, so the page receives its own instance rather than the
            // preview object.
            myAuxVar.Page.UpdateVar(myVar, myAuxVar.CreateClon(myAuxVar.VarIntType));
            myProfile.SaveProfile();
            // IndexOf gives -1 when the name is not in the list.
            myAuxVar.VarIndex = myAuxVar.VarNameList.IndexOf(myAuxVar.VarName);
            myAuxVar.VarPicture.InvalidateSurface();
            
            // A closed form stops its timer and no longer follows the colour picker.
            myRunningTimer = false;
            MessagingCenter.Unsubscribe<FormChooseColor, Color>(this, "ConfigColor");
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Closes without calling UpdateVar or SaveProfile.
        /// </summary>
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            myRunningTimer = false;
            MessagingCenter.Unsubscribe<FormChooseColor, Color>(this, "ConfigColor");
            await Navigation.PopModalAsync();
        }

        #endregion

        
        private void OnPanelSizeChanged(object sender, EventArgs e)
        {
            // To control the height when rotating the device, preserving the proportion
            panelVar.HeightRequest = (panelVar.Width * myVar.Height) / myVar.Width;
        }

        #region Eventos

        private async void btVar_Click(object sender, EventArgs e)
        {
            // The picker gets txtName and the copy's name list; a name written into txtName
            // reaches the copy through txtName_TextChanged.
            FormChooseVar chooseVar = new FormChooseVar(txtName, myAuxVar.VarNameList);
            await Navigation.PushModalAsync(new NavigationPage(chooseVar));
        }

        private void chkAlias_CheckStateChanged(object sender, EventArgs e)
        {
            txtAlias.IsEnabled = chkAlias.IsToggled;
            if (txtAlias.IsEnabled)
                myAuxVar.VarAlias = txtAlias.Text;
            else
            {
                // With the toggle off, the alias follows the name.
                myAuxVar.VarAlias = myAuxVar.VarName;
                txtAlias.Text = myAuxVar.VarAlias;
            }
            myAuxVar.InitGraphics();
        }

        private void numDecimals_ValueChanged(object sender, EventArgs e)
        {
            // The index is the decimal count, because item i is i.
            myAuxVar.VarDecimals = numDecimals.SelectedIndex;
            myAuxVar.InitGraphics();
        }

        #endregion

        #region ComboBox

        private void cmbSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The guard skips the key lookup while the copy does not exist yet, as when the picker
            // is filled during construction.
            if (myAuxVar != null)
                myAuxVar.SourceNumber = myProfile.DataSourceList[cmbSource.SelectedIndex].Key;

            // A new source resets the type to the first entry, NORMAL, and the name to NONE.
            cmbType.Items.Clear();
            cmbType.Items.Add(VarType.NORMAL.ToString());
            cmbType.Items.Add(VarType.CLOCK_UTC.ToString());
            cmbType.Items.Add(VarType.CLOCK_SEC.ToString());
            cmbType.Items.Add(VarType.BAR_H.ToString());
            cmbType.Items.Add(VarType.BAR_V.ToString());
            cmbType.Items.Add(VarType.ARTIFICIAL_HORIZON.ToString());
            cmbType.Items.Add(VarType.SELECT.ToString());
            cmbType.Items.Add(VarType.SET_VALUE.ToString());
            cmbType.Items.Add(VarType.ALARM.ToString());
            cmbType.SelectedIndex = 0;

            txtName.Text = "NONE";
            chkAlias.IsToggled = false;

        }

        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Lookup by name; a null or unknown selection, such as after the items are cleared,
            // leaves i at -1 and changes nothing.
            string sel = (string)cmbType.SelectedItem;
            int i = -1;
            for (int j = 0; j < myVarTypes.Length; j++)
            {
                if (sel == myVarTypes[j])
                {
                    i = j;
                    break;
                }
            }
            if (i < 0)
            {
                return;
            }

            // We create the new var with the selected type
            myAuxVar = myAuxVar.CreateClon(i);
            myAuxVar.UpdateNames(myAuxVar.DataSource);
            // We create the new graphic var
            panelVar.Children.Clear();
            panelVar.Children.Add(myAuxVar);
            myAuxVar.IsConfigMode = false;
            // Called directly so the new child gets the proportional height at once.
            OnPanelSizeChanged(null, null);
            // Layout init
            moreConfig.Children.Clear();
            myMoreConfig = null;
            layDecimals.IsVisible = true;
            lblNumDecimals.Text = "Decimals";
            lblTextScale.Text = "Text Scale";
            lblVarName.Text = "Var Name";
            btVar.Text = "Change Var";
            frmColors.IsVisible = true;
            chkAlias.IsToggled = false;

            switch (i)
            {
                case (int)VarType.BAR_H:
                    lblTextScale.Text = "Bar Height";
                    frmMoreConfig.IsVisible = true;
                    myMoreConfig = new ucAttrBar(myAuxVar);
                    break;
                case (int)VarType.BAR_V:
                    lblTextScale.Text = "Bar Width";
                    frmMoreConfig.IsVisible = true;
                    myMoreConfig = new ucAttrBar(myAuxVar);
                    break;
                case (int)VarType.ALARM:
                    lblNumDecimals.Text = "Alarms to show";
                    frmMoreConfig.IsVisible = false;
                    break;
                case (int)VarType.SET_VALUE:
                    frmMoreConfig.IsVisible = true;
                    myMoreConfig = new ucAttrSet(myAuxVar);
                    break;
                case (int)VarType.SELECT:
                    layDecimals.IsVisible = false;
                    frmMoreConfig.IsVisible = true;
                    myMoreConfig = new ucAttrSelect(myAuxVar);
                    break;
                case (int)VarType.ARTIFICIAL_HORIZON:
                    layDecimals.IsVisible = false;
                    frmColors.IsVisible = false;
                    // The artificial horizon shows a fixed alias, and its name field holds the
                    // heading var.
                    txtAlias.Text = "Artificial Horizon";
                    lblVarName.Text = "Hdg Var";
                    btVar.Text = "Change Hdg Var";
                    chkAlias.IsToggled = false;
                    frmMoreConfig.IsVisible = true;
                    myMoreConfig = new ucAttrArtificialHorizon(myAuxVar);
                    break;
                default:
                    frmMoreConfig.IsVisible = false;
                    break;
            }
            // Only types with an attributes panel add one; the others leave moreConfig empty.
            if (myMoreConfig != null)
            {
                myMoreConfig.HorizontalOptions = LayoutOptions.FillAndExpand;
                myMoreConfig.VerticalOptions = LayoutOptions.FillAndExpand;
                moreConfig.Children.Add(myMoreConfig);
            }

            myAuxVar.VerticalOptions = LayoutOptions.FillAndExpand;
            myAuxVar.InitGraphics();
        }

        #endregion

        private void txtAlias_TextChanged(object sender, EventArgs e)
        {
            myAuxVar.VarAlias = txtAlias.Text;
            // The page title follows the alias.
            Title = "Config var " + txtAlias.Text;
            myAuxVar.InitGraphics();
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            myAuxVar.VarName = txtName.Text;
            // A new name resets the alias to that name, or to the fixed text for the artificial
            // horizon.
            txtAlias.Text = myAuxVar.VarName;
            if ((string)cmbType.SelectedItem == VarType.ARTIFICIAL_HORIZON.ToString())
                txtAlias.Text = "Artificial Horizon";
            chkAlias.IsToggled = false;
            myAuxVar.InitGraphics();
            // Names and values are reloaded at once, so the preview shows the new var without
            // waiting for the timer.
            myAuxVar.UpdateNames(myAuxVar.DataSource);
            myAuxVar.UpdateValues(myAuxVar.DataSource);
        }

        #region Colores
        private async void OnBackColorSelected(object sender, EventArgs e)
        {
            // The swatch frame is passed to the picker, and the ConfigColor message later copies
            // its colour into the preview.
            FormChooseColor ChooseColor = new FormChooseColor(frBackColor, myAuxVar.VarBackColor);
            ChooseColor.Title = "Background color";
            await Navigation.PushModalAsync(new NavigationPage(ChooseColor));
        }
        private async void OnForeColorSelected(object sender, EventArgs e)
        {
            FormChooseColor ChooseColor = new FormChooseColor(frForeColor, myAuxVar.VarForeColor);
            ChooseColor.Title = "Foreground color";
            await Navigation.PushModalAsync(new NavigationPage(ChooseColor));
        }
        private async void OnBorderColorSelected(object sender, EventArgs e)
        {
            FormChooseColor ChooseColor = new FormChooseColor(frBorderColor, myAuxVar.VarBorderColor);
            ChooseColor.Title = "Border color";
            await Navigation.PushModalAsync(new NavigationPage(ChooseColor));
        }

        #endregion


        private void txtTextScale_TextChanged(object sender, TextChangedEventArgs e)
        {
            double textScale = 0;
            // A failed parse leaves 0, so empty, invalid, zero or negative text keeps the last
            // scale: "1.5" is applied, "abc" is ignored.
            double.TryParse(txtTextScale.Text, out textScale);
            if (textScale > 0)
            {
                myAuxVar.VarTextScale = textScale;
                myAuxVar.InitGraphics();
            }
        }

        private void chkPreview_CheckStateChanged(object sender, ToggledEventArgs e)
        {
            // Hides the preview only; the timer keeps updating the copy.
            panelVar.IsVisible = chkShowPreview.IsToggled;
        }

        private void chkDayVision_CheckStateChanged(object sender, CheckedChangedEventArgs e)
        {
            // After DayView changes, the swatches are reloaded from the copy's colour properties.
            myAuxVar.DayView = rdDayView.IsChecked;
            myAuxVar.InitGraphics();
            if (rdNightView.IsChecked)
            {
                frBackColor.BackgroundColor = myAuxVar.VarBackColor;
                frForeColor.BackgroundColor = myAuxVar.VarForeColor;
                frBorderColor.BackgroundColor = myAuxVar.VarBorderColor;
            }
            else if (rdDayView.IsChecked)
            {
                frBackColor.BackgroundColor = myAuxVar.VarBackColor;
                frForeColor.BackgroundColor = myAuxVar.VarForeColor;
                frBorderColor.BackgroundColor = myAuxVar.VarBorderColor;
            }
        }
    }
}
