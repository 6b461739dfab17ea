// Stand-in for the maker's AppUiFramework.DataGrid.Tree.PlasticTree: a tree of nodes over a
// TreeDataGrid, with columns (a column's cell may be several: an icon and a text), sorting, a
// text filter, the nodes' expanded state and the selection.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Layout;
using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public class PlasticTree<T> : IPlasticTree, IFilterableTable, IDisposable where T : IPlasticTreeNode
    {
        public TreeDataGrid Tree { get { return mTree; } }

        /// <summary>
        /// isExpanded tells which nodes start expanded (null: none); onExpanded and onCollapsed
        /// hear of the user's expanding and collapsing. The filter keeps the nodes with a column
        /// that holds its text, and the nodes above them.
        /// </summary>
        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell[]> getCells,
            Func<IPlasticTreeNode, string> getSearchText,
            Func<IPlasticTree, IPlasticTreeNode, bool> isExpanded,
            Action<IPlasticTreeNode> onExpanded,
            Action<IPlasticTreeNode> onCollapsed,
            IEqualityComparer<IPlasticTreeNode> equalityComparer,
            Dictionary<string, IComparer<T>> comparers,
            SelectionType selectionType,
            string emptyText,
            bool showHeaders,
            string name,
            Thickness borderThickness,
            Action onSelectionChanged,
            ContextMenu contextMenu)
        {
            mColumnNames = PlasticTableColumn.GetColumnNames(columns);
            mGetCells = getCells;
            mIsExpanded = isExpanded;
            mOnExpanded = onExpanded;
            mOnCollapsed = onCollapsed;
            mEqualityComparer = equalityComparer ?? EqualityComparer<IPlasticTreeNode>.Default;
            mEmptyText = emptyText;
            mOnSelectionChanged = onSelectionChanged;

            mTree = DataGridColumns.CreateTreeDataGrid(name, showHeaders, borderThickness);
            mTree.ContextMenu = contextMenu;

            List<TemplateColumn<IPlasticTreeNode>> treeColumns = DataGridColumns.Build<IPlasticTreeNode>(
                columns, getCells, getSearchText,
                column => comparers != null && comparers.TryGetValue(column, out IComparer<T> c) ?
                    Comparer<IPlasticTreeNode>.Create((x, y) => c.Compare((T)x, (T)y)) : null);

            mSource = new HierarchicalTreeDataGridSource<IPlasticTreeNode>(new List<IPlasticTreeNode>());
            mSource.Columns.Add(new HierarchicalExpanderColumn<IPlasticTreeNode>(
                treeColumns[0], GetShownChildren));
            mSource.Columns.AddRange(treeColumns.Skip(1));
            mSource.RowSelection.SingleSelect = selectionType == SelectionType.Single;
            mSource.RowExpanded += Source_RowExpanded;
            mSource.RowCollapsed += Source_RowCollapsed;
            mSource.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
            mTree.Source = mSource;
        }

        /// <summary>
        /// Shows the nodes that the filter leaves, keeping selected the nodes that were selected
        /// and are still shown.
        /// </summary>
        public void Fill(List<T> nodes, Filter filter)
        {
            mNodes = nodes.Cast<IPlasticTreeNode>().ToList();
            mFilter = filter ?? new Filter(null);
            Refill();
        }

        public List<IPlasticTreeNode> GetAllSelection()
        {
            return mSource.RowSelection.SelectedItems.ToList();
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mFilter = filter;
            Refill();
        }

        public void Dispose()
        {
            mSource.RowExpanded -= Source_RowExpanded;
            mSource.RowCollapsed -= Source_RowCollapsed;
            mSource.RowSelection.SelectionChanged -= RowSelection_SelectionChanged;
            mSource.Dispose();
        }

        void Refill()
        {
            List<IPlasticTreeNode> selected = GetAllSelection();

            mShownChildren.Clear();
            List<IPlasticTreeNode> roots = mNodes.Where(IsShown).ToList();
            mSource.Items = roots;

            SelectAndExpand(roots, IndexPath.Unselected, selected);

            EmptyText.Show(mTree, roots.Count == 0 ? mEmptyText : null);
        }

        /// <summary>
        /// Shown are the nodes that match the filter and those with a shown node below them.
        /// </summary>
        bool IsShown(IPlasticTreeNode node)
        {
            List<IPlasticTreeNode> children = node.Children.Where(IsShown).ToList();
            mShownChildren[node] = children;
            return children.Count > 0 || mFilter.IsMatch(new Row(this, node), mColumnNames);
        }

        IEnumerable<IPlasticTreeNode> GetShownChildren(IPlasticTreeNode node)
        {
            if (!TreeDataGridProperties.GetAreExpandersVisible(mTree))
                return null;

            return mShownChildren.TryGetValue(node, out List<IPlasticTreeNode> children) ? children : null;
        }

        void SelectAndExpand(List<IPlasticTreeNode> nodes, IndexPath parent, List<IPlasticTreeNode> selected)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                IndexPath path = parent.Append(i);

                if (selected.Exists(s => mEqualityComparer.Equals(s, nodes[i])))
                    mSource.RowSelection.Select(path);

                IEnumerable<IPlasticTreeNode> children = GetShownChildren(nodes[i]);
                if (children == null || mIsExpanded == null || !mIsExpanded(this, nodes[i]))
                    continue;

                mSource.Expand(path);
                SelectAndExpand(children.ToList(), path, selected);
            }
        }

        void Source_RowExpanded(object sender, RowEventArgs<HierarchicalRow<IPlasticTreeNode>> e)
        {
            mOnExpanded?.Invoke(e.Row.Model);
        }

        void Source_RowCollapsed(object sender, RowEventArgs<HierarchicalRow<IPlasticTreeNode>> e)
        {
            mOnCollapsed?.Invoke(e.Row.Model);
        }

        void RowSelection_SelectionChanged(
            object sender, TreeSelectionModelSelectionChangedEventArgs<IPlasticTreeNode> e)
        {
            mOnSelectionChanged?.Invoke();
        }

        class Row : Filter.IFilterableRow
        {
            internal Row(PlasticTree<T> tree, IPlasticTreeNode node)
            {
                mTree = tree;
                mNode = node;
            }

            string Filter.IFilterableRow.GetColumnText(string columnName)
            {
                return string.Join(" ", mTree.mGetCells(columnName, mNode).
                    Where(c => c.Text != null).Select(c => c.Text));
            }

            readonly PlasticTree<T> mTree;
            readonly IPlasticTreeNode mNode;
        }

        List<IPlasticTreeNode> mNodes = new List<IPlasticTreeNode>();
        Filter mFilter = new Filter(null);

        readonly Dictionary<IPlasticTreeNode, List<IPlasticTreeNode>> mShownChildren =
            new Dictionary<IPlasticTreeNode, List<IPlasticTreeNode>>();
        readonly TreeDataGrid mTree;
        readonly HierarchicalTreeDataGridSource<IPlasticTreeNode> mSource;
        readonly List<string> mColumnNames;
        readonly Func<string, IPlasticTreeNode, PlasticTableCell[]> mGetCells;
        readonly Func<IPlasticTree, IPlasticTreeNode, bool> mIsExpanded;
        readonly Action<IPlasticTreeNode> mOnExpanded;
        readonly Action<IPlasticTreeNode> mOnCollapsed;
        readonly IEqualityComparer<IPlasticTreeNode> mEqualityComparer;
        readonly string mEmptyText;
        readonly Action mOnSelectionChanged;
    }
}
