// Stand-in for the maker's AppUiFramework overlay progress control: the control it covers, in a
// panel on which a progress display can be laid.
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public class OverlayProgressControl : Panel
    {
        public OverlayProgressControl(Control content)
        {
            Children.Add(content);
        }
    }
}
