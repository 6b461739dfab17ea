/*
 * Builds what a query-result table needs for six view types: the columns, per-column sort
 * comparers, a cell-render delegate, a search-key delegate, a text filter, and a pass that
 * restyles cells already on screen when the highlighted row changes. BuildColumns picks a nested
 * per-view class by ViewType and also stores the column titles in the shared static mColumnNames.
 * The filter builder and the restyling pass later read those titles, so BuildColumns must run
 * before either of them. Rows arrive as plain objects that are either a RepObjectInfo or a
 * ViewQueryResult.ExtendedRepObjectInfo wrapping one together with its own repository, and the
 * private helpers unwrap both shapes. Comparers are keyed by the same localized header strings the
 * columns are titled with, and that shared string is what ties a column to its sort.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.QueryViews;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Theme;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    /// <summary>
    /// Holds no instance state; its one mutable value is the static mColumnNames, which is shared
    /// by every caller in the process.
    /// </summary>
    internal static class QueryViewTableDefinition
    {
        internal const string BRANCHES_EXPLORER_NAME = "BranchesExplorerTable";
        internal const string CHANGESETS_NAME = "ChangesetsTable";
        internal const string CHANGESETS_EXPLORER_NAME = "ChangesetsExplorerTable";
        internal const string LABELS_NAME = "LabelsTable";
        internal const string CODE_REVIEWS_NAME = "CodeReviewsTable";
        internal const string ATTRIBUTES_NAME = "AttributesTable";
        internal const string SHELVES_NAME = "ShelvesTable";
        internal const string DELETED_NAME = "DeletedItemsTable";

        /// <summary>
        /// Index of the Changesets Name column, which comes first in Changesets.BuildColumns and
        /// sorts by changeset id. Reordering that array means this value must change with it.
        /// </summary>
        internal const int CHANGESETS_CHANGESET_NUMBER_COLUMN_INDEX = 0;

        /// <summary>
        /// Returns the column set for the given view and, as a side effect, replaces mColumnNames
        /// with those columns' titles. A view type not listed in the switch leaves columns null,
        /// and that null is both handed to GetColumnNames and returned to the caller.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(ViewType viewType)
        {
            PlasticTableColumn[] columns = null;

            switch (viewType)
            {
                case ViewType.ChangesetsView:
                    columns = Changesets.BuildColumns();
                    break;
                case ViewType.LabelsView:
                    columns = Labels.BuildColumns();
                    break;
                case ViewType.CodeReviewsView:
                    columns = CodeReviews.BuildColumns();
                    break;
                case ViewType.AttributesView:
                    columns = Attributes.BuildColumns();
                    break;
                case ViewType.ShelvesView:
                    columns = Shelves.BuildColumns();
                    break;
                case ViewType.DeletedView:
                    columns = DeletedItems.BuildColumns();
                    break;
            }

            // This assignment is the only writer of mColumnNames. Building a second view's columns
            // overwrites the names recorded for the first, so the filter and the restyling pass
            // follow whichever view was built last.
            mColumnNames = PlasticTableColumn.GetColumnNames(columns);

            return columns;
        }

        /// <summary>
        /// Returns a dictionary from localized column title to comparer for the given view, or null
        /// for a view type the switch does not cover. The provider object is passed down rather
        /// than its value, so comparers that need a server resolve it when they run, not when they
        /// are built.
        /// </summary>
        internal static Dictionary<string, System.Collections.Generic.IComparer<object>> BuildColumnComparers(
            ViewType viewType, IGetRepositorySpec getRepositorySpec)
        {
            Dictionary<string, System.Collections.Generic.IComparer<object>> comparers = null;

            switch (viewType)
            {
                case ViewType.ChangesetsView:
                    comparers = Changesets.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.LabelsView:
                    comparers = Labels.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.CodeReviewsView:
                    comparers = CodeReviews.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.AttributesView:
                    comparers = Attributes.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.ShelvesView:
                    comparers = Shelves.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.DeletedView:
                    comparers = DeletedItems.BuildColumnComparers(getRepositorySpec);
                    break;
            }

            return comparers;
        }

        /// <summary>
        /// Builds the delegate the table calls once per cell. Each call yields a one-element cell
        /// array whose text, image and style are computed afresh. The repository spec and the
        /// highlighted object are fetched from their providers on every call, so a change to either
        /// shows on the next render without rebuilding the delegate. A null
        /// getObjectInfoToHighlightFunc means no row is ever highlighted, and a null
        /// getColumnImageFunc leaves non-primary columns without images.
        /// </summary>
        internal static Func<string, object, PlasticTableCell[]> BuildCellRenderFunction(
            IGetRepositorySpec getRepositorySpec,
            PlasticImages.Name primaryColumnIconName,
            string primaryColumnName,
            Func<object> getObjectInfoToHighlightFunc = null,
            Func<string, object, IImage> getColumnImageFunc = null)
        {
            return delegate(string columnName, object objectInfo)
            {
                // Primary-column status comes from an exact string match on the title, so
                // primaryColumnName must be the localized header as built. A mismatch leaves every
                // column dimmed and without the primary icon.
                bool isPrimaryColumn = columnName == primaryColumnName;
                return new PlasticTableCell[]
                {
                    new PlasticTableCell(
                        GetColumnText(columnName, objectInfo, getRepositorySpec.Get()),
                        GetColumnImage(columnName, isPrimaryColumn, objectInfo, primaryColumnIconName, getColumnImageFunc),
                        GetStyle(isPrimaryColumn, getObjectInfoToHighlightFunc != null ? getObjectInfoToHighlightFunc() : null, objectInfo),
                        PlasticTableCell.ColorType.None)
                };
            };
        }

        /// <summary>
        /// The search key is always the primary column's text, whatever column is in view. For an
        /// ExtendedRepObjectInfo row, that text is produced with the row's own repository rather
        /// than the provider's.
        /// </summary>
        internal static Func<object, string> BuildSearchValueFunction(
            IGetRepositorySpec getRepositorySpec,
            string primaryColumnName)
        {
            return (objectInfo) =>
            {
                return GetColumnText(
                    primaryColumnName, objectInfo, getRepositorySpec.Get());
            };
        }

        /// <summary>
        /// Reads mColumnNames at the moment this is called, so BuildColumns for the same view must
        /// already have run. The text the filter matches against comes from GetColumnText, with the
        /// repository spec fetched on each lookup.
        /// </summary>
        internal static Func<string, IList<object>, IList<object>> BuildFilterFunction(
            IGetRepositorySpec getRepositorySpec)
        {
            return new TableFilter<object>(
                mColumnNames,
                GetColumnTextFunction(getRepositorySpec)).Filter;
        }

        /// <summary>
        /// Restyles cells the grid has already realized without rebuilding them, so a change of
        /// highlighted row can be shown in place. For each realized row it recovers the row's data
        /// object. Then, for each column index up to the count of mColumnNames, it recomputes the
        /// style and writes the matching foreground brush and font weight into the cell's
        /// TextBlock. primaryColumnIndex picks the column that gets the primary style when the row
        /// is not highlighted.
        /// </summary>
        internal static void UpdateFontWeightsForRealizedElements(
            TreeDataGrid tree, int primaryColumnIndex, object highlightedTag)
        {
            foreach (Control element in tree.RowsPresenter.GetRealizedElements())
            {
                // A null entry is skipped so that the cast below only ever sees real row elements.
                if (element == null)
                    continue;

                // Each realized element is cast to TreeDataGridRow. Its RowIndex is what maps the
                // visual row back to its data object.
                int rowIndex = ((TreeDataGridRow)element).RowIndex;
                object objectInfo = DataGridOperations.GetNodeAtRow<object>(
                    tree, rowIndex);

                // Columns are walked by position and bounded by the count of mColumnNames, not by
                // the grid, so those names must describe the same view this grid shows.
                for (int colIndex = 0; colIndex < mColumnNames.Count; colIndex++)
                {
                    // A column with no realized cell at this row returns null and is left
                    // untouched.
                    Control control = tree.TryGetCell(colIndex, rowIndex);

                    if (control == null)
                        continue;

                    PlasticTableCell.StyleType style = GetStyle(
                        colIndex == primaryColumnIndex, highlightedTag, objectInfo);

                    // The first TextBlock descendant of the cell control receives both the brush
                    // and the weight set below.
                    TextBlock textBlock =
                        control.FindDescendantOfType<TextBlock>();

                    // ColorType.None matches what BuildCellRenderFunction passes, so a restyled
                    // cell gets the same brush a fresh render would give it for that style.
                    textBlock.Foreground =
                        PlasticTableCellBuilder.GetTextBlockForeground(
                            style, PlasticTableCell.ColorType.None);

                    textBlock.FontWeight =
                        PlasticTableCellBuilder.GetTextBlockFontWeight(style);
                }
            }
        }

        /// <summary>
        /// Wraps GetColumnText for the filter and fetches the repository spec on every call instead
        /// of capturing it once.
        /// </summary>
        static Func<string, object, string> GetColumnTextFunction(
            IGetRepositorySpec getRepositorySpec)
        {
            return delegate(string columnName, object objectInfo)
            {
                return GetColumnText(
                    columnName, objectInfo, getRepositorySpec.Get());
            };
        }

        /// <summary>
        /// Normalizes the two row shapes. An ExtendedRepObjectInfo yields its inner RepObjectInfo,
        /// and anything else goes through an as-cast, so null or an object of an unrelated type
        /// comes back as null instead of throwing.
        /// </summary>
        static RepObjectInfo GetRepObjectInfo(object objectInfo)
        {
            if (objectInfo is ViewQueryResult.ExtendedRepObjectInfo)
                return ((ViewQueryResult.ExtendedRepObjectInfo)objectInfo).RepObjectInfo;

            return objectInfo as RepObjectInfo;
        }

        /// <summary>
        /// Sort key for the Repository columns. Only ExtendedRepObjectInfo rows carry their own
        /// repository, which is returned in its string form. Plain RepObjectInfo rows all give the
        /// empty string, so they compare equal to one another under that column.
        /// </summary>
        static string GetRepSpec(object objectInfo)
        {
            if (objectInfo is ViewQueryResult.ExtendedRepObjectInfo)
                return ((ViewQueryResult.ExtendedRepObjectInfo)objectInfo).RepSpec.ToString();

            return string.Empty;
        }

        /// <summary>
        /// Picks one of three styles with a fixed precedence: a highlighted row wins in every
        /// column, then the primary column gets BranchOrigin, and every other cell is Dimmed. For
        /// example, the row matching the highlighted tag is Highlighted in its primary column too.
        /// With no highlighted tag, a row shows BranchOrigin in its primary column and Dimmed
        /// everywhere else.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(
            bool isPrimaryColumn,
            object highlightedTag,
            object objectInfo)
        {
            if (IsHighlighted(highlightedTag, objectInfo))
                return PlasticTableCell.StyleType.Highlighted;

            if (isPrimaryColumn)
                return PlasticTableCell.StyleType.BranchOrigin;

            return PlasticTableCell.StyleType.Dimmed;
        }

        /// <summary>
        /// Produces a cell's text by delegating to RepObjectInfoView. An ExtendedRepObjectInfo
        /// supplies its own repository spec, and the repSpec argument is then ignored. Any other
        /// object is cast to RepObjectInfo and paired with repSpec, so an object of an unrelated
        /// type throws InvalidCastException here.
        /// </summary>
        internal static string GetColumnText(
            string columnName, object objectInfo, RepositorySpec repSpec)
        {
            if (objectInfo is ViewQueryResult.ExtendedRepObjectInfo)
            {
                ViewQueryResult.ExtendedRepObjectInfo extendedObject =
                    (ViewQueryResult.ExtendedRepObjectInfo)objectInfo;

                return RepObjectInfoView.GetColumnText(
                    extendedObject.RepSpec, extendedObject.RepObjectInfo, columnName);
            }

            return RepObjectInfoView.GetColumnText(
                repSpec, (RepObjectInfo)objectInfo, columnName);
        }

        /// <summary>
        /// A null tag means nothing is highlighted. Otherwise both objects are unwrapped to their
        /// RepObjectInfo, so an extended row and a plain row for the same object can match. A match
        /// needs both Equals and equal GUIDs to hold.
        /// </summary>
        static bool IsHighlighted(object highlightedTag, object objectInfo)
        {
            if (highlightedTag == null)
                return false;

            RepObjectInfo repObject = GetRepObjectInfo(highlightedTag);
            RepObjectInfo repObjectToCompare = GetRepObjectInfo(objectInfo);

            return repObject.Equals(repObjectToCompare)
                && repObject.GUID.Equals(repObjectToCompare.GUID);
        }

        /// <summary>
        /// The primary column always shows primaryColumnIconName drawn with the Visual theme brush,
        /// whatever the row or style. Other columns get whatever getColumnImageFunc returns, or no
        /// image when that function is null.
        /// </summary>
        internal static IImage GetColumnImage(
            string columnName,
            bool isPrimaryColumn,
            object objectInfo,
            PlasticImages.Name primaryColumnIconName,
            Func<string, object, IImage> getColumnImageFunc)
        {
            if (isPrimaryColumn)
                return PlasticImages.GetImage(primaryColumnIconName, ThemeBrushes.Name.Visual);

            return getColumnImageFunc == null ?
                null : getColumnImageFunc(columnName, objectInfo);
        }

        /// <summary>
        /// Columns and sort rules for the changesets view. The id and branch helpers cast each
        /// unwrapped row to ChangesetInfo.
        /// </summary>
        static class Changesets
        {
            /// <summary>
            /// Seven columns in display order, with Name first, which
            /// CHANGESETS_CHANGESET_NUMBER_COLUMN_INDEX relies on. The titles must stay identical
            /// to the comparer keys below; both come from the same localization names.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new PlasticTableColumn[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.NameHeader),
                        CHANGESET_NUMBER_WIDTH,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CreationDateHeader),
                        CREATION_DATE_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderCreatedBy),
                        CREATED_BY_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CommentHeader),
                        COMMENT_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderBranch),
                        BRANCH_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Repository),
                        REPOSITORY_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Guid),
                        GUID_WIDTH,
                        PlasticTableColumn.Render.Text)
                };
            }

            /// <summary>
            /// Keys are the localized header strings, the same ones used as column titles, so each
            /// sort is found by its column's title. Dictionary.Add throws ArgumentException if two
            /// headers ever localize to the same text.
            /// </summary>
            internal static Dictionary<string, System.Collections.Generic.IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                Dictionary<string, System.Collections.Generic.IComparer<object>> comparers =
                    new Dictionary<string, System.Collections.Generic.IComparer<object>>();

                // The Name column sorts as an integer on the changeset id rather than on its text.
                // Ids 9 and 10 therefore order as 9 then 10, not the string order 10 then 9.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Int,
                        delegate(object objectInfo) { return GetId(objectInfo); }));

                // Creation dates are compared as Date values taken from LocalTimeStamp.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Date,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).LocalTimeStamp; }));

                // Sorts by the resolved user name rather than the raw owner value. The server
                // comes from the repository spec, which is fetched each time the delegate runs.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.HeaderCreatedBy),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo)
                        {
                            return Plastic.API.GetUserName(
                                getRepositorySpec.Get().Server,
                                GetRepObjectInfo(objectInfo).Owner);
                        }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CommentHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).Comment; }));

                // The cache lookup uses the provider's current repository spec, fetched each time
                // the delegate runs.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.HeaderBranch),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetBranch(getRepositorySpec.Get(), objectInfo); }));

                // The repository key is empty for plain rows; see GetRepSpec.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Repository),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepSpec(objectInfo); }));

                // Declared as a String column, so GUID values are compared as text.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Guid),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).GUID; }));

                return comparers;
            }

            /// <summary>
            /// Reads the changeset number. The cast makes a row that does not unwrap to
            /// ChangesetInfo throw InvalidCastException, and a row that unwraps to null throws
            /// NullReferenceException on the property read.
            /// </summary>
            static long GetId(object objectInfo)
            {
                return ((ChangesetInfo)GetRepObjectInfo(objectInfo)).ChangesetId;
            }

            /// <summary>
            /// The ?. operator turns a null result from the cache into a null sort key instead of
            /// an exception.
            /// </summary>
            static string GetBranch(RepositorySpec repSpec, object objectInfo)
            {
                // The branch is sorted by the name the column shows, resolved through
                // BranchInfoCache.
                return BranchInfoCache.GetBranch(
                    repSpec, ((ChangesetInfo)GetRepObjectInfo(objectInfo)).BranchId)?.Name;
            }

        
            /// <summary>
            /// Initial widths passed to PlasticTableColumn. The Name column, which sorts by
            /// changeset id, takes CHANGESET_NUMBER_WIDTH.
            /// </summary>
            const int CHANGESET_NUMBER_WIDTH = 130;
            const int CREATION_DATE_WIDTH = 155;
            const int CREATED_BY_WIDTH = 204;
            const int COMMENT_WIDTH = 225;
            const int BRANCH_WIDTH = 168;
            const int REPOSITORY_WIDTH = 175;
            const int GUID_WIDTH = 260;
        }

        /// <summary>
        /// Columns and sort rules for the labels view. Its helpers cast each unwrapped row to
        /// MarkerExtendedInfo, which carries the name, changeset and branch name they read.
        /// </summary>
        static class Labels
        {
            /// <summary>
            /// Seven columns. Unlike the changesets view, the changeset number here gets its own
            /// Text column, and Name sorts as a string.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new PlasticTableColumn[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.NameHeader),
                        NAME_WIDTH,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CreationDateHeader),
                        CREATION_DATE_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ChangesetHeader),
                        CHANGESET_NUMBER_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CommentHeader),
                        COMMENT_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderCreatedBy),
                        CREATED_BY_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderBranch),
                        BRANCH_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Repository),
                        REPOSITORY_WIDTH,
                        PlasticTableColumn.Render.Text)
                };
            }

            internal static Dictionary<string, System.Collections.Generic.IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                Dictionary<string, System.Collections.Generic.IComparer<object>> comparers =
                    new Dictionary<string, System.Collections.Generic.IComparer<object>>();

                // Label names are compared as plain strings.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetName(objectInfo); }));

                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Date,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).LocalTimeStamp; }));

                // Sorted as an integer on the labelled changeset number, so 85 comes before 120
                // regardless of text order.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Int,
                        delegate(object objectInfo) { return GetChangeset(objectInfo); }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CommentHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).Comment; }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.HeaderCreatedBy),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo)
                        {
                            return Plastic.API.GetUserName(
                                getRepositorySpec.Get().Server,
                                GetRepObjectInfo(objectInfo).Owner);
                        }));

                // Branch sorting here reads the BranchName stored on the label itself. It does no
                // BranchInfoCache lookup and does not use the repository spec.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.HeaderBranch),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetBranch(objectInfo); }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Repository),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepSpec(objectInfo); }));

                return comparers;
            }

            static string GetName(object objectInfo)
            {
                // Casts to MarkerExtendedInfo to read the label's name. A row of another type
                // throws here.
                return ((MarkerExtendedInfo)GetRepObjectInfo(objectInfo)).Name;
            }

            /// <summary>
            /// Same cast rule as GetName: a row that does not unwrap to MarkerExtendedInfo throws.
            /// </summary>
            static long GetChangeset(object objectInfo)
            {
                return ((MarkerExtendedInfo)GetRepObjectInfo(objectInfo)).Changeset;
            }

            static string GetBranch(object objectInfo)
            {
                return ((MarkerExtendedInfo)GetRepObjectInfo(objectInfo)).BranchName;
            }


            /// <summary>
            /// Initial widths for the label columns, listed in BuildColumns order.
            /// </summary>
            const int NAME_WIDTH = 158;
            const int CREATION_DATE_WIDTH = 145;
            const int CHANGESET_NUMBER_WIDTH = 85;
            const int COMMENT_WIDTH = 280;
            const int CREATED_BY_WIDTH = 204;
            const int BRANCH_WIDTH = 140;
            const int REPOSITORY_WIDTH = 175;
        }

        /// <summary>
        /// Columns and sort rules for the code reviews view. Every helper here casts the unwrapped
        /// row to ReviewInfo.
        /// </summary>
        static class CodeReviews
        {
            /// <summary>
            /// Six columns, with Title first as the primary name column. Status, Reviewers and
            /// Comments carry their own render modes. Comments is the only column built with the
            /// alignment overload, and its content is centered.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new PlasticTableColumn[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ColumnTitle),
                        TITLE_WIDTH,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ColumnStatus),
                        STATUS_WIDTH,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ColumnReviewers),
                        REVIEWERS_WIDTH,
                        PlasticTableColumn.Render.NamesList),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ColumnComments),
                        COMMENTS_WIDTH,
                        PlasticTableColumn.Alignment.Center,
                        PlasticTableColumn.Render.Name,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ModificationDateHeader),
                        MODIFICATION_DATE_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderCreatedBy),
                        CREATED_BY_WIDTH,
                        PlasticTableColumn.Render.Text)
                };
            }

            internal static Dictionary<string, System.Collections.Generic.IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                Dictionary<string, System.Collections.Generic.IComparer<object>> comparers =
                    new Dictionary<string, System.Collections.Generic.IComparer<object>>();

                comparers.Add(PlasticLocalization.GetString(
                        PlasticLocalization.Name.ColumnTitle),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetTitle(objectInfo); }));

                // Status sorts by its numeric StatusId, widened to long by Convert.ToInt64, so the
                // order follows the id values; for example, 1 comes before 2.
                comparers.Add(PlasticLocalization.GetString(
                        PlasticLocalization.Name.ColumnStatus),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Int,
                        delegate(object objectInfo) { return System.Convert.ToInt64(GetStatusId(objectInfo)); }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.HeaderCreatedBy),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate (object objectInfo) {
                            return Plastic.API.GetUserName(
                                getRepositorySpec.Get().Server,
                                GetRepObjectInfo(objectInfo).Owner);
                        }));

                // Sorts by a combined count of user comments, unanswered questions and unresolved
                // changes. Each count is clamped at zero by Math.Max before adding, so a negative
                // value cannot pull the total down; for counts 3, -1 and 2 the key is 3 + 0 + 2 =
                // 5. The row is unwrapped and cast once for each term.
                comparers.Add(PlasticLocalization.GetString(
                        PlasticLocalization.Name.ColumnComments),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Int,
                        delegate(object objectInfo) {
                            return System.Convert.ToInt64(
                                Math.Max(0, ((ReviewInfo)GetRepObjectInfo(objectInfo)).UserCommentsCount)
                                + Math.Max(0, ((ReviewInfo)GetRepObjectInfo(objectInfo)).UnansweredQuestionsCount)
                                + Math.Max(0, ((ReviewInfo)GetRepObjectInfo(objectInfo)).UnresolvedChangesCount));
                        }));


                // The date column sorts by modification time.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ModificationDateHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Date,
                        delegate (object objectInfo) { return ((ReviewInfo)GetRepObjectInfo(objectInfo)).LocalModifiedTimeStamp; }));

                // Reviewer names are resolved one by one and joined with no separator, so
                // reviewers alpha and beta give the key alphabeta. Sorting therefore follows the
                // first reviewer's name and then runs into the next one. A review with no reviewer
                // list yields an empty key.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ColumnReviewers),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) {
                            return string.Join(string.Empty, GetReviewers(getRepositorySpec.Get(), (ReviewInfo)GetRepObjectInfo(objectInfo)));
                        }));

                return comparers;
            }

            static string GetTitle(object objectInfo)
            {
                return ((ReviewInfo)GetRepObjectInfo(objectInfo)).Title;
            }

            /// <summary>
            /// Returns the raw status id that the Status comparer sorts on.
            /// </summary>
            static int GetStatusId(object objectInfo)
            {
                return ((ReviewInfo)GetRepObjectInfo(objectInfo)).StatusId;
            }

            /// <summary>
            /// Maps each reviewer to a user name through Plastic.API.GetUserName on the given
            /// server, keeping list order. A null Reviewers list gives a new empty list, so the
            /// join above never runs over null.
            /// </summary>
            static System.Collections.Generic.IEnumerable<string> GetReviewers(RepositorySpec repSpec, ReviewInfo reviewInfo)
            {
                if(reviewInfo.Reviewers == null)
                {
                    return new System.Collections.Generic.List<string>();
                }

                return reviewInfo.Reviewers.ConvertAll<string>(delegate (CodeReviewerInfo reviewerInfo) 
                    { return Plastic.API.GetUserName(repSpec.Server, reviewerInfo.Reviewer); });
            }

            /// <summary>
            /// Initial widths for the review columns; Title, the primary column, is the widest at
            /// 600.
            /// </summary>
            const int TITLE_WIDTH = 600;
            const int STATUS_WIDTH = 160;
            const int CREATED_BY_WIDTH = 260;
            const int MODIFICATION_DATE_WIDTH = 190;
            const int REVIEWERS_WIDTH = 310;
            const int COMMENTS_WIDTH = 100;
        }

        /// <summary>
        /// Columns and sort rules for the attributes view. Only the name helper casts, to
        /// AttributeInfo; the other keys come from the base RepObjectInfo.
        /// </summary>
        static class Attributes
        {
            /// <summary>
            /// Five columns, with Name first as the primary column.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new PlasticTableColumn[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.NameHeader),
                        NAME_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CreationDateHeader),
                        CREATION_DATE_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CommentHeader),
                        COMMENT_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderCreatedBy),
                        CREATED_BY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Repository),
                        REPOSITORY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text)
                };
            }

            internal static Dictionary<string, System.Collections.Generic.IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                Dictionary<string, System.Collections.Generic.IComparer<object>> comparers =
                    new Dictionary<string, System.Collections.Generic.IComparer<object>>();

                // Sorts by attribute name as a string. GetName throws for a row that does not
                // unwrap to AttributeInfo.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetName(objectInfo); }));

                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Date,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).LocalTimeStamp; }));

                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).Comment; }));

                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.HeaderCreatedBy),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo)
                        {
                            return Plastic.API.GetUserName(
                                getRepositorySpec.Get().Server,
                                GetRepObjectInfo(objectInfo).Owner);
                        }));

                // As in the other views, plain rows all share an empty Repository key.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Repository),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepSpec(objectInfo); }));

                return comparers;
            }

            static string GetName(object objectInfo)
            {
                return ((AttributeInfo)GetRepObjectInfo(objectInfo)).Name;
            }

        
            /// <summary>
            /// Initial widths for the attribute columns, listed in BuildColumns order.
            /// </summary>
            const int NAME_COLUMN_WIDTH = 256;
            const int CREATION_DATE_COLUMN_WIDTH = 145;
            const int COMMENT_COLUMN_WIDTH = 338;
            const int CREATED_BY_COLUMN_WIDTH = 204;
            const int REPOSITORY_COLUMN_WIDTH = 175;
        }

        /// <summary>
        /// Columns and sort rules for the shelves view. Rows unwrap to ChangesetInfo, the same type
        /// the changesets view reads.
        /// </summary>
        static class Shelves
        {
            /// <summary>
            /// Six columns. Comment comes before Creation date here, unlike the changesets view,
            /// and the Name column takes CHANGESET_NUMBER_COLUMN_WIDTH.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new PlasticTableColumn[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.NameHeader),
                        CHANGESET_NUMBER_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CommentHeader),
                        COMMENT_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CreationDateHeader),
                        CREATION_DATE_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderCreatedBy),
                        OWNER_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Repository),
                        REPOSITORY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Guid),
                        GUID_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text)
                };
            }

            internal static Dictionary<string, System.Collections.Generic.IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                Dictionary<string, System.Collections.Generic.IComparer<object>> comparers =
                    new Dictionary<string, System.Collections.Generic.IComparer<object>>();

                // The Name sort negates the id, which reverses numeric order. Ids 2 and 5 become
                // keys -2 and -5, so shelf 5 comes ahead of shelf 2 in ascending key order.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Int,
                        delegate(object objectInfo) { return -GetId(objectInfo); }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CommentHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).Comment; }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreationDateHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Date,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).LocalTimeStamp; }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.HeaderCreatedBy),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) {
                            return Plastic.API.GetUserName(
                                getRepositorySpec.Get().Server,
                                GetRepObjectInfo(objectInfo).Owner); 
                        }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Repository),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepSpec(objectInfo); }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Guid),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRepObjectInfo(objectInfo).GUID; }));

                return comparers;
            }

            /// <summary>
            /// Same id read as in the changesets view; a row that does not unwrap to ChangesetInfo
            /// throws on the cast.
            /// </summary>
            static long GetId(object objectInfo)
            {
                return ((ChangesetInfo)GetRepObjectInfo(objectInfo)).ChangesetId;
            }


            /// <summary>
            /// Initial widths for the shelf columns; Comment is widest at 500.
            /// </summary>
            const int CHANGESET_NUMBER_COLUMN_WIDTH = 100;
            const int COMMENT_COLUMN_WIDTH = 500;
            const int CREATION_DATE_COLUMN_WIDTH = 170;
            const int OWNER_COLUMN_WIDTH = 200;
            const int REPOSITORY_COLUMN_WIDTH = 170;
            const int GUID_COLUMN_WIDTH = 300;
        }

        /// <summary>
        /// Columns and sort rules for the deleted-items view. Rows unwrap to
        /// RemovedRealizationInfo, and most keys come from its path, comment and timestamp or from
        /// the directory revision recorded with it.
        /// </summary>
        static class DeletedItems
        {
            /// <summary>
            /// Six columns, with Item first. Display order differs from the order the comparers are
            /// added below, which has no effect because comparers are found by title.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new PlasticTableColumn[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Item),
                        ITEM_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Name),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.LastEditedBy),
                        LAST_EDITED_BY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.DateModified),
                        DATE_MODIFIED_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CommentHeader),
                        COMMENT_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ChangesetHeader),
                        CHANGESET_NUMBER_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.HeaderBranch),
                        BRANCH_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text)
                };
            }

            internal static Dictionary<string, System.Collections.Generic.IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                Dictionary<string, System.Collections.Generic.IComparer<object>> comparers =
                    new Dictionary<string, System.Collections.Generic.IComparer<object>>();

                // Item sorts on the CmPath string of the removed entry.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Item),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRemovedInfo(objectInfo).CmPath; }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastEditedBy),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) {
                            return Plastic.API.GetUserName(
                                getRepositorySpec.Get().Server,
                                GetRepObjectInfo(objectInfo).Owner);
                        }));

                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CommentHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return GetRemovedInfo(objectInfo).Comment; }));

                // Changeset sort uses the changeset of DirRev, the directory revision stored on
                // the removed entry, compared as an integer.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangesetHeader),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Int,
                        delegate(object objectInfo) { return GetRemovedInfo(objectInfo).DirRev.Changeset; }));

                // Resolves DirRev.BranchId to a name through BranchInfoCache using the provider's
                // current repository spec. The sort therefore follows branch names rather than
                // ids.
                comparers.Add(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.HeaderBranch),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(object objectInfo) { return BranchInfoCache.GetBranch(
                            getRepositorySpec.Get(),
                            GetRemovedInfo(objectInfo).DirRev.BranchId).Name; }));

                // The Date modified column sorts on the removed entry's LocalTimeStamp as a Date.
                comparers.Add(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DateModified),
                    BuildPlasticTableComparer<object>.Build(
                        PlasticTableColumn.Type.Date,
                        delegate(object objectInfo) { return GetRemovedInfo(objectInfo).LocalTimeStamp; }));

                return comparers;
            }

            /// <summary>
            /// Unwraps and casts in one step; any row that is not a RemovedRealizationInfo throws
            /// InvalidCastException.
            /// </summary>
            static RemovedRealizationInfo GetRemovedInfo(object objectInfo)
            {
                return (RemovedRealizationInfo)GetRepObjectInfo(objectInfo);
            }


            /// <summary>
            /// Initial widths for the deleted-item columns; Comment is widest at 450.
            /// </summary>
            const int CHANGESET_NUMBER_COLUMN_WIDTH = 130;
            const int COMMENT_COLUMN_WIDTH = 450;
            const int BRANCH_COLUMN_WIDTH = 292;
            const int DATE_MODIFIED_COLUMN_WIDTH = 145;
            const int LAST_EDITED_BY_COLUMN_WIDTH = 145;
            const int ITEM_COLUMN_WIDTH = 170;
        }

        internal interface IGetWorkingObject
        {
            object Get();
        }

        /// <summary>
        /// Supplies the repository spec on demand. The delegates built here call Get when they run
        /// instead of keeping a value, so a change of current repository takes effect on the next
        /// render, search, filter or sort.
        /// </summary>
        internal interface IGetRepositorySpec
        {
            RepositorySpec Get();
        }

        /// <summary>
        /// Titles of the columns from the most recent BuildColumns call, shared by every view in
        /// the process. It stays null until BuildColumns first runs, and both BuildFilterFunction
        /// and UpdateFontWeightsForRealizedElements depend on it.
        /// </summary>
        static List<string> mColumnNames;
    }
}
