using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Printing
{
    /// <summary>
    /// Lets the user choose a font family and bold or italic. The caller sets the dialog's own
    /// FontFamily, FontWeight and FontStyle before ShowDialog; OK writes the choice back into
    /// them and closes with DialogResult true.
    /// </summary>
    public partial class FontPickerDialog : Window
    {
        // The starting weight and style, kept when the user leaves Bold or Italic as it was.
        private FontWeight startWeight;
        private FontStyle startStyle;
        private bool startBold;
        private bool startItalic;

        public FontPickerDialog()
        {
            InitializeComponent();
            familyList.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source, StringComparer.OrdinalIgnoreCase).ToList();
            // Hooked here, not on the markup's root: the generated code for a root event names the
            // type as App.Printing.FontPickerDialog, which the App class hides in this namespace.
            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The caller's values are in place by now.
            startWeight = FontWeight;
            startStyle = FontStyle;
            startBold = FontWeight.ToOpenTypeWeight() >= FontWeights.SemiBold.ToOpenTypeWeight();
            startItalic = FontStyle != FontStyles.Normal;
            boldCheck.IsChecked = startBold;
            italicCheck.IsChecked = startItalic;

            if (FontFamily != null)
            {
                foreach (FontFamily family in familyList.Items)
                {
                    if (string.Equals(family.Source, FontFamily.Source, StringComparison.OrdinalIgnoreCase))
                    {
                        familyList.SelectedItem = family;
                        familyList.ScrollIntoView(family);
                        break;
                    }
                }
            }
            UpdateSample();
        }

        private FontFamily GetChosenFamily()
        {
            // With nothing selected the starting family stays.
            FontFamily family = familyList.SelectedItem as FontFamily;
            return family ?? FontFamily;
        }

        private FontWeight GetChosenWeight()
        {
            bool bold = boldCheck.IsChecked == true;
            if (bold == startBold) return startWeight;
            return bold ? FontWeights.Bold : FontWeights.Normal;
        }

        private FontStyle GetChosenStyle()
        {
            bool italic = italicCheck.IsChecked == true;
            if (italic == startItalic) return startStyle;
            return italic ? FontStyles.Italic : FontStyles.Normal;
        }

        private void UpdateSample()
        {
            // The sample shows the choice at the window's own size (the caller sets it for this).
            sampleText.FontFamily = GetChosenFamily();
            sampleText.FontWeight = GetChosenWeight();
            sampleText.FontStyle = GetChosenStyle();
            sampleText.FontSize = FontSize;
        }

        private void FamilyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            UpdateSample();
        }

        private void Choice_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            UpdateSample();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            FontFamily = GetChosenFamily();
            FontWeight = GetChosenWeight();
            FontStyle = GetChosenStyle();
            DialogResult = true;
        }
    }
}
