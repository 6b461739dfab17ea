using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// A saved filter of a filter popup's left column: a flat button across the column, its
    /// content left aligned; the caller sets the content.
    /// </summary>
    internal static class BuildSavedFilterButton
    {
        internal static Button Build()
        {
            return new Button
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(8, 4),
                MinHeight = 28,
                FontSize = 13,
                Cursor = Cursors.Hand
            };
        }
    }
}
