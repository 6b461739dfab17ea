/*
 * Applies the dialog entry layout to the given controls, then appends them to the panel's children
 * in argument order.
 */
using Avalonia.Controls;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.Controls;

namespace PlasticAvalonia.Ui
{
    internal static class PanelPacker
    {
        internal static void AddComponents(Panel parentPanel, params Control[] controls)
        {
            EntriesPacker.SetComponentLayoutForDialog(
                false,
                controls);

            foreach (Control component in controls)
            {
                parentPanel.Children.Add(component);
            }
        }
    }
}
