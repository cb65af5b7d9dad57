/*
 * Holds plain settings for one grid column, with defaults. A column given only Header and
 * PropertyName is auto-width, at least 20 wide, visible, resizable, sortable, reorderable and has
 * a filter box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TozinProject.Controls
{
    /// <summary>
    /// One column of a TozinDataGrid: the entity property it shows and how it looks.
    /// </summary>
    public class TozinColumn
    {
        public string Header { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public DataGridLength Width { get; set; } = DataGridLength.Auto;
        public double MinWidth { get; set; } = 20;
        /// <summary>
        /// Positive infinity puts no upper limit on the width.
        /// </summary>
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public bool IsVisible { get; set; } = true;
        public bool CanUserResize { get; set; } = true;
        public bool CanUserSort { get; set; } = true;
        public bool CanUserReorder { get; set; } = true;
        public bool ShowColumnFilter { get; set; } = true;
        public string FilterPlaceholder { get; set; } = "جستجو";
        public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;
        public string? StringFormat { get; set; }
        /// <summary>
        /// Zero or less keeps the grid's font size.
        /// </summary>
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public Brush? CellForeground { get; set; }
        /// <summary>
        /// Both selectors start null; each maps an object to a brush and may itself return null.
        /// </summary>
        public Func<object?, Brush?>? CellBackgroundSelector { get; set; }
        public Func<object?, Brush?>? CellForegroundSelector { get; set; }
    }
}
