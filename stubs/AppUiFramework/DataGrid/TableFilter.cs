// Stand-in for the maker's AppUiFramework table filter: the rows whose column texts match a
// filter text.
using System;
using System.Collections.Generic;

using PlasticGui;

namespace AppUiFramework.DataGrid.Table
{
    public class TableFilter<T>
    {
        public TableFilter(List<string> columnNames, Func<string, T, string> getColumnText)
        {
            mColumnNames = columnNames;
            mGetColumnText = getColumnText;
        }

        /// <summary>
        /// The rows where any column contains the text, ignoring case (see PlasticGui.Filter).
        /// </summary>
        public IList<T> Filter(string text, IList<T> rows)
        {
            Filter filter = new Filter(text);
            List<T> result = new List<T>();

            foreach (T row in rows)
            {
                if (filter.IsMatch(new Row(row, mGetColumnText), mColumnNames))
                    result.Add(row);
            }

            return result;
        }

        class Row : Filter.IFilterableRow
        {
            internal Row(T row, Func<string, T, string> getColumnText)
            {
                mRow = row;
                mGetColumnText = getColumnText;
            }

            public string GetColumnText(string columnName)
            {
                return mGetColumnText(columnName, mRow);
            }

            readonly T mRow;
            readonly Func<string, T, string> mGetColumnText;
        }

        readonly List<string> mColumnNames;
        readonly Func<string, T, string> mGetColumnText;
    }
}
