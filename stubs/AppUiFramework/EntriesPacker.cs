// Stand-in for the maker's AppUiFramework layout helpers: panels of entries and the DockPanel
// filler.
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework
{
    public static class EntriesPacker
    {
        /// <summary>
        /// Stretches each control across the dialog and spaces it from the next one; a compact
        /// layout leaves the spacing out.
        /// </summary>
        public static void SetComponentLayoutForDialog(bool compact, params Control[] controls)
        {
            foreach (Control control in controls)
            {
                control.HorizontalAlignment = HorizontalAlignment.Stretch;
                if (!compact)
                    control.Margin = ControlBuilder.Margin.DefaultBottom;
            }
        }

        public static Panel CreateHPanel(double spacing, params Control[] controls)
        {
            StackPanel result = new StackPanel { Orientation = Orientation.Horizontal, Spacing = spacing };
            result.Children.AddRange(controls);
            return result;
        }
    }

    public static class DockPanelExtensions
    {
        /// <summary>
        /// Docks the top, left, right and bottom controls, in their order, and lets the center one
        /// fill what is left; null entries are skipped.
        /// </summary>
        public static void AddChildren(this DockPanel panel,
            Control[] top, Control[] left, Control center, Control[] right, Control[] bottom)
        {
            Dock(panel, top, Avalonia.Controls.Dock.Top);
            Dock(panel, left, Avalonia.Controls.Dock.Left);
            Dock(panel, right, Avalonia.Controls.Dock.Right);
            Dock(panel, bottom, Avalonia.Controls.Dock.Bottom);

            if (center != null)
                panel.Children.Add(center);
        }

        static void Dock(DockPanel panel, Control[] controls, Dock dock)
        {
            if (controls == null)
                return;

            foreach (Control control in controls)
            {
                if (control == null)
                    continue;

                DockPanel.SetDock(control, dock);
                panel.Children.Add(control);
            }
        }
    }
}
