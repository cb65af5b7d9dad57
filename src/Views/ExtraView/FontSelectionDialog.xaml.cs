/*
 * Lets the user pick a font family from the installed system fonts, and a size from a list or
 * typed text, and previews both on TxtPreview. SelectedFontFamily and SelectedFontSize start as
 * the values passed in and change only on Accept, so a cancelled dialog returns them unchanged.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TozinProject.Views.ExtraView
{
    /// <summary>
    /// Picks a font family and size for a grid, starting from the grid's own.
    /// </summary>
    public partial class FontSelectionDialog : Window
    {
        public string SelectedFontFamily { get; private set; }
        public double SelectedFontSize { get; private set; }

        public FontSelectionDialog(FontFamily currentFontFamily, double currentFontSize)
        {
            InitializeComponent();
            SelectedFontFamily = currentFontFamily.Source;
            SelectedFontSize = currentFontSize;

            // Family names are sorted. If the current family's Source is not in the list, nothing
            // is selected and the preview keeps its default family.
            LstFontFamily.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(s => s).ToList();
            LstFontFamily.SelectedItem = SelectedFontFamily;
            LstFontFamily.ScrollIntoView(SelectedFontFamily);
            CmbFontSize.ItemsSource = new double[] { 8, 9, 10, 11, 12, 13, 14, 16, 18, 20, 22, 24, 28 };
            CmbFontSize.Text = currentFontSize.ToString();
            // Called once with null arguments so the preview shows the starting font before any
            // selection changes.
            Preview_Changed(null, null);
        }

        private void Preview_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (LstFontFamily.SelectedItem is string family)
                TxtPreview.FontFamily = new FontFamily(family);
            if (ReadFontSize() is double size)
                TxtPreview.FontSize = size;
        }

        private double? ReadFontSize()
        {
            // A picked list item wins over typed text. Text that does not parse, or a size of 0 or
            // less, gives null.
            string text = CmbFontSize.SelectedItem?.ToString() ?? CmbFontSize.Text;
            return double.TryParse(text, out double size) && size > 0 ? size : null;
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            if (LstFontFamily.SelectedItem is string family)
                SelectedFontFamily = family;
            // An unusable size keeps the earlier size, and with no family selected the family
            // stays as it was.
            SelectedFontSize = ReadFontSize() ?? SelectedFontSize;
            DialogResult = true;
        }
    }
}
