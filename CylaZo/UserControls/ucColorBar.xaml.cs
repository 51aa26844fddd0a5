/*
 * Shows one colour channel as a row. The label text picks red, green or blue, and a slider holds
 * the channel as a fraction from 0 to 1 while a label shows it on a 0–255 scale. Moving the slider
 * or pressing either step button calls ColorBackground on the owning FormChooseColor, and Value
 * exposes the stored fraction.
 */
using System;
using CylaZo.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucColorBar : ContentView
    {
        private Color myColor;
        private FormChooseColor myChooseColor;
        private double myValue;

        public ucColorBar()
        {
            InitializeComponent();
        }

        public ucColorBar(string color, double value, FormChooseColor fChooseColor)
        {
            InitializeComponent();
            lblText.Text = color;
            // Any text that starts with neither "R" nor "G" gives blue.
            if (color.StartsWith("R"))
                myColor = Color.Red;
            else if (color.StartsWith("G"))
                myColor = Color.Green;
            else
                myColor = Color.Blue;
            sliderColor.MinimumTrackColor = myColor;
            sliderColor.MaximumTrackColor = myColor;
            lblColor.TextColor = myColor;
            lblText.TextColor = myColor;
            myChooseColor = fChooseColor;
            myValue = value;
            sliderColor.Value = myValue;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Makes both step buttons square by setting their width to their laid-out height.
            btnLess.WidthRequest = btnLess.Height;
            btnMore.WidthRequest = btnMore.Height;
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            myValue = e.NewValue;
            // The fraction is scaled to 0–255 and formatted as a whole number.
            lblColor.Text = (myValue * 255.0).ToString("##0");
            myChooseColor.ColorBackground();
        }

        private void RemoveColor(object sender, EventArgs e)
        {
            double value = sliderColor.Value * 255.0;
            // Steps down to the next lower multiple of 32. For 127.5, ceil(3.98)−1 is 3, giving
            // 96. Exactly 96 gives 64, and 0 gives −32, which is clamped to 0.
            value = (Math.Ceiling(value / 32.0) - 1) * 32;
            if (value < 0) value = 0;
            lblColor.Text = value.ToString("##0");
            sliderColor.Value = value / 255.0;
            myChooseColor.ColorBackground();
        }

        private void AddColor(object sender, EventArgs e)
        {
            double value = sliderColor.Value * 255.0;
            // Steps up to the next higher multiple of 32. For 127.5, floor(3.98)+1 is 4, giving
            // 128. Any value from 224 up gives 256, which is clamped to 255.
            value = (Math.Floor(value / 32.0) + 1) * 32;
            if (value > 255) value = 255;
            lblColor.Text = value.ToString("##0");
            sliderColor.Value = value / 255.0;
            myChooseColor.ColorBackground();
        }

        public double Value
        {
            get { return myValue; }
        }
    }
}
