/*
 * Shows a centered column with an error icon, a count line and a button. The flyout calls Refresh
 * with the number of folders that have issues. A click calls the tray icon's ViewSyncIssues and
 * does nothing else here.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

namespace CloudDrive.TrayApp.Activity
{
    /// <summary>
    /// Shown when folders have sync issues: how many, and a button that opens the sync issues
    /// through the tray icon.
    /// </summary>
    internal class SyncIssuesPanel : StackPanel
    {
        internal SyncIssuesPanel(ProgressFlyout.IAppTrayIcon appTrayIcon)
        {
            mAppTrayIcon = appTrayIcon;
            HorizontalAlignment = HorizontalAlignment.Center;

            Image image = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.IcoError), IMAGE_SIZE, IMAGE_SIZE);
            image.HorizontalAlignment = HorizontalAlignment.Center;

            // The text stays empty until the first Refresh call fills it.
            mIssuesText = TextBlocks.CreateTextBlock(string.Empty);
            mIssuesText.HorizontalAlignment = HorizontalAlignment.Center;
            mIssuesText.Margin = new Thickness(0, 10);

            Button viewButton = Buttons.CreateButton("View sync issues");
            viewButton.HorizontalAlignment = HorizontalAlignment.Center;
            // The click is wired with mEventsTranslator, which is already set here because field
            // initializers run before the constructor body.
            EventExceptionsCatcher.SetClickEvent(viewButton, ViewButton_Click, mEventsTranslator);

            Children.Add(image);
            Children.Add(mIssuesText);
            Children.Add(viewButton);
        }

        internal void Refresh(int workspacesWithSyncIssuesCount)
        {
            // Only exactly 1 gets the singular text; 0 gives "0 folders have sync issues" and 3
            // gives "3 folders have sync issues".
            mIssuesText.Text = workspacesWithSyncIssuesCount == 1 ?
                "1 folder has sync issues" :
                string.Format("{0} folders have sync issues", workspacesWithSyncIssuesCount);
        }

        void ViewButton_Click(object sender, EventArgs e)
        {
            mAppTrayIcon.ViewSyncIssues();
        }

        TextBlock mIssuesText;

        readonly ProgressFlyout.IAppTrayIcon mAppTrayIcon;
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        const double IMAGE_SIZE = 48;
    }
}
