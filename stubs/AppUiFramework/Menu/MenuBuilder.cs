// Stand-in for the maker's AppUiFramework menu builder: menu items and context menus.
using Avalonia.Controls;

namespace AppUiFramework.Menu
{
    public static class MenuBuilder
    {
        public static MenuItem BuildMenuItem(string header)
        {
            return new MenuItem { Header = header };
        }

        public static ContextMenu BuildMenu(params MenuItem[] items)
        {
            ContextMenu result = new ContextMenu();

            foreach (MenuItem item in items)
                result.Items.Add(item);

            return result;
        }
    }
}
