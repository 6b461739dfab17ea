// Stand-in for the maker's AppUiFramework table columns: a column's title, width and what its
// cells show, and the comparers that sort a column by the value it is keyed on.
using System;
using System.Collections.Generic;

namespace AppUiFramework
{
    public class PlasticTableColumn
    {
        /// <summary>
        /// What a column's cells show: Icon, IconAndText and Name (an object's name with its
        /// icon) show the cell's image, the others (NamesList: a list of names) only its text.
        /// </summary>
        public enum Render { Icon, Text, CenterText, IconAndText, Image = IconAndText, Name, NamesList }

        public enum Alignment { Left, Center }

        /// <summary>
        /// How a column's values compare: as text (ignoring case), as dates or as numbers.
        /// </summary>
        public enum Type { String, Date, Numeric, text = String, Text = String, Int = Numeric }

        public readonly string Name;
        public readonly int Width;
        public readonly Alignment CellsAlignment;
        public readonly Render[] Renders;

        public PlasticTableColumn(string name, int width, params Render[] renders)
            : this(name, width, Alignment.Left, renders) { }

        public PlasticTableColumn(string name, int width, Alignment alignment, params Render[] renders)
        {
            Name = name;
            Width = width;
            CellsAlignment = alignment;
            Renders = renders;
        }

        public bool ShowsImages()
        {
            return Array.Exists(Renders, r => r == Render.Icon || r == Render.IconAndText || r == Render.Name);
        }

        public static List<string> GetColumnNames(PlasticTableColumn[] columns)
        {
            return new List<string>(Array.ConvertAll(columns, c => c.Name));
        }
    }

    public static class BuildPlasticTableComparer<T>
    {
        public static IComparer<T> Build(PlasticTableColumn.Type type, Func<T, object> getValue)
        {
            return Comparer<T>.Create((x, y) => Compare(type, getValue(x), getValue(y)));
        }

        static int Compare(PlasticTableColumn.Type type, object x, object y)
        {
            if (type == PlasticTableColumn.Type.Date)
                return Convert.ToDateTime(x).CompareTo(Convert.ToDateTime(y));

            if (type == PlasticTableColumn.Type.Numeric)
                return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));

            return string.Compare(x?.ToString(), y?.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
