/*
 * Shows a waiting message with a progress area and a Cancel button while a browser-based OAuth
 * sign-in runs. Constructing the panel only builds the controls. The sign-in starts when the owner
 * calls SignInForWorkspaces, which hands the REST API, progress controls, notify callback,
 * connection and a Browser instance to the panel's single OAuthSignIn object. Both the Cancel
 * button and Dispose call Cancel on that object, and Dispose also detaches the button's click
 * handler.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;

using PlasticAvalonia.Ui;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

namespace CloudDrive.Welcome
{
    internal class WaitingSignInPanel : StackPanel
    {
        internal WaitingSignInPanel(
            Operations.OAuthSignIn.INotify notify,
            IPlasticWebRestApi restApi,
            CmConnection cmConnection)
        {
            mNotify = notify;
            mRestApi = restApi;
            mCmConnection = cmConnection;

            BuildComponents();
        }

        internal void SignInForWorkspaces()
        {
            // Resets the explanation to the waiting message each time, so a repeated sign-in
            // starts with the same text that BuildComponents set.
            mExplanationLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.WaitingForSessionConfirmationMessage);

            // Depends on mProgressControls, which BuildComponents assigns, so this only works
            // after construction. Progress and outcome are reported through the progress controls
            // and mNotify.
            mSignIn.ForWorkspaces(
                mRestApi,
                mProgressControls,
                mNotify,
                mCmConnection,
                new Operations.OAuthSignIn.Browser());
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mCancelBrowserSignInWait,
                CancelWaitingForSession_Click,
                mEventsTranslator);

            // Cancelling here stops a sign-in that is still waiting, so it does not outlive the
            // panel.
            mSignIn.Cancel();
        }

        private void CancelWaitingForSession_Click(object sender, EventArgs e)
        {
            mSignIn.Cancel();
        }

        private void BuildComponents()
        {
            VerticalAlignment = VerticalAlignment.Top;

            mExplanationLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.WaitingForSessionConfirmationMessage));
            mExplanationLabel.HorizontalAlignment = HorizontalAlignment.Center;

            ValidationArea validationArea = new ValidationArea();
            // NoWrap keeps the progress message on one line beside the Cancel button.
            validationArea.Label.TextWrapping = TextWrapping.NoWrap;
            validationArea.HorizontalAlignment = HorizontalAlignment.Center;

            mCancelBrowserSignInWait = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.CancelButton));
            // IsCancel lets the Escape key trigger this button, which cancels the wait.
            mCancelBrowserSignInWait.IsCancel = true;
            EventExceptionsCatcher.SetClickEvent(
                mCancelBrowserSignInWait,
                CancelWaitingForSession_Click,
                mEventsTranslator);
            mCancelBrowserSignInWait.HorizontalAlignment = HorizontalAlignment.Center;

            // Binds the validation area's progress bar and label so that the sign-in operation can
            // drive them.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label);

            Panel pnlStatus = EntriesPacker.CreateHPanel(
                5,
                validationArea, mCancelBrowserSignInWait);
            pnlStatus.HorizontalAlignment = HorizontalAlignment.Center;
            pnlStatus.Margin = new Thickness(0, 20, 0, 0);

            Children.Add(mExplanationLabel);
            Children.Add(pnlStatus);
        }

        TextBlock mExplanationLabel;
        Button mCancelBrowserSignInWait;

        IProgressControls mProgressControls;

        readonly Operations.OAuthSignIn.INotify mNotify;
        readonly CmConnection mCmConnection;
        readonly IPlasticWebRestApi mRestApi;

        /// <summary>
        /// Created together with the panel, so Cancel can be called even if SignInForWorkspaces
        /// never ran.
        /// </summary>
        readonly Operations.OAuthSignIn mSignIn = new Operations.OAuthSignIn();

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
