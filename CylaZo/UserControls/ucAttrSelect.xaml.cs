/*
 * Edits the settings of a select-type variable: the constructor that takes a variable fills a
 * picker with counts 1 through MaxNumOptions and loads the toggles. Changing the picker rebuilds
 * one caption and entry row per option and records each entry in myOptions. SaveAttributes then
 * writes the count, entry texts and toggles back to that variable.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucAttrSelect : ucAttributesVar
    {
        ucVarSelect myVar;
        List<Entry> myOptions;

        public ucAttrSelect()
        {
            InitializeComponent();
        }

        public ucAttrSelect(ucVar newVar)
        {
            myVar = (ucVarSelect)newVar;

            InitializeComponent();

            LoadAttributes();
        }

        private void LoadAttributes()
        {
            // cmbNumOptions_IndexChanged fills this list, so it must exist before any selection
            // change.
            myOptions = new List<Entry>();
            for (int i = 0; i < myVar.MaxNumOptions; i++)
                cmbNumOptions.Items.Add((i + 1).ToString());
            cmbNumOptions.SelectedItem = myVar.NumOptions.ToString();

            chkReadOnly.IsToggled = myVar.IsReadOnly;
            chkSave.IsToggled = myVar.IsSave;
        }

        public override void SaveAttributes()
        {
            // Picker index 0 means one option, so index 2 saves three; with nothing selected the
            // count falls back to two.
            if (cmbNumOptions.SelectedIndex < 0)
                myVar.NumOptions = 2;
            else
                myVar.NumOptions = cmbNumOptions.SelectedIndex + 1;
            
            for (int i = 0; i < myVar.NumOptions; i++)
                myVar.Options[i] = myOptions[i].Text;

            myVar.IsSave = chkSave.IsToggled;
            myVar.IsReadOnly = chkReadOnly.IsToggled;
        }


        private void miOK_Click(object sender, EventArgs e)
        {
            SaveAttributes();

        }

        private void cmbNumOptions_IndexChanged(object sender, EventArgs e)
        {
            // Clearing both the rows and myOptions keeps entry i matched to Options[i].
            StackOptions.Children.Clear();
            myOptions.Clear();

            // SelectedIndex 1 builds two rows, showing Options[0] and Options[1].
            for (int i = 0; i < cmbNumOptions.SelectedIndex + 1; i++)
            {
                StackLayout newSt = new StackLayout() { Orientation = StackOrientation.Horizontal };

                Label labCaption = new Label() { Text = "Caption " + (i + 1).ToString(), VerticalOptions = LayoutOptions.Center };
                Entry txtOption = new Entry() { Text = myVar.Options[i], VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                myOptions.Add(txtOption);

                newSt.Children.Add(labCaption);
                newSt.Children.Add(txtOption);

                StackOptions.Children.Add(newSt);


            }
        }
    }
}
