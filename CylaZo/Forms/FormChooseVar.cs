/*
 * Lets the user pick or type a variable name in a modal page and writes it back into the caller's
 * Entry on OK. The constructor copies the supplied names into myListVars and binds the page to
 * itself. Typing in the search box rebuilds that list from the complete list, and selecting an
 * item copies it into the name box. Cancel closes the page and leaves the Entry untouched.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace CylaZo.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormChooseVar : ContentPage
    {
        List<string> myCompleteListVar;
        
        public IList<string> myListVars { get; private set; }
        
        Entry myTextSource;

        public FormChooseVar()
        {
            InitializeComponent();
        }

        public FormChooseVar(Entry textSource, List<string> newList)
        {
            InitializeComponent();

            myTextSource = textSource;
            
            txtName.Text = myTextSource.Text;
            myCompleteListVar = newList;
            // A separate copy is kept so that filtering clears and refills this list without
            // touching the caller's list.
            myListVars = new List<string>();

            for (int i = 0; i < newList.Count; i++)
            {
                myListVars.Add(newList[i]);
            }

            BindingContext = this;
        }

        async void menuOK_Click(object sender, EventArgs e)
        {
            myTextSource.Text = txtName.Text;
            await this.Navigation.PopModalAsync();

        }

        async void menuCancel_Click(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync();

        }

        private void lvVars_SelectedIndexChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Selection can become null, for example when the items source is reset during
            // filtering, so null and empty items are ignored.
            if (lvVars.SelectedItem != null && lvVars.SelectedItem.ToString() != "")
                txtName.Text = lvVars.SelectedItem.ToString();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            myListVars.Clear();
            for (int i = 0; i < myCompleteListVar.Count; i++)
            {
                // The match is a case-insensitive substring test. An empty search string matches
                // every name, so clearing the box restores the full list.
                if (myCompleteListVar[i].ToUpper().Contains(txtSearch.Text.ToUpper()))
                    myListVars.Add(myCompleteListVar[i]);
            }
            // The list raises no change notifications, so the source is set to null and then
            // reassigned to make the view reload the same instance.
            lvVars.ItemsSource = null;
            lvVars.ItemsSource = myListVars;
        }

        public string VarName { get { return txtName.Text; } }
    }
}
