/*
 * Lets the user edit a frame's background color in a modal page. The constructor builds three
 * ucColorBar controls for red, green and blue, seeded from the frame's current color, and
 * ColorBackground recomputes the preview box from their values. OK writes the preview color back
 * to the frame, broadcasts it as "ConfigColor" and closes the page. Cancel just closes it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormChooseColor : ContentPage
    {
        Frame myColorFrame;
        Color myColor;

        UserControls.ucColorBar myRedSlider;
        UserControls.ucColorBar myGreenSlider;
        UserControls.ucColorBar myBlueSlider;

        public FormChooseColor()
        {
            InitializeComponent();
        }

        public FormChooseColor(Frame colorFrame, Color auxColor)
        {
            InitializeComponent();

            myColorFrame = colorFrame;
            myColor = auxColor;

            // The sliders start from the frame's existing background, not from auxColor.
            Color aux = colorFrame.BackgroundColor;
            myRedSlider = new UserControls.ucColorBar("R", aux.R, this);
            MainStack.Children.Add(myRedSlider);

            myGreenSlider = new UserControls.ucColorBar("G", aux.G, this);
            MainStack.Children.Add(myGreenSlider);

            myBlueSlider = new UserControls.ucColorBar("B", aux.B, this);
            MainStack.Children.Add(myBlueSlider);

            ColorBackground();
        }

        async void menuOK_Click(object sender, EventArgs e)
        {
            myColorFrame.BackgroundColor = ColorBox.BackgroundColor;
            myColor = ColorBox.BackgroundColor;
            // Subscribers to "ConfigColor" from this page receive the chosen color as the message
            // argument.
            MessagingCenter.Send(this, "ConfigColor", ColorBox.BackgroundColor);
            await this.Navigation.PopModalAsync();

        }

        async void menuCancel_Click(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync();
        }

        public void ColorBackground()
        {
            // The sliders are created red, green, blue, so this returns until all three exist,
            // including calls made during construction.
            if (myBlueSlider == null)
                    return;
            ColorBox.BackgroundColor = Color.FromRgb(myRedSlider.Value, myGreenSlider.Value, myBlueSlider.Value);
        }

    }
}
