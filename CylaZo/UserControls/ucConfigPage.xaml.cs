/*
 * Serves as a Grid base for configuration pages. It keeps the ucPage and the SKCanvasView passed
 * to the two-argument constructor; the parameterless one leaves both null. ApplyChanges and
 * PaintPreview do nothing here, so a derived page must override them to act.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucConfigPage : Grid
    {
        private ucPage myPage;
        private SKCanvasView myPicBox;

        public ucConfigPage()
        {
            InitializeComponent();
        }

        public ucConfigPage(ucPage newPage, SKCanvasView newPicBox)
        {
            InitializeComponent();
            myPage = newPage;
            myPicBox = newPicBox;
        }

        public virtual void ApplyChanges()
        {
        }

        public virtual void PaintPreview(SKCanvas canvas)
        {
        }

        public ucPage Page
        {
            get { return myPage; }
        }

        public SKCanvasView PictureBox
        {
            get { return myPicBox; }
        }
    }
}
