// Stand-in for the maker's AppUiFramework.Menu: menu items, and the flyout and context menu that
// show them.
using Avalonia.Controls;

namespace AppUiFramework.Menu
{
    public static class MenuBuilder
    {
        public static MenuItem BuildMenuItem(string text)
        {
            return new MenuItem { Header = text };
        }

        public static MenuFlyout BuildMenuFlyout(params MenuItem[] items)
        {
            MenuFlyout result = new MenuFlyout();
            foreach (MenuItem item in items)
                result.Items.Add(item);
            return result;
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
