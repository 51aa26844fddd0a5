/*
 * Edits a page's name, layout type and orientation in a modal form, working on a clone so the
 * original page stays as it is until Save. InitForm must run before the form is used: it clones
 * the page, fills the controls and builds the type-specific editor through
 * cmbType_SelectedIndexChanged. Changing the type reclones the working copy and swaps the editor
 * in gridDetails, and the canvas paints that editor's preview. Save and Cancel both send the page
 * and a return code on the "ConfigPage" message, then close the modal.
 */
using CylaZo.UserControls;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormConfigPage : ContentPage
    {
        /// <summary>
        /// Return codes sent as the second element of the "ConfigPage" message array.
        /// </summary>
        public const int RET_NONE = -1;
        public const int RET_MODIFY = 0;
        public const int RET_OK = 1;
        public const int RET_CANCEL = 2;

        private ucPage myPage;
        private ucPage myAuxPage;
        private ucConfigPage myConfigPage;
        private int myReturnCode;
        private object[] myArgs;
        private bool myIsNew;

        public FormConfigPage()
        {
            InitializeComponent();

            // Item order matches the switch in cmbType_SelectedIndexChanged: index 0 falls to the
            // default grid editor, 1 is rows and 2 is columns, and the index is stored as
            // PageType.
            cmbType.Items.Add("Grid");
            cmbType.Items.Add("Rows");
            cmbType.Items.Add("Columns");


            // The selected index is stored as PageOrientation and also sent as text on the
            // "Orientation" message.
            cmbOrientation.Items.Add("Free");
            cmbOrientation.Items.Add("Portrait");
            cmbOrientation.Items.Add("Landscape");
        }

        public void InitForm(ucPage newPage, Boolean isNew)
        {
            gridDetails.Children.Clear();
            myIsNew = isNew;
            myPage = newPage;
            // Working copy that all edits go to; myPage only changes when Save passes the result
            // to FM.UpdatePage.
            myAuxPage = newPage.CreateClon(myPage.PageType);
            txtName.Text = myPage.PageName;
            cmbType.SelectedIndex = myPage.PageType;
            cmbOrientation.SelectedIndex = myPage.PageOrientation;
            myArgs = new Object[2];
            myArgs[0] = myPage;
            myArgs[1] = myReturnCode;
            myReturnCode = RET_NONE;
            if (isNew)
            {
                this.Title = "Add a new Page";
            }
            else
            {
                this.Title = "Config page " + newPage.PageName;
            }
            // Builds the editor for the loaded type even if the selected index did not change; the
            // handler ignores its arguments, so nulls are fine.
            cmbType_SelectedIndexChanged(null, null);
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // An empty name becomes "NO NAME", and the replace below then stores it as "NO_NAME".
            if (txtName.Text == "")
            {
                txtName.Text = "NO NAME";
            }
            txtName.Text = txtName.Text.Replace(' ', '_');
            myAuxPage.PageName = txtName.Text;
            myAuxPage.PageType = cmbType.SelectedIndex;
            myAuxPage.PageOrientation = cmbOrientation.SelectedIndex;

            // The editor was built on this same myAuxPage instance, so its pending changes must be
            // written in before the clone below copies it.
            myConfigPage.ApplyChanges();
            ucPage newAuxPage = myAuxPage.CreateClon(myAuxPage.PageType);

            //we clean variables source and format names
            //since we never modify the arrives, source and format readers make sense on the relative namespace
            //so we clean references
            for (int i = 0; i < newAuxPage.PageStruct.Count; i++)
            {
                for (int j = 0; j < newAuxPage.PageStruct[i].Vars.Count; j++)
                {
                    newAuxPage.PageStruct[i].Vars[j].UpdateNames(newAuxPage.PageStruct[i].Vars[j].DataSource);
                }
            }
            myPage.FM.UpdatePage(myPage, newAuxPage);
            // An existing page reports RET_OK, while a new page reports RET_MODIFY.
            myReturnCode = RET_OK;
            if (myIsNew)
            {
                myReturnCode = RET_MODIFY;
            }
            myArgs[0] = myPage;
            myArgs[1] = myReturnCode;
            MessagingCenter.Send<FormConfigPage, Object[]>(this, "ConfigPage", myArgs);
            await Navigation.PopModalAsync();
        }


        /// <summary>
        /// Nothing is applied to myPage; a new page reports RET_CANCEL so the receiver can tell the
        /// add was dropped.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            //no changes
            myReturnCode = RET_OK;
            if (myIsNew)
            {
                myReturnCode = RET_CANCEL;
            }
            myArgs[0] = myPage;
            myArgs[1] = myReturnCode;
            MessagingCenter.Send<FormConfigPage, Object[]>(this, "ConfigPage", myArgs);
            await Navigation.PopModalAsync();
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Draws the current editor's preview, so myConfigPage must already be set by InitForm.
            myConfigPage.PaintPreview(args.Surface.Canvas);
        }

        void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Recloning with the new type converts the working copy before the new editor is built
            // on it.
            myAuxPage = myAuxPage.CreateClon(cmbType.SelectedIndex);
            switch (cmbType.SelectedIndex)
            {
                //rows:
                case 1:
                    myConfigPage = new ucConfigPageRows(myAuxPage, pictureBox1);
                    break;
                //columns:
                case 2:
                    myConfigPage = new ucConfigPageColumns(myAuxPage, pictureBox1);
                    break;
                //Grid:    
                default:
                    myConfigPage = new ucConfigPageGrid(myAuxPage, pictureBox1);
                    break;
            }
            myConfigPage.HorizontalOptions = LayoutOptions.FillAndExpand;
            myConfigPage.VerticalOptions = LayoutOptions.FillAndExpand;
            // Only one editor sits in cell 0,0: the one whose changes Save applies.
            gridDetails.Children.Clear();
            gridDetails.Children.Add(myConfigPage, 0, 0);
        }

        void cmbOrientation_SelectedIndexChanged(object sender, EventArgs e)
        {
            MessagingCenter.Send<FormConfigPage, string>(this, "Orientation", cmbOrientation.SelectedIndex.ToString());
        }

        private void OnPreviewSizeChanged(object sender, EventArgs e)
        {
            double heightAux = 0;
            // Adds each child's height plus one bottom padding, then drops the last padding:
            // children 100 and 50 with padding 10 give 100+10+50+10-10 = 160.
            for (int i = 0; i < MainStack.Children.Count; i++)
            {
                heightAux += MainStack.Children[i].Height;
                heightAux += MainStack.Padding.Bottom;
            }
            heightAux -= MainStack.Padding.Bottom;
            FirstRow.Height = heightAux;

            double height = heightAux - MainStack.Padding.Bottom - MainStack.Padding.Top;
            double width = Width - MainStack.Width - PreviewStack.Padding.Right - PreviewStack.Padding.Left;
            // Keeps the page's aspect ratio. With a height of 160 and a page of 800x400, the width
            // is 320. If only 300 is free, the width is clamped to 300 and the height becomes
            // 300*400/800 = 150.
            double widthAux = height * Width / Height;
            if (widthAux > width)
            {
                widthAux = width;
                height = width * Height / Width;
            }
            pictureBox1.HeightRequest = height;
            pictureBox1.WidthRequest = widthAux;

        }
    }
}
