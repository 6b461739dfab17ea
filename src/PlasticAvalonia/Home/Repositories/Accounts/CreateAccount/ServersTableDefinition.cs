/*
 * Describes a three-column table of discovered servers (address, port, version). It supplies the
 * columns, sort comparers, cell rendering, a search value and a filter. Every piece matches
 * columns by the same localized title strings, so a title used in one builder has to match the
 * others. BuildColumns stores the column names in shared static state, and BuildFilterFunction
 * reads that state, so BuildColumns must run first.
 */
using System;
using System.Collections.Generic;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.DataGrid.CellPanels;

using Codice.Client.Common;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal static class ServersTableDefinition
    {
        internal const string NAME = "ServersTable";

        /// <summary>
        /// Only the address column renders an image. It gets int.MaxValue as its width, while port
        /// and version use the fixed widths declared below.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            var result = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AddressTitle),
                    int.MaxValue,
                    PlasticTableColumn.Render.Image),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Port),
                    PORT_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Version),
                    VERSION_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text),
            };

            // This is the only place that sets mColumnNames. It is a side effect that
            // BuildFilterFunction depends on.
            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        /// <summary>
        /// The dictionary keys must equal the column titles from BuildColumns, because a comparer
        /// is looked up by its column's name. Add throws if two localized titles come out
        /// identical.
        /// </summary>
        internal static Dictionary<string, IComparer<DiscoveredServer>> BuildColumnComparers()
        {
            Dictionary <string, IComparer<DiscoveredServer>> result =
                new Dictionary<string, IComparer<DiscoveredServer>>();

            result.Add(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddressTitle),
                BuildPlasticTableComparer<DiscoveredServer>.Build(
                    PlasticTableColumn.Type.Text,
                    delegate (DiscoveredServer server)
                    {
                        return server.Address;
                    }));

            result.Add(
               PlasticLocalization.GetString(PlasticLocalization.Name.Port),
               BuildPlasticTableComparer<DiscoveredServer>.Build(
                    PlasticTableColumn.Type.Numeric,
                    delegate (DiscoveredServer server)
                    {
                        return server.Port;
                    }));

            result.Add(
                PlasticLocalization.GetString(PlasticLocalization.Name.Version),
                BuildPlasticTableComparer<DiscoveredServer>.Build(
                    PlasticTableColumn.Type.Text,
                    delegate (DiscoveredServer server)
                    {
                        return server.Version;
                    }));

            return result;
        }

        /// <summary>
        /// The column title picks the cell. Any title that matches neither address nor port gets
        /// the version cell, unlike GetColumnText, which returns an empty string for unknown names.
        /// </summary>
        internal static Func<string, DiscoveredServer, PlasticTableCell> BuildCellRenderFunction()
        {
            return delegate (string tableColumn, DiscoveredServer server)
            {
                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.AddressTitle))
                    return new PlasticTableCell(
                        server.Address,
                        PlasticImages.GetImage(PlasticImages.Name.Folder));

                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.Port))
                    return new PlasticTableCell(
                        server.Port.ToString());

                return new PlasticTableCell(
                    server.Version);
            };
        }

        /// <summary>
        /// Search matches only the address text. Port and version are ignored here, though the
        /// filter can still see them.
        /// </summary>
        internal static Func<DiscoveredServer, string> BuildSearchValueFunction()
        {
            return delegate (DiscoveredServer server)
            {
                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AddressTitle), server);
            };
        }

        internal static Func<string, IList<DiscoveredServer>, IList<DiscoveredServer>> BuildFilterFunction()
        {
            // Uses whatever mColumnNames holds at call time, so BuildColumns must already have
            // run.
            return new TableFilter<DiscoveredServer>(mColumnNames, GetColumnTextFunction()).Filter;
        }

        static Func<string, DiscoveredServer, string> GetColumnTextFunction()
        {
            return delegate (string columnName, DiscoveredServer server)
            {
                return GetColumnText(columnName, server);
            };
        }

        /// <summary>
        /// Port is turned into text here so the filter can match it as a string. For example, port
        /// 8087 matches the query "808".
        /// </summary>
        static string GetColumnText(string columnIdentifier, DiscoveredServer server)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.AddressTitle))
                return server.Address;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.Port))
                return server.Port.ToString();

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.Version))
                return server.Version;

            return string.Empty;
        }

        /// <summary>
        /// Set by BuildColumns and shared by all callers, since the class is static. Calling
        /// BuildColumns again replaces the list.
        /// </summary>
        static List<string> mColumnNames;

        const int PORT_COLUMN_WIDTH = 100;
        const int VERSION_COLUMN_WIDTH = 100;
    }
}
