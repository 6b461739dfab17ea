/*
 * Lays out the account-creation choices for a server as a vertical stack: an explanatory heading,
 * an optional go-back link, sign-in buttons for each provider, and a validation area for errors.
 * Azure DevOps and GitHub buttons are grouped above a separator and every other provider goes
 * below it; the separator appears only when both groups have buttons. Provider buttons report to
 * the OAuthSignInButton.INotify passed in, the go-back link calls this view's INotify.Back, and
 * ShowError writes into the validation area. The owner must call Dispose to release the handlers
 * of the buttons and the link.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class ProvidersView : StackPanel
    {
        /// <summary>
        /// When isRequestingCredentials is true, the go-back area is left out and the heading gets
        /// a larger bottom gap.
        /// </summary>
        internal ProvidersView(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            INotify notify,
            OAuthSignInButton.INotify ssoSignInButtonNotify,
            bool isRequestingCredentials,
            IGetCredentialsFromState getCredentialsFromState)
        {
            mNotify = notify;

            BuildComponents(
                server,
                authProviders,
                proxy,
                ssoSignInButtonNotify,
                isRequestingCredentials,
                getCredentialsFromState);
        }

        /// <summary>
        /// Writes into the progress controls built over the validation area at the bottom of the
        /// stack.
        /// </summary>
        internal void ShowError(string error)
        {
            mProgressControls.ShowError(error);
        }

        /// <summary>
        /// Disposes every button in both groups. mGoBackLink is null when the view was built while
        /// requesting credentials, because CreateGoBackArea never ran; hence the check.
        /// </summary>
        internal void Dispose()
        {
            foreach (OAuthSignInButton loginButton in mSignInButtonsAboveSeparator)
            {
                loginButton.Dispose();
            }

            foreach (OAuthSignInButton loginButton in mSignInButtonsBelowSeparator)
            {
                loginButton.Dispose();
            }

            if (mGoBackLink != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mGoBackLink,
                    GoBack_Click, mEventsTranslator);
            }
        }

        void GoBack_Click(object sender, System.EventArgs e)
        {
            mNotify.Back();
        }

        void BuildComponents(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            OAuthSignInButton.INotify ssoSignInButtonNotify,
            bool isRequestingCredentials,
            IGetCredentialsFromState getCredentialsFromState)
        {
            VerticalAlignment = VerticalAlignment.Center;

            TextBlock text = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateAccountExplanation,
                    ResolveServer.ToDisplayString(server)));
            text.HorizontalAlignment = HorizontalAlignment.Center;
            // The bottom gap is 40 when requesting credentials and 20 otherwise. In the second
            // case the go-back area follows with its own 30-unit top margin.
            text.Margin = new Avalonia.Thickness(
                0,
                38,
                0,
                isRequestingCredentials ? 40 : 20);
            text.FontSize = 22;
            text.TextAlignment = Avalonia.Media.TextAlignment.Center;

            // Must run before the panels below, because it creates and fills the two button lists
            // they test.
            CreateSignInButtons(
                authProviders, proxy, ssoSignInButtonNotify,
                getCredentialsFromState);

            // Empty placeholder panels are added when a group has no buttons, so the stack always
            // has the same child order.
            Panel topButtonsPanel = new();

            if (mSignInButtonsAboveSeparator.Count > 0)
            {
                topButtonsPanel = EntriesPacker.CreateVPanel(
                    VERTICAL_CONTROL_MARGIN,
                    mSignInButtonsAboveSeparator.ToArray());
                topButtonsPanel.Margin = new Avalonia.Thickness(0, 0, 0, 10);
            }

            Panel ssoSeparatorPanel = new();

            // Example: the providers GitHub and Google give one button above, one below, and a
            // separator between them. GitHub alone gives no separator.
            if (mSignInButtonsAboveSeparator.Count > 0 &&
                mSignInButtonsBelowSeparator.Count > 0)
            {
                ssoSeparatorPanel.Children.Add(SSOSeparatorView.Build());
                ssoSeparatorPanel.Margin = new Avalonia.Thickness(0, 0, 0, 10);
            }

            Panel lowerButtonsPanel = new();

            if (mSignInButtonsBelowSeparator.Count > 0)
            {
                lowerButtonsPanel = EntriesPacker.CreateVPanel(
                    VERTICAL_CONTROL_MARGIN,
                    mSignInButtonsBelowSeparator.ToArray());
            }

            PlasticAvalonia.Ui.ValidationArea validationArea = new();

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label);

            Children.Add(text);

            if (!isRequestingCredentials)
                Children.Add(CreateGoBackArea());

            Children.Add(topButtonsPanel);
            Children.Add(ssoSeparatorPanel);
            Children.Add(lowerButtonsPanel);
            Children.Add(validationArea);
        }

        void CreateSignInButtons(
            List<AuthProvider> authProviders,
            string proxy,
            OAuthSignInButton.INotify ssoSignInButtonNotify,
            IGetCredentialsFromState getCredentialsFromState)
        {
            mSignInButtonsAboveSeparator = new List<OAuthSignInButton>();
            mSignInButtonsBelowSeparator = new List<OAuthSignInButton>();

            // Each provider gets one button, and the input order is kept within its group. This
            // view is passed as each button's parent control.
            foreach (AuthProvider authProvider in authProviders)
            {
                OAuthSignInButton button;

                button = new OAuthSignInButton(
                    authProvider,
                    proxy,
                    this,
                    ssoSignInButtonNotify,
                    getCredentialsFromState);

                // Only Azure DevOps and GitHub go above the separator; every other type goes
                // below.
                if (authProvider.Type == AuthProvider.ProviderType.AZUREDEVOPS ||
                    authProvider.Type == AuthProvider.ProviderType.GITHUB)
                {
                    mSignInButtonsAboveSeparator.Add(button);
                    continue;
                }

                mSignInButtonsBelowSeparator.Add(button);
            }
        }

        /// <summary>
        /// Builds the right-aligned row of description text and go-back link. It is the only place
        /// where mGoBackLink is created and its click hooked, which Dispose relies on.
        /// </summary>
        Panel CreateGoBackArea()
        {
            TextBlock descriptionText = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NeitherEmailNorProviders));
            descriptionText.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.Text);

            mGoBackLink = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OptionOfTypingTheCorrectAccount));
            EventExceptionsCatcher.SetClickEvent(
                mGoBackLink,
                GoBack_Click, mEventsTranslator);

            Panel goBackArea = EntriesPacker.CreateHPanel(
                5,
                descriptionText, mGoBackLink);
            descriptionText.MinHeight = ThemeMetrics.GetMetric(
                ThemeMetrics.Name.TextBlockMinHeight);
            goBackArea.Margin = new Avalonia.Thickness(
                0,
                30,
                0,
                10);
            goBackArea.HorizontalAlignment = HorizontalAlignment.Right;

            return goBackArea;
        }

        Button mGoBackLink;

        /// <summary>
        /// Both lists are created in CreateSignInButtons during construction and are never
        /// reassigned, so Dispose can walk them.
        /// </summary>
        List<OAuthSignInButton> mSignInButtonsAboveSeparator;
        List<OAuthSignInButton> mSignInButtonsBelowSeparator;
        IProgressControls mProgressControls;

        const int VERTICAL_CONTROL_MARGIN = 10;

        readonly INotify mNotify;
        readonly ProtectedEventsTranslator mEventsTranslator = new();

        internal interface INotify
        {
            void Back();
        }
    }
}
