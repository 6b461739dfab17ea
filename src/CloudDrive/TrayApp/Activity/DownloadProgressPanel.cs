/*
 * Shows download progress for one workspace: a centered cloud image with a "name@organization"
 * label, above a status line, a progress bar and a trimmed details line. The constructor builds
 * every control once and keeps the label, status, bar and details in fields. Refresh only rewrites
 * their values, so it relies on the constructor having already run BuildComponents. Until the
 * first Refresh, the status shows the localized Calculating text and the label and details are
 * empty.
 */
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace CloudDrive.TrayApp.Activity
{
    internal class DownloadProgressPanel : StackPanel
    {
        internal DownloadProgressPanel()
        {
            BuildComponents();
        }

        /// <summary>
        /// Takes a fresh progress snapshot and shows only the last segment of wkPath. For example,
        /// wkPath "/home/u/docs" with organization "myorg" gives "docs@myorg", while a path ending
        /// in a separator gives an empty name before the "@".
        /// </summary>
        internal void Refresh(
            string organizationName, string wkPath, ProgressData progressData)
        {
            mWorkspaceAtOrgLabel.Text = Path.GetFileName(wkPath) + "@" + organizationName;
            mStatusText.Text = progressData.Status;
            mProgressBar.Value = progressData.ProgressValue;
            mDetailsText.Text = progressData.Details;
            // The details line is cut off with an ellipsis, so the tooltip carries the full text.
            ToolTip.SetTip(mDetailsText, progressData.Details);
        }

        void BuildComponents()
        {
            // The image row is added first and the progress row sits below it.
            Orientation = Orientation.Vertical;

            Children.Add(CreateImagePanel());
            Children.Add(CreateProgressPanel());
        }

        Panel CreateImagePanel()
        {
            // The two star columns split the leftover width equally, which keeps the auto-sized
            // middle column, holding the image and label, horizontally centered.
            Grid result = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            Image image = Images.CreateImage(
                AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.AnimatedCloudIcon),
                IMAGE_SIZE,
                IMAGE_SIZE);

            // Kept in a field so Refresh can set its text later.
            mWorkspaceAtOrgLabel = TextBlocks.CreateTextBlock(string.Empty);
            mWorkspaceAtOrgLabel.FontWeight = FontWeight.SemiBold;
            mWorkspaceAtOrgLabel.VerticalAlignment = VerticalAlignment.Center;
            mWorkspaceAtOrgLabel.HorizontalAlignment = HorizontalAlignment.Left;
            mWorkspaceAtOrgLabel.Margin = new Thickness(10, 5, 0, 0);

            StackPanel imagePanel = new StackPanel { Orientation = Orientation.Horizontal };
            imagePanel.Children.Add(image);
            imagePanel.Children.Add(mWorkspaceAtOrgLabel);

            Grid.SetColumn(imagePanel, 1);
            result.Children.Add(imagePanel);

            return result;
        }

        Panel CreateProgressPanel()
        {
            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(0, 20, 0, 0),
            };

            // Placeholder status that the first Refresh replaces.
            mStatusText = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Calculating));
            mStatusText.Margin = new Thickness(5, 000, 0, 5);

            mProgressBar = ProgressBars.CreateProgressBar();
            mProgressBar.Margin = new Thickness(5, 0, 5, 0);

            mDetailsText = TextBlocks.CreateLabelTextBlock(string.Empty);
            mDetailsText.TextTrimming = TextTrimming.CharacterEllipsis;
            mDetailsText.Margin = new Thickness(5, 0, 0, 0);

            stackPanel.Children.Add(mStatusText);
            stackPanel.Children.Add(mProgressBar);
            stackPanel.Children.Add(mDetailsText);

            return stackPanel;
        }

        TextBlock mWorkspaceAtOrgLabel;
        TextBlock mStatusText;
        ProgressBar mProgressBar;
        TextBlock mDetailsText;

        /// <summary>
        /// Width and height of the square cloud image, in device-independent units.
        /// </summary>
        const double IMAGE_SIZE = 77;
    }
}
