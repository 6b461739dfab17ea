// Stand-in for the maker's AppUiFramework.DataGrid.Table.PlasticTable: a table of rows of one
// type over a TreeDataGrid, with columns, sorting, a text filter and the selection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;

using AppUiFramework.DataGrid.CellPanels;
using PlasticGui;

namespace AppUiFramework.DataGrid.Table
{
    public class PlasticTable<T> : IFilterableTable, IDisposable where T : class
    {
        public TreeDataGrid Table { get { return mTable; } }

        /// <summary>
        /// The filter function gives the rows that a filter text leaves (null: all rows); typing
        /// on the table finds a row by its search text. The column state request has no use in
        /// the stand-in, which keeps no column state.
        /// </summary>
        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> getCell,
            Func<T, string> getSearchText,
            IEqualityComparer<T> equalityComparer,
            Dictionary<string, IComparer<T>> comparers,
            Func<string, IList<T>, IList<T>> filter,
            int columnStateRequest,
            string emptyText,
            bool hideHeaders,
            string name,
            Thickness borderThickness = default,
            Action onSelectionChanged = null)
        {
            mEqualityComparer = equalityComparer ?? EqualityComparer<T>.Default;
            mFilter = filter;
            mEmptyText = emptyText;

            mTable = DataGridColumns.CreateTreeDataGrid(name, !hideHeaders, borderThickness);

            mSource = new FlatTreeDataGridSource<T>(new List<T>());
            mSource.Columns.AddRange(DataGridColumns.Build<T>(
                columns,
                (column, row) => new[] { getCell(column, row) },
                getSearchText,
                column => comparers != null && comparers.TryGetValue(column, out IComparer<T> c) ? c : null));
            mTable.Source = mSource;

            mOnSelectionChanged = onSelectionChanged;
            if (mOnSelectionChanged != null)
                mSource.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
        }

        /// <summary>
        /// The same, with a callback handed the selected rows whenever the selection changes.
        /// </summary>
        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> getCell,
            Func<T, string> getSearchText,
            IEqualityComparer<T> equalityComparer,
            Dictionary<string, IComparer<T>> comparers,
            Func<string, IList<T>, IList<T>> filter,
            int columnStateRequest,
            string emptyText,
            bool hideHeaders,
            string name,
            Thickness borderThickness,
            Action<IEnumerable<T>> onSelectionChanged)
            : this(columns, getCell, getSearchText, equalityComparer, comparers, filter,
                columnStateRequest, emptyText, hideHeaders, name, borderThickness, (Action)null)
        {
            mSource.RowSelection.SelectionChanged +=
                (s, e) => onSelectionChanged(mSource.RowSelection.SelectedItems);
        }

        /// <summary>
        /// Shows the entries of a collection that changes: the table follows its changes.
        /// </summary>
        public void FillEntriesAndSelectRows(ObservableCollection<T> entries, List<T> rowsToSelect, string filterText)
        {
            entries.CollectionChanged += (s, e) =>
                FillEntriesAndSelectRows(new List<T>(entries), null, mFilterText);
            FillEntriesAndSelectRows(new List<T>(entries), rowsToSelect, filterText);
        }

        /// <summary>
        /// Shows the entries that the filter text leaves, and selects the given rows (or, with
        /// none given, the rows that were selected before, where they are still shown).
        /// </summary>
        public void FillEntriesAndSelectRows(List<T> entries, List<T> rowsToSelect, string filterText)
        {
            mEntries = entries;
            mFilterText = filterText;
            Refill(rowsToSelect ?? new List<T>(mSource.RowSelection.SelectedItems));
        }

        public T GetSelectedRow()
        {
            return mSource.RowSelection.SelectedItem;
        }

        public int GetSelectedRowsCount()
        {
            return mSource.RowSelection.Count;
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mFilterText = filter.Text;
            Refill(new List<T>(mSource.RowSelection.SelectedItems));
        }

        public void Dispose()
        {
            if (mOnSelectionChanged != null)
                mSource.RowSelection.SelectionChanged -= RowSelection_SelectionChanged;

            mSource.Dispose();
        }

        void Refill(List<T> rowsToSelect)
        {
            IList<T> shown = mFilter == null || string.IsNullOrEmpty(mFilterText) ?
                mEntries : mFilter(mFilterText, mEntries);
            List<T> items = new List<T>(shown);

            mSource.Items = items;

            for (int i = 0; i < items.Count; i++)
            {
                if (rowsToSelect.Exists(r => mEqualityComparer.Equals(r, items[i])))
                    mSource.RowSelection.Select(new IndexPath(i));
            }

            EmptyText.Show(mTable, items.Count == 0 ? mEmptyText : null);
        }

        void RowSelection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs<T> e)
        {
            mOnSelectionChanged();
        }

        List<T> mEntries = new List<T>();
        string mFilterText;

        readonly TreeDataGrid mTable;
        readonly FlatTreeDataGridSource<T> mSource;
        readonly IEqualityComparer<T> mEqualityComparer;
        readonly Func<string, IList<T>, IList<T>> mFilter;
        readonly string mEmptyText;
        readonly Action mOnSelectionChanged;
    }
}
