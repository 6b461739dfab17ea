/*
 * Shows a centered all-ok icon above one status line. After construction only that line changes,
 * when Refresh maps the given sync stage to text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;

namespace CloudDrive.TrayApp.Activity
{
    /// <summary>
    /// Shown while no transfer runs: "up to date" while the sync loop waits, otherwise the step it
    /// is on.
    /// </summary>
    internal class UpToDatePanel : StackPanel
    {
        internal UpToDatePanel()
        {
            HorizontalAlignment = HorizontalAlignment.Center;

            Image image = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.SmallAllOk), IMAGE_SIZE, IMAGE_SIZE);
            image.HorizontalAlignment = HorizontalAlignment.Center;

            // The line stays empty until the first Refresh call, so a panel shown before any stage
            // arrives has no text.
            mStatusText = TextBlocks.CreateTextBlock(string.Empty);
            mStatusText.HorizontalAlignment = HorizontalAlignment.Center;
            mStatusText.Margin = new Thickness(0, 10, 0, 0);

            Children.Add(image);
            Children.Add(mStatusText);
        }

        internal void Refresh(SyncStatus.Stage stage)
        {
            mStatusText.Text = GetStageText(stage);
        }

        static string GetStageText(SyncStatus.Stage stage)
        {
            switch (stage)
            {
                case SyncStatus.Stage.SearchingLocalChanges:
                    return "Searching local changes...";
                case SyncStatus.Stage.CalculatingIncomingChanges:
                    return "Calculating incoming changes...";
                case SyncStatus.Stage.Downloading:
                    return "Downloading...";
                case SyncStatus.Stage.Uploading:
                    return "Uploading...";
                // Every stage value not listed above, including the waiting one, shows the
                // up-to-date text; only the four named stages get their own message.
                default:
                    return "Your files are up to date";
            }
        }

        readonly TextBlock mStatusText;

        const double IMAGE_SIZE = 48;
    }
}
