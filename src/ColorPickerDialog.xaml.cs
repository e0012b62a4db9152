using System.Windows;
using System.Windows.Media;

namespace App.Printing
{
    /// <summary>
    /// Lets the user choose a colour with red, green, blue and opacity sliders. OK stores the
    /// colour in SelectedColor and closes with DialogResult true; Cancel closes with false.
    /// </summary>
    public partial class ColorPickerDialog : Window
    {
        private Color startingColor = Colors.White;
        private Color selectedColor = Colors.White;
        // Set while the sliders are moved from code, so their events do not read half a colour.
        private bool settingSliders;

        public ColorPickerDialog()
        {
            InitializeComponent();
            ShowColor(startingColor);
        }

        /// <summary>The colour the dialog opens with; it is also SelectedColor until OK.</summary>
        public Color StartingColor
        {
            get { return startingColor; }
            set
            {
                startingColor = value;
                selectedColor = value;
                ShowColor(value);
            }
        }

        /// <summary>The colour chosen with OK, or StartingColor.</summary>
        public Color SelectedColor
        {
            get { return selectedColor; }
        }

        private Color GetSliderColor()
        {
            return Color.FromArgb((byte)alphaSlider.Value, (byte)redSlider.Value,
                (byte)greenSlider.Value, (byte)blueSlider.Value);
        }

        private void ShowColor(Color color)
        {
            settingSliders = true;
            redSlider.Value = color.R;
            greenSlider.Value = color.G;
            blueSlider.Value = color.B;
            alphaSlider.Value = color.A;
            settingSliders = false;
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            Color color = GetSliderColor();
            redText.Text = color.R.ToString();
            greenText.Text = color.G.ToString();
            blueText.Text = color.B.ToString();
            alphaText.Text = color.A.ToString();
            swatch.Fill = new SolidColorBrush(color);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // An event raised while the markup is still loading comes before the swatch exists.
            if (settingSliders || swatch == null) return;
            UpdatePreview();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            selectedColor = GetSliderColor();
            DialogResult = true;
        }
    }
}
