/*
 * Defines the branches table: column headers and widths, per-cell rendering, search text,
 * per-column sort comparers, expansion lookup and a node equality based on branch GUID. Columns,
 * cells and comparers are matched by localized header text, so BuildColumns,
 * BuildCellRenderFunction, GetColumnText and BuildColumnComparers must all use the same localized
 * names. Rendering reads the highlighted branch, the view mode and the hidden-branches mode
 * through delegates each time it is called, so the current values apply whenever a cell is built.
 * UpdateFontWeightsForRealizedElements restyles rows already on screen without rebuilding them.
 */
using System;
using System.Collections.Generic;

using Avalonia.Media;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    internal static class BranchesViewTreeDefinition
    {
        internal const string NAME = "BranchesTable";
        /// <summary>
        /// Matches the position of the Name column in BuildColumns.
        /// </summary>
        internal const int BRANCHES_NAME_COLUMN_INDEX = 0;

        /// <summary>
        /// Initial widths given to each PlasticTableColumn; the comment column is the widest.
        /// </summary>
        private const int NAME_WIDTH = 292;
        private const int REPOSITORY_WIDTH = 155;
        private const int CREATED_BY_WIDTH = 204;
        private const int CREATION_DATE_WIDTH = 145;
        private const int COMMENT_WIDTH = 450;

        /// <summary>
        /// The order here fixes the column indexes. Name is index 0 and is the only column that
        /// renders an icon ahead of its text.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnName),
                    NAME_WIDTH,
                    PlasticTableColumn.Render.Icon,
                    PlasticTableColumn.Render.CenterText),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnRepository),
                    REPOSITORY_WIDTH,
                    PlasticTableColumn.Render.CenterText),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnCreatedBy),
                    CREATED_BY_WIDTH,
                    PlasticTableColumn.Render.CenterText),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnCreationDate),
                    CREATION_DATE_WIDTH,
                    PlasticTableColumn.Render.CenterText),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnComment),
                    COMMENT_WIDTH,
                    PlasticTableColumn.Render.CenterText)
            };
        }

        /// <summary>
        /// Returns a renderer called per column header and node. The Name column yields two cells:
        /// an icon cell carrying the hidden-branch tooltip, then the name text. Every other column
        /// yields one text cell with no image. The node must be a BranchTreeNode, or the cast
        /// throws InvalidCastException.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell[]> BuildCellRenderFunction(
            Func<BranchInfo> getBranchInfoToHighlightFunc,
            Func<FillBranchesView.ViewMode> getViewModeFunc,
            Func<bool> getIsHiddenBranchesMode)
        {
            return delegate (string columnName, IPlasticTreeNode node) {
                BranchTreeNode branchNode = (BranchTreeNode)node;
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnName))
                {
                    // Both cells get the primary style, so the icon and the name are highlighted
                    // together. A null highlight delegate gives null, and IsHighlighted then
                    // returns false.
                    return new PlasticTableCell[]
                    {
                        new PlasticTableCell(
                            null,
                            (object)RenderHiddenBranchTooltip(getIsHiddenBranchesMode),
                            RenderHiddenBranchIcon(getIsHiddenBranchesMode),
                            RenderStyle(isPrimaryColumn: true,
                                        getBranchInfoToHighlightFunc?.Invoke(),
                                        branchNode.BranchInfo)),
                        new PlasticTableCell(
                            GetColumnText(columnName, branchNode, branchNode.RepositorySpec,
                                            getViewModeFunc.Invoke()),
                            RenderStyle(isPrimaryColumn: true,
                                        getBranchInfoToHighlightFunc?.Invoke(),
                                        branchNode.BranchInfo))
                    };
                }

                // Non-name columns are Normal unless the row's branch is the highlighted one.
                return new PlasticTableCell[]
                {
                    new PlasticTableCell(
                        GetColumnText(columnName, branchNode, branchNode.RepositorySpec,
                                        getViewModeFunc.Invoke()),
                        (IImage)null,
                        RenderStyle(isPrimaryColumn: false,
                                    getBranchInfoToHighlightFunc?.Invoke(),
                                    branchNode.BranchInfo))
                };
            };
        }

        /// <summary>
        /// Search uses the Name column text. In Tree mode that is the short branch name; otherwise
        /// it is whatever RepObjectInfoView returns for that header.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            Func<FillBranchesView.ViewMode> getViewModeFunc)
        {
            return delegate (IPlasticTreeNode node) {
                BranchTreeNode branchNode = (BranchTreeNode)node;
                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnName),
                    branchNode, branchNode.RepositorySpec,
                    getViewModeFunc.Invoke());
            };
        }

        /// <summary>
        /// Two nodes are equal when their branch GUIDs match, so a rebuilt node for the same branch
        /// counts as the same node. Two nulls are equal; a null and a non-null node are not.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return object.Equals(x, y);

                return ((BranchTreeNode)x).BranchInfo.GUID.Equals(
                    ((BranchTreeNode)y).BranchInfo.GUID);
            }

            /// <summary>
            /// Hashing the same GUID keeps this consistent with Equals.
            /// </summary>
            public int GetHashCode(IPlasticTreeNode obj)
            {
                return ((BranchTreeNode)obj).BranchInfo.GUID.GetHashCode();
            }
        }

        /// <summary>
        /// Expansion state comes only from the cache, so any node never collapsed starts expanded.
        /// The tree argument is not used.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction(
            ExpandedNodesCache expandedNodesCache)
        {
            return delegate (IPlasticTree tree, IPlasticTreeNode node) {
                return expandedNodesCache.IsNodeExpanded(node);
            };
        }

        /// <summary>
        /// Only the Name column in Tree view shows the short branch name. Every other case,
        /// including Name in other view modes, defers to RepObjectInfoView for that header.
        /// </summary>
        internal static string GetColumnText(
            string columnName, BranchTreeNode node, RepositorySpec repSpec, FillBranchesView.ViewMode viewMode)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnName)
                    && viewMode == FillBranchesView.ViewMode.Tree)
            {
                return node.ShortBranchName;
            }

            return RepObjectInfoView.GetColumnText(
                repSpec, node.BranchInfo, columnName);
        }

        /// <summary>
        /// Keys are the same localized headers that BuildColumns uses, so sorting by a header finds
        /// its comparer. Name sorts by the full branch name even in Tree mode, where the short name
        /// is shown.
        /// </summary>
        internal static Dictionary<string, IComparer<BranchTreeNode>> BuildColumnComparers()
        {
            Dictionary<string, IComparer<BranchTreeNode>> comparers = new Dictionary<string, IComparer<BranchTreeNode>>();

            comparers.Add(
                PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnName),
                BuildPlasticTableComparer<BranchTreeNode>.Build(PlasticTableColumn.Type.text,
                    r => r.BranchInfo.Name));

            comparers.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.TableColumnRepository),
                BuildPlasticTableComparer<BranchTreeNode>.Build(PlasticTableColumn.Type.text,
                    node => node.RepositorySpec.ToString()));

            // The owner is resolved to a user name on the node's own server before comparing.
            comparers.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.TableColumnCreatedBy),
                BuildPlasticTableComparer<BranchTreeNode>.Build(PlasticTableColumn.Type.text,
                    node => Plastic.API.GetUserName(
                        node.RepositorySpec.Server, node.BranchInfo.Owner)));

            // Typed as Date rather than text, with the local time stamp as the key.
            comparers.Add(
                PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnCreationDate),
                BuildPlasticTableComparer<BranchTreeNode>.Build(
                    PlasticTableColumn.Type.Date,
                    r => r.BranchInfo.LocalTimeStamp));

            comparers.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.TableColumnComment),
                BuildPlasticTableComparer<BranchTreeNode>.Build(PlasticTableColumn.Type.text,
                    r => r.BranchInfo.Comment));

            return comparers;
        }

        /// <summary>
        /// Restyles only the rows the grid has currently realized, for example after the working
        /// branch changes, without rebuilding cells. Rows realized later get their style from the
        /// cell render function instead.
        /// </summary>
        internal static void UpdateFontWeightsForRealizedElements(
            TreeDataGrid tree,
            int primaryColumnIndex,
            BranchInfo workingBranch)
        {
            foreach (Control control in tree.RowsPresenter.GetRealizedElements())
            {
                if (control == null)
                    continue;

                // The row index maps the realized control back to its model node in tree.Rows.
                int rowIndex = ((TreeDataGridRow)control).RowIndex;
                IPlasticTreeNode node = ((IRow<IPlasticTreeNode>)tree.Rows[rowIndex]).Model;

                for (int columnIndex = 0; columnIndex < tree.Columns.Count; columnIndex++)
                {
                    // Cells that are not realized return null and are skipped.
                    Control cell = tree.TryGetCell(columnIndex, rowIndex);
                    if (cell == null)
                        continue;

                    PlasticTableCell.StyleType style = GetStyle(
                        columnIndex == primaryColumnIndex,
                        workingBranch,
                        (BranchTreeNode)node);

                    // Only the first TextBlock below the cell is restyled. The style sets both its
                    // foreground and its font weight.
                    var textBlock = cell.FindDescendantOfType<Avalonia.Controls.TextBlock>(false);
                    textBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(style);
                    textBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(style);
                }
            }
        }

        /// <summary>
        /// Precedence is highlight, then primary, then normal. For example, the working branch's
        /// Comment column is Highlighted, while another branch's Name column is Primary.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(
            bool isPrimaryColumn, BranchInfo workingBranch, BranchTreeNode node)
        {
            if (IsHighlighted(workingBranch, node))
                return PlasticTableCell.StyleType.Highlighted;

            if (isPrimaryColumn)
                return PlasticTableCell.StyleType.Primary;

            return PlasticTableCell.StyleType.Normal;
        }

        /// <summary>
        /// A match needs both Equals and an equal GUID. A null working branch highlights nothing.
        /// </summary>
        static bool IsHighlighted(BranchInfo workingBranch, BranchTreeNode node)
        {
            if (workingBranch == null)
                return false;

            return workingBranch.Equals(node.BranchInfo)
                && workingBranch.GUID.Equals(node.BranchInfo.GUID);
        }

        /// <summary>
        /// Outside hidden-branches mode the tooltip is null, so the icon cell shows none.
        /// </summary>
        internal static string RenderHiddenBranchTooltip(Func<bool> getIsHiddenBranchesMode)
        {
            if (!getIsHiddenBranchesMode())
                return null;

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchAlreadyDeletedTooltip);
        }

        /// <summary>
        /// Every row gets the same icon: MoreAction in hidden-branches mode, BranchBlack otherwise,
        /// both drawn with the Normal theme brush.
        /// </summary>
        internal static IImage RenderHiddenBranchIcon(
            Func<bool> getIsHiddenBranchesMode)
        {
            return PlasticImages.GetImage(getIsHiddenBranchesMode() ?
                PlasticImages.Name.MoreAction :
                PlasticImages.Name.BranchBlack,
                ThemeBrushes.Name.Normal);
        }

        /// <summary>
        /// Counterpart of GetStyle, used when cells are first built. Both must rank styles the same
        /// way, or rows restyled later would change how they look.
        /// </summary>
        internal static PlasticTableCell.StyleType RenderStyle(
            bool isPrimaryColumn,
            BranchInfo highlightedBranchInfo,
            BranchInfo branchInfo)
        {
            if (IsHighlighted(highlightedBranchInfo, branchInfo))
                return PlasticTableCell.StyleType.Highlighted;

            if (isPrimaryColumn)
                return PlasticTableCell.StyleType.Primary;

            return PlasticTableCell.StyleType.Normal;
        }

        /// <summary>
        /// A null highlight means no branch is highlighted; otherwise both Equals and the GUIDs
        /// must match.
        /// </summary>
        internal static bool IsHighlighted(
            BranchInfo highlightedBranchInfo,
            BranchInfo branchInfo)
        {
            if (highlightedBranchInfo == null)
                return false;

            return highlightedBranchInfo.Equals(branchInfo)
                && highlightedBranchInfo.GUID.Equals(branchInfo.GUID);
        }
    }
}
