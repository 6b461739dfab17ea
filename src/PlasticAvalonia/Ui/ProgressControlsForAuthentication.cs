/*
 * Drives a progress bar, a notification text box and a set of action controls during
 * authentication. Showing progress disables the actions and shows the bar, along with the message
 * in the normal colour when one is given. Hiding progress re-enables the actions, hides the bar
 * and clears the notification.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using AppUiFramework;

using Codice.Client.Common.Authentication;
using AppUiFramework.Theme;

namespace PlasticAvalonia.Ui
{
    public class ProgressControlsForAuthentication : IAuthenticationProgressControls
    {
        internal ProgressControlsForAuthentication(
            ProgressBar progressBar,
            TextBox notificationLabel,
            params Control[] actionControls)
        {
            mProgressBar = progressBar;
            mNotificationLabel = notificationLabel;
            // actionControls may be empty. The params array is kept as given and enabled or
            // disabled as one group.
            mActionControls = actionControls;
        }

        void IAuthenticationProgressControls.ShowProgress(string message)
        {
            ControlArray.Disable(mActionControls);

            mProgressBar.IsVisible = true;

            // A null or empty message clears any earlier notification, so no stale text stays next
            // to the running bar.
            if (string.IsNullOrEmpty(message))
            {
                HideNotification();
                return;
            }

            ShowNotification(message);
        }

        void IAuthenticationProgressControls.HideProgress()
        {
            ControlArray.Enable(mActionControls);

            mProgressBar.IsVisible = false;

            HideNotification();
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

        readonly Control[] mActionControls;
        readonly TextBox mNotificationLabel;
        readonly ProgressBar mProgressBar;
    }
}
