/*
 * Drives a two-step sign-in panel for an on-premises server. First the user gives a server
 * address, optionally with SSL, a proxy, or a server found by a network scan, and presses Connect.
 * Then, depending on the working mode the server reports, the panel either starts browser-based
 * provider lookup, shows user name and password fields, or shows the fixed operating-system user
 * name. The constructor builds every control, shows the server step and loads saved settings on a
 * waiter thread, which calls back into SetServer. The working mode and the assistant's proposed
 * server are shared by all steps, and results go to the owner's INotify.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.Configuration;
using PlasticGui.Configuration.TeamEdition;
using PlasticGui.WorkspaceWindow.Home;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    /// <summary>
    /// Receives provider lookup results through RunGetAuthProviders.INotify and stored server
    /// settings through LoadConfiguration.INotify.
    /// </summary>
    internal class SignInOnPremisesView : StackPanel, 
        RunGetAuthProviders.INotify, 
        LoadConfiguration.INotify
    {
        /// <summary>
        /// Callbacks to the owner that end this panel's flow, either with finished credentials or
        /// by handing off to provider-based sign-in.
        /// </summary>
        internal interface INotify
        {
            /// <summary>
            /// Raised only after the account has been saved or edited; the credentials are built
            /// from the typed user name and password and the current working mode.
            /// </summary>
            void SignedIn(Credentials credentials);
            /// <summary>
            /// Raised when provider lookup returns any count other than one, including zero, so the
            /// owner can present the list.
            /// </summary>
            void ShowProvidersView(
                string server,
                List<AuthProvider> providers,
                string proxy,
                IGetCredentialsFromState getCredentialsFromState);
            /// <summary>
            /// Raised when provider lookup returns exactly one provider, skipping the chooser.
            /// </summary>
            void SignInWithProvider(
                AuthProvider provider,
                string proxy,
                IGetCredentialsFromState getCredentialsFromState);
        }

        /// <summary>
        /// These accessors return the control instances that BuildComponents creates during
        /// construction, so callers get the live controls rather than copies.
        /// </summary>
        internal Button ConnectButton
        {
            get { return mConnectButton; }
        }

        internal Button SignInButton
        {
            get { return mSignInButton; }
        }

        internal TextBox ServerEntry
        {
            get { return mServerEntry; }
        }

        /// <summary>
        /// Exposes the proxy text box, which is shown only while the proxy check box is checked.
        /// </summary>
        internal TextBox ProxyEntry
        {
            get { return mProxyTextBox; }
        }

        internal CheckBox ProxyCheckBox
        {
            get { return mProxyCheckBox; }
        }

        internal TextBox UserNameEntry
        {
            get { return mUserNameEntry; }
        }

        internal TextBox PasswordEntry
        {
            get { return mPasswordEntry; }
        }

        internal ValidationArea ValidationArea
        {
            get { return mValidationArea; }
        }

        /// <summary>
        /// Read by validation and sign-in, and overwritten by stored settings in SetServer, by the
        /// connect result and by the credential check, so the last of these to run wins.
        /// </summary>
        SEIDWorkingMode mSeidWorkingMode = SEIDWorkingMode.SEIDWorkingModeDefaultOnPremMode;
        /// <summary>
        /// Holds the server address the user is steering toward; Connect and sign-in validation
        /// read GetProposedServer from it rather than the raw entry text.
        /// </summary>
        readonly ConfigurationDialogUserAssistant mUserAssistant = new ConfigurationDialogUserAssistant();
        /// <summary>
        /// Passed to every Set and Unset handler call so that Dispose can detach the same handlers
        /// that the build methods attached.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        TextBlock mTitle;
        TextBox mServerEntry;
        Button mScanNetworkButton;
        CheckBox mSslCheckBox;
        CheckBox mProxyCheckBox;
        TextBox mProxyTextBox;
        TextBox mUserNameEntry;
        TextBox mPasswordEntry;
        Button mSignInButton;
        Button mConnectButton;
        TextBlock mWrongServerLabel;
        Button mGoBackLink;
        ValidationArea mValidationArea;
        /// <summary>
        /// Both progress objects drive the same progress bar, label and blocker list; the
        /// authentication one is used only for provider lookup.
        /// </summary>
        IProgressControls mProgressControls;
        IAuthenticationProgressControls mAuthenticationProgressControls;
        /// <summary>
        /// Rebuilt on each browser-based switch with a new request id and handed to the owner
        /// together with the provider result.
        /// </summary>
        IGetCredentialsFromState mGetCredentialsFromState;
        /// <summary>
        /// Null means sign-in creates a new account; otherwise sign-in edits this one.
        /// </summary>
        UserAccount mAccountToEdit;

        readonly IPlasticWebRestApi mRestApi;
        readonly IGetOnPremSignInInfo mGetOnPremSignInInfo;
        readonly INotify mNotify;
        readonly Window mWindow;

        /// <summary>
        /// The order is required: ShowServerView touches the controls and mProgressControls that
        /// BuildComponents creates, and the settings load runs last so its SetServer callback finds
        /// the controls in place.
        /// </summary>
        internal SignInOnPremisesView(
            IPlasticWebRestApi restApi,
            IGetOnPremSignInInfo getOnPremSignInInfo,
            INotify notify,
            Window window)
        {
            mRestApi = restApi;
            mGetOnPremSignInInfo = getOnPremSignInInfo;
            mNotify = notify;
            mWindow = window;

            BuildComponents();
            ShowServerView();

            LoadConfiguration.LoadInThreadWaiter(this, mUserAssistant);
        }

        /// <summary>
        /// On the server step the server entry gets focus; otherwise the user name gets focus
        /// unless it is disabled, which is the case in name mode where the name is fixed.
        /// </summary>
        internal void FocusFirstControl()
        {
            if (mServerEntry.IsVisible)
            {
                mServerEntry.FocusAsync();
                return;
            }

            if (!mUserNameEntry.IsEnabled)
                return;

            mUserNameEntry.FocusAsync();
        }

        /// <summary>
        /// Connects straight to a known server, hiding every server-step control so only the
        /// validation area shows. Passing true keeps the wrong-server label and go-back link hidden
        /// once the sign-in step appears.
        /// </summary>
        internal void ConnectToServer(string server)
        {
            mTitle.IsVisible = false;
            mServerEntry.IsVisible = false;
            mScanNetworkButton.IsVisible = false;
            mSslCheckBox.IsVisible = false;
            mProxyCheckBox.IsVisible = false;
            mProxyTextBox.IsVisible = false;
            mConnectButton.IsVisible = false;
            mValidationArea.HorizontalAlignment = HorizontalAlignment.Center;

            // Connect's success path passes mServerEntry.Text on to the sign-in step, so the text
            // must be set before connecting.
            mServerEntry.Text = server;

            Connect(true);
        }

        /// <summary>
        /// Chooses the sign-in step from the working mode: browser-based modes start provider
        /// lookup, password modes show both credential fields, and any other mode shows only the
        /// operating-system user name.
        /// </summary>
        internal void SwitchToSignInToServerWithWorkingMode(
            string server, SEIDWorkingMode workingMode, bool isRequestingCredentials)
        {
            mServerEntry.Text = server;
            mSeidWorkingMode = workingMode;

            if (ValidateServerAndCreds.IsBrowserBased(workingMode))
            {
                // The same new request id goes to both the credentials-from-state object and the
                // provider lookup, so the later credential fetch matches this lookup.
                Guid lastAuthenticationRequestUid = Guid.NewGuid();
                mGetCredentialsFromState = GetCredentialsFromState.
                    Build(server, lastAuthenticationRequestUid, mSeidWorkingMode, mRestApi);

                // Runs on a waiter thread; the outcome comes back through the Success or Error
                // members below.
                RunGetAuthProviders.RunInThreadWaiter(
                    server,
                    GetAuthProviders.Build(server, lastAuthenticationRequestUid, mSeidWorkingMode, mRestApi, mGetOnPremSignInInfo),
                    mAuthenticationProgressControls,
                    this);
                return;
            }

            if (ValidateServerAndCreds.IsPasswordRequired(workingMode))
            {
                SwitchToCredentialsMode(isRequestingCredentials);
                return;
            }

            SwitchToNameMode(Environment.UserName, isRequestingCredentials);
        }

        internal void SetAccountToEdit(UserAccount accountToEdit)
        {
            mAccountToEdit = accountToEdit;
        }

        /// <summary>
        /// Detaches each click and text handler attached in CreateServerArea, CreateSignInArea and
        /// CreateGoBackArea; it is a plain method, so the owner has to call it itself.
        /// </summary>
        internal void Dispose()
        {
            mServerEntry.UnsetObservableTextProperty(ServerEntry_Changed, mEventsTranslator);
            mSslCheckBox.UnsetClickEvent(SslButton_Click, mEventsTranslator);
            mScanNetworkButton.UnsetClickEvent(ScanNetworkButton_Click, mEventsTranslator);
            mConnectButton.UnsetClickEvent(ConnectButton_Click, mEventsTranslator);
            mSignInButton.UnsetClickEvent(SignInButton_Click, mEventsTranslator);
            mGoBackLink.UnsetClickEvent(GoBack_Click, mEventsTranslator);
            mProxyCheckBox.UnsetClickEvent(ProxyCheckBox_Click, mEventsTranslator);
        }

        /// <summary>
        /// Lookup failures are shown as a notification in the validation area.
        /// </summary>
        void RunGetAuthProviders.INotify.Error(string message)
        {
            mProgressControls.ShowNotification(message);
        }

        void RunGetAuthProviders.INotify.Success(
            string server, List<AuthProvider> authProviders)
        {
            // With exactly one provider there is nothing to choose, so sign-in starts with it
            // directly. The proxy text is passed only while the proxy box is checked, and an empty
            // string otherwise, even if the box holds text.
            if (authProviders.Count == 1)
            {
                mNotify.SignInWithProvider(
                    authProviders[0],
                    mProxyCheckBox.IsChecked.Value ?
                        mProxyTextBox.Text : string.Empty,
                    mGetCredentialsFromState);
                return;
            }

            mNotify.ShowProvidersView(server, authProviders, mProxyCheckBox.IsChecked.Value ?
                    mProxyTextBox.Text : string.Empty, mGetCredentialsFromState);
        }

        string LoadConfiguration.INotify.GetServer()
        {
            return mServerEntry.Text;
        }

        /// <summary>
        /// Applies stored settings: the server address, the working mode and an optional cache
        /// server.
        /// </summary>
        void LoadConfiguration.INotify.SetServer(string server, SEIDWorkingMode workingMode, string cacheServer)
        {
            mSslCheckBox.IsChecked = mUserAssistant.IsSslServer(mServerEntry.Text);
            mServerEntry.Text = server;
            mSeidWorkingMode = workingMode;

            // The proxy check box and text box follow whether a cache server is stored; for
            // example, a null or empty value leaves the box unchecked and the text box hidden.
            bool isChecked = !string.IsNullOrEmpty(cacheServer);

            mProxyCheckBox.IsChecked = isChecked;
            mProxyTextBox.IsVisible = isChecked;
            mProxyTextBox.Text = cacheServer;
        }

        void LoadConfiguration.INotify.SetServerNotificationMessage(string message)
        {
            mProgressControls.ShowNotification(message);
        }

        /// <summary>
        /// Validates the input first, then runs the credential check on a waiter thread. While the
        /// check runs, the go-back link is disabled; its result may replace the working mode. On
        /// success the account is saved or edited and the owner is notified.
        /// </summary>
        void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            mProgressControls.HideProgress();

            // Validation checks the assistant's proposed server, while saving below stores the
            // entry text.
            if (!ValidateServerAndCreds.IsValidInput(
                    mUserAssistant.GetProposedServer(),
                    mUserNameEntry.Text,
                    mSeidWorkingMode,
                    mPasswordEntry.Text,
                    mProgressControls.ShowError))
                return;

            ConfigurationCheckCredentialsButtonClickEvent.ClickInThreadWaiter(
                mSeidWorkingMode,
                mUserNameEntry.Text,
                mPasswordEntry.Text,
                Edition.Current,
                mUserAssistant,
                () => { mProgressControls.HideProgress(); },
                (error) => { mProgressControls.ShowError(error); },
                (progress) => { mProgressControls.ShowProgress(progress); },
                () => { mProgressControls.HideProgress(); },
                (notification) => { mProgressControls.ShowNotification(notification); },
                () => { mGoBackLink.IsEnabled = false; },
                () => { mGoBackLink.IsEnabled = true; },
                (mode) => { mSeidWorkingMode = mode; },
                (b) =>
                {
                    // Decides between creating a new account and updating the one set through
                    // SetAccountToEdit.
                    if (mAccountToEdit == null)
                    {
                        UserAccounts.SaveAccount(
                            mServerEntry.Text,
                            mUserNameEntry.Text,
                            mPasswordEntry.Text,
                            mSeidWorkingMode,
                            null,
                            mProgressControls.ShowError,
                            mProxyCheckBox.IsChecked.Value ?
                                mProxyTextBox.Text : string.Empty);
                    }
                    else
                    {
                        UserAccounts.EditAccount(
                            mAccountToEdit,
                            mServerEntry.Text,
                            mUserNameEntry.Text,
                            mPasswordEntry.Text,
                            mSeidWorkingMode,
                            mProgressControls.ShowError,
                            mProxyCheckBox.IsChecked.Value ?
                                mProxyTextBox.Text : string.Empty);
                    }

                    // The credentials carry mSeidWorkingMode as it stands after the check, which
                    // may have updated it through the callback above.
                    SEID seid = new SEID(mUserNameEntry.Text, false, mPasswordEntry.Text);
                    Credentials credentials = new Credentials(seid, mSeidWorkingMode);

                    mNotify.SignedIn(credentials);
                },
                mRestApi);
        }

        /// <summary>
        /// Keeps the assistant in step with the typed address and sets the SSL box to whatever the
        /// assistant says that address implies.
        /// </summary>
        void ServerEntry_Changed(string value)
        {
            mUserAssistant.OnServerChanged(value);
            mSslCheckBox.IsChecked = mUserAssistant.IsSslServer(value);
        }

        /// <summary>
        /// Toggling SSL lets the assistant rewrite the address, and the rewritten address is placed
        /// back into the entry.
        /// </summary>
        void SslButton_Click(object sender, RoutedEventArgs e)
        {
            mUserAssistant.OnSslChanged(mServerEntry.Text, mSslCheckBox.IsChecked.Value);
            mServerEntry.Text = mUserAssistant.GetProposedServer();
        }

        /// <summary>
        /// The dialog returns null when no server was chosen; otherwise the address and port are
        /// joined, for example address buildsrv and port 8087 give buildsrv:8087, and SSL is
        /// cleared.
        /// </summary>
        async void ScanNetworkButton_Click(object sender, RoutedEventArgs e)
        {
            DiscoveredServer discoveredServer = await DiscoverServersDialog.DiscoverServersAsync(mWindow);

            if (discoveredServer == null)
                return;

            mServerEntry.Text = string.Format("{0}:{1}", discoveredServer.Address, discoveredServer.Port);
            mSslCheckBox.IsChecked = false;
        }

        /// <summary>
        /// With the proxy box checked, the proxy is verified before connecting; otherwise it
        /// connects directly.
        /// </summary>
        void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (!mProxyCheckBox.IsChecked.Value)
            {
                Connect();
                return;
            }

            ConnectWithProxy();
        }

        void GoBack_Click(object sender, RoutedEventArgs e)
        {
            ShowServerView();
        }

        /// <summary>
        /// Shows the proxy text box only while the box is checked.
        /// </summary>
        void ProxyCheckBox_Click(object sender, EventArgs e)
        {
            mProxyTextBox.IsVisible = mProxyCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Checks the proxy text, then on a waiter thread sends an empty object query to the server
        /// through the proxy. Any exception counts as failure, and a not-supported-method error is
        /// reported as a missing proxy. Only on success does it go on to Connect.
        /// </summary>
        void ConnectWithProxy()
        {
            if (!ValidateServerAndCreds.ValidateProxy(
                    mProxyTextBox.Text,
                    mProgressControls.ShowError))
            {
                return;
            }

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CheckingProxyConfiguration));

            // Copies of the texts are taken here on the UI thread, so the background delegate does
            // not read the controls.
            string server = mServerEntry.Text;
            string proxy = mProxyTextBox.Text;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    // Just check if the proxy exists
                    RepositoryInfo repInfo = new RepositoryInfo(
                        default(RepId), string.Empty, server, 
                        Guid.Empty, RepositoryType.BranchPerTask);

                    // No items, types or revisions are requested; only whether the call gets
                    // through matters.
                    LongArray items = new LongArray(new long[0]);
                    ULongArray revisions = new ULongArray(new ulong[0]);
                    EnumDataType[] dataTypes = new EnumDataType[0];

                    Plastic.API.GetObjectsData(proxy, server, repInfo, items, dataTypes, revisions);
                },
                () =>
                {
                    // Runs after the background work; progress is hidden before the result is
                    // shown, and every failure is also logged.
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        if (NotSupportedMethod.IsNotSupportedMethodError(waiter.Exception))
                        {
                            mProgressControls.ShowError(
                                string.Format(
                                    PlasticLocalization.GetString(
                                        PlasticLocalization.Name.ProxyDoesNotExistErrorMessageFormat),
                                    proxy));

                            PlasticExceptionHandler.LogException(waiter.Exception);
                            return;
                        }
                        mProgressControls.ShowError(Localization.GetCorrectExceptionMessage(waiter.Exception.Message));
                        PlasticExceptionHandler.LogException(waiter.Exception);
                        return;
                    }

                    mProgressControls.ShowSuccess(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ProxyExistsMessage));
                    // Reached only when the probe raised no exception.
                    Connect();
                });
        }

        /// <summary>
        /// Runs the server check on a waiter thread with the Connect button disabled meanwhile. The
        /// reported working mode moves the panel to the matching sign-in step.
        /// isRequestingCredentials defaults to false, so the wrong-server label and go-back link
        /// are shown.
        /// </summary>
        void Connect(bool isRequestingCredentials = false)
        {
            ConfigurationConnectServerButtonClickEvent.ClickInThreadWaiter(
                mUserAssistant.GetProposedServer(),
                mProgressControls.HideProgress,
                mProgressControls.ShowError,
                mProgressControls.ShowProgress,
                mProgressControls.HideProgress,
                mProgressControls.ShowNotification,
                () => { mConnectButton.IsEnabled = false; },
                () => { mConnectButton.IsEnabled = true; },
                (seidWorkingMode) =>
                {
                    SwitchToSignInToServerWithWorkingMode(
                        mServerEntry.Text, seidWorkingMode, isRequestingCredentials);
                },
                (seidWorkingMode) => { mSeidWorkingMode = seidWorkingMode; },
                (b) =>
                {
                });
        }

        /// <summary>
        /// Returns to the first step: the server controls are shown, the sign-in controls are
        /// hidden, and the user name is cleared. The proxy text box is shown only if its box is
        /// still checked.
        /// </summary>
        void ShowServerView()
        {
            mTitle.Text = PlasticLocalization.GetString(PlasticLocalization.Name.WhatServerAreYouUsingDescriptionText);
            mServerEntry.IsVisible = true;
            mScanNetworkButton.IsVisible = true;
            mSslCheckBox.IsVisible = true;
            mProxyCheckBox.IsVisible = true;
            mProxyTextBox.IsVisible = mProxyCheckBox.IsChecked.Value;
            mConnectButton.IsVisible = true;
            mWrongServerLabel.IsVisible = false;
            mGoBackLink.IsVisible = false;
            mUserNameEntry.IsVisible = false;
            mPasswordEntry.IsVisible = false;
            mSignInButton.IsVisible = false;
            mUserNameEntry.Text = string.Empty;

            mProgressControls.HideProgress();
            FocusFirstControl();
        }

        /// <summary>
        /// Shows both the editable user name and the password. The wrong-server label and go-back
        /// link appear only when credentials were not requested up front.
        /// </summary>
        void SwitchToCredentialsMode(bool isRequestingCredentials)
        {
            mTitle.IsVisible = true;
            mTitle.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.PleaseSignInToServer, mServerEntry.Text);

            mServerEntry.IsVisible = false;
            mScanNetworkButton.IsVisible = false;
            mSslCheckBox.IsVisible = false;
            mProxyCheckBox.IsVisible = false;
            mProxyTextBox.IsVisible = false;
            mConnectButton.IsVisible = false;
            mUserNameEntry.IsVisible = true;
            mUserNameEntry.IsEnabled = true;
            mPasswordEntry.IsVisible = true;
            mWrongServerLabel.IsVisible = !isRequestingCredentials;
            mGoBackLink.IsVisible = !isRequestingCredentials;
            mSignInButton.IsVisible = true;

            mProgressControls.HideProgress();
            FocusFirstControl();
        }

        /// <summary>
        /// Fills in the given user name and disables the field so it can't be changed; the password
        /// stays hidden.
        /// </summary>
        void SwitchToNameMode(string user, bool isRequestingCredentials)
        {
            mTitle.IsVisible = true;
            mTitle.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.PleaseSignInToServer, mServerEntry.Text);
            mServerEntry.IsVisible = false;
            mScanNetworkButton.IsVisible = false;
            mSslCheckBox.IsVisible = false;
            mProxyCheckBox.IsVisible = false;
            mProxyTextBox.IsVisible = false;
            mConnectButton.IsVisible = false;

            mUserNameEntry.Text = user;
            mUserNameEntry.IsVisible = true;
            mUserNameEntry.IsEnabled = false;
            mPasswordEntry.IsVisible = false;
            mWrongServerLabel.IsVisible = !isRequestingCredentials;
            mGoBackLink.IsVisible = !isRequestingCredentials;
            mSignInButton.IsVisible = true;
        }

        /// <summary>
        /// Stacks, in order, the title, the server area, the go-back row, the credential fields and
        /// the validation area. It then creates both progress objects over one blocker list, so
        /// these controls are blocked during any long-running operation.
        /// </summary>
        void BuildComponents()
        {
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(0, 38, 0, 0);

            mTitle = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mTitle.HorizontalAlignment = HorizontalAlignment.Center;
            mTitle.Margin = CreateAccountPanel.DefaultTitleMargin;
            mTitle.FontSize = 22;
            mTitle.TextAlignment = TextAlignment.Center;

            mValidationArea = new ValidationArea();

            Children.Add(mTitle);

            CreateServerArea();
            CreateSignInArea();

            Children.Add(mValidationArea);

            Control[] progressBlockers = new Control[]
            {
                mServerEntry,
                mSslCheckBox,
                mProxyCheckBox,
                mProxyTextBox,
                mUserNameEntry,
                mPasswordEntry,
                mSignInButton,
                mConnectButton,
                mGoBackLink,
                mSignInButton
            };

            mProgressControls = new ProgressControlsForDialogs(
                mValidationArea.Progress, mValidationArea.Label,
                progressBlockers);

            mAuthenticationProgressControls = new ProgressControlsForAuthentication(
                mValidationArea.Progress, mValidationArea.Label,
                progressBlockers);
        }

        /// <summary>
        /// Builds the server entry with its text handler, a panel holding the SSL and proxy check
        /// boxes on one side and the scan link on the other, the proxy text box and the Connect
        /// button. It adds them in that order.
        /// </summary>
        void CreateServerArea()
        {
            mServerEntry = ControlBuilder.TextBoxes.CreateTextBox();
            mServerEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.ServerEntryLabel);

            mServerEntry.SetObservableTextProperty(ServerEntry_Changed, mEventsTranslator);
            mServerEntry.Height = CONTROLS_HEIGHT;
            mServerEntry.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SigninPageInput);
            mServerEntry.HorizontalAlignment = HorizontalAlignment.Stretch;
            mServerEntry.FocusAsync();

            DockPanel sslPanel = new DockPanel();

            mSslCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.UseSslMessage));
            mSslCheckBox.SetClickEvent(SslButton_Click, mEventsTranslator);
            mSslCheckBox.Margin = ControlBuilder.Margin.DefaultBottom;

            mProxyCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UseProxyCheckLabel));
            mProxyCheckBox.SetClickEvent(ProxyCheckBox_Click, mEventsTranslator);
            mProxyCheckBox.Margin = new Thickness(5, 0, 0, 5);

            mScanNetworkButton = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ProxyScanNetworkLabel));
            mScanNetworkButton.SetClickEvent(ScanNetworkButton_Click, mEventsTranslator);
            mSslCheckBox.Margin = ControlBuilder.Margin.DefaultBottom;

            sslPanel.AddChildren(
                null,
                new Control[]
                {
                    mSslCheckBox,
                    mProxyCheckBox
                },
                null,
                new Control[]
                {
                    mScanNetworkButton
                });
            sslPanel.Margin = ControlBuilder.Margin.DefaultBottom;

            mProxyTextBox = ControlBuilder.TextBoxes.CreateTextBox();
            mProxyTextBox.Margin = new Thickness(0, 0, 0, 5);
            mProxyTextBox.Watermark = "Proxy server";

            mConnectButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConnectButton));
            mConnectButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SigninPageButton);
            mConnectButton.IsDefault = true;
            mConnectButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mConnectButton.SetClickEvent(ConnectButton_Click, mEventsTranslator);
            mConnectButton.Margin = ControlBuilder.Margin.DefaultVertical;
            mConnectButton.Height = CONTROLS_HEIGHT;

            Children.Add(mServerEntry);
            Children.Add(sslPanel);
            Children.Add(mProxyTextBox);
            Children.Add(mConnectButton);
        }

        /// <summary>
        /// The go-back row is added before the credential fields, so it sits above the user name.
        /// </summary>
        void CreateSignInArea()
        {
            Children.Add(CreateGoBackArea());

            mUserNameEntry = ControlBuilder.TextBoxes.CreateTextBox();
            mUserNameEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.UserNameEntryTip);
            mUserNameEntry.Height = CONTROLS_HEIGHT;
            mUserNameEntry.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SigninPageInput);

            mPasswordEntry = ControlBuilder.TextBoxes.CreatePasswordTextBox();
            mPasswordEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.PasswordEntryTip);
            mPasswordEntry.Height = CONTROLS_HEIGHT;
            mPasswordEntry.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SigninPageInput);
            mPasswordEntry.Margin = new Thickness(0, VERTICAL_CONTROL_MARGIN, 0, 0);

            mSignInButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SignInButton));
            mSignInButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SigninPageButton);
            mSignInButton.IsDefault = true;
            mSignInButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mSignInButton.SetClickEvent(SignInButton_Click, mEventsTranslator);
            mSignInButton.Margin = new Thickness(0, VERTICAL_CONTROL_MARGIN, 0, 0);
            mSignInButton.Height = CONTROLS_HEIGHT;

            Children.Add(mUserNameEntry);
            Children.Add(mPasswordEntry);
            Children.Add(mSignInButton);
        }

        /// <summary>
        /// Builds the right-aligned row that pairs the wrong-server message with the link back to
        /// the server step, spaced 5 apart.
        /// </summary>
        Panel CreateGoBackArea()
        {
            mWrongServerLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.WrongServerMessage));
            mWrongServerLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Error);
            mGoBackLink = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.UseDifferentServerMessage));
            mGoBackLink.SetClickEvent(GoBack_Click, mEventsTranslator);

            Panel result = EntriesPacker.CreateHPanel(5, mWrongServerLabel, mGoBackLink);

            mWrongServerLabel.MinHeight = ThemeMetrics.GetMetric(ThemeMetrics.Name.LinkLabelFontSize);
            result.Margin = ControlBuilder.Margin.DefaultBottom;
            result.HorizontalAlignment = HorizontalAlignment.Right;

            return result;
        }

        /// <summary>
        /// Shared height of the entries and buttons, and the top margin above the password field
        /// and Sign in button.
        /// </summary>
        const int CONTROLS_HEIGHT = 40;
        const int VERTICAL_CONTROL_MARGIN = 25;
    }
}
