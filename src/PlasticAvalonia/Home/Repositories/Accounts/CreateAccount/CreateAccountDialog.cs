/*
 * Shows a modal account dialog in one of four modes and returns what the user signed in with. The
 * modes are: create an account, edit an existing account, request credentials for a server, or
 * request them for a server with a given working mode. Each entry point builds the window through
 * a matching private factory. That factory creates a CreateAccountPanel wired back to this dialog
 * and sets it as the window content. The panel runs the sign-in flow and closes the dialog through
 * IContainer.Close; the entry point then returns the panel's credentials and account type on OK
 * and null otherwise.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    /// <summary>
    /// Serves both as the modal window and as the panel's IContainer, so the panel can bring the
    /// window forward and close it with a result.
    /// </summary>
    internal class CreateAccountDialog : PlasticDialog,
        CreateAccountPanel.IContainer,
        IDisposable
    {
        /// <summary>
        /// Immutable pair handed back to callers, built only after the panel closed the dialog with
        /// OK.
        /// </summary>
        internal class CreateAccountResult
        {
            internal readonly Credentials Credentials;
            internal readonly UserAccount.Type Type;

            /// <summary>
            /// The user name is read from the credentials' user data.
            /// </summary>
            internal string UserName {
                get { return Credentials.User.Data; }
            }

            internal CreateAccountResult(Credentials credentials, UserAccount.Type accountType)
            {
                Credentials = credentials;
                Type = accountType;
            }
        }

        internal CreateAccountPanel CreateAccountPanel {
            get { return mCreateAccountPanel; }
        }

        /// <summary>
        /// Awaits the modal dialog and returns null on any result other than OK. Any exception from
        /// building or showing the dialog is passed to GUIExceptionHandler and also becomes null,
        /// so callers only need to check for null.
        /// </summary>
        internal static async Task<CreateAccountResult> CreateAccountAsync(
            string userName,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            try
            {
                using (CreateAccountDialog dialog = CreateAccount(
                    userName,
                    restApi,
                    parent))
                {
                    // By the time this returns, Window_Closing has already disposed the panel. The
                    // credentials are still readable because the panel's Dispose only releases its
                    // child views and link handler and leaves the stored values in place.
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(parent);

                    if (dialogResult != DialogResult.OK)
                        return null;

                    return new CreateAccountResult(
                        dialog.mCreateAccountPanel.AccountCredentials,
                        dialog.mCreateAccountPanel.AccountType);
                }
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Same flow as CreateAccountAsync, but the panel opens on the on-premises sign-in view and
        /// is handed the account to edit.
        /// </summary>
        internal static async Task<CreateAccountResult> EditCredentialsAsync(
            UserAccount accountToEdit,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            try
            {
                using (CreateAccountDialog dialog = EditCredentials(
                    accountToEdit,
                    restApi,
                    parent))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(parent);

                    if (dialogResult != DialogResult.OK)
                        return null;

                    return new CreateAccountResult(
                        dialog.mCreateAccountPanel.AccountCredentials,
                        dialog.mCreateAccountPanel.AccountType);
                }
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Synchronous variant: it blocks on ShowDialogSync and has no exception handling of its
        /// own, so a failure reaches the caller. It returns null unless the panel closed with OK.
        /// </summary>
        internal static CreateAccountResult RequestCredentialsForServer(
            string server,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            using (CreateAccountDialog dialog = RequestCredentials(
                server,
                restApi,
                parent))
            {
                DialogResult dialogResult = dialog.ShowDialogSync<DialogResult>(parent);

                if (dialogResult != DialogResult.OK)
                    return null;

                return new CreateAccountResult(
                    dialog.mCreateAccountPanel.AccountCredentials,
                    dialog.mCreateAccountPanel.AccountType);
            }
        }

        /// <summary>
        /// Like RequestCredentialsForServer, but the panel goes straight to the on-premises sign-in
        /// step for the given working mode.
        /// </summary>
        internal static CreateAccountResult RequestCredentialsForServerWithWorkingMode(
            string server,
            SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            using (CreateAccountDialog dialog = RequestCredentialsWithWorkingMode(
                server,
                workingMode,
                restApi,
                parent))
            {
                DialogResult dialogResult = dialog.ShowDialogSync<DialogResult>(parent);

                if (dialogResult != DialogResult.OK)
                    return null;

                return new CreateAccountResult(
                    dialog.mCreateAccountPanel.AccountCredentials,
                    dialog.mCreateAccountPanel.AccountType);
            }
        }

        /// <summary>
        /// Runs from Window_Closing and again when a using block ends. It disposes the panel and
        /// removes the closing and key-down handlers, using the same translator they were
        /// registered with in InitializeWindow.
        /// </summary>
        void IDisposable.Dispose()
        {
            mCreateAccountPanel.Dispose();

            EventExceptionsCatcher.UnsetClosingEvent(
                this, Window_Closing, mEventsTranslator);

            EventExceptionsCatcher.UnsetKeyDownEvent(
                this, Dialog_KeyDown, mEventsTranslator);
        }

        /// <summary>
        /// These explicit IContainer members forward to the window's own Activate and Close, so the
        /// panel never needs the concrete dialog type.
        /// </summary>
        void CreateAccountPanel.IContainer.Activate()
        {
            Activate();
        }

        void CreateAccountPanel.IContainer.Close(DialogResult dialogResult)
        {
            Close(dialogResult);
        }

        /// <summary>
        /// Create mode builds the panel with isWelcome false, so its top title uses the plain login
        /// text rather than the welcome one.
        /// </summary>
        static CreateAccountDialog CreateAccount(
            string userName,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            CreateAccountDialog dialog = new CreateAccountDialog(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateNewAccount),
                parent);

            // The dialog is passed twice: once as the IContainer that receives close requests, and
            // once as the owner window for views that need one.
            dialog.mCreateAccountPanel = CreateAccountPanel.CreateAccount(
                userName,
                false,
                restApi,
                dialog,
                dialog);

            // The panel becomes the whole window content; the field keeps the reference that
            // Dispose and the entry points read.
            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        static CreateAccountDialog EditCredentials(
            UserAccount accountToEdit,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            CreateAccountDialog dialog = new CreateAccountDialog(
                PlasticLocalization.GetString(PlasticLocalization.Name.CredentialsDialogTitle), parent);

            dialog.mCreateAccountPanel = CreateAccountPanel.EditCredentials(
                accountToEdit, restApi, dialog, dialog);

            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        static CreateAccountDialog RequestCredentials(
            string server,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            CreateAccountDialog dialog = new CreateAccountDialog(
                PlasticLocalization.GetString(PlasticLocalization.Name.CredentialsDialogTitle), parent);

            dialog.mCreateAccountPanel = CreateAccountPanel.RequestCredentialsForServer(
                server, restApi, dialog, dialog);

            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        static CreateAccountDialog RequestCredentialsWithWorkingMode(
            string server,
            SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            CreateAccountDialog dialog = new CreateAccountDialog(
                PlasticLocalization.GetString(PlasticLocalization.Name.CredentialsDialogTitle), parent);

            dialog.mCreateAccountPanel = CreateAccountPanel.RequestCredentialsForServerWithWorkingMode(
                server, workingMode, restApi, dialog, dialog);

            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        /// <summary>
        /// Dialogs are only built through the factory methods, which set the panel right after
        /// construction.
        /// </summary>
        CreateAccountDialog(string title, Window parent) : base(parent)
        {
            InitializeWindow(title);
        }

        void InitializeWindow(string title)
        {
            Title = title;
            Icon = PlasticImages.GetApplicationWindowIcon();
            Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.CreateAccountDialogBackground);
            // Padding is zero so the panel reaches the window edges. The width is fixed at WIDTH
            // and resizing is turned off.
            Padding = new Thickness(0);
            Width = WIDTH;
            CanResize = false;

            // Both handlers go through EventExceptionsCatcher with mEventsTranslator, and Dispose
            // has to unset them with the same pair.
            EventExceptionsCatcher.SetClosingEvent(
                this, Window_Closing, mEventsTranslator);

            EventExceptionsCatcher.SetKeyDownEvent(
                this, Dialog_KeyDown, mEventsTranslator);
        }

        /// <summary>
        /// Closing triggers disposal, so the panel and handlers are released as soon as the window
        /// closes, before the awaiting entry point resumes.
        /// </summary>
        void Window_Closing(object sender, CancelEventArgs args)
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Escape cancels the dialog, which makes every entry point return null; other keys pass
        /// through untouched.
        /// </summary>
        void Dialog_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key != Key.Escape)
                return;

            // Marking the key as handled stops Escape from reaching further handlers once the
            // window starts closing.
            args.Handled = true;
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Each factory sets this right after construction; it is null only between the constructor
        /// and that assignment.
        /// </summary>
        CreateAccountPanel mCreateAccountPanel;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        const int WIDTH = 450;
    }
}
