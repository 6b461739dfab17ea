/*
 * Hosts the account sign-in flow in one panel by swapping a single child view in a content area.
 * The static factories pick the starting view: cloud editions in create mode start on the email
 * sign-in view, and other editions and credential requests start on the on-premises view. Child
 * views report back through the INotify interfaces. On success, the panel stores the credentials
 * and account type and asks the IContainer to close with OK. On failure, it returns to the view
 * recorded in mPreviousView along with the error.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    /// <summary>
    /// Receives notifications from its child views, which are constructed with this panel as their
    /// notifier.
    /// </summary>
    internal class CreateAccountPanel : StackPanel,
        SignInOnPremisesView.INotify,
        SignInView.INotify,
        OAuthSignIn.INotify,
        OAuthSignInButton.INotify,
        ProvidersView.INotify,
        GetCloudOrganizations.INotify
    {
        /// <summary>
        /// What the panel needs from its host: bringing the window forward after background work,
        /// and ending it with a result.
        /// </summary>
        internal interface IContainer
        {
            void Activate();

            void Close(DialogResult dialogResult);
        }

        /// <summary>
        /// Unset until a success notification stores it; the dialog reads it only after an OK
        /// close.
        /// </summary>
        internal Credentials AccountCredentials {
            get { return mAccountCredentials; }
        }

        internal UserAccount.Type AccountType {
            get { return mAccountType; }
        }

        internal SignInOnPremisesView SignInOnPremisesView {
            get { return mSignInOnPremisesView; }
        }

        /// <summary>
        /// isRequestingCredentials is false here, so the top title and the on-premises link are
        /// built. Cloud editions start on SignInView with userName filled in, and other editions
        /// start on the on-premises view.
        /// </summary>
        internal static CreateAccountPanel CreateAccount(
            string userName,
            bool isWelcome,
            IPlasticWebRestApi restApi,
            IContainer container,
            Window window)
        {
            CreateAccountPanel panel = new CreateAccountPanel(restApi, container, window,
                isWelcome, false);

            if (EditionToken.IsCloudEdition())
            {
                panel.SwitchToSignInSignUpView(userName, string.Empty);
                return panel;
            }

            panel.SwitchToOnPremisesView();
            return panel;
        }

        /// <summary>
        /// Reuses the server-request setup for the account's server, then passes the account to the
        /// on-premises view through SetAccountToEdit.
        /// </summary>
        internal static CreateAccountPanel EditCredentials(
            UserAccount accountToEdit,
            IPlasticWebRestApi restApi,
            IContainer container,
            Window window)
        {
            var result = RequestCredentialsForServer(
                accountToEdit.Server, restApi, container, window);

            result.SignInOnPremisesView.SetAccountToEdit(accountToEdit);
            return result;
        }

        /// <summary>
        /// Built with isRequestingCredentials true, which leaves out the top title and the
        /// on-premises link. The flag is also forwarded to any ProvidersView built later.
        /// </summary>
        internal static CreateAccountPanel RequestCredentialsForServer(
            string server,
            IPlasticWebRestApi restApi,
            IContainer container,
            Window window)
        {
            CreateAccountPanel panel = new CreateAccountPanel(restApi, container, window,
                false, true);

            panel.SwitchToOnPremisesView();
            // SwitchToOnPremisesView has to run first because it creates mSignInOnPremisesView,
            // which would otherwise still be null here.
            panel.SignInOnPremisesView.ConnectToServer(server);
            return panel;
        }

        internal static CreateAccountPanel RequestCredentialsForServerWithWorkingMode(
            string server,
            SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi,
            IContainer container,
            Window window)
        {
            CreateAccountPanel panel = new CreateAccountPanel(restApi, container, window,
                false, true);

            panel.SwitchToOnPremisesView();
            // Same ordering need as above: the on-premises view exists only after
            // SwitchToOnPremisesView.
            panel.SignInOnPremisesView.SwitchToSignInToServerWithWorkingMode(
                server, workingMode, true);

            return panel;
        }

        CreateAccountPanel(
            IPlasticWebRestApi restApi,
            IContainer container,
            Window window,
            bool isWelcome,
            bool isRequestingCredentials)
        {
            mRestApi = restApi;
            mContainer = container;
            mWindow = window;
            // Kept only to pass into ProvidersView each time that view is rebuilt.
            mbIsRequestingCredentials = isRequestingCredentials;

            BuildComponents(isWelcome, isRequestingCredentials);
        }

        /// <summary>
        /// Does nothing until the sign-in view exists, for example when the panel started on the
        /// on-premises view.
        /// </summary>
        internal void FocusFirstControl()
        {
            if (mSignInView == null)
                return;

            mSignInView.FocusFirstControl();
        }

        /// <summary>
        /// The link works as a toggle, and its current text is the state. In a cloud edition it
        /// starts as ConnectToOnPremisesServer, so the first click relabels it and shows the
        /// on-premises view. The next click sees the other text, restores the label and returns to
        /// the sign-in view.
        /// </summary>
        void ConnectToOnPremisesServer_Click(object sender, EventArgs e)
        {
            // Compares against the localized string, so the label must keep exactly the text set
            // by CreateOnPremisesArea and this handler.
            if ((string)mConnectToOnPremisesServerLink.Content ==
                PlasticLocalization.GetString(PlasticLocalization.Name.ConnectToOnPremisesServer))
            {
                mConnectToOnPremisesServerLink.Content =
                    PlasticLocalization.GetString(PlasticLocalization.Name.ConnectToOnPremisesServerDialogSignIn);

                SwitchToOnPremisesView();
                return;
            }

            mConnectToOnPremisesServerLink.Content =
                PlasticLocalization.GetString(PlasticLocalization.Name.ConnectToOnPremisesServer);

            SwitchToSignInSignUpView(string.Empty, string.Empty);
            mSignInView.ShowSignInView();
        }

        /// <summary>
        /// On-premises password sign-in finishes here with no separate save step.
        /// </summary>
        void SignInOnPremisesView.INotify.SignedIn(Credentials credentials)
        {
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.OnPremises;
            mContainer.Close(DialogResult.OK);
        }

        void SignInOnPremisesView.INotify.ShowProvidersView(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            SwitchToProvidersView(server, authProviders, proxy, getCredentialsFromState);
        }

        void SignInOnPremisesView.INotify.SignInWithProvider(
            AuthProvider provider,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // Remembers the on-premises view so that an OAuth error returns there.
            mPreviousView = mSignInOnPremisesView;

            // A SignInToServer provider means email and password against that server, which
            // SignInView handles. Every other provider goes through the OAuth waiting view.
            if (provider.Type == AuthProvider.ProviderType.SignInToServer)
            {
                SwitchToSignInSignUpView(string.Empty, string.Empty);
                mSignInView.ShowSignInToServerView(provider.Server, proxy);
                return;
            }

            SwitchToWaitingSignInView();
            mWaitingSignInView.OAuthSignInInThreadWaiter(provider, proxy, getCredentialsFromState);
        }

        void OAuthSignInButton.INotify.SignInWithProvider(
            Control previousView,
            AuthProvider provider,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // The button reports which view it sits on, so an error can return to that view.
            mPreviousView = previousView;

            SwitchToWaitingSignInView();
            mWaitingSignInView.OAuthSignInInThreadWaiter(provider, proxy, getCredentialsFromState);
        }

        void OAuthSignInButton.INotify.SignInWithEmail(
            Control previousView, string server, string proxy)
        {
            mPreviousView = previousView;

            SwitchToSignInSignUpView(string.Empty, string.Empty);
            mSignInView.ShowSignInToServerView(server, proxy);
        }

        /// <summary>
        /// Cloud OAuth is a chain. The credentials and provider name are stored here, the waiting
        /// view then fetches the user's cloud organizations, and CloudOrganizationsRetrieved saves
        /// the account. The dialog closes only after that save reports success.
        /// </summary>
        void OAuthSignIn.INotify.SignedInForCloud(string authProviderName, Credentials credentials)
        {
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.Cloud;
            mChosenAuthProviderName = authProviderName;

            mWaitingSignInView.GetCloudOrganizationsInThreadWaiter(
                mAccountCredentials.User.Data, mAccountCredentials.User.Password);
        }

        void OAuthSignIn.INotify.SignedInForOnPremise(
            string server, string proxy, Credentials credentials)
        {
            // On-premises OAuth saves the account straight away against the given server and
            // proxy. Success closes with OK through OnAccountCreated; failure goes back through
            // OnError.
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.OnPremises;

            UserAccounts.SaveAccount(
                server,
                credentials.User.Data,
                credentials.User.Password,
                credentials.Mode,
                (userName) => { OnAccountCreated(userName); },
                (errorMsg) => { OnError(errorMsg); },
                proxy);
        }

        void GetCloudOrganizations.INotify.CloudOrganizationsRetrieved(
            List<string> cloudOrganizations)
        {
            // Uses the provider name and credentials stored by SignedInForCloud; the waiting view
            // runs the save with this organization list.
            mWaitingSignInView.SaveAccountWithFirstAvailableServerInThreadWaiter(
                mChosenAuthProviderName,
                mAccountCredentials,
                cloudOrganizations,
                (userName) => { OnAccountCreated(userName); },
                (errorMsg) => { OnError(errorMsg); });
        }

        void GetCloudOrganizations.INotify.Error(ErrorResponse.ErrorFields error)
        {
            OnError(error.Message);
        }

        void OnAccountCreated(string userName)
        {
            mContainer.Activate();
            mContainer.Close(DialogResult.OK);
        }

        /// <summary>
        /// Shared failure path for OAuth cancel, organization lookup errors and failed saves. It
        /// reactivates the host window and re-enables the link that SwitchToWaitingSignInView
        /// disabled. It then returns to mPreviousView with the message.
        /// </summary>
        void OnError(string errorMessage)
        {
            mContainer.Activate();

            if (mConnectToOnPremisesServerLink != null)
                mConnectToOnPremisesServerLink.IsEnabled = true;

            SwitchToPreviousView(errorMessage);
        }

        void OAuthSignIn.INotify.Cancel(string errorMessage)
        {
            OnError(errorMessage);
        }

        void SignInView.INotify.SignedIn(Credentials credentials)
        {
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.Cloud;
            mContainer.Close(DialogResult.OK);
        }

        /// <summary>
        /// GoBack passes no message, so the previous view is shown without an error.
        /// </summary>
        void SignInView.INotify.GoBack()
        {
            SwitchToPreviousView(string.Empty);
        }

        /// <summary>
        /// Back from the providers list always lands on the on-premises view, whatever
        /// mPreviousView holds.
        /// </summary>
        void ProvidersView.INotify.Back()
        {
            SwitchToOnPremisesView();
        }

        /// <summary>
        /// Called by the dialog rather than through IDisposable. It disposes whichever child views
        /// were created and removes the link click handler; stored credentials and account type
        /// stay readable afterwards.
        /// </summary>
        internal void Dispose()
        {
            if (mSignInView != null)
                mSignInView.Dispose();

            if (mWaitingSignInView != null)
                mWaitingSignInView.Dispose();

            if (mSignInOnPremisesView != null)
                mSignInOnPremisesView.Dispose();

            if (mProvidersView != null)
                mProvidersView.Dispose();

            if (mConnectToOnPremisesServerLink != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mConnectToOnPremisesServerLink, ConnectToOnPremisesServer_Click, mEventsTranslator);
            }
        }

        /// <summary>
        /// Only SignInView and ProvidersView are given the message; the on-premises view is shown
        /// without it. A null or other previous view leaves the current content unchanged.
        /// </summary>
        void SwitchToPreviousView(string errorMessage)
        {
            if (mPreviousView is SignInView)
            {
                SwitchToSignInSignUpView(string.Empty, errorMessage);
                return;
            }

            if (mPreviousView is ProvidersView)
            {
                SwitchToProvidersView(errorMessage);
                return;
            }

            if (mPreviousView is SignInOnPremisesView)
            {
                SwitchToOnPremisesView();
                return;
            }
        }

        /// <summary>
        /// userName is used only when the view is first created, and later calls reuse the same
        /// SignInView. For example, the user name from CreateAccount stays when a later call passes
        /// an empty one. The error is shown only when it is non-empty.
        /// </summary>
        void SwitchToSignInSignUpView(string userName, string errorMessage)
        {
            if (mSignInView == null)
                mSignInView = new SignInView(userName, this, this, mRestApi);

            // The content panel holds exactly one child view at a time. Clearing it removes the
            // earlier view from the layout without disposing it, so that view can be shown again.
            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mSignInView);

            mSignInView.FocusFirstControl();

            if (string.IsNullOrEmpty(errorMessage))
                return;

            mSignInView.ShowError(errorMessage);
        }

        void SwitchToWaitingSignInView()
        {
            if (mWaitingSignInView == null)
                mWaitingSignInView = new WaitingSignInView(this, this, mRestApi);

            // Disabled while a background sign-in runs, so the view cannot be switched mid-flow;
            // OnError enables it again.
            if (mConnectToOnPremisesServerLink != null)
                mConnectToOnPremisesServerLink.IsEnabled = false;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mWaitingSignInView);
        }

        void SwitchToOnPremisesView()
        {
            // Built once with the on-premises sign-in info source and the owner window, then
            // reused.
            if (mSignInOnPremisesView == null)
                mSignInOnPremisesView = new SignInOnPremisesView(
                    mRestApi,
                    new GetAuthProviders.GetOnPremSignInInfo(),
                    this, mWindow);

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mSignInOnPremisesView);
            mSignInOnPremisesView.FocusFirstControl();
        }

        void SwitchToProvidersView(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // Rebuilt for every new provider list; the old instance is disposed before it is
            // replaced.
            if (mProvidersView != null)
                mProvidersView.Dispose();

            mProvidersView = new ProvidersView(
                server, authProviders, proxy,
                this, this, mbIsRequestingCredentials, getCredentialsFromState);

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mProvidersView);
        }

        /// <summary>
        /// Used only when returning after an error; if no providers view was ever built, nothing
        /// changes.
        /// </summary>
        void SwitchToProvidersView(string errorMessage)
        {
            if (mProvidersView == null)
                return;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mProvidersView);

            mProvidersView.ShowError(errorMessage);
        }

        /// <summary>
        /// With isRequestingCredentials true, only the content area is added and
        /// mConnectToOnPremisesServerLink stays null. This is why every use of the link checks for
        /// null.
        /// </summary>
        void BuildComponents(bool isWelcome, bool isRequestingCredentials)
        {
            mContentPanel = new Panel();
            mContentPanel.Margin = new Thickness(30, 20);
            // The content area keeps at least MIN_HEIGHT (270) whichever child view is showing.
            mContentPanel.MinHeight = MIN_HEIGHT;

            if (!isRequestingCredentials)
                Children.Add(CreateTopPanel(isWelcome));

            Children.Add(mContentPanel);

            if (!isRequestingCredentials)
                Children.Add(CreateOnPremisesArea());
        }

        Panel CreateOnPremisesArea()
        {
            StackPanel panel = new StackPanel();

            Panel separator = AppUiFramework.ControlBuilder.Separators.CreateHorizontalSeparator();
            separator.Margin = new Thickness(0, 13, 0, 0);

            // The starting label matches the starting view. Cloud editions open on SignInView, so
            // the link offers the on-premises server; other editions open on the on-premises view,
            // so it offers the sign-in text.
            mConnectToOnPremisesServerLink =
                AppUiFramework.ControlBuilder.Buttons.CreateLinkLabel(
                    PlasticLocalization.GetString(
                        EditionToken.IsCloudEdition() ?
                            PlasticLocalization.Name.ConnectToOnPremisesServer :
                            PlasticLocalization.Name.ConnectToOnPremisesServerDialogSignIn));

            mConnectToOnPremisesServerLink.Margin = new Thickness(0, 15);

            // Registered through the translator; Dispose removes it with the same pair.
            EventExceptionsCatcher.SetClickEvent(
                mConnectToOnPremisesServerLink,
                ConnectToOnPremisesServer_Click, mEventsTranslator);

            panel.Children.Add(separator);
            panel.Children.Add(mConnectToOnPremisesServerLink);

            return panel;
        }

        /// <summary>
        /// isWelcome picks between the welcome and the plain login title. The title is centered,
        /// styled as an H4 and placed above a separator.
        /// </summary>
        static Panel CreateTopPanel(bool isWelcome)
        {
            StackPanel result = new StackPanel();

            TextBlock title = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(isWelcome ?
                    PlasticLocalization.Name.LoginTitleWelcome : PlasticLocalization.Name.LoginTitle));

            title.HorizontalAlignment = HorizontalAlignment.Center;
            AppUiFramework.ControlBuilder.TextBlocks.AddH4Class(title);

            title.Margin = new Thickness(0, 15, 0, 15);

            Panel separator = AppUiFramework.ControlBuilder.Separators.CreateHorizontalSeparator();

            result.Children.Add(title);
            result.Children.Add(separator);

            return result;
        }

        internal static Thickness DefaultTitleMargin = new Thickness(0, 0, 0, 20);

        readonly IPlasticWebRestApi mRestApi;

        readonly IContainer mContainer;
        readonly Window mWindow;

        readonly bool mbIsRequestingCredentials;

        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();

        /// <summary>
        /// Single-child host that the SwitchTo methods clear and refill.
        /// </summary>
        Panel mContentPanel;
        /// <summary>
        /// The view a sign-in attempt started from; SwitchToPreviousView uses its type to decide
        /// where to return after an error.
        /// </summary>
        Control mPreviousView;
        SignInView mSignInView;
        WaitingSignInView mWaitingSignInView;
        SignInOnPremisesView mSignInOnPremisesView;
        ProvidersView mProvidersView;

        Button mConnectToOnPremisesServerLink;

        Credentials mAccountCredentials;
        /// <summary>
        /// Held from SignedInForCloud until CloudOrganizationsRetrieved passes it to the save step.
        /// </summary>
        string mChosenAuthProviderName;
        UserAccount.Type mAccountType;

        const int MIN_HEIGHT = 270;
    }
}
