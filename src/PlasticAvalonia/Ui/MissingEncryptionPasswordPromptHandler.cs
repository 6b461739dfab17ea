/*
 * Supplies an encrypted password for a server by showing a password dialog over a window that a
 * callback returns at prompt time. The dialog runs inside a GUI action, and its answer is copied
 * into a local that is then returned; a dismissed dialog gives null.
 */
using Codice.Client.Common.Encryption;
using PlasticGui;
using AppUiFramework;
using Avalonia.Controls;

namespace PlasticAvalonia.Ui
{
    internal class MissingEncryptionPasswordPromptHandler : ClientEncryptionServiceProvider.IEncryptioPasswordProvider
    {
        internal MissingEncryptionPasswordPromptHandler(
            System.Func<Window> getWindow)
        {
            mGetWindow = getWindow;
        }

        public string GetEncryptionEncryptedPassword(
            string server)
        {
            string encryptedPassword = null;

            // The local is written only inside this delegate, so the returned value reflects the
            // dialog only if the delegate has run by the time RunGuiAction returns.
            GUIActionRunner.RunGuiAction(
                delegate ()
                {
                    Window window = mGetWindow();

                    EncryptionConfigurationDialogData result =
                        EncryptionConfigurationDialog.RequestEncryptionPassword(server, window);

                    if (!result.Result)
                    {
                        encryptedPassword = null;
                        return;
                    }

                    encryptedPassword = result.EncryptedPassword;
                });

            return encryptedPassword;
        }

        System.Func<Window> mGetWindow;
    }
}
