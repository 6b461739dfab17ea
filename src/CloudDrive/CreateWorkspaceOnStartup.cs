/*
 * Creates a workspace at startup without user interaction, and starts the drive only if that
 * creation succeeds. An optional branch spec is first resolved to a repository and a branch. Any
 * resolution failure throws before the workspace operation runs. The operation reports progress
 * through ProgressControls, which only writes to the log. It reports its outcome through Notify:
 * the success callback hands the start action to the startup timer, and an error starts nothing.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.Theme;

using PlasticGui;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace CloudDrive
{
    internal static class CreateWorkspaceOnStartup
    {
        internal static void CreateUnConnectedWorkspace(
            TraceTimer.Span startupTimer,
            string workspaceName,
            string uvcsConnectionTarget,
            Action startCloudDriveAction)
        {
            // With no connection target, the workspace is created with no repository or branch,
            // and null is passed for both.
            BranchTarget branchTarget = uvcsConnectionTarget == null ?
                null : BuildBranchTargetForSpec(
                    uvcsConnectionTarget, new SpecResolver());

            Welcome.Operations.CreateWorkspace.Run(
                new Welcome.Operations.CreateWorkspace.Data(
                    UserInfo.Get().GetCurrentUserName(),
                    ClientConfig.Get().GetWorkspaceServer(),
                    workspaceName,
                    branchTarget == null ? null : branchTarget.RepInfo,
                    branchTarget == null ? null : branchTarget.BranchInfo,
                    new List<SEID>()),
                CmConnection.Get(),
                null, /* ICrypto */
                new ProgressControls(),
                new Notify(startupTimer, startCloudDriveAction));
        }

        /// <summary>
        /// Turns a full branch spec string into the repository and branch it names. A parse
        /// exception is logged and becomes CmException "INCORRECT_SPEC", and so does a spec that
        /// parses to something other than a branch. If the repository or the branch cannot be
        /// found, the method throws CmException "DOES_NOT_EXIST" carrying the spec.
        /// </summary>
        static BranchTarget BuildBranchTargetForSpec(string fullBrSpec, SpecResolver specResolver)
        {
            SpecGenerator specGenerator = new SpecGenerator();

            BranchSpec branchSpec = null;
            try
            {
                // 'as' yields null for a spec that is not a branch instead of throwing, and the
                // null check below handles that case.
                branchSpec = specGenerator.GetObjectSpec(
                    fullBrSpec,
                    CmConnection.Get().UnityOrgResolver) as BranchSpec;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Cannot resolve branch spec {0}: {1}",
                    fullBrSpec, ex.Message);
                mLog.DebugFormat(ex.StackTrace);
            }

            if (branchSpec == null)
                throw new CmException("INCORRECT_SPEC");

            var repInfo = specResolver.GetRepInfo(branchSpec.repSpec);

            var branchInfo = specResolver.GetObjectInfoFromSpec(
                branchSpec) as BranchInfo;

            if (branchInfo == null || repInfo == null)
            {
                throw new CmException("DOES_NOT_EXIST", fullBrSpec);
            }

            return new BranchTarget(repInfo, branchInfo);
        }

        /// <summary>
        /// Progress and success messages go to debug and notifications go to info. HideProgress has
        /// nothing to undo, because nothing is ever shown.
        /// </summary>
        class ProgressControls : IProgressControls
        {
            void IProgressControls.ShowProgress(string message)
            {
                mLog.Debug(message);
            }

            void IProgressControls.HideProgress()
            {
            }

            void IProgressControls.ShowNotification(string message)
            {
                mLog.Info(message);
            }

            void IProgressControls.ShowError(string message)
            {
                mLog.Error(message);
            }

            void IProgressControls.ShowWarning(string message)
            {
                mLog.Warn(message);
            }

            void IProgressControls.ShowSuccess(string message)
            {
                mLog.Debug(message);
            }
        }

        class Notify : Welcome.Operations.CreateWorkspace.INotify
        {
            public Notify(TraceTimer.Span startupTimer, Action startCloudDriveAction)
            {
                mStartupTimer = startupTimer;
                mStartCloudDriveAction = startCloudDriveAction;
            }

            void Welcome.Operations.CreateWorkspace.INotify.Error(string message)
            {
                // The error is only logged, and the start action is dropped.
                mLog.ErrorFormat(
                    "Error creating workspace on startup. Error: {0}", message);
            }

            void Welcome.Operations.CreateWorkspace.INotify.Success()
            {
                // Hands the action to the startup timer span under this label, the same way
                // Program runs its own startup steps.
                mStartupTimer.Add(
                    "Start cloud drive thread after creating workspace",
                    mStartCloudDriveAction);

            }

            readonly Action mStartCloudDriveAction;
            readonly TraceTimer.Span mStartupTimer;
        }

        /// <summary>
        /// Holds the resolved repository and branch. When built by BuildBranchTargetForSpec, both
        /// fields are non-null.
        /// </summary>
        class BranchTarget
        {
            internal readonly RepositoryInfo RepInfo;
            internal readonly BranchInfo BranchInfo;

            internal BranchTarget(
                RepositoryInfo repInfo,
                BranchInfo branchInfo)
            {
                RepInfo = repInfo;
                BranchInfo = branchInfo;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("App");
    }
}
