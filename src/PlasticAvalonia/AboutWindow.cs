using System;
using System.Reflection;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticGui;

namespace PlasticAvalonia
{
    /// <summary>
    /// A small dialog with the product name given and the version of the running program, closed
    /// by its button.
    /// </summary>
    internal class AboutWindow : PlasticDialog
    {
        internal Button CloseButton { get { return mCloseButton; } }

        /// <summary>
        /// Any exception is passed to the GUI handler, since the callers do not wait for the task.
        /// </summary>
        internal static async Task ShowAsync(string title, Window parent)
        {
            try
            {
                AboutWindow window = new AboutWindow(title, parent);
                await window.ShowDialog(parent);
                window.mCloseButton.UnsetClickEvent(window.CloseButton_Clicked, window.mEventsTranslator);
            }
            catch (Exception e)
            {
                GUIExceptionHandler.HandleException(e);
            }
        }

        AboutWindow(string title, Window parent) : base(parent)
        {
            Title = title;
            Width = DIALOG_WIDTH;

            SetTitle(title);
            SetExplanation(string.Format("{0}: {1}",
                PlasticLocalization.GetString(PlasticLocalization.Name.Version),
                Assembly.GetEntryAssembly()?.GetName().Version));

            mCloseButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
            mCloseButton.IsDefault = true;
            mCloseButton.IsCancel = true;
            mCloseButton.SetClickEvent(CloseButton_Clicked, mEventsTranslator);

            AddButtons(mCloseButton, null, null);
        }

        void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        readonly Button mCloseButton;
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        const int DIALOG_WIDTH = 400;
    }
}
