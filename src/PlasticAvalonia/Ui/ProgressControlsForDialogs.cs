/*
 * Drives a dialog's progress bar, notification text box and action controls while an operation
 * runs. ShowProgress disables the actions and shows the bar with an optional normal-colour
 * message, while the error, warning and notification calls recolour and fill the same text box.
 * HideProgress re-enables the actions and hides the bar, but it keeps an error on screen, which it
 * detects by comparing the label's brush with the error brush.
 */
using Avalonia.Controls;


using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;

namespace PlasticAvalonia.Ui
{
    public class ProgressControlsForDialogs : PlasticGui.IProgressControls
    {
        /// <summary>
        /// Gives callers the same text box this class writes to, so changes made through it share
        /// the colour-based error state.
        /// </summary>
        internal TextBox NotificationLabel { get { return mNotificationLabel; } }

        internal ProgressControlsForDialogs(
            ProgressBar progressBar,
            TextBox notificationLabel,
            params Control[] actionControls)
        {
            mProgressBar = progressBar;
            mNotificationLabel = notificationLabel;
            mActionControls = actionControls;
        }

        void PlasticGui.IProgressControls.ShowProgress(string notificationMessage)
        {
            ControlArray.Disable(mActionControls);

            mProgressBar.IsVisible = true;

            // Null or empty hides the label and clears its text, including an error left from an
            // earlier run.
            if (string.IsNullOrEmpty(notificationMessage))
            {
                HideNotification();
                return;
            }

            ShowNotification(notificationMessage);
        }

        void PlasticGui.IProgressControls.HideProgress()
        {
            ControlArray.Enable(mActionControls);

            mProgressBar.IsVisible = false;

            // An error shown during the operation stays visible after it ends. Warnings and plain
            // notifications are cleared.
            if (HasErrorMessage())
                return;

            HideNotification();
        }

        void PlasticGui.IProgressControls.ShowError(string message)
        {
            mNotificationLabel.IsVisible = true;
            mNotificationLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Error);
            mNotificationLabel.Text = message;
        }

        void PlasticGui.IProgressControls.ShowNotification(string message)
        {
            ShowNotification(message);
        }

        void PlasticGui.IProgressControls.ShowWarning(string message)
        {
            mNotificationLabel.IsVisible = true;
            mNotificationLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Warning);
            mNotificationLabel.Text = message;
        }

        void PlasticGui.IProgressControls.ShowSuccess(string message)
        {
        }

        void ShowNotification(string message)
        {
            mNotificationLabel.IsVisible = true;
            mNotificationLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Normal);
            mNotificationLabel.Text = message;
        }

        void HideNotification()
        {
            mNotificationLabel.IsVisible = false;
            mNotificationLabel.Text = string.Empty;
        }

        /// <summary>
        /// The foreground brush is the only record of whether an error is showing. ShowError sets
        /// it, and ShowNotification or ShowWarning overwrite it, which makes a later HideProgress
        /// clear the label.
        /// </summary>
        bool HasErrorMessage()
        {
            return mNotificationLabel.Foreground == ThemeBrushes.GetBrush(ThemeBrushes.Name.Error);
        }

        readonly Control[] mActionControls;
        readonly TextBox mNotificationLabel;
        readonly ProgressBar mProgressBar;
    }
}
