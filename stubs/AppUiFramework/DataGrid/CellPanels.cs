// Stand-in for the maker's AppUiFramework table cells: what a cell shows (text, image, tooltip)
// in which style, and the panel built for it in a table row.
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class PlasticTableCell
    {
        /// <summary>
        /// BranchOrigin: the name column of a query view; Dimmed: its other columns.
        /// </summary>
        public enum StyleType { Normal, Primary, Highlighted, ListViewLabel, ListViewLabelNameColumn, BranchOrigin, Dimmed }

        public enum ColorType { None }

        public readonly string Text;
        public readonly object Tooltip;
        public readonly IImage Image;
        public readonly StyleType Style;
        public readonly ColorType Color;

        public PlasticTableCell(string text)
            : this(text, null, null, StyleType.Normal) { }

        public PlasticTableCell(string text, IImage image)
            : this(text, null, image, StyleType.Normal) { }

        public PlasticTableCell(string text, StyleType style)
            : this(text, null, null, style) { }

        public PlasticTableCell(string text, IImage image, StyleType style)
            : this(text, null, image, style) { }

        public PlasticTableCell(string text, object tooltip, IImage image, StyleType style)
        {
            Text = text;
            Tooltip = tooltip;
            Image = image;
            Style = style;
        }

        public PlasticTableCell(string text, IImage image, StyleType style, ColorType color)
            : this(text, null, image, style)
        {
            Color = color;
        }
    }

    public static class PlasticTableCellBuilder
    {
        /// <summary>
        /// The cells of one column of a row, side by side, centered or from the left: each one's
        /// image (where the column shows images) and text.
        /// </summary>
        public static Control Build(PlasticTableCell[] cells, bool showImages, bool bCentered = false)
        {
            StackPanel result = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                Margin = new Avalonia.Thickness(4, 2),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = bCentered ? HorizontalAlignment.Center : HorizontalAlignment.Left
            };

            foreach (PlasticTableCell cell in cells)
            {
                if (showImages && cell.Image != null)
                {
                    Image image = new Image { Source = cell.Image, Width = 16, Height = 16 };
                    ToolTip.SetTip(image, cell.Tooltip);
                    result.Children.Add(image);
                }

                if (cell.Text == null)
                    continue;

                result.Children.Add(new TextBlock
                {
                    Text = cell.Text,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = GetTextBlockForeground(cell.Style, cell.Color),
                    FontWeight = GetTextBlockFontWeight(cell.Style)
                });
            }

            return result;
        }

        public static IBrush GetTextBlockForeground(PlasticTableCell.StyleType style)
        {
            return GetTextBlockForeground(style, PlasticTableCell.ColorType.None);
        }

        /// <summary>
        /// Dimmed cells are grey, the rest in the normal colour.
        /// </summary>
        public static IBrush GetTextBlockForeground(PlasticTableCell.StyleType style, PlasticTableCell.ColorType color)
        {
            return ThemeBrushes.GetBrush(style == PlasticTableCell.StyleType.Dimmed ?
                ThemeBrushes.Name.InactiveDialogText : ThemeBrushes.Name.Normal);
        }

        /// <summary>
        /// Highlighted cells are bold, name columns semi-bold, the rest normal.
        /// </summary>
        public static FontWeight GetTextBlockFontWeight(PlasticTableCell.StyleType style)
        {
            switch (style)
            {
                case PlasticTableCell.StyleType.Highlighted:
                    return FontWeight.Bold;
                case PlasticTableCell.StyleType.ListViewLabelNameColumn:
                    return FontWeight.SemiBold;
                default:
                    return FontWeight.Normal;
            }
        }
    }
}
