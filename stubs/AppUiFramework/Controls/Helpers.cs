// Stand-in for the maker's AppUiFramework control helpers: uniform widths, finding a parent in the
// visual tree, raising a window and "time ago" texts.
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace AppUiFramework.Controls
{
    public static class UniformControlWidth
    {
        /// <summary>
        /// Gives every control the minimum width of the widest one.
        /// </summary>
        public static void MakeUniformWidths(params Control[] controls)
        {
            double width = 0;

            foreach (Control control in controls)
            {
                control.Measure(Size.Infinity);
                width = Math.Max(width, Math.Max(control.MinWidth, control.DesiredSize.Width));
            }

            foreach (Control control in controls)
                control.MinWidth = width;
        }
    }
}

namespace AppUiFramework
{
    public static class VisualTreeFinder
    {
        public static T FindParent<T>(Visual visual) where T : Visual
        {
            return visual.GetVisualAncestors().OfType<T>().FirstOrDefault();
        }
    }

    public static class WindowExtensions
    {
        /// <summary>
        /// Raises the window over the others.
        /// </summary>
        public static void BringToFront(this Window window)
        {
            window.Activate();
        }
    }

    public static class Time
    {
        /// <summary>
        /// "Just now", "5 minutes ago", "2 hours ago", "3 days ago", or the date.
        /// </summary>
        public static string GetTimeAgoString(DateTime localTime)
        {
            TimeSpan ago = DateTime.Now - localTime;

            if (ago.TotalMinutes < 1)
                return "Just now";
            if (ago.TotalHours < 1)
                return Plural((int)ago.TotalMinutes, "minute");
            if (ago.TotalDays < 1)
                return Plural((int)ago.TotalHours, "hour");
            if (ago.TotalDays < 30)
                return Plural((int)ago.TotalDays, "day");

            return localTime.ToShortDateString();
        }

        static string Plural(int count, string unit)
        {
            return string.Format("{0} {1}{2} ago", count, unit, count == 1 ? string.Empty : "s");
        }
    }
}
