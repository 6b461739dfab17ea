// Stand-in for the maker's AppUiFramework data grid basics, over Avalonia.Controls.TreeDataGrid:
// the selection types, the columns built from PlasticTableColumns, the double-tap on a row, the
// expanders property and the table that a filter entry filters.
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.VisualTree;

using AppUiFramework.DataGrid.CellPanels;

namespace AppUiFramework
{
    /// <summary>
    /// A table whose rows a filter entry filters.
    /// </summary>
    public interface IFilterableTable
    {
        void ApplyFilter(PlasticGui.Filter filter);
    }
}

namespace AppUiFramework.DataGrid
{
    public enum SelectionType { Single, Multiple }

    public static class ProcessDataGridEvent
    {
        /// <summary>
        /// Runs the action only when the double tap was on a row, not on the headers or on the
        /// empty space below the rows.
        /// </summary>
        public static void DoubleTapped(TreeDataGrid tree, Action action, RoutedEventArgs args)
        {
            if (args.Source is Visual visual && visual.FindAncestorOfType<TreeDataGridRow>(true) != null)
                action();
        }
    }

    public static class DataGridOperations
    {
        /// <summary>
        /// The object shown in a row of the grid, by the row's index.
        /// </summary>
        public static T GetNodeAtRow<T>(TreeDataGrid tree, int rowIndex)
        {
            return (T)tree.Rows[rowIndex].Model;
        }
    }

    internal static class DataGridColumns
    {
        /// <summary>
        /// A TreeDataGrid with the TreeDataGrid theme loaded into the application.
        /// </summary>
        internal static TreeDataGrid CreateTreeDataGrid(
            string name, bool showHeaders, Thickness borderThickness)
        {
            if (Application.Current != null && !mbThemeLoaded)
            {
                Application.Current.Styles.Add(new StyleInclude(new Uri("avares://Stubs"))
                {
                    Source = new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml")
                });
                mbThemeLoaded = true;
            }

            return new TreeDataGrid
            {
                Name = name,
                ShowColumnHeaders = showHeaders,
                BorderThickness = borderThickness,
                BorderBrush = Theme.ThemeBrushes.GetBrush(Theme.ThemeBrushes.Name.BorderTextEdit),
                CanUserSortColumns = true
            };
        }

        /// <summary>
        /// One column for each PlasticTableColumn (a width of int.MaxValue fills what the other
        /// columns leave): its cells are built from the cell function,
        /// it sorts with the comparer of its title (none: it doesn't sort), and typing on the
        /// table finds a row by the search text.
        /// </summary>
        internal static List<TemplateColumn<TModel>> Build<TModel>(
            PlasticTableColumn[] columns,
            Func<string, TModel, PlasticTableCell[]> getCells,
            Func<TModel, string> getSearchText,
            Func<string, IComparer<TModel>> getComparer)
        {
            List<TemplateColumn<TModel>> result = new List<TemplateColumn<TModel>>();

            foreach (PlasticTableColumn column in columns)
            {
                IComparer<TModel> comparer = getComparer(column.Name);

                TemplateColumnOptions<TModel> options = new TemplateColumnOptions<TModel>
                {
                    CanUserSortColumn = comparer != null,
                    IsTextSearchEnabled = getSearchText != null,
                    TextSearchValueSelector = getSearchText
                };

                if (comparer != null)
                {
                    options.CompareAscending = comparer.Compare;
                    options.CompareDescending = (x, y) => comparer.Compare(y, x);
                }

                result.Add(new TemplateColumn<TModel>(
                    column.Name,
                    new FuncDataTemplate<TModel>((model, scope) => model == null ? null :
                        PlasticTableCellBuilder.Build(getCells(column.Name, model), column.ShowsImages(),
                            column.CellsAlignment == PlasticTableColumn.Alignment.Center)),
                    null,
                    column.Width == int.MaxValue ? GridLength.Star :
                        new GridLength(column.Width, GridUnitType.Pixel),
                    options));
            }

            return result;
        }

        static bool mbThemeLoaded;
    }
}

namespace AppUiFramework.Layout
{
    public static class TreeDataGridProperties
    {
        /// <summary>
        /// Whether a tree shows its nodes' children under expanders; without them it lists only
        /// the top nodes.
        /// </summary>
        public static readonly AttachedProperty<bool> AreExpandersVisibleProperty =
            AvaloniaProperty.RegisterAttached<TreeDataGrid, bool>(
                "AreExpandersVisible", typeof(TreeDataGridProperties), true);

        public static void SetAreExpandersVisible(TreeDataGrid tree, bool value)
        {
            tree.SetValue(AreExpandersVisibleProperty, value);
        }

        public static bool GetAreExpandersVisible(TreeDataGrid tree)
        {
            return tree.GetValue(AreExpandersVisibleProperty);
        }
    }
}

namespace AppUiFramework.DataGrid
{
    internal static class EmptyText
    {
        /// <summary>
        /// Shows the text over the table (null: nothing).
        /// </summary>
        internal static void Show(TreeDataGrid tree, string text)
        {
            Avalonia.Controls.Primitives.AdornerLayer.SetAdorner(tree, string.IsNullOrEmpty(text) ? null :
                new TextBlock
                {
                    Text = text,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    IsHitTestVisible = false
                });
        }
    }
}
