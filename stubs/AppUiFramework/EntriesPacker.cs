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

        /// <summary>
        /// An entry row: the first control (the label) in a column of the given width, the entry
        /// after it filling the rest of the row, and the others (buttons) at their own widths.
        /// </summary>
        public static Panel CreateEntriesHPanel(int firstColumnWidth, params Control[] controls)
        {
            Grid result = new Grid { ColumnSpacing = 8 };

            for (int i = 0; i < controls.Length; i++)
            {
                result.ColumnDefinitions.Add(new ColumnDefinition(
                    i == 0 ? new GridLength(firstColumnWidth) :
                    i == 1 ? GridLength.Star : GridLength.Auto));
                Grid.SetColumn(controls[i], i);
                result.Children.Add(controls[i]);
            }

            return result;
        }

        /// <summary>
        /// An entry row with no label: the control starts where the entries of a row with a label
        /// of that width start.
        /// </summary>
        public static Panel CreateEntryHPanel(int firstColumnWidth, Control control)
        {
            return CreateEntriesHPanel(firstColumnWidth, new Panel(), control);
        }

        public static Panel CreateLeftAlignedButtonsPanel(params Button[] buttons)
        {
            Panel result = CreateHPanel(8, buttons);
            result.HorizontalAlignment = HorizontalAlignment.Left;
            return result;
        }

        public static Panel CreateVPanel(params Control[] controls)
        {
            return CreateVPanel(0, controls);
        }

        public static Panel CreateVPanel(double div, params Control[] controls)
        {
            StackPanel result = new StackPanel { Spacing = div };
            result.Children.AddRange(controls);
            return result;
        }

        /// <summary>
        /// A row of buttons at the right, in the order given.
        /// </summary>
        public static Panel CreateRightAlignedButtonsPanel(params Button[] buttons)
        {
            StackPanel result = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            result.Children.AddRange(buttons);
            return result;
        }

        public static Panel CreateHPanel(double spacing, params Control[] controls)
        {
            StackPanel result = new StackPanel { Orientation = Orientation.Horizontal, Spacing = spacing };
            result.Children.AddRange(controls);
            return result;
        }
    }

}

// The callers reach the DockPanel filler through the Avalonia.Controls namespace alone.
namespace Avalonia.Controls
{
    /// <summary>
    /// The order the sides are docked in; the center always comes last and fills what is left.
    /// NonClient and LastAddedToCenter dock top, left, right, bottom.
    /// </summary>
    public enum DockPanelChildrenOrder { NonClient, LastAddedToCenter, LeftRightTopBottom }

    public static class DockPanelExtensions
    {
        /// <summary>
        /// Docks the top, left, right and bottom controls, in their order, and lets the center one
        /// fill what is left; null entries are skipped.
        /// </summary>
        public static void AddChildren(this DockPanel panel,
            Control[] topChildren = null, Control[] leftChildren = null, Control center = null,
            Control[] rightChildren = null, Control[] bottomChildren = null)
        {
            Dock(panel, topChildren, Avalonia.Controls.Dock.Top);
            Dock(panel, leftChildren, Avalonia.Controls.Dock.Left);
            Dock(panel, rightChildren, Avalonia.Controls.Dock.Right);
            Dock(panel, bottomChildren, Avalonia.Controls.Dock.Bottom);

            if (center != null)
                panel.Children.Add(center);
        }


        public static void AddChildren(this DockPanel panel,
            Control top, Control left, Control center, Control right, Control bottom)
        {
            panel.AddChildren(new[] { top }, new[] { left }, center, new[] { right }, new[] { bottom });
        }

        public static DockPanel AddChildren(this DockPanel panel,
            Control top, Control left, Control center, Control right, Control bottom, DockPanelChildrenOrder order)
        {
            if (order != DockPanelChildrenOrder.LeftRightTopBottom)
            {
                panel.AddChildren(top, left, center, right, bottom);
                return panel;
            }

            Dock(panel, new[] { left }, Avalonia.Controls.Dock.Left);
            Dock(panel, new[] { right }, Avalonia.Controls.Dock.Right);
            Dock(panel, new[] { top }, Avalonia.Controls.Dock.Top);
            Dock(panel, new[] { bottom }, Avalonia.Controls.Dock.Bottom);

            if (center != null)
                panel.Children.Add(center);

            return panel;
        }

        /// <summary>
        /// With no center child, the docked children keep to their sides.
        /// </summary>
        public static void AddChildren<T>(this DockPanel panel,
            T[] top, T[] left, T center, T[] right, T[] bottom) where T : Control
        {
            panel.LastChildFill = center != null;
            panel.AddChildren((Control[])top, (Control[])left, (Control)center, (Control[])right, (Control[])bottom);
        }

        public static void AddChildren(this DockPanel panel, Control top, Control left, Control center)
        {
            panel.AddChildren(top, left, center, null, null);
        }

        public static void AddChildren(this DockPanel panel, Control[] top, Control[] left, Control center)
        {
            panel.AddChildren(top, left, center, null, null);
        }

        public static void AddChildren(this DockPanel panel, Control top, Control left, Control center, Control right)
        {
            panel.AddChildren(new[] { top }, new[] { left }, center, new[] { right });
        }

        public static void AddChildren(this DockPanel panel,
            Control[] top, Control[] left, Control center, Control[] right)
        {
            panel.LastChildFill = center != null;
            panel.AddChildren(top, left, center, right, null);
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

namespace AppUiFramework
{
    public static class InputElementExtensions
    {
        /// <summary>
        /// Gives the element the focus once the layout has run, so it works on a control that is
        /// not shown yet.
        /// </summary>
        public static System.Threading.Tasks.Task FocusAsync(this Avalonia.Input.InputElement element)
        {
            return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
                () => { element.Focus(); }, Avalonia.Threading.DispatcherPriority.Loaded).GetTask();
        }
    }
}
