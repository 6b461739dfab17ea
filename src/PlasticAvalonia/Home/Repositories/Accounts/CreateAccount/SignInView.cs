/*
 * Shows an email-and-password sign-in form in two modes: general sign-in, with an OAuth button,
 * sign-up links and terms, and sign-in to one given server, which hides those extras and names the
 * server in the title. Pressing sign-in validates the fields locally, then fetches cloud
 * organizations on a background waiter that calls back into this view through
 * GetCloudOrganizations.INotify. On success the account is saved and the owner is told through
 * INotify.SignedIn; failures are shown in the validation area. SwitchMode resets the shared
 * visible state, and Dispose unhooks every handler hooked while building.
 */
using Codice.Client.Common;
using Codice.Utils;

using PlasticGui;
using PlasticGui.Configuration.CloudEdition.Welcome;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using System;
using System.Collections.Generic;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Codice.Client.Common.Authentication;
using PlasticAvalonia.Ui;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    /// <summary>
    /// The form also receives the organization lookup results, because it passes itself as the
    /// notifier when it starts that lookup.
    /// </summary>
    internal class SignInView : StackPanel, GetCloudOrganizations.INotify
    {
        internal SignInView(
            string userName,
            INotify notify,
            OAuthSignInButton.INotify ssoSignInButtonNotify,
            IPlasticWebRestApi restApi)
        {
            // Both fields are set before BuildComponents runs, because BuildComponents hands
            // mRestApi to the credential builder of the OAuth button. Assigned later, that builder
            // would get null.
            mNotify = notify;
            mRestApi = restApi;

            BuildComponents(userName, ssoSignInButtonNotify);
            // SwitchMode must follow BuildComponents because it writes to the controls built
            // there. Starting in SignIn mode also fills the terms area and the switch link texts.
            SwitchMode(Mode.SignIn);
        }

        internal void ShowError(string message)
        {
            // Errors go through the dialog progress controls, which write into the label of the
            // validation area.
            mProgressControls.ShowError(message);
        }

        internal void FocusFirstControl()
        {
            // Not awaited, so focus is requested and the call returns at once.
            mUserName.FocusAsync();
        }

        internal void ShowSignInView()
        {
            SwitchMode(Mode.SignIn);
        }

        internal void ShowSignInToServerView(string server, string proxy)
        {
            // The server and proxy are stored before switching, because SwitchMode formats the
            // title with mServer and the later save uses both.
            mServer = server;
            mProxy = proxy;
            SwitchMode(Mode.SignInToSpecificServer);
        }

        /// <summary>
        /// Unhooks each handler with the same translator it was hooked with and disposes the OAuth
        /// button. Call this when the view is discarded.
        /// </summary>
        internal void Dispose()
        {
            mSignInWithUnityButton.Dispose();

            mUserName.UnsetObservableTextProperty(
                UserName_Changed, mEventsTranslator);
            mPassword.UnsetObservableTextProperty(
                Password_Changed, mEventsTranslator);
            mForgotPasswordLink.UnsetClickEvent(
                ForgotPassword_Click, mEventsTranslator);
            mSignInButton.UnsetClickEvent(
                SignInButton_Click, mEventsTranslator);
            mSwitchAreaLink.UnsetClickEvent(
                SwitchArea_Click, mEventsTranslator);
        }

        /// <summary>
        /// Called by the lookup started in SignInButton_Click once the credentials are accepted.
        /// The credentials are rebuilt from the current text of both boxes, so they hold whatever
        /// is in the form when the result arrives.
        /// </summary>
        void GetCloudOrganizations.INotify.CloudOrganizationsRetrieved(
            List<string> cloudOrganizations)
        {
            Codice.CM.Common.Credentials credentials = new Credentials(
                new SEID(mUserName.Text, false, mPassword.Text),
                SEIDWorkingMode.EMAIL);

            switch (mCurrentViewMode)
            {
                case Mode.SignIn:
                    // In general mode the account is saved against the first available server
                    // among the returned organizations. The owner is told only after the save
                    // succeeds, and failures reach ShowError.
                    PlasticGui.WorkspaceWindow.Home.
                        UserAccounts.SaveAccountWithFirstAvailableServerInThreadWaiter(
                            credentials.User.Data, credentials.User.Password, credentials.Mode,
                            cloudOrganizations, "email",
                            mRestApi,
                            mAuthenticationProgressControls,
                            (unusedWhileCreatingCloudProfile) =>
                            {
                                mNotify.SignedIn(credentials);
                            },
                            ShowError);
                    break;
                case Mode.SignInToSpecificServer:
                    // In server mode the account is saved against the server and proxy given to
                    // ShowSignInToServerView.
                    PlasticGui.WorkspaceWindow.Home.
                       UserAccounts.SaveAccount(
                           mServer,
                           credentials.User.Data, credentials.User.Password, credentials.Mode,
                           (unusedWhileCreating) =>
                               {
                                   mNotify.SignedIn(credentials);
                               },
                           ShowError,
                           mProxy);
                    break;
            }
        }

        void GetCloudOrganizations.INotify.Error(
            Codice.Client.Common.WebApi.Responses.ErrorResponse.ErrorFields error)
        {
            // Only in general mode does an unknown user swap the validation area for the sign-up
            // notice. In server mode, or for any other code, the message is shown as an ordinary
            // error.
            if (mCurrentViewMode == Mode.SignIn &&
                error.ErrorCode == "UserNotFound")
            {
                CleanNotificationLabels();

                mValidationArea.IsVisible = false;
                mSignUpNeededNotificationLabel.IsVisible = true;

                return;
            }

            ShowError(error.Message);
        }

        static void OpenGetStartedUnityDevOpsURL()
        {
            OpenBrowser.TryOpen(UnityUrl.DevOps.GetSignUp());
        }

        void SignInButton_Click(object sender, EventArgs e)
        {
            // Undoes what an earlier UserNotFound left behind: labels are emptied, the validation
            // area returns and the sign-up notice is hidden.
            CleanNotificationLabels();
            mValidationArea.IsVisible = true;
            mSignUpNeededNotificationLabel.IsVisible = false;

            ValidateEmailAndPassword.ValidationResult validation;

            // Local validation comes first, so invalid input shows field errors and never reaches
            // the network.
            if (!ValidateEmailAndPassword.IsValid(
                mUserName.Text, mPassword.Text, out validation))
            {
                ShowValidationResult(validation);
                return;
            }

            // Runs on a background waiter. Its result comes back through
            // CloudOrganizationsRetrieved or Error on this view.
            Codice.Client.Common.Authentication.GetCloudOrganizations
                .GetOrganizationsInThreadWaiter(
                    mUserName.Text, mPassword.Text,
                    mAuthenticationProgressControls,
                    this, mRestApi, CmConnection.Get());
        }

        void ShowValidationResult(ValidateEmailAndPassword.ValidationResult validationResult)
        {
            // Only non-null errors are written. Since the labels were just cleared, a field with
            // no error stays empty.
            if (validationResult.UserError != null)
            {
                mUserNotificationLabel.Text = validationResult.UserError;
            }

            if (validationResult.PasswordError != null)
            {
                mPasswordNotificationLabel.Text = validationResult.PasswordError;
            }
        }

        void SwitchArea_Click(object sender, EventArgs e)
        {
            // The same link does two things: in general mode it opens the sign-up page in a
            // browser, and in server mode it asks the owner to go back.
            switch (mCurrentViewMode)
            {
                case Mode.SignIn:
                    OpenGetStartedUnityDevOpsURL();
                    break;
                case Mode.SignInToSpecificServer:
                    mNotify.GoBack();
                    break;
            }
        }

        void ForgotPassword_Click(
            object sender, EventArgs e)
        {
            OpenBrowser.TryOpen(FORGOT_PASSWORD_URL);
        }

        void UserName_Changed(
            string text)
        {
            // The handler is hooked in CreateUserNameArea before this label is created, so the
            // check covers a change that arrives before then. Typing clears only this field's
            // error.
            if (mUserNotificationLabel != null)
            {
                mUserNotificationLabel.Text = string.Empty;
            }
        }

        void Password_Changed(
            string text)
        {
            // Same guard as UserName_Changed, because the password handler is also hooked before
            // its label exists.
            if (mPasswordNotificationLabel != null)
            {
                mPasswordNotificationLabel.Text = string.Empty;
            }
        }

        void SwitchMode(Mode mode)
        {
            mCurrentViewMode = mode;
            // The terms area is emptied here and refilled only in SignIn mode, so repeated
            // switches never stack more than one terms label.
            mSignInTermsAndPrivacyArea.Children.Clear();
            // Resets the state that Error may have left after UserNotFound.
            mValidationArea.IsVisible = true;
            mSignUpNeededNotificationLabel.IsVisible = false;

            switch (mode)
            {
                case Mode.SignIn:
                    mTitle.Text = PlasticLocalization.GetString(PlasticLocalization.Name.Login);

                    mUnityVCSLogoImage.IsVisible = true;

                    mSwitchAreaExplanation.Text = PlasticLocalization.GetString(PlasticLocalization.Name.NewUserNeedToCreateDevOpsAccount);
                    mSwitchAreaLink.Content = PlasticLocalization.GetString(PlasticLocalization.Name.GetStarted);

                    mSignInTermsAndPrivacyArea.Children.Add(CreateTermsAndPrivacyLabel());
                    break;
                case Mode.SignInToSpecificServer:
                    // The localized title is formatted with mServer, which must already be set.
                    mTitle.Text = PlasticLocalization.GetString(
                        PlasticLocalization.Name.SignInToSpecificServer, mServer);

                    mUnityVCSLogoImage.IsVisible = false;

                    mSwitchAreaExplanation.Text = PlasticLocalization.GetString(PlasticLocalization.Name.IfYouAreNotSuppposedToBeHere);
                    mSwitchAreaLink.Content = PlasticLocalization.GetString(PlasticLocalization.Name.GoBack);
                    break;
            }

            // The password error label is visible in both modes, so a refused password is shown.
            mPasswordNotificationLabel.IsVisible = true;
            // The forgot-password link, terms, separator, OAuth button and long privacy text show
            // only in general mode.
            mForgotPasswordLink.IsVisible = mode != Mode.SignInToSpecificServer;
            mSignInTermsAndPrivacyArea.IsVisible = mode != Mode.SignInToSpecificServer;

            mSSOSeparator.IsVisible = mode != Mode.SignInToSpecificServer;
            mSignInWithUnityButton.IsVisible = mode != Mode.SignInToSpecificServer;

            mLongPrivacyStatementArea.IsVisible = mode != Mode.SignInToSpecificServer;

            // Focus and cleanup come last, after visibility is settled; cleanup drops any error
            // left from the previous mode.
            FocusFirstControl();
            CleanNotificationLabels();
        }

        void CleanNotificationLabels()
        {
            mUserNotificationLabel.Text = string.Empty;
            mPasswordNotificationLabel.Text = string.Empty;
            // An empty error clears the message in the validation area.
            mProgressControls.ShowError(string.Empty);
        }

        void BuildComponents(string userName, OAuthSignInButton.INotify ssoSignInButtonNotify)
        {
            VerticalAlignment = VerticalAlignment.Center;

            // One request id is shared by the auth provider and the credential builder, so the
            // token obtained through the button is the one later exchanged for credentials.
            Guid exchangeTokenRequest = Guid.NewGuid();
            mSignInWithUnityButton = new OAuthSignInButton(
                Codice.Client.Common.Authentication.GetAuthProviders.GetUnityIdAuthProvider(
                    string.Empty, exchangeTokenRequest),
                string.Empty, this, ssoSignInButtonNotify,
                GetCredentialsFromState.Build(
                    string.Empty, exchangeTokenRequest,
                    SEIDWorkingMode.EXCHANGE_TOKEN, mRestApi));
            mSignInWithUnityButton.Margin = new Thickness(0, 10, 0, 20);

            mSignInButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SignInButton));
            mSignInButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.EntriesLabel);
            // As the default button, it is activated when Enter is pressed in the form.
            mSignInButton.IsDefault = true;
            mSignInButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mSignInButton.SetClickEvent(SignInButton_Click, mEventsTranslator);

            mSignInButton.Margin = ControlBuilder.Margin.DefaultVertical;
            mSignInButton.Height = CONTROLS_HEIGHT;

            mSignInTermsAndPrivacyArea = new Panel();
            mSignInTermsAndPrivacyArea.Margin = new Thickness(0, 10, 0, 0);

            mValidationArea = new ValidationArea();

            // The text boxes are made before the array below takes them.
            Panel userNameArea = CreateUserNameArea(userName);
            Panel passwordArea = CreatePasswordArea();

            // The same three controls go to both progress objects, which also share the validation
            // area's progress bar and label.
            Control[] actionControls = new Control[]
            {
                mSignInButton,
                mUserName,
                mPassword
            };

            // mProgressControls shows this view's own messages, while
            // mAuthenticationProgressControls is what the background waiters receive.
            mProgressControls = new ProgressControlsForDialogs(
                mValidationArea.Progress, mValidationArea.Label, actionControls);

            mAuthenticationProgressControls = new ProgressControlsForAuthentication(
                mValidationArea.Progress, mValidationArea.Label, actionControls);

            mSignUpNeededNotificationLabel = CreateSignUpNeededNotificationLabel();
            mSSOSeparator = CreateLoginWithMailSeparatorArea();
            mLongPrivacyStatementArea = PrivacyStatementLabel.Create();

            // The order of adding sets the top-to-bottom order of the form.
            Children.Add(CreateTitleArea());

            Children.Add(mSignInWithUnityButton);
            Children.Add(CreateSwitchViewArea());
            Children.Add(mSSOSeparator);

            Children.Add(userNameArea);
            Children.Add(passwordArea);
            Children.Add(mSignInButton);

            Children.Add(mSignInTermsAndPrivacyArea);
            Children.Add(mValidationArea);

            Children.Add(mSignUpNeededNotificationLabel);
            Children.Add(mLongPrivacyStatementArea);
        }

        Panel CreateTitleArea()
        {
            mTitle = ControlBuilder.TextBlocks.CreateTextBlock();
            mTitle.HorizontalAlignment = HorizontalAlignment.Center;
            mTitle.Margin = ControlBuilder.Margin.DefaultTop;
            mTitle.FontSize = TITLE_SIZE;

            // The logo is 55 by 70 and is hidden in server mode by SwitchMode.
            mUnityVCSLogoImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetUnityVCSLogo(), 55, 70);
            mUnityVCSLogoImage.HorizontalAlignment = HorizontalAlignment.Center;
            mUnityVCSLogoImage.Margin = ControlBuilder.Margin.DefaultBottom;

            var result = EntriesPacker.CreateVPanel(mUnityVCSLogoImage, mTitle);
            result.HorizontalAlignment = HorizontalAlignment.Center;
            result.VerticalAlignment = VerticalAlignment.Center;
            result.Margin = new Thickness(0, 10, 0, 10);
            return result;
        }

        Panel CreateUserNameArea(string userName)
        {
            mUserName = ControlBuilder.TextBoxes.CreateTextBox(userName);
            mUserName.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.EmailAddressLabel);
            mUserName.SetObservableTextProperty(
                UserName_Changed, mEventsTranslator);
            mUserName.Height = CONTROLS_HEIGHT;
            mUserName.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.EntriesText);
            // A prefilled name is selected so that typing replaces it.
            if (!string.IsNullOrEmpty(userName))
                mUserName.SelectAll();

            mUserNotificationLabel = ControlBuilder.TextBlocks.
                CreateMultilineTextBlock(string.Empty);
            mUserNotificationLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBox_Text_Error);
            mUserNotificationLabel.MinHeight = NOTIFICATION_LABEL_HEIGHT;

            return EntriesPacker.CreateVPanel(mUserName, mUserNotificationLabel);
        }

        Panel CreatePasswordArea()
        {
            mPassword = ControlBuilder.TextBoxes.CreatePasswordTextBox();
            mPassword.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.PasswordLabel);
            mPassword.SetObservableTextProperty(
                Password_Changed, mEventsTranslator);
            mPassword.Height = CONTROLS_HEIGHT;
            mPassword.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.EntriesText);
            mPassword.Margin = ControlBuilder.Margin.DefaultTop;

            // Holds the password error label and the forgot-password link in the row below the
            // password box.
            DockPanel dockPanel = new DockPanel();

            mPasswordNotificationLabel = ControlBuilder.TextBlocks.
                CreateMultilineTextBlock(string.Empty);
            mPasswordNotificationLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBox_Text_Error);
            mPasswordNotificationLabel.MinHeight = NOTIFICATION_LABEL_HEIGHT;
            // Hidden until SwitchMode shows it.
            mPasswordNotificationLabel.IsVisible = false;

            mForgotPasswordLink = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.ForgotPasswordLabel));
            mForgotPasswordLink.Margin = ControlBuilder.Margin.DefaultBottom;
            mForgotPasswordLink.SetClickEvent(
                ForgotPassword_Click, mEventsTranslator);

            dockPanel.AddChildren(null, mPasswordNotificationLabel,
                null, mForgotPasswordLink, null);

            return EntriesPacker.CreateVPanel(
                mPassword, dockPanel);
        }
        Panel CreateSwitchViewArea()
        {
            // These initial texts are the general-mode ones; SwitchMode overwrites them on every
            // switch.
            mSwitchAreaExplanation = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NewUserNeedToCreateDevOpsAccount));

            mSwitchAreaLink = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetStarted));
            mSwitchAreaLink.Margin = ControlBuilder.Margin.DefaultLeft;
            mSwitchAreaLink.SetClickEvent(
                SwitchArea_Click, mEventsTranslator);

            var result = EntriesPacker.CreateHPanel(0, mSwitchAreaExplanation, mSwitchAreaLink);
            mSwitchAreaExplanation.MinHeight = ThemeMetrics.GetMetric(ThemeMetrics.Name.LinkLabel_HeightOneLine);
            result.HorizontalAlignment = HorizontalAlignment.Center;
            return result;
        }

        /// <summary>
        /// A line, then a title in the large title size. Shown only in general mode, between the
        /// switch area and the email fields.
        /// </summary>
        Panel CreateLoginWithMailSeparatorArea()
        {
            var title = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoginWithMailTitle));
            title.HorizontalAlignment = HorizontalAlignment.Center;
            title.Margin = new Thickness(0, 0, 0, 20);
            title.FontSize = TITLE_SIZE;

            var separator = ControlBuilder.Separators.CreateHorizontalSeparator();
            separator.Margin = new Thickness(0, 22, 0, 22);

            var result = EntriesPacker.CreateVPanel(separator, title);

            return result;
        }

        /// <summary>
        /// The two link texts are paired by position with the two addresses. A new label is built
        /// on each switch to SignIn mode.
        /// </summary>
        static MultiLinkLabel CreateTermsAndPrivacyLabel()
        {
            MultiLinkLabel result = new MultiLinkLabel(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreatingAccountImpliesAcceptTermsAndPrivacy),
                    new List<string> {
                        PlasticLocalization.GetString(PlasticLocalization.Name.TermsOfService),
                        PlasticLocalization.GetString(PlasticLocalization.Name.PrivacyPolicy) },
                    new List<string> {
                        UnityUrl.DevOps.GetTermsOfService() ,
                        UnityUrl.DevOps.GetPrivacyPolicy()
                    });

            return result;
        }

        /// <summary>
        /// Shown only by Error when the user is not found. All of its text uses the error brush.
        /// </summary>
        static MultiLinkLabel CreateSignUpNeededNotificationLabel()
        {
            MultiLinkLabel result = new MultiLinkLabel(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoAccountFound),
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetStarted),
                    UnityUrl.UnityDashboard.Plastic.Get()
                   );

            result.Height = MULTILINK_LABEL_HEIGHT;
            result.Margin = new Thickness(0, 14, 0, 0);

            foreach (TextBlock textBlock in result.TextBlocks)
            {
                textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBox_Text_Error);
            }

            return result;
        }

        /// <summary>
        /// Fixed sizes in device-independent units: the minimum height of the field error labels,
        /// the sign-up notice height, the height of the text boxes and button, and the title font
        /// size.
        /// </summary>
        const int NOTIFICATION_LABEL_HEIGHT = 15;
        const int MULTILINK_LABEL_HEIGHT = 34;
        const int CONTROLS_HEIGHT = 40;
        const int TITLE_SIZE = 22;

        /// <summary>
        /// Opened in a browser by ForgotPassword_Click.
        /// </summary>
        const string FORGOT_PASSWORD_URL = "https://www.sign-in.example/account/forgot-password";

        /// <summary>
        /// Selects which of the two layouts SwitchMode applies and which branch the callbacks take.
        /// </summary>
        enum Mode
        {
            SignIn = 0,
            SignInToSpecificServer = 1
        }

        /// <summary>
        /// Read by the lookup callbacks and the switch link at the time they run, so a mode change
        /// while a lookup is running changes how its result is handled.
        /// </summary>
        Mode mCurrentViewMode;

        /// <summary>
        /// Set only by ShowSignInToServerView and used only in server mode.
        /// </summary>
        string mServer;
        string mProxy;

        TextBlock mTitle;
        Avalonia.Controls.Image mUnityVCSLogoImage;
        OAuthSignInButton mSignInWithUnityButton;
        TextBox mUserName;
        TextBlock mUserNotificationLabel;
        TextBox mPassword;
        TextBlock mPasswordNotificationLabel;
        Button mSignInButton;
        TextBlock mSwitchAreaExplanation;
        Panel mSignInTermsAndPrivacyArea;
        Avalonia.Controls.Button mSwitchAreaLink;
        Avalonia.Controls.Button mForgotPasswordLink;

        IProgressControls mProgressControls;
        IAuthenticationProgressControls mAuthenticationProgressControls;
        ValidationArea mValidationArea;

        Panel mSSOSeparator;
        Panel mSignUpNeededNotificationLabel;
        Control mLongPrivacyStatementArea;

        readonly INotify mNotify;
        /// <summary>
        /// Created in the field initializer so it exists before the constructor body hooks handlers
        /// through it. The same instance is needed to unhook them in Dispose.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();
        readonly IPlasticWebRestApi mRestApi;

        /// <summary>
        /// Implemented by the owner: SignedIn is called after the account has been saved, and
        /// GoBack when the user leaves server mode.
        /// </summary>
        internal interface INotify
        {
            void SignedIn(Credentials credentials);
            void GoBack();
        }
    }
}
