/*
 * Supplies the column layout, sorting, cell rendering, search and filtering functions for a
 * two-column table of security members, showing name and type. Columns and comparers are keyed by
 * the localized header strings, so a comparer applies to the column whose title equals its key.
 * BuildColumns also stores the column names in a static field that TableFilter.Filter reads, so
 * BuildColumns must run before any filtering. Cell text, sorting by type and filtering all go
 * through SecurityMemberView.GetColumnText.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal static class SecurityMembersTableDefinition
    {
        internal const string NAME = "SecurityMembersTable";

        /// <summary>
        /// Null until BuildColumns runs. It is shared by every table built from this definition and
        /// overwritten on each BuildColumns call.
        /// </summary>
        private static List<string> mColumnNames;

        private const int TYPE_COLUMN_WIDTH = 150;
        private const int USER_COLUMN_WIDTH = 500;

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Name),
                    USER_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.IconAndText }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Type),
                    TYPE_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text }),
            };

            mColumnNames = PlasticTableColumn.GetColumnNames(columns);
            return columns;
        }

        internal static Dictionary<string, IComparer<SecurityMember>> BuildColumnComparers()
        {
            Dictionary<string, IComparer<SecurityMember>> result =
                new Dictionary<string, IComparer<SecurityMember>>();

            // Keys are the same localized strings used as titles in BuildColumns; the Name column
            // sorts by SecurityMember.Name as a string.
            result.Add(
                PlasticLocalization.GetString(PlasticLocalization.Name.Name),
                BuildPlasticTableComparer<SecurityMember>.Build(
                    PlasticTableColumn.Type.String,
                    delegate (SecurityMember r) {
                        return r.Name;
                    }));

            result.Add(
                PlasticLocalization.GetString(PlasticLocalization.Name.Type),
                BuildPlasticTableComparer<SecurityMember>.Build(
                    PlasticTableColumn.Type.String,
                    delegate (SecurityMember r) {
                        // Type sorts by the same text that the Type column displays.
                        return SecurityMemberView.GetColumnText(
                            PlasticLocalization.GetString(PlasticLocalization.Name.Type),
                            r);
                    }));

            return result;
        }

        internal static Func<string, SecurityMember, PlasticTableCell>
            BuildCellRenderFunction()
        {
            return delegate (string columnName, SecurityMember securityMember) {
                // The Name column is recognised by comparing the column name with the localized
                // Name title. Every other column gets the plain label style and an empty
                // transparent icon.
                bool isNameColumn = columnName == PlasticLocalization.GetString(
                    PlasticLocalization.Name.Name);

                return new PlasticTableCell(
                    GetColumnText(columnName, securityMember),
                    GetImageType(isNameColumn, securityMember),
                    isNameColumn ?
                        PlasticTableCell.StyleType.ListViewLabelNameColumn :
                        PlasticTableCell.StyleType.ListViewLabel);
            };
        }

        internal static Func<SecurityMember, string> BuildSearchValueFunction()
        {
            return delegate (SecurityMember securityMember) {
                // Search matches only against the Name column text.
                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Name),
                    securityMember);
            };
        }

        static IImage GetImageType(bool isNameColumn, SecurityMember securityMember)
        {
            if (!isNameColumn)
                return PlasticImages.GetImage(PlasticImages.Name.EmptyTransparent16);

            // The owner name is checked first, so it gets the logo even if IsGroup is set; only
            // after that are groups and users told apart.
            if (securityMember.Name.Equals(SEIDConsts.OWNER_SEID_NAME))
                return PlasticImages.GetImage(PlasticImages.Name.PlasticLogo);

            if (securityMember.IsGroup)
                return PlasticImages.GetImage(PlasticImages.Name.SecurityGroup);

            return PlasticImages.GetImage(PlasticImages.Name.SecurityUser);
        }

        static string GetColumnText(string columnName, SecurityMember securityMember)
        {
            return SecurityMemberView.GetColumnText(columnName, securityMember);
        }

        internal static class TableFilter
        {
            internal static IList<SecurityMember> Filter(
                string filterText, IList<SecurityMember> securityMembers)
            {
                // Null or empty filter text returns the input list itself, not a copy.
                if (string.IsNullOrEmpty(filterText))
                    return securityMembers;

                Filter filter = new Filter(filterText);
                List<SecurityMember> result = new List<SecurityMember>();

                // One wrapper is reused for all members and repointed before each IsMatch call, so
                // it must not be read outside this loop.
                FilterableSecurityMember filterableSecurityMember =
                    new FilterableSecurityMember();

                foreach (SecurityMember securityMember in securityMembers)
                {
                    filterableSecurityMember.SetSecurityMemberToCheck(securityMember);

                    // IsMatch receives the column names stored by BuildColumns, so that method
                    // must already have run.
                    if (filter.IsMatch(filterableSecurityMember, SecurityMembersTableDefinition.mColumnNames))
                    {
                        result.Add(securityMember);
                    }
                }

                return result;
            }

            /// <summary>
            /// Exposes one SecurityMember as a filterable row, looking up each column's text
            /// through the same GetColumnText used for rendering.
            /// </summary>
            internal class FilterableSecurityMember : PlasticGui.Filter.IFilterableRow
            {
                string PlasticGui.Filter.IFilterableRow.GetColumnText(string columnName)
                {
                    return SecurityMembersTableDefinition.GetColumnText(columnName, mSecurityMember);
                }

                internal void SetSecurityMemberToCheck(SecurityMember securityMember)
                {
                    mSecurityMember = securityMember;
                }

                SecurityMember mSecurityMember;
            }
        }
    }
}
