/*
 * Provides a sign-in button for one authentication provider, hosted in a Panel. The constructor
 * stores the provider, proxy, parent control, callback interface and credentials source, then
 * builds a button whose icon, caption and style depend on the provider type. A click is forwarded
 * to INotify. Email providers go to SignInWithEmail with the provider's server, and others go to
 * SignInWithProvider with the whole provider and the credentials source. The owner must call
 * Dispose to unhook the click handler.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common.Authentication;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class OAuthSignInButton : Panel
    {
        /// <summary>
        /// The parent control is neither shown nor changed here; it is handed to INotify as the
        /// previousView argument on click.
        /// </summary>
        internal OAuthSignInButton(
            AuthProvider authProvider,
            string proxy,
            Control parentControl,
            INotify notify,
            IGetCredentialsFromState getCredentialsFromState)
        {
            mProvider = authProvider;
            mProxy = proxy;
            mParentControl = parentControl;
            mNotify = notify;
            mGetCredentialsFromState = getCredentialsFromState;

            BuildComponents();
        }

        /// <summary>
        /// Not an IDisposable implementation; the owner calls it directly, as ProvidersView.Dispose
        /// does for each button it created.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mButton, Button_Click, mEventsTranslator);
        }

        void Button_Click(object sender, System.EventArgs e)
        {
            // Email sign-in needs only the provider's server and the proxy. Every other type
            // passes the whole provider plus the credentials source.
            if (mProvider.Type == AuthProvider.ProviderType.EMAIL)
            {
                mNotify.SignInWithEmail(
                    mParentControl,
                    mProvider.Server,
                    mProxy);
                return;
            }

            mNotify.SignInWithProvider(
                mParentControl,
                mProvider,
                mProxy,
                mGetCredentialsFromState);
        }

        void BuildComponents()
        {
            mButton = ControlBuilder.Buttons.CreateButton();
            EventExceptionsCatcher.SetClickEvent(
                mButton, Button_Click, mEventsTranslator);

            // Each case below assigns both image and text, and the shared sizing and layout after
            // the switch applies to whichever pair was chosen.
            Image image = null;
            TextBlock loginText = null;

            StackPanel panel = new();
            panel.Orientation = Orientation.Horizontal;
            panel.HorizontalAlignment = HorizontalAlignment.Center;

            // Four provider types are handled. Azure DevOps and GitHub share the generic icon and
            // a caption formatted with the provider's name. Cloud, Google and email each have
            // their own icon, fixed caption and button style.
            switch (mProvider.Type)
            {
                case AuthProvider.ProviderType.AZUREDEVOPS:
                case AuthProvider.ProviderType.GITHUB:
                    image = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.ProviderGenericLogin));
                    loginText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.SignInWithProviderButton,
                            mProvider.ProviderName));

                    ControlBuilder.Buttons.SetSignInWithProviderStyle(mButton);
                    break;
                case AuthProvider.ProviderType.CLOUD:
                    image = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.ProviderUnityLogin, ThemeBrushes.Name.ProviderGoogleBackground));
                    loginText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.SignInWithUnityCloudButton));

                    ControlBuilder.Buttons.SetSignInWithUnityStyle(mButton);
                    break;
                case AuthProvider.ProviderType.GOOGLE:
                    image = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.ProviderGoogleLogin));
                    loginText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.SignInWithGoogleButton));

                    ControlBuilder.Buttons.SetSignInWithGoogleStyle(mButton);
                    break;
                case AuthProvider.ProviderType.EMAIL:
                    image = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.ProviderEmailLogin));
                    loginText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.UseEmailAndPasswordButton));

                    ControlBuilder.Buttons.SetSignInWithEmailStyle(mButton);
                    break;
            }

            // The icon is 28 units high. The caption is centered in small type, with a left margin
            // separating it from the icon.
            image.Height = 28;

            loginText.HorizontalAlignment = HorizontalAlignment.Center;
            loginText.VerticalAlignment = VerticalAlignment.Center;
            loginText.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.Small);
            loginText.Margin = ControlBuilder.Margin.DefaultLeft;

            panel.Children.Add(image);
            panel.Children.Add(loginText);

            mButton.Content = panel;
            // The icon-and-caption panel is centered inside a button that stretches to the width
            // of its container.
            mButton.Padding = new Avalonia.Thickness(15, 5);
            mButton.HorizontalAlignment = HorizontalAlignment.Stretch;

            Children.Add(mButton);
        }

        Button mButton;

        readonly AuthProvider mProvider;
        readonly string mProxy;
        readonly Control mParentControl;
        readonly INotify mNotify;
        readonly IGetCredentialsFromState mGetCredentialsFromState;

        readonly ProtectedEventsTranslator mEventsTranslator = new();

        /// <summary>
        /// Implemented by the owner of the sign-in flow; the button only chooses which of the two
        /// methods to call.
        /// </summary>
        internal interface INotify
        {
            void SignInWithProvider(
                Control previousView,
                AuthProvider provider,
                string proxy,
                IGetCredentialsFromState getCredentialsFromState);

            void SignInWithEmail(
                Control previousView,
                string server,
                string proxy);
        }
    }
}
