/*
 * Plain data shapes that SaveGridConfig serializes from a DataGrid and LoadGridConfig reads back:
 * one GridConfiguration per grid, holding one ColumnSettings per column.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TozinProject
{
    public class GridConfiguration
    {
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        /// <summary>
        /// Starts as an empty list, so JSON that has no Columns property still gives a list that
        /// can be looped over.
        /// </summary>
        public List<ColumnSettings> Columns { get; set; } = new List<ColumnSettings>();
    }

    public class ColumnSettings
    {
        public string Header { get; set; }
        public double Width { get; set; }
        public int Index { get; set; }
        public Visibility Visibility { get; set; }
        public ListSortDirection? SortDirection { get; set; }
    }


}
