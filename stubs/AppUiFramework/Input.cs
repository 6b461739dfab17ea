// Stand-in for the maker's AppUiFramework input helpers: the keys of a key press and the hand
// cursor of clickable controls.
using Avalonia.Input;

namespace AppUiFramework
{
    public static class KeyboardEvents
    {
        public static bool IsEnterPressed(KeyEventArgs e)
        {
            return e.Key == Key.Enter;
        }
    }

    public static class Cursors
    {
        public static readonly Cursor Hand = new Cursor(StandardCursorType.Hand);
    }
}
