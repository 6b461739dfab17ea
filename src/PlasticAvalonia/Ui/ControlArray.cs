/*
 * Sets IsEnabled to true (Enable) or false (Disable) on each control in a sequence. A null
 * sequence does nothing, and null entries inside it are skipped, so callers may pass arrays with
 * unset slots.
 */
using System.Collections.Generic;

using Avalonia.Controls;

namespace PlasticAvalonia.Ui
{
    static class ControlArray
    {
        internal static void Enable(IEnumerable<Control> controls)
        {
            if (controls == null)
                return;

            foreach (Control control in controls)
            {
                if (control == null)
                    continue;

                control.IsEnabled = true;
            }
        }

        internal static void Disable(IEnumerable<Control> controls)
        {
            if (controls == null)
                return;

            foreach (Control control in controls)
            {
                if (control == null)
                    continue;

                control.IsEnabled = false;
            }
        }
    }
}
