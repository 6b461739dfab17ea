/*
 * Shows the user whether a newer version of the application is available, in a modal dialog whose
 * single content area switches between a loading view, an "up to date" view and a "new version"
 * view. On construction the dialog first asks the updater for a cached result. If there is one, it
 * goes straight to the new-version view; otherwise it shows the loading view, registers itself as
 * the updater's notify target and starts a cancellable check. The updater later calls
 * OnNewVersion, which swaps in the matching view. The views share one buttons row and one set of
 * lazily created buttons, whose visibility each view resets. Dispose detaches every handler
 * attached through the events translator and unregisters from the updater; ShowAsync runs it once
 * the modal closes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using Codice.Client.Common.EventTracking;
using Codice.Client.Common.WebApi.Responses;
using Codice.Utils;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.EventTracking;
using PlasticGui.NewVersion;
using static PlasticGui.NewVersion.NewVersionUpdater;
using PlasticGui.WorkspaceWindow.NotificationBar;

namespace PlasticAvalonia.NewVersion
{
    /// <summary>
    /// Implements INewVersionNotify so the updater can report the result of a check back to this
    /// dialog, and IDisposable so ShowAsync can detach handlers when the dialog closes.
    /// </summary>
    internal class NewVersionDialog : PlasticDialog, INewVersionNotify, IDisposable
    {
        /// <summary>
        /// These accessors return the backing fields as they stand. Each stays null until the view
        /// that creates it has been built; for example, DownloadUpdateButton is null while only the
        /// loading view has been shown.
        /// </summary>
        internal Button DownloadUpdateButton { get { return mDownloadUpdateButton; } }
        internal DockPanel NewVersionPanel { get { return mNewVersionPanel; } }
        internal DockPanel NoNewVersionPanel { get { return mNoNewVersionPanel; } }
        internal DockPanel LoadingPanel { get { return mLoadingPanel; } }

        internal Button CloseButton { get { return mCloseButton; } }
        internal Button ViewReleaseNotesLinkLabel { get { return mViewReleaseNotesLinkLabel; } }

        /// <summary>
        /// The constructor is private, so dialogs are created only through ShowAsync.
        /// </summary>
        NewVersionDialog(
            INotificationBar notificationBar,
            NewVersionNotificationLogic newVersionNotificationLogic,
            INewVersionUpdater newVersionUpdater,
            Window parent)
                : base(parent)
        {
            // The collaborators are stored before BuildComponents runs, because that call reads
            // mNewVersionUpdater to get the cached result or start a check.
            mNotificationBar = notificationBar;
            mNewVersionNotificationLogic = newVersionNotificationLogic;
            mNewVersionUpdater = newVersionUpdater;

            Width = DIALOG_WIDTH;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WindowBackground);

            BuildComponents();
        }

        /// <summary>
        /// Because this is async void, no caller can observe its exceptions. Failures from
        /// construction or from the modal are therefore routed to GUIExceptionHandler instead of
        /// escaping. The using block disposes the dialog only after ShowDialog completes, that is,
        /// after the window has closed.
        /// </summary>
        internal static async void ShowAsync(
            INotificationBar notificationBar,
            NewVersionNotificationLogic newVersionNotificationLogic,
            INewVersionUpdater newVersionUpdater,
            Window parent)
        {
            try
            {
                using (NewVersionDialog dialog = new NewVersionDialog(
                    notificationBar, newVersionNotificationLogic, newVersionUpdater, parent))
                {
                    await dialog.ShowDialog(parent);
                }
            }
            catch (Exception e)
            {
                GUIExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Controls are created lazily depending on which views were reached, so each one is
        /// null-checked before its handler is removed. Every Unset call passes the same translator
        /// instance that the matching Set call used.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (mDownloadUpdateButton != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mDownloadUpdateButton, DownloadUpdateButton_Clicked, mEventsTranslator);
            }

            if (mCancelButton != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mCancelButton, CancelButton_Clicked, mEventsTranslator);
            }

            if (mCloseButton != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mCloseButton, CloseButton_Clicked, mEventsTranslator);
            }

            if (mTextEditor != null)
            {
                EventExceptionsCatcher.UnsetPointerMovedEvent(
                    mTextEditor, TextEditor_PointerMoved, mEventsTranslator);
            }

            if (mViewReleaseNotesLinkLabel != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mViewReleaseNotesLinkLabel, ViewReleaseNotesLinkLabel_Clicked, mEventsTranslator);
            }

            // Unregistering stops the updater from calling OnNewVersion on a dialog that has
            // already closed.
            mNewVersionUpdater.UnregisterNotify(this);
        }

        /// <summary>
        /// A null response means no newer version exists. The response is kept in mNewVersion so
        /// that DownloadUpdateButton_Clicked can later read its DownloadLink.
        /// </summary>
        void INewVersionNotify.OnNewVersion(
            Codice.Client.Common.WebApi.Responses.NewVersionResponse newVersion, bool isNewVersionDownloaded)
        {
            mNewVersion = newVersion;

            if (newVersion != null)
            {
                ShowNewVersionPanel(newVersion);
                return;
            }

            ShowNoNewVersionPanel();
        }

        /// <summary>
        /// Unlike the other two views, this panel is rebuilt on every call rather than reused. The
        /// Cancel button is hidden because any pending check is over once a result is shown.
        /// </summary>
        void ShowNewVersionPanel(NewVersionResponse newVersion)
        {
            BuildNewVersionPanel(newVersion);

            if (mCancelButton != null)
                mCancelButton.IsVisible = false;

            // The content area holds exactly one view at a time, so the old view is removed before
            // the new one is added.
            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mNewVersionPanel);

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.NewVersionAvailableLabel);
        }

        /// <summary>
        /// The panel is built only on first use. Download and Cancel are hidden here; the Close
        /// button is made visible by BuildNoNewVersionPanel.
        /// </summary>
        void ShowNoNewVersionPanel()
        {
            if (mNoNewVersionPanel == null)
                BuildNoNewVersionPanel();

            if (mDownloadUpdateButton != null)
                mDownloadUpdateButton.IsVisible = false;

            if (mCancelButton != null)
                mCancelButton.IsVisible = false;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mNoNewVersionPanel);

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.NewVersionNoNewVersionAvailable);
        }

        void ShowLoadingPanel()
        {
            // A null loading panel marks that no check has started yet, so the token source,
            // registration and check happen at most once per dialog. Registering before
            // CheckNewVersion means the dialog is already listening when the updater reports.
            if (mLoadingPanel == null)
            {
                mCheckNewVersionCancellationTokenSource = new CancellationTokenSource();

                mNewVersionUpdater.RegisterNotify(this);
                mNewVersionUpdater.CheckNewVersion(mCheckNewVersionCancellationTokenSource.Token);

                BuildLoadingPanel();
            }

            if (mDownloadUpdateButton != null)
                mDownloadUpdateButton.IsVisible = false;

            if (mCloseButton != null)
                mCloseButton.IsVisible = false;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mLoadingPanel);

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.NewVersionChecking);
        }

        /// <summary>
        /// The link's prefix up to the first colon is dropped, and only the remainder is opened.
        /// For example, "action:target" opens "target", and "a:b:c" opens "b:c". A link with no
        /// colon is ignored.
        /// </summary>
        void OnLinkClicked(string link)
        {
            try
            {
                int linkDataPos = link.IndexOf(':');
                if (linkDataPos == -1)
                    return;

                OpenBrowser.TryOpen(link.Substring(linkDataPos + 1));
            }
            catch (Exception e)
            {
                GUIExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The token source exists only if the loading view started a check. Cancelling it lets the
        /// updater abandon that check before the dialog closes.
        /// </summary>
        void CancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (mCheckNewVersionCancellationTokenSource != null)
                mCheckNewVersionCancellationTokenSource.Cancel();

            Close();
        }

        void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This button is made visible only by BuildNewVersionPanel, which runs after mNewVersion
        /// has been set, so mNewVersion is non-null here. Without auto-upgrade support, the
        /// download link is opened in a browser. With it, the notification logic performs the
        /// download.
        /// </summary>
        void DownloadUpdateButton_Clicked(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "download version click");

            if (!NewVersionNotificationLogic.IsAutoUpgradeSupported())
            {
                OpenBrowser.TryOpen(mNewVersion.DownloadLink);
                Close();
                return;
            }

            // The notification bar is optional; when one is present, its actions are cleared
            // before the download is started.
            if (mNotificationBar != null)
                mNotificationBar.CleanActions();

            mNewVersionNotificationLogic.DownloadNewVersion();
            Close();
        }

        void TextEditor_PointerMoved(object sender, PointerEventArgs e)
        {
            // Only pointer moves that originate on the editor's TextView are handled. The text
            // cursor that view would otherwise show is replaced with an arrow, because the content
            // is read-only.
            TextView textView = e.Source as TextView;
            if (textView == null)
                return;

            //do not render the cursor for the text editor
            textView.Cursor = new Cursor(StandardCursorType.Arrow);
        }

        void ViewReleaseNotesLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            OpenBrowser.TryOpen(mReleaseNotesLink);
        }

        void BuildComponents()
        {
            // The content area has a fixed height of CONTENT_HEIGHT (300), so all three views
            // occupy the same space when they are swapped.
            mContentPanel = new DockPanel();
            mContentPanel.Height = CONTENT_HEIGHT;
            AddComponents(mContentPanel);

            // A cached result skips the network check entirely; no token source is created and no
            // registration happens.
            NewVersionResponse newVersion = mNewVersionUpdater.GetCachedNewVersion();
            if (newVersion != null)
            {
                mNewVersion = newVersion;
                ShowNewVersionPanel(newVersion);
                return;
            }

            ShowLoadingPanel();
        }

        Control BuildNewVersionReleaseNotesLinkLabel(string link)
        {
            // The link is kept in a field because ViewReleaseNotesLinkLabel_Clicked reads it, not
            // the label.
            mReleaseNotesLink = link;

            mViewReleaseNotesLinkLabel = Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewReleaseNotesLinkLabel));
            mViewReleaseNotesLinkLabel.HorizontalAlignment = HorizontalAlignment.Left;
            mViewReleaseNotesLinkLabel.Margin = new Thickness(0, 10, 0, 0);

            EventExceptionsCatcher.SetClickEvent(
                mViewReleaseNotesLinkLabel, ViewReleaseNotesLinkLabel_Clicked, mEventsTranslator);

            return mViewReleaseNotesLinkLabel;
        }

        TextBlock BuildTitlePanel(string text)
        {
            TextBlock newVersionLabel = TextBlocks.CreateBoldTextBlock(text);
            TextBlocks.AddH2Class(newVersionLabel);
            return newVersionLabel;
        }

        /// <summary>
        /// The date is upper-cased with invariant culture, and versionsBehind is wrapped in
        /// parentheses. For example, "2 versions behind" becomes "(2 versions behind)".
        /// </summary>
        Panel BuildNewVersionDescriptionPanel(string versionNumber, string releaseDate, string versionsBehind)
        {
            TextBlock versionNumberTb = TextBlocks.CreateBoldTextBlock(
                versionNumber);

            TextBlock dateTb = TextBlocks.CreateBoldTextBlock(
                releaseDate.ToUpperInvariant());

            TextBlock versionsBehindTb = TextBlocks.CreateBoldTextBlock(
                "(" + versionsBehind + ")");

            Panel panel = EntriesPacker.CreateHPanel(
                10,
                versionNumberTb,
                Separators.CreateVerticalSeparator(),
                dateTb,
                versionsBehindTb);
            // The margin combines the default top margin with twice the default bottom margin.
            panel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop +
                AppUiFramework.ControlBuilder.Margin.DefaultBottom * 2;
            return panel;
        }

        Control BuildNewVersionContentPanel(string contentData)
        {
            // The editor is read-only, and its caret brush is transparent so no caret is drawn.
            mTextEditor = new TextEditor();
            mTextEditor.IsReadOnly = true;
            mTextEditor.WordWrap = true;
            mTextEditor.TextArea.Caret.CaretBrush = Brushes.Transparent;
            mTextEditor.TextArea.Options.AllowScrollBelowDocument = false;
            mTextEditor.Padding = ThemePaddings.GetPadding(ThemePaddings.Name.DefaultPanel);

            EventExceptionsCatcher.SetPointerMovedEvent(
                mTextEditor, TextEditor_PointerMoved, mEventsTranslator);

            // Line endings are normalised to "\n" before the markup is parsed, so Windows-style
            // text is handled the same way as Unix-style text.
            contentData = contentData.Replace("\r\n", "\n");
            HelpData helpData = HelpMarkupParser.GetHelpDataFromMarkup(
                contentData, HelpMarkupParser.CurrentPlatform);
            // If parsing returns null, the editor is left empty. Otherwise the default element
            // generators are replaced by a single one that renders the parsed links and formatted
            // blocks and sends link clicks to OnLinkClicked.
            if (helpData != null)
            {
                mTextEditor.Text = helpData.CleanText;
                mTextEditor.TextArea.TextView.ElementGenerators.Clear();
                mTextEditor.TextArea.TextView.ElementGenerators.Add(
                    new HelpMarkupElementGenerator(helpData.Links, helpData.FormattedBlocks, OnLinkClicked));
            }

            Border border = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderTextEdit)
            };
            border.Child = mTextEditor;
            border.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            return border;
        }

        /// <summary>
        /// Builds the "up to date" view. It also resets the buttons row so that only the Close
        /// button remains, creating that button first if no earlier view needed it.
        /// </summary>
        void BuildNoNewVersionPanel()
        {
            Image noNewVersion = Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.SmallAllOk,
                    ThemeBrushes.Name.PrimaryButtonBackground),
                32);
            noNewVersion.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock description = BuildTitlePanel(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NewVersionNoNewVersionAvailable));
            description.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical;
            description.HorizontalAlignment = HorizontalAlignment.Center;
            // This margin replaces the one assigned two lines above, so the effective spacing is
            // 15 above and 5 below.
            description.Margin = new Thickness(0, 15, 0, 5);

            TextBlock newVersionLabel = TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.YourPlasticIsUpdated));
            newVersionLabel.HorizontalAlignment = HorizontalAlignment.Center;

            mNoNewVersionPanel = new DockPanel();
            mNoNewVersionPanel.Margin = new Thickness(0, 40, 0, 0);
            mNoNewVersionPanel.VerticalAlignment = VerticalAlignment.Center;
            mNoNewVersionPanel.AddChildren(
                new Control[] { noNewVersion, description, newVersionLabel },
                null, null, null, null);

            if (mCloseButton == null)
                BuildCloseButton();

            mCloseButton.IsVisible = true;

            ButtonsPanel.Children.Clear();
            AddButtons(null, mCloseButton, null);
        }

        void BuildLoadingPanel()
        {
            // Builds the loading view with a progress ring, and resets the buttons row to show
            // only Cancel.
            mProgress = ProgressBars.CreateMediumProgressRing();
            mProgress.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock description = TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.NewVersionChecking));
            description.Margin = new Thickness(0, 15, 0, 0);
            description.HorizontalAlignment = HorizontalAlignment.Center;

            mLoadingPanel = new DockPanel();
            mLoadingPanel.VerticalAlignment = VerticalAlignment.Center;
            mLoadingPanel.Margin = new Thickness(0, 40, 0, 0);
            mLoadingPanel.AddChildren(
                new Control[] { mProgress, description },
                null, null, null, null);

            if (mCancelButton == null)
                BuildCancelButton();

            mCancelButton.IsVisible = true;

            ButtonsPanel.Children.Clear();
            AddButtons(null, mCancelButton, null);
        }

        /// <summary>
        /// The text parameters are filled in from the response. The keys version, releaseDate,
        /// versionsBehind, releaseNotes and releaseNotesLink are then read with the dictionary
        /// indexer, which throws KeyNotFoundException for any key that was not added.
        /// </summary>
        void BuildNewVersionPanel(NewVersionResponse newVersion)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            NewVersionTextParameters.AddTextParameters(parameters, newVersion);

            mNewVersionPanel = new DockPanel();
            mNewVersionPanel.AddChildren(
                new Control[]
                {
                    BuildTitlePanel(
                        PlasticLocalization.GetString(PlasticLocalization.Name.NewVersionAvailableLabel)),
                    BuildNewVersionDescriptionPanel(
                        parameters["version"],
                        parameters["releaseDate"],
                        parameters["versionsBehind"])
                },
                null,
                BuildNewVersionContentPanel(
                    parameters["releaseNotes"]),
                null,
                new Control[]
                {
                    BuildNewVersionReleaseNotesLinkLabel(
                        parameters["releaseNotesLink"])
                });

            // Download and Close are created only on first use; both are then made visible and
            // placed in the buttons row, Download first.
            if (mDownloadUpdateButton == null)
                BuildDownloadButton();

            if (mCloseButton == null)
                BuildCloseButton();

            mDownloadUpdateButton.IsVisible = true;
            mCloseButton.IsVisible = true;

            ButtonsPanel.Children.Clear();
            AddButtons(mDownloadUpdateButton, mCloseButton, null);
        }

        /// <summary>
        /// Each button factory attaches the click handler and leaves the button hidden. The view
        /// that places the button decides when it becomes visible.
        /// </summary>
        void BuildDownloadButton()
        {
            mDownloadUpdateButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DownloadUpdateButton));
            EventExceptionsCatcher.SetClickEvent(
                mDownloadUpdateButton, DownloadUpdateButton_Clicked, mEventsTranslator);

            mDownloadUpdateButton.IsVisible = false;
        }

        void BuildCloseButton()
        {
            mCloseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
            EventExceptionsCatcher.SetClickEvent(
                mCloseButton, CloseButton_Clicked, mEventsTranslator);

            mCloseButton.IsVisible = false;
            // IsCancel makes Avalonia click this button when Escape is pressed, so Escape closes
            // the dialog.
            mCloseButton.IsCancel = true;
        }

        void BuildCancelButton()
        {
            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            EventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked, mEventsTranslator);

            mCancelButton.IsVisible = false;
            // IsCancel lets Escape trigger this button as well, which cancels the pending check
            // before closing.
            mCancelButton.IsCancel = true;
        }

        /// <summary>
        /// A single translator instance is passed to every Set and Unset call, which lets Dispose
        /// detach the same handlers that were attached.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        string mReleaseNotesLink;
        NewVersionResponse mNewVersion;
        /// <summary>
        /// This is created only when the loading view starts a check, and it stays null on the
        /// cached-result path.
        /// </summary>
        CancellationTokenSource mCheckNewVersionCancellationTokenSource;

        readonly INotificationBar mNotificationBar;
        readonly NewVersionNotificationLogic mNewVersionNotificationLogic;
        readonly INewVersionUpdater mNewVersionUpdater;

        Button mDownloadUpdateButton;
        Button mViewReleaseNotesLinkLabel;
        Button mCloseButton;
        Button mCancelButton;

        TextEditor mTextEditor;
        DockPanel mContentPanel;
        ProgressBar mProgress;
        DockPanel mNewVersionPanel;
        DockPanel mNoNewVersionPanel;
        DockPanel mLoadingPanel;

        /// <summary>
        /// CONTENT_HEIGHT fixes the height of the content area, and DIALOG_WIDTH fixes the dialog's
        /// width; both are in device-independent pixels.
        /// </summary>
        const int CONTENT_HEIGHT = 300;
        const int DIALOG_WIDTH = 535;
    }
}
