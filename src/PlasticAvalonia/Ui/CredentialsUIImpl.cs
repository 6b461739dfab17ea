/*
 * Implements the IGui credentials prompt by showing the create-account dialog for a server and
 * working mode, then turning its result into DialogData.
 */
using System;

using Avalonia.Controls;
using Codice.Utils;
using Codice.Client.Common;
using Codice.Client.Common.Connection.AskCredentialsToUser;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;
using AppUiFramework;

namespace PlasticAvalonia.Ui
{
    internal class CredentialsUIImpl : IGui
    {
        internal CredentialsUIImpl(Func<Window> getWindow)
        {
            mGetWindow = getWindow;
        }

        public DialogData AskUserForCredentials(
            string servername, SEIDWorkingMode seidWorkingMode)
        {
            IPlasticWebRestApi restApi = new PlasticWebRestApi();

            CreateAccountDialog.CreateAccountResult result = null;

            // The dialog runs through GUIActionRunner, and the parent window is read from
            // mGetWindow only at that moment. If the dialog returns null, result stays null and
            // maps to a Failure carrying the same working mode.
            GUIActionRunner.RunGuiAction(
                () => result = Home.Repositories.Accounts.CreateAccount.CreateAccountDialog
                .RequestCredentialsForServerWithWorkingMode(
                    servername, seidWorkingMode, restApi, mGetWindow()));

            if (result != null)
                return DialogData.Success(result.Credentials);

            return DialogData.Failure(seidWorkingMode);
        }

        readonly Func<Window> mGetWindow;
    }
}
