/*
 * Shows a vertically centred waiting screen for creating an account. It has a localized "waiting
 * for server response" message, a validation area, and a cancel button. Three waiter methods start
 * the OAuth sign-in, organization lookup and account save. Each hands the same progress controls,
 * built over the validation area's progress indicator and label, to a helper, so every step
 * reports status in one place. The OAuth sign-in object is kept in a field so that both the cancel
 * button and Dispose can cancel it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class WaitingSignInView : StackPanel
    {
        internal WaitingSignInView(
            OAuthSignIn.INotify oauthSignInNotify,
            GetCloudOrganizations.INotify getCloudOrganizationsNotify,
            IPlasticWebRestApi restApi)
        {
            mOauthSignInNotify = oauthSignInNotify;
            mGetCloudOrganizationsNotify = getCloudOrganizationsNotify;
            mRestApi = restApi;

            // Runs in the constructor because it creates mAuthenticationProgressControls, which
            // every waiter method passes on. The event translator it uses is a field initializer,
            // so it is already set by this point.
            BuildComponents();
        }

        internal void OAuthSignInInThreadWaiter(
            AuthProvider provider,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // Each call replaces the stored sign-in, so the cancel button and Dispose act only on
            // the most recent one.
            mSignIn = new OAuthSignIn();

            mSignIn.SignInForProviderInThreadWaiter(
                provider,
                proxy,
                mAuthenticationProgressControls,
                mOauthSignInNotify,
                new OAuthSignIn.Browser(),
                getCredentialsFromState);
        }

        internal void GetCloudOrganizationsInThreadWaiter(
            string email, string token)
        {
            // Progress shows in the same validation area as the sign-in. Results go to the
            // organizations notify object given to the constructor, not back to the caller.
            GetCloudOrganizations.GetOrganizationsInThreadWaiter(
                email,
                token,
                mAuthenticationProgressControls,
                mGetCloudOrganizationsNotify,
                mRestApi,
                CmConnection.Get());
        }

        internal void SaveAccountWithFirstAvailableServerInThreadWaiter(
            string authProviderName,
            Credentials credentials,
            System.Collections.Generic.List<string> cloudOrganizations,
            System.Action<string> onAccountCreated,
            System.Action<string> onError)
        {
            // The credentials are split into user name, password and mode for the helper. Success
            // and failure come back through the two callbacks instead of a notify interface.
            UserAccounts.SaveAccountWithFirstAvailableServerInThreadWaiter(
                credentials.User.Data,
                credentials.User.Password,
                credentials.Mode,
                cloudOrganizations,
                authProviderName,
                mRestApi,
                mAuthenticationProgressControls,
                onAccountCreated,
                onError);
        }

        internal void Dispose()
        {
            // Detaches the handler through the same translator instance that attached it in
            // BuildComponents, so the pair matches.
            EventExceptionsCatcher.UnsetClickEvent(
                mCancelBrowserSignInWait,
                CancelWaitingForSession_Click,
                mEventsTranslator);

            // Cancels the sign-in stored by OAuthSignInInThreadWaiter, the same action the cancel
            // button performs.
            mSignIn.Cancel();
        }

        void CancelWaitingForSession_Click(object sender, System.EventArgs e)
        {
            mSignIn.Cancel();
        }

        void BuildComponents()
        {
            VerticalAlignment = VerticalAlignment.Center;

            TextBlock infoText = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForServerResponse));
            infoText.HorizontalAlignment = HorizontalAlignment.Center;
            infoText.Margin = new Avalonia.Thickness(0, 10, 0, 0);

            ValidationArea validationArea = new ValidationArea();
            validationArea.Label.TextWrapping = TextWrapping.NoWrap;
            validationArea.HorizontalAlignment = HorizontalAlignment.Center;

            mCancelBrowserSignInWait = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Cancel));
            // IsCancel lets the Escape key trigger this button as well as a click.
            mCancelBrowserSignInWait.IsCancel = true;

            EventExceptionsCatcher.SetClickEvent(
                mCancelBrowserSignInWait,
                CancelWaitingForSession_Click,
                mEventsTranslator);

            mCancelBrowserSignInWait.HorizontalAlignment = HorizontalAlignment.Center;

            // These controls are shared by all three waiter methods, which write their progress
            // and messages into the validation area.
            mAuthenticationProgressControls = new ProgressControlsForAuthentication(
                validationArea.Progress,
                validationArea.Label);

            Panel panel = AppUiFramework.EntriesPacker.CreateHPanel(
                5,
                validationArea,
                mCancelBrowserSignInWait);
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            panel.Margin = new Avalonia.Thickness(0, 20, 0, 0);

            Children.Add(infoText);
            Children.Add(panel);
        }

        OAuthSignIn mSignIn;
        Button mCancelBrowserSignInWait;
        IAuthenticationProgressControls mAuthenticationProgressControls;
        readonly OAuthSignIn.INotify mOauthSignInNotify;
        readonly GetCloudOrganizations.INotify mGetCloudOrganizationsNotify;
        readonly IPlasticWebRestApi mRestApi;
        /// <summary>
        /// Kept as a single instance so the click handler is attached and detached through the same
        /// translator.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
