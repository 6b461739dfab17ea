/*
 * Shows a modal dialog that asks for a server's encryption password and returns it encrypted.
 * RequestEncryptionPassword creates the dialog, whose constructor lays out the explanation, a
 * password box and OK/Cancel buttons. It then blocks on ShowDialogSync and reads the box once more
 * after the dialog closes; the Result flag is true only for DialogResult.OK. OK hands the
 * encrypted password to asynchronous validation, and Cancel closes with DialogResult.Cancel.
 * Dispose detaches the click handlers attached in BuildComponents.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Codice.Client.Common;
using Codice.Utils;
using AppUiFramework;
using PlasticGui;

namespace PlasticAvalonia.Ui
{
    internal class EncryptionConfigurationDialog : PlasticDialog, IDisposable
    {
        internal static EncryptionConfigurationDialogData RequestEncryptionPassword(
            string server,
            Window window)
        {
            using (EncryptionConfigurationDialog dialog = new EncryptionConfigurationDialog(
                server, window))
            {
                DialogResult result = dialog.ShowDialogSync<DialogResult>(window);

                // Data is built even when the dialog was cancelled, so callers must check Result
                // before using the password.
                EncryptionConfigurationDialogData data = dialog.BuildEncryptionConfigurationData();
                data.Result = result == DialogResult.OK;

                return data;
            }
        }

        /// <summary>
        /// Each UnsetClickEvent pairs with a SetClickEvent in BuildComponents and uses the same
        /// handler and translator, so the handlers attached there are removed when the using block
        /// in RequestEncryptionPassword ends.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppUiFramework.Exceptions.EventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Clicked, mEventsTranslator);

            AppUiFramework.Exceptions.EventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked, mEventsTranslator);
        }

        EncryptionConfigurationDialog(string server, Window parent) : base(parent)
        {
            // The translator must exist before BuildComponents, which passes it to every
            // SetClickEvent call.
            mEventsTranslator = new AppUiFramework.Exceptions
                .ProtectedEventsTranslator();

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.ServerEncryptionTitle);
            Width = DIALOG_WIDTH;

            BuildComponents(server);
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            // Validation gets freshly encrypted data from the current text and mProgressControls,
            // which wrap the validation area and both buttons; this dialog is passed along as
            // well.
            EncryptionConfigurationDialogValidation.AsyncValidation(
                BuildEncryptionConfigurationData(), this, mProgressControls);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(string server)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.ServerEncryptionTitle));

            string serverToShow = ResolveServer.ToDisplayString(server);

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.ConfigurePasswordEncryptionExplanation,
                serverToShow));

            Avalonia.Controls.TextBlock commonServerPasswordTextBlock =
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CommonServerPassword));

            Avalonia.Controls.TextBlock exploreReposWithClientTextBlock =
                AppUiFramework.ControlBuilder.TextBlocks.
                CreateMultilineTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ExploreReposWithClient, serverToShow));

            mPasswordTextField = AppUiFramework.ControlBuilder.TextBoxes.CreatePasswordTextBox();

            AddComponents(commonServerPasswordTextBlock,
                mPasswordTextField,
                exploreReposWithClientTextBlock);

            // The validation area sits to the left of the buttons and supplies the progress
            // indicator and label used by mProgressControls below.
            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault and IsCancel let Enter and Escape trigger OK and Cancel.
            mOkButton.IsDefault = true;
            AppUiFramework.Exceptions.EventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Clicked, mEventsTranslator);

            mCancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            AppUiFramework.Exceptions.EventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked, mEventsTranslator);


            AddButtons(mOkButton, mCancelButton, null);

            // Created last because it needs both buttons and the validation area built above.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Avalonia.Controls.Control[] { mOkButton, mCancelButton });
        }

        EncryptionConfigurationDialogData BuildEncryptionConfigurationData()
        {
            // Leading and trailing whitespace is trimmed before encryption, so "  pw " and "pw"
            // produce the same encrypted value.
            return new EncryptionConfigurationDialogData(
                CryptoServices.GetEncryptedPassword(mPasswordTextField.Text.Trim()));
        }

        ProgressControlsForDialogs mProgressControls;

        Avalonia.Controls.TextBox mPasswordTextField;

        Avalonia.Controls.Button mOkButton;
        Avalonia.Controls.Button mCancelButton;

        const int DIALOG_WIDTH = 600;

        readonly AppUiFramework.Exceptions.ProtectedEventsTranslator mEventsTranslator;
    }
}
