// Stand-in for the maker's PlasticGui encryption configuration logic: the data the encryption
// password dialog gives back and the check of the password before the dialog closes.
using Avalonia.Threading;

using AppUiFramework;

namespace PlasticGui
{
    public class EncryptionConfigurationDialogData
    {
        public string EncryptedPassword { get; }

        /// <summary>
        /// True when the user confirmed the dialog.
        /// </summary>
        public bool Result { get; set; }

        public EncryptionConfigurationDialogData(string encryptedPassword)
        {
            EncryptedPassword = encryptedPassword;
        }
    }

    public static class EncryptionConfigurationDialogValidation
    {
        /// <summary>
        /// Shows progress, then either shows why the password is refused or closes the dialog
        /// with OK. An empty password is refused.
        /// </summary>
        public static void AsyncValidation(
            EncryptionConfigurationDialogData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            progressControls.ShowProgress(string.Empty);

            Dispatcher.UIThread.Post(() =>
            {
                progressControls.HideProgress();

                if (string.IsNullOrEmpty(data.EncryptedPassword))
                {
                    progressControls.ShowError("The password cannot be empty.");
                    return;
                }

                dialog.CloseDialog();
            });
        }
    }
}
