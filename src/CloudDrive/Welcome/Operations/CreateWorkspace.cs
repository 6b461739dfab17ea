/*
 * Creates a cloud workspace on the waiter's thread, can connect it to a repository branch and
 * share it with collaborators, then reports the outcome. The thread delegate takes these steps in
 * order: validate the name, check that it is not already used, create the workspace, write client
 * configuration when a saver is given, connect when both repository and branch are set, and share
 * with each collaborator other than the user. progressText is shared state: the thread delegate
 * changes it at each step and the update delegate shows it. Validation failures go to
 * progressControls.ShowError, exceptions go to notify.Error, and a full run ends in
 * notify.Success.
 */
using System.Collections.Generic;

using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Workspaces;
using Codice.Client.Common;
using Codice.CM.Interfaces;

using PlasticGui;
using PlasticGui.Configuration.CloudEdition;

namespace CloudDrive.Welcome.Operations
{
    internal static class CreateWorkspace
    {
        internal class Data
        {
            internal readonly string User;
            internal readonly string CloudServer;
            internal readonly string WorkspaceName;
            internal readonly RepositoryInfo TargetRepository;
            internal readonly BranchInfo TargetBranch;
            internal readonly List<SEID> Collaborators;

            internal Data(
                string user,
                string cloudServer,
                string workspaceName,
                RepositoryInfo targetRepository,
                BranchInfo targetBranch,
                List<SEID> collaborators)
            {
                User = user;
                CloudServer = cloudServer;
                WorkspaceName = workspaceName;
                TargetRepository = targetRepository;
                TargetBranch = targetBranch;
                Collaborators = collaborators;
            }

            /// <summary>
            /// Both repository and branch are needed. With only one of them, the workspace is still
            /// created but left unconnected.
            /// </summary>
            internal bool HasTargetForConnection()
            {
                return TargetRepository != null
                    && TargetBranch != null;
            }

            /// <summary>
            /// Collaborators is read without a null check; an empty list skips the sharing loop.
            /// </summary>
            internal bool HasCollaborators()
            {
                return Collaborators.Count > 0;
            }
        }

        internal interface INotify
        {
            void Success();
            void Error(string message);
        }

        internal static void Run(
            Data data,
            CmConnection cmConnection,
            ISaveConfiguration saveConfiguration,
            IProgressControls progressControls,
            INotify notify)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.FromData(
                    data.User,
                    data.CloudServer),
                "create workspace");

            string progressText = PlasticLocalization.GetString(PlasticLocalization.Name.RefreshingList);

            progressControls.ShowProgress(progressText);

            // Set by the validation steps on the waiter's thread and read afterwards. A non-empty
            // value means a check failed and every later creation step was skipped.
            string errorMessage = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(

                /*threadOperationDelegate*/ delegate
                {
                    // An invalid name leaves its message in errorMessage and returns before any
                    // server call.
                    if (!InputValidator.IsValidWorkspaceName(data.WorkspaceName, out errorMessage))
                        return;

                    progressText = PlasticLocalization.GetString(PlasticLocalization.Name.CheckingIfWorkspaceExists);
                    // Only errorMessage is looked at afterwards. A non-empty message means the
                    // name is already in use, and it is reworded through CloudProjectActions
                    // before being shown.
                    InputValidator.CheckWorkspaceExists(
                        data.WorkspaceName, null, out errorMessage);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = CloudProjectActions.CreateWorkspaceError(errorMessage);
                        return;
                    }

                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreatingWorkspace, data.WorkspaceName);

                    ICloudWorkspaceHandler cloudWorkspaceHandler =
                        cmConnection.GetCloudWorkspaceHandler(data.CloudServer);

                    // The returned id identifies the new workspace in the connection and sharing
                    // calls below.
                    RepId repId = cloudWorkspaceHandler.CreateWorkspace(data.WorkspaceName);

                    // saveConfiguration is optional; when it is null, no client configuration is
                    // written.
                    if (saveConfiguration != null)
                    {
                        saveConfiguration.WriteToClientConf(
                            data.CloudServer, data.User);
                    }

                    if (data.HasTargetForConnection())
                    {
                        progressText = PlasticLocalization.GetString(PlasticLocalization.Name.ConnectingWorkspace);
                        // Connects the workspace root "/" to the target repository's branch. The
                        // branch id is cast to int for this call.
                        cloudWorkspaceHandler.CreateUvcsConnection(
                            repId,
                            data.TargetRepository.Name,
                            "/",
                            data.TargetRepository.Server,
                            data.TargetRepository.Id,
                            (int)data.TargetBranch.Id,
                            UvcsConnectionTargetType.Branch);
                    }

                    if (!data.HasCollaborators())
                        return;

                    foreach (SEID collaborator in data.Collaborators)
                    {
                        string shareWithUser = Plastic.API.GetUserName(
                            data.CloudServer, collaborator);

                        // The collaborator list may contain the signed-in user, who is skipped.
                        // The check compares the name resolved on the server with data.User.
                        if (data.User == shareWithUser)
                            continue;

                        progressText = PlasticLocalization.GetString(
                            PlasticLocalization.Name.SharingWorkspace, shareWithUser);

                        cloudWorkspaceHandler.ShareWorkspace(
                            repId, string.Empty, collaborator);
                    }
                },

                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(ExceptionsHandler.GetCorrectExceptionMessage(waiter.Exception));
                        return;
                    }

                    // Validation messages go to the panel's own error area instead of
                    // notify.Error, so the user can fix the name and try again without leaving the
                    // panel.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        progressControls.ShowError(errorMessage);
                        return;
                    }

                    notify.Success();
                },

                /*updateProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(progressText);
                });
        }
    }
}
