/*
 * A fixed-size window that takes the user through sign-in and setup one step panel at a time, then
 * hands over to IStartCloudDrive. It implements the notify interfaces of its panels and of the
 * sign-in operation, and every callback swaps the content through ReplacePanel so only one step is
 * visible. Depending on the sign-in result, the next step is creating a subscription, selecting an
 * organization, creating a workspace, or choosing the local path directly. The OK and Cancel
 * buttons appear only at the path step, where OK validates the path, starts with the organization
 * kept in mOrganization, and closes the window. Any other close exits the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui.NewVersion;
using PlasticGui.Help;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

using CloudDrive.Welcome.Operations;

namespace CloudDrive.Welcome
{
    internal class WelcomeWindow :
        Window,
        OAuthSignInButton.INotify,
        CreateUGOSubscriptionPanel.INotify,
        CreateWorkspacePanel.INotify,
        SelectOrganizationPanel.INotify,
        CloudDrive.Welcome.Operations.OAuthSignIn.INotify
    {
        internal WelcomeWindow(
            CloudDriveArguments args,
            PlasticWebRestApi restApi,
            CmConnection cmConnection,
            string configFilePath,
            IWindowHandler windowHandler,
            NewVersionNotificationLogic.IApplicationCloser applicationCloser,
            IStartCloudDrive startCloudDrive,
            GuiHelpEvents guiHelpEvents)
        {
            mArgs = args;
            mRestApi = restApi;
            mCmConnection = cmConnection;
            mConfigFilePath = configFilePath;
            mWindowHandler = windowHandler;
            mApplicationCloser = applicationCloser;
            mStartCloudDrive = startCloudDrive;
            mGuiHelpEvents = guiHelpEvents;

            InitializeWindow();
            BuildComponents();
        }

        /// <summary>
        /// The provider and other arguments are not used here. The waiting panel runs the sign-in,
        /// and its outcome comes back through the OAuthSignIn callbacks below.
        /// </summary>
        void OAuthSignInButton.INotify.SignInWithProvider(
            Control previousView,
            AuthProvider provider,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            SwitchToWaitingSignInPanel();
            mWaitingSignInPanel.SignInForWorkspaces();
        }

        void OAuthSignInButton.INotify.SignInWithEmail(
            Control previousView,
            string server,
            string proxy)
        {
        }

        void CreateUGOSubscriptionPanel.INotify.GoBackToSignInPanel()
        {
            SwitchToSignInPanel(null);
        }

        /// <summary>
        /// null is passed for the organization list, so the create-workspace panel starts without
        /// one on this path.
        /// </summary>
        void CreateUGOSubscriptionPanel.INotify.ContinueToCreateWorkspace(
            string user, string organization)
        {
            SwitchToCreateWorkspacePanel(
                user, organization, null);
        }

        void CreateWorkspacePanel.INotify.GoBackToSignInPanel()
        {
            SwitchToSignInPanel(null);
        }

        void CreateWorkspacePanel.INotify.GoBackToSelectOrganizationPanel(
            string user, List<string> organizations)
        {
            SwitchToSelectOrganizationPanel(user, organizations);
        }

        /// <summary>
        /// The organization is stored because OkButton_Clicked reads it after the path panel has
        /// replaced this one.
        /// </summary>
        void CreateWorkspacePanel.INotify.ContinueToSelectCloudDrivePath(
            string organization)
        {
            mOrganization = organization;
            SwitchToSelectCloudDrivePathPanel();
        }

        void SelectOrganizationPanel.INotify.GoBackToSignInPanel()
        {
            SwitchToSignInPanel(null);
        }

        void SelectOrganizationPanel.INotify.ContinueToCreateWorkspace(
            string user, string selectedOrganization, List<string> organizations)
        {
            SwitchToCreateWorkspacePanel(
                user, selectedOrganization, organizations);
        }

        /// <summary>
        /// Every sign-in callback activates the window before switching panels.
        /// </summary>
        void CloudDrive.Welcome.Operations.OAuthSignIn.INotify.CreateUGOSubscriptionNeeded(
            string user, string accessToken, string authAccessToken)
        {
            Activate();
            SwitchToCreateUGOSubscriptionPanel(user, accessToken, authAccessToken);
        }

        void CloudDrive.Welcome.Operations.OAuthSignIn.INotify.CreateWorkspaceNeeded(
            string user, string organization)
        {
            Activate();
            SwitchToCreateWorkspacePanel(user, organization, null);
        }

        void CloudDrive.Welcome.Operations.OAuthSignIn.INotify.SelectOrganizationNeeded(
            string user, List<string> organizations)
        {
            Activate();
            SwitchToSelectOrganizationPanel(user, organizations);
        }

        /// <summary>
        /// This outcome skips the organization and workspace steps: the organization is stored and
        /// the path panel is shown directly.
        /// </summary>
        void CloudDrive.Welcome.Operations.OAuthSignIn.INotify.Success(
            string organization)
        {
            mOrganization = organization;
            Activate();
            SwitchToSelectCloudDrivePathPanel();
        }

        /// <summary>
        /// A null or empty message returns to sign-in with any earlier error cleared.
        /// </summary>
        void CloudDrive.Welcome.Operations.OAuthSignIn.INotify.Cancel(string errorMessage)
        {
            Activate();
            SwitchToSignInPanel(errorMessage);
        }

        void InitializeWindow()
        {
            Icon = PlasticImages.GetCloudDriveWindowIcon();
            Title = "BranoMex";
            Width = DEFAULT_WIDTH;
            Height = DEFAULT_HEIGHT;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WelcomeWindowBackground);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            CanResize = false;

            // Registered through mEventsTranslator; Dispose unregisters the same handler with the
            // same translator.
            EventExceptionsCatcher.SetClosingEvent(
                this,
                Window_Closing,
                mEventsTranslator);
        }

        /// <summary>
        /// Runs on every close, including the one OkButton_Clicked makes. mIsCloudDriveLaunched
        /// decides whether the whole application exits or only this window goes away.
        /// </summary>
        void Window_Closing(object sender, CancelEventArgs e)
        {
            Dispose();
            if (mIsCloudDriveLaunched)
                return;

            mWindowHandler.CloseApplication();
        }

        /// <summary>
        /// An invalid path keeps the window open. Otherwise the order matters: the flag is set
        /// before Close, so Window_Closing sees it and leaves the application running.
        /// </summary>
        void OkButton_Clicked(object sender, EventArgs e)
        {
            if (!mSelectCloudDrivePathPanel.ValidatePath())
                return;

            Hide();

            mStartCloudDrive.WithInfo(
                mArgs,
                mRestApi,
                mOrganization,
                mConfigFilePath,
                mSelectCloudDrivePathPanel.GetPath(),
                mWindowHandler,
                mApplicationCloser);

            mIsCloudDriveLaunched = true;

            Close();
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// mSignInPanel is built in BuildComponents, so it is disposed without a null check. The
        /// other panels exist only once their step has been reached, and only the latest instance
        /// of each is held.
        /// </summary>
        void Dispose()
        {
            EventExceptionsCatcher.UnsetClosingEvent(
                this,
                Window_Closing,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mOkButton,
                OkButton_Clicked,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Clicked,
                mEventsTranslator);

            mSignInPanel.Dispose();
            mWaitingSignInPanel?.Dispose();
            mCreateUGOSubscriptionPanel?.Dispose();
            mCreateWorkspacePanel?.Dispose();
            mSelectOrganizationPanel?.Dispose();
            mSelectCloudDrivePathPanel?.Dispose();
        }

        /// <summary>
        /// The sign-in panel is built once and reused, so an earlier error has to be cleared
        /// explicitly when no message is given.
        /// </summary>
        void SwitchToSignInPanel(string errorMessage)
        {
            ReplacePanel(
                mContentPanel, mSignInPanel);

            if (string.IsNullOrEmpty(errorMessage))
            {
                mSignInPanel.CleanErrorNotification();
                return;
            }

            mSignInPanel.ShowErrorNotification(errorMessage);
        }

        /// <summary>
        /// Created on the first sign-in attempt and reused on later ones.
        /// </summary>
        void SwitchToWaitingSignInPanel()
        {
            if (mWaitingSignInPanel == null)
                mWaitingSignInPanel = new WaitingSignInPanel(
                    this,
                    mRestApi,
                    mCmConnection);

            ReplacePanel(
                mContentPanel, mWaitingSignInPanel);
        }

        /// <summary>
        /// mRestApi is passed for both service parameters. A new panel is built on every switch, so
        /// it loads its data again.
        /// </summary>
        void SwitchToCreateUGOSubscriptionPanel(
            string user, string accessToken, string authAccessToken)
        {
            mCreateUGOSubscriptionPanel = new CreateUGOSubscriptionPanel(
                user,
                accessToken,
                authAccessToken,
                mRestApi,
                mRestApi,
                this);

            ReplacePanel(
                mContentPanel, mCreateUGOSubscriptionPanel);
        }

        /// <summary>
        /// organizations is null when no selection step came before this one. The server name is
        /// built from the organization and the default alias, the same way the subscription
        /// operation builds it.
        /// </summary>
        void SwitchToCreateWorkspacePanel(
            string user, string organization, List<string> organizations)
        {
            string cloudServer = CloudServer.BuildFullyQualifiedName(
                organization, mRestApi.GetDefaultCloudAlias());

            mCreateWorkspacePanel = new CreateWorkspacePanel(
                user,
                organization,
                cloudServer,
                organizations,
                mCmConnection,
                this,
                mGuiHelpEvents,
                this);

            ReplacePanel(mContentPanel, mCreateWorkspacePanel);
        }

        void SwitchToSelectOrganizationPanel(string user, List<string> organizations)
        {
            mSelectOrganizationPanel = new SelectOrganizationPanel(
                user, organizations, this);

            ReplacePanel(mContentPanel, mSelectOrganizationPanel);

            mSelectOrganizationPanel.FocusComboBox();
        }

        /// <summary>
        /// The buttons panel becomes visible from this step on, and nothing in this class hides it
        /// again.
        /// </summary>
        void SwitchToSelectCloudDrivePathPanel()
        {
            mSelectCloudDrivePathPanel = new SelectCloudDrivePathPanel(
                this,
                GetProposedCloudDrivePath());

            ReplacePanel(mContentPanel, mSelectCloudDrivePathPanel);

            mSelectCloudDrivePathPanel.FocusEntry();

            mButtonsPanel.IsVisible = true;
        }

        /// <summary>
        /// Clearing first keeps exactly one step panel in the content area; the new panel then
        /// takes focus.
        /// </summary>
        static void ReplacePanel(Panel contentPanel, Panel childPanel)
        {
            contentPanel.Children.Clear();
            contentPanel.Children.Add(childPanel);
            childPanel.Focus();
        }

        /// <summary>
        /// Example: a home path of /home/user gives /home/user/unity-drive.
        /// </summary>
        static string GetProposedCloudDrivePath()
        {
            return Path.Combine(Platform.GetHomePath(), "unity-drive");
        }

        void BuildComponents()
        {
            DockPanel mainPanel = new DockPanel();

            mContentPanel = new Panel()
            {
                Margin = new Thickness(20)
            };

            mSignInPanel = new SignInPanel(mRestApi, this);

            mContentPanel.Children.Add(mSignInPanel);

            mButtonsPanel = CreateButtonsPanel();
            mButtonsPanel.IsVisible = false;

            mainPanel.AddChildren(
                CreateTopPanel(),
                null,
                mContentPanel,
                null,
                mButtonsPanel);

            Content = mainPanel;
        }

        Panel CreateButtonsPanel()
        {
            mOkButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            mOkButton.IsDefault = true;

            EventExceptionsCatcher.SetClickEvent(
                mOkButton,
                OkButton_Clicked,
                mEventsTranslator);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;

            EventExceptionsCatcher.SetClickEvent(
                mCancelButton,
                CancelButton_Clicked,
                mEventsTranslator);

            mOkButton.MinWidth = mCancelButton.MinWidth = 100;

            // The button order depends on the platform: OK comes first on Windows and Cancel first
            // elsewhere, both aligned right.
            Panel rightAlignedButtons = PlatformIdentifier.IsWindows() ?
                EntriesPacker.CreateRightAlignedButtonsPanel(mOkButton, mCancelButton) :
                EntriesPacker.CreateRightAlignedButtonsPanel(mCancelButton, mOkButton);

            rightAlignedButtons.Margin = new Thickness(20, 20, 20, 25);
            return rightAlignedButtons;
        }

        static Panel CreateTopPanel()
        {
            StackPanel topPanel = new StackPanel();

            TextBlock topTitle = TextBlocks.CreateTextBlock("Welcome to Cloud Drive - Part of the Unity family");
            topTitle.HorizontalAlignment = HorizontalAlignment.Center;
            TextBlocks.AddH4Class(topTitle);
            topTitle.Margin = new Thickness(0, 15, 0, 15);

            Panel separatorPanel = Separators.CreateHorizontalSeparator();

            topPanel.Children.Add(topTitle);
            topPanel.Children.Add(separatorPanel);

            return topPanel;
        }

        internal interface IStartCloudDrive
        {
            internal void WithInfo(
                CloudDriveArguments args,
                PlasticWebRestApi restApi,
                string organization,
                string configFilePath,
                string cloudDrivePath,
                IWindowHandler windowHandler,
                NewVersionNotificationLogic.IApplicationCloser applicationCloser);
        }

        /// <summary>
        /// Set only after the start call succeeds, so the close that follows does not exit the
        /// application.
        /// </summary>
        bool mIsCloudDriveLaunched;
        /// <summary>
        /// Set by CreateWorkspacePanel's continuation or by OAuthSignIn's Success, and read when OK
        /// is clicked.
        /// </summary>
        string mOrganization;

        Panel mContentPanel;
        Panel mButtonsPanel;

        Button mOkButton;
        Button mCancelButton;

        SignInPanel mSignInPanel;
        WaitingSignInPanel mWaitingSignInPanel;

        CreateUGOSubscriptionPanel mCreateUGOSubscriptionPanel;
        CreateWorkspacePanel mCreateWorkspacePanel;
        SelectOrganizationPanel mSelectOrganizationPanel;
        SelectCloudDrivePathPanel mSelectCloudDrivePathPanel;

        readonly CloudDriveArguments mArgs;
        readonly PlasticWebRestApi mRestApi;
        readonly CmConnection mCmConnection;
        readonly string mConfigFilePath;
        readonly IWindowHandler mWindowHandler;
        readonly NewVersionNotificationLogic.IApplicationCloser mApplicationCloser;
        readonly IStartCloudDrive mStartCloudDrive;
        readonly GuiHelpEvents mGuiHelpEvents;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        const int DEFAULT_WIDTH = 820;
        const int DEFAULT_HEIGHT = 540;
    }
}
