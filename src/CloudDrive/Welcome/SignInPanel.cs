/*
 * Builds the first wizard step: a logo and title, one OAuth sign-in button, a privacy statement
 * and an error label, stacked top to bottom. The sign-in button receives an auth provider and a
 * credentials builder. Both share one freshly generated session id and use the supplied REST API
 * in cloud working mode. The notify callback passed in receives the button's results. The owner
 * shows or clears messages through ShowErrorNotification and CleanErrorNotification, and Dispose
 * is forwarded to the button.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common.Authentication;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

namespace CloudDrive.Welcome
{
    internal class SignInPanel : StackPanel
    {
        internal SignInPanel(
            IPlasticWebRestApi restApi,
            OAuthSignInButton.INotify notify)
        {
            BuildComponents(restApi, notify);
        }

        internal void Dispose()
        {
            mSignInWithUnityButton.Dispose();
        }

        internal void CleanErrorNotification()
        {
            // Clears the label but keeps its fixed height, so the layout does not move.
            mNotificationLabel.Text = string.Empty;
        }

        internal void ShowErrorNotification(string errorMessage)
        {
            mNotificationLabel.Text = errorMessage;
        }

        private void BuildComponents(
            IPlasticWebRestApi restApi,
            OAuthSignInButton.INotify notify)
        {
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new Thickness(5, 0);

            // One id per panel instance, passed to both the auth provider and the credentials
            // builder so they refer to the same sign-in attempt.
            Guid sessionId = Guid.NewGuid();

            // This panel is passed to the button alongside the notify callback, and the button's
            // results go to that callback rather than to this class.
            mSignInWithUnityButton = new OAuthSignInButton(
                GetAuthProviders.GetUnityIdAuthProvider(string.Empty, sessionId),
                string.Empty,
                this,
                notify,
                GetCredentialsFromState.Build(
                    string.Empty,
                    sessionId,
                    SEIDWorkingMode.CLOUD,
                    restApi));
            mSignInWithUnityButton.Margin = new Thickness(0, 15);

            mNotificationLabel = TextBoxes.CreateSelectableMultilineLabel();
            // The fixed height reserves space for an error message, so showing one does not push
            // the other controls around.
            mNotificationLabel.Height = VALIDATION_LABEL_HEIGHT;
            mNotificationLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ErrorText);

            // The children are added in display order: title, sign-in button, privacy statement,
            // then error label at the bottom.
            Children.Add(CreateTitlePanel());
            Children.Add(mSignInWithUnityButton);
            Children.Add(PrivacyStatementLabel.Create());
            Children.Add(mNotificationLabel);
        }

        private Panel CreateTitlePanel()
        {
            TextBlock titleLabel = TextBlocks.CreateTextBlock(
                "Sign in to BranoMex");
            titleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            titleLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            titleLabel.FontSize = TITLE_SIZE;

            Image logoImage =
                Images.CreateImage(
                    PlasticImages.GetImage(PlasticImages.Name.CloudDriveLogo),
                    55,
                    70);

            logoImage.HorizontalAlignment = HorizontalAlignment.Center;
            logoImage.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            // The logo is placed above the title, and both are centered horizontally.
            Panel result = EntriesPacker.CreateVPanel(logoImage, titleLabel);

            result.HorizontalAlignment = HorizontalAlignment.Center;
            result.VerticalAlignment = VerticalAlignment.Top;
            result.Margin = new Thickness(0, 5);
            return result;
        }

        OAuthSignInButton mSignInWithUnityButton;
        TextBox mNotificationLabel;

        const int TITLE_SIZE = 22;
        const int VALIDATION_LABEL_HEIGHT = 48;
    }
}
