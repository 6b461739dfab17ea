/*
 * Shows one sync issue as a list row: an icon for the affected file or folder, its path, and below
 * it the error message in smaller text. The row is built once with the workspace path and the
 * list's last issue. It is filled in whenever its DataContext becomes an ErrorMessage, so the same
 * control can display different issues over time. Every row shows a separator except the one for
 * the last issue.
 */
using System;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using Codice.CM.Common;

namespace CloudDrive.TrayApp.SyncIssues
{
    class SyncIssuePanel : DockPanel
    {
        /// <summary>
        /// Any DataContext that is not an ErrorMessage, null included, is ignored, and the row
        /// keeps what it last showed.
        /// </summary>
        protected override void OnDataContextChanged(System.EventArgs e)
        {
            base.OnDataContextChanged(e);

            ErrorMessage errorMessage = DataContext as ErrorMessage;

            if (errorMessage == null)
                return;

            SetData(errorMessage);
        }

        /// <summary>
        /// Clears the padding of the hosting ListBoxItem, if there is one, so the row's own 8-pixel
        /// side margin alone sets the spacing.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            ListBoxItem item = VisualTreeFinder.FindParent<ListBoxItem>(this);

            if (item == null)
                return;

            item.Padding = new Avalonia.Thickness(0);
        }

        internal SyncIssuePanel(
            string wkPath,
            ErrorMessage lastItem)
        {
            mWkPath = wkPath;
            mLastItem = lastItem;

            BuildComponents();
        }

        /// <summary>
        /// Both text blocks trim long text with an ellipsis, so each carries the full path and
        /// error as a two-line tooltip.
        /// </summary>
        void SetData(ErrorMessage errorMessage)
        {
            string tooltipText = errorMessage.Path + Environment.NewLine + errorMessage.Error;

            mImage.Source = GetIcon(mWkPath, errorMessage.Path);
            mPathTextBlock.Text = errorMessage.Path;
            mErrorTextBlock.Text = errorMessage.Error;

            ToolTip.SetTip(mPathTextBlock, tooltipText);
            ToolTip.SetTip(mErrorTextBlock, tooltipText);

            // The row whose issue is the item given to the constructor hides its separator.
            mHorizontalSeparator.IsVisible = (errorMessage != mLastItem);
        }

        /// <summary>
        /// Issue paths are relative to the workspace. An existing directory gets the folder icon;
        /// anything else, including a path that no longer exists on disk, gets a file icon.
        /// </summary>
        static IImage GetIcon(string wkPath, string errorRelativePath)
        {
            string errorAbsolutePath = Path.Combine(wkPath, errorRelativePath);

            if (Directory.Exists(errorAbsolutePath))
                return PlasticImages.GetDirectoryIcon();

            return PlasticImages.GetFileIcon(errorAbsolutePath);
        }

        void BuildComponents()
        {
            Background = Brushes.Transparent;
            Margin = new Avalonia.Thickness(8, 0);

            mImage = Images.CreateImage();
            mImage.VerticalAlignment = VerticalAlignment.Center;
            mImage.Width = mImage.Height = 20;

            // The icon sits beside the path and error column, with 10 pixels above and below.
            var content = new DockPanel();
            content.AddChildren(
                null,
                mImage,
                CreateContentPanel(),
                null,
                null,
                DockPanelChildrenOrder.LeftRightTopBottom);

            content.Margin = new Avalonia.Thickness(0, 10);

            mHorizontalSeparator = Separators.CreateHorizontalSeparator();

            this.AddChildren(
                null,
                null,
                content,
                null,
                mHorizontalSeparator,
                DockPanelChildrenOrder.LeftRightTopBottom);
        }

        Avalonia.Controls.Control CreateContentPanel()
        {
            var result = new StackPanel();

            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            result.VerticalAlignment = VerticalAlignment.Center;

            mPathTextBlock = TextBlocks.CreateTextBlock();
            mPathTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            mErrorTextBlock = TextBlocks.CreateTextBlock();
            mErrorTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mErrorTextBlock.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.ControlSmall);
            mErrorTextBlock.Margin = new Avalonia.Thickness(0, 3, 0, 0);

            result.Children.Add(mPathTextBlock);
            result.Children.Add(mErrorTextBlock);

            return result;
        }

        Image mImage;
        TextBlock mPathTextBlock;
        TextBlock mErrorTextBlock;
        Panel mHorizontalSeparator;

        /// <summary>
        /// GetIcon uses this to turn relative issue paths into absolute ones.
        /// </summary>
        readonly string mWkPath;
        readonly ErrorMessage mLastItem;
    }
}
