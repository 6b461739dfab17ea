/*
 * Shows the progress of downloading a new application version in a horizontal, right-aligned bar,
 * and lets the user cancel the download or restart to upgrade. NewVersionNotificationLogic drives
 * the bar through the IDownloadNewVersionBar interface. The logic first hands itself over via
 * SetNewVersionNotificationLogic. It then calls Reset, UpdateProgressPercentage,
 * UpdateProgressText, ShowError and ShowRestartAndUpgradeButton to change what is shown. The two
 * button handlers call back into that same logic object, so it has to be set before either button
 * is clicked. Dispose cancels any download still running and detaches both click handlers.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;

using PlasticGui;
using PlasticGui.EventTracking;
using PlasticGui.NewVersion;

namespace CloudDrive.TrayApp
{
    public class DownloadNewVersionBar:
        StackPanel,
        NewVersionNotificationLogic.IDownloadNewVersionBar
    {
        /// <summary>
        /// The logic reference is only set through SetNewVersionNotificationLogic, so it may still
        /// be null here. The handlers registered in BuildComponents are then removed through the
        /// same translator that added them.
        /// </summary>
        internal void Dispose()
        {
            if (mNewVersionNotificationLogic != null)
                mNewVersionNotificationLogic.CancelDownload();

            EventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mRestartAndUpgradeButton, RestartAndUpgradeButton_Click, mEventsTranslator);
        }

        /// <summary>
        /// Maps the interface visibility onto the control's own IsVisible. The constructor starts
        /// the bar hidden, so it appears only when the logic sets this to true.
        /// </summary>
        bool NewVersionNotificationLogic.IDownloadNewVersionBar.IsVisible
        {
            get { return IsVisible; }
            set { IsVisible = value; }
        }

        /// <summary>
        /// The label gets a fixed error message, while the detailed text goes only to the status
        /// icon's tooltip, shown next to the error icon.
        /// </summary>
        void NewVersionNotificationLogic.IDownloadNewVersionBar.ShowError(string text)
        {
            mLabel.Text = "There was an error in the download";

            UpdateStatusIconAsError(mStatusButton, mTooltipTextBlock, text);
        }

        /// <summary>
        /// While the download runs, progress text only updates the tooltip, so the label keeps the
        /// percentage written by UpdateProgressPercentage. Once the download has finished, the text
        /// replaces the label as well.
        /// </summary>
        void NewVersionNotificationLogic.IDownloadNewVersionBar.UpdateProgressText(
            string progressText,
            bool isFinishedDownloading)
        {
            if (isFinishedDownloading)
                mLabel.Text = progressText;

            UpdateStatusIconAsInfo(mStatusButton, mTooltipTextBlock, progressText);
        }

        /// <summary>
        /// For example, 42 shows "Downloading update 42%" and moves the bar to 42. No range is set
        /// on the bar here, so its default 0 to 100 range applies.
        /// </summary>
        void NewVersionNotificationLogic.IDownloadNewVersionBar.UpdateProgressPercentage(
            int progressPercentage)
        {
            mLabel.Text = string.Format(
                "Downloading update {0}%", progressPercentage);

            mProgressBar.Value = progressPercentage;
        }

        /// <summary>
        /// Switches to the final state: only the label and the restart button stay visible. The
        /// label gets a 2-pixel top margin, which Reset puts back to zero.
        /// </summary>
        void NewVersionNotificationLogic.IDownloadNewVersionBar.ShowRestartAndUpgradeButton()
        {
            mLabel.Margin = new Avalonia.Thickness(0, 2, 0, 0);
            mStatusButton.IsVisible = false;
            mProgressBar.IsVisible = false;
            mCancelButton.IsVisible = false;
            mRestartAndUpgradeButton.IsVisible = true;
        }

        /// <summary>
        /// Returns to the downloading layout: empty label, info icon with an empty tooltip,
        /// progress bar and cancel button shown, restart button hidden. BuildComponents leaves the
        /// cancel button hidden, so it first appears after a Reset.
        /// </summary>
        void NewVersionNotificationLogic.IDownloadNewVersionBar.Reset()
        {
            mLabel.Margin = new Avalonia.Thickness(0);
            mLabel.Text = string.Empty;
            UpdateStatusIconAsInfo(mStatusButton, mTooltipTextBlock, string.Empty);
            mStatusButton.IsVisible = true;
            mProgressBar.IsVisible = true;
            mCancelButton.IsVisible = true;
            mRestartAndUpgradeButton.IsVisible = false;
        }

        void NewVersionNotificationLogic.IDownloadNewVersionBar.SetNewVersionNotificationLogic(
            NewVersionNotificationLogic newVersionNotificationLogic)
        {
            mNewVersionNotificationLogic = newVersionNotificationLogic;
        }

        /// <summary>
        /// Cancelling asks for confirmation first. Answering no leaves the download running and
        /// records no tracking event.
        /// </summary>
        void CancelButton_Click(object sender, EventArgs e)
        {
            if (!GuiMessage.ShowYesNoQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmationTitle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DownloadUpdateRestartConfirmMessage)))
                return;

            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                "cancel download version click");

            mNewVersionNotificationLogic.CancelDownload();
        }

        /// <summary>
        /// Records the click as a feature-use event, then hands control to the logic to restart and
        /// upgrade.
        /// </summary>
        void RestartAndUpgradeButton_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                "restart and upgrade button click");

            mNewVersionNotificationLogic.RestartAndUpgrade();
        }

        /// <summary>
        /// Both status helpers replace the button content with a freshly created small icon. They
        /// also set the shared tooltip text block, which CreateProgressLabelPanel attached to the
        /// status button with ToolTip.SetTip.
        /// </summary>
        static void UpdateStatusIconAsInfo(
            Button statusButton,
            TextBlock tooltipTextBlock,
            string infoText)
        {
            statusButton.Content = Buttons.CreateSmallButtonImage(PlasticImages.GetImage(
                PlasticImages.Name.IcoInfo,
                ThemeBrushes.Name.MessageInfoForeground));
            tooltipTextBlock.Text = infoText;
        }

        static void UpdateStatusIconAsError(
            Button statusButton,
            TextBlock tooltipTextBlock,
            string errorText)
        {
            statusButton.Content = Buttons.CreateSmallButtonImage(PlasticImages.GetImage(
                PlasticImages.Name.IcoError,
                ThemeBrushes.Name.MessageErrorForeground));
            tooltipTextBlock.Text = errorText;
        }

        /// <summary>
        /// Lays out the row: progress panel, then cancel button, then restart button. It runs from
        /// the constructor after the field initializer has created mEventsTranslator, which the
        /// click registrations below need.
        /// </summary>
        void BuildComponents()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;

            mCancelButton = CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));

            EventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click, mEventsTranslator);

            mRestartAndUpgradeButton = CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmRestartAndUpgradeButton));
            mRestartAndUpgradeButton.Classes.Add("primary");

            EventExceptionsCatcher.SetClickEvent(
                mRestartAndUpgradeButton, RestartAndUpgradeButton_Click, mEventsTranslator);

            // Both buttons start hidden. Reset later shows cancel, and ShowRestartAndUpgradeButton
            // shows restart.
            mCancelButton.IsVisible = mRestartAndUpgradeButton.IsVisible = false;

            Children.Add(CreateProgressPanel());
            Children.Add(mCancelButton);
            Children.Add(mRestartAndUpgradeButton);
        }

        /// <summary>
        /// Builds a column of fixed width PROGRESS_WIDTH, with the label row stacked above the
        /// progress bar.
        /// </summary>
        Avalonia.Controls.Panel CreateProgressPanel()
        {
            var result = new StackPanel();

            result.VerticalAlignment = VerticalAlignment.Center;
            result.Width = PROGRESS_WIDTH;

            mProgressBar = new ProgressBar();

            result.Children.Add(CreateProgressLabelPanel());
            result.Children.Add(mProgressBar);

            return result;
        }

        /// <summary>
        /// The status button starts with the info icon and an empty tooltip text block.
        /// UpdateStatusIconAsInfo and UpdateStatusIconAsError later replace the icon and set the
        /// text.
        /// </summary>
        Avalonia.Controls.Panel CreateProgressLabelPanel()
        {
            var result = new DockPanel();

            mLabel = TextBlocks.CreateTextBlock();

            mLabel.VerticalAlignment = VerticalAlignment.Center;
            mLabel.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.ControlSmallSide);

            mStatusButton = Buttons.CreateSmallLinkButton(
                PlasticImages.GetImage(
                    PlasticImages.Name.IcoInfo,
                    ThemeBrushes.Name.MessageInfoForeground),
                null);
            mStatusButton.Padding = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            mTooltipTextBlock = TextBlocks.CreateTextBlock(string.Empty);

            ToolTip.SetTip(mStatusButton, mTooltipTextBlock);

            result.AddChildren(
                null,
                mLabel,
                null,
                mStatusButton,
                null,
                DockPanelChildrenOrder.LeftRightTopBottom);

            return result;
        }

        /// <summary>
        /// Builds a compact button: MinHeight 0 lets it shrink to its content, with a small font, a
        /// 5-pixel left gap and tight padding.
        /// </summary>
        static Button CreateButton(string text)
        {
            var result = Buttons.CreateButton(text);

            result.MinHeight = 0;

            result.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.ControlSmallSide);

            result.Margin = new Avalonia.Thickness(5, 1, 0, 0);
            result.Padding = new Avalonia.Thickness(5, 2);

            return result;
        }

        Button mRestartAndUpgradeButton;
        Button mCancelButton;
        Button mStatusButton;
        ProgressBar mProgressBar;
        TextBlock mLabel;
        TextBlock mTooltipTextBlock;

        /// <summary>
        /// Set only through SetNewVersionNotificationLogic; both click handlers call into it.
        /// </summary>
        NewVersionNotificationLogic mNewVersionNotificationLogic;

        /// <summary>
        /// The bar is fully built but hidden; the logic makes it visible through the interface
        /// property.
        /// </summary>
        internal DownloadNewVersionBar()
        {
            BuildComponents();
            IsVisible = false;
        }

        const int PROGRESS_WIDTH = 210;

        /// <summary>
        /// Passed to every SetClickEvent and UnsetClickEvent call in this class.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
