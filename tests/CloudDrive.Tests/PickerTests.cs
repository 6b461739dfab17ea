/*
 * Exercises the branch and user pickers and the sort order of name columns against a store that
 * the constructor writes for each test into a new temporary folder: three users with ids, and the
 * repository docs of organization acme with three branches. The branch picker returns a task, so
 * the tests wait on the dialog's rows and then on that task. The user picker blocks, so its
 * actions are queued through WhenDialogReady before the call and run once the list has loaded.
 * Dialogs are read and driven through their logical tree: the single grid, and the text boxes that
 * are not read-only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using static CloudDrive.Tests.Ui;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using StandInServer;

namespace CloudDrive.Tests
{
    public class PickerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own store; the
        /// process-wide variable points at the newest one.
        /// </summary>
        public PickerTests()
        {
            string store = StartupTests.NewFolder();
            Environment.SetEnvironmentVariable(StandInStore.DIR_ENV_VARIABLE, store);

            // Each line is a name and its id, tab-separated; these ids come back in the users'
            // SEIDs.
            File.WriteAllText(Path.Combine(store, "users.txt"), "alice\t7\nbob\t8\ncarol\t9\n");
            string repository = Path.Combine(store, "organizations", "acme", "repositories", "docs");
            Directory.CreateDirectory(repository);
            File.WriteAllText(Path.Combine(repository, "repository.txt"), "1\t" + Guid.NewGuid() + "\n");
            // Tab-separated fields start with the id, name, GUID, owner and creation time and end
            // with the comment; id 5 is the one the first test expects back.
            File.WriteAllLines(Path.Combine(repository, "branches.txt"), new[]
            {
                "1\t/main\t" + Guid.NewGuid() + "\tcarol\t2024-01-02T10:00:00Z\t0\tmain branch",
                "2\t/main/feature\t" + Guid.NewGuid() + "\talice\t2024-02-03T10:00:00Z\t0\tthe feature",
                "5\t/main/fix\t" + Guid.NewGuid() + "\tbob\t2024-03-04T10:00:00Z\t0\ta fix"
            });
        }

        [AvaloniaFact]
        public void BranchDialogFiltersAndReturnsTheChosenBranch()
        {
            Window parent = ShowParent();

            // The quoted repository spec in the text picks the repository to list; the next test
            // passes an unknown one.
            Task<BranchInfo> chosen = BranchesExplorerDialog.AskForBranchAsync(
                parent, "find branch on repository 'docs@acme@cloud'", null);
            BranchesExplorerDialog dialog = (BranchesExplorerDialog)parent.OwnedWindows.Single();

            RunJobsUntil(() => dialog.Table.Rows.Count == 3);
            // With no row selected, OK is disabled.
            Assert.False(dialog.OkButton.IsEnabled);

            // Of the three branches only /main/fix contains fix, in name and comment; typing FIX
            // still keeps it, so case does not matter.
            EditableTextBoxes(dialog).Single().Text = "FIX";
            RunJobsUntil(() => dialog.Table.Rows.Count == 1);

            // Row 0 of the filtered table is /main/fix, not the first branch of the file.
            dialog.Table.RowSelection.Select(new IndexPath(0));
            Click(dialog.OkButton);
            RunJobsUntil(() => chosen.IsCompleted);

            Assert.Equal("/main/fix", chosen.Result.Name);
            Assert.Equal(5, chosen.Result.Id);
        }

        [AvaloniaFact]
        public void BranchDialogShowsAnUnknownRepositoryAndCancelsToNull()
        {
            Window parent = ShowParent();

            Task<BranchInfo> chosen = BranchesExplorerDialog.AskForBranchAsync(
                parent, "find branch on repository 'nope@acme@cloud'", null);
            BranchesExplorerDialog dialog = (BranchesExplorerDialog)parent.OwnedWindows.Single();

            // The error is shown in the dialog rather than thrown, and no rows load.
            RunJobsUntil(() => Texts(dialog).Contains("The repository 'nope@acme@cloud' does not exist."));
            Assert.Empty(dialog.Table.Rows);

            Click(dialog.CancelButton);
            RunJobsUntil(() => chosen.IsCompleted);
            // Cancelling completes the task with null.
            Assert.Null(chosen.Result);
        }

        [AvaloniaFact]
        public void UserDialogReturnsTheChosenUser()
        {
            Window parent = ShowParent();

            WhenDialogReady(parent, dialog =>
            {
                // Row 2 is carol, the third user; selecting it writes her name into the last
                // editable box.
                Table(dialog).RowSelection.Select(new IndexPath(2));
                Assert.Equal("carol", EditableTextBoxes(dialog).Last().Text);
                Click(FindButton(dialog, "OK"));
            });
            UserGroupData user = SelectUserGroupDialog.SelectUser("acme@cloud", parent);

            Assert.True(user.Result);
            // The chosen user comes back as an SEID built from carol's id 9 in users.txt.
            Assert.Equal(new SEID("9", false), user.User);
            Assert.Equal("carol", Plastic.API.GetUserName("acme@cloud", user.User));
        }

        [AvaloniaFact]
        public void UserDialogRefusesAnUnknownNameAndStaysOpen()
        {
            Window parent = ShowParent();

            WhenDialogReady(parent, dialog =>
            {
                EditableTextBoxes(dialog).Last().Text = "zed";
                Click(FindButton(dialog, "OK"));

                // OK on an unknown name keeps the dialog open, so the message naming zed is
                // awaited before checking it.
                When(() => Texts(dialog).Any(t => t != null && t.Contains("'zed'")), () =>
                {
                    Assert.True(dialog.IsVisible);
                    Click(FindButton(dialog, "Cancel"));
                });
            });
            UserGroupData user = SelectUserGroupDialog.SelectUser("acme@cloud", parent);

            // Cancelling leaves Result false and no user.
            Assert.False(user.Result);
            Assert.Null(user.User);
        }

        [Fact]
        public void NameColumnsSortByTheShownNames()
        {
            SecurityMembersTableDefinition.BuildColumns();
            // Raw character codes would put Carol first ('C' is 67, 'b' is 98), so bob sorting
            // before Carol shows the names are compared without regard to case.
            Assert.True(SecurityMembersTableDefinition.BuildColumnComparers()
                [PlasticLocalization.GetString(PlasticLocalization.Name.Name)]
                .Compare(new SecurityMember("bob", false), new SecurityMember("Carol", true)) < 0);

            // The owner ids map to names through the users.txt written by the constructor, which
            // this plain Fact still needs.
            IComparer<BranchTreeNode> createdBy = BranchesViewTreeDefinition.BuildColumnComparers()
                [PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnCreatedBy)];

            // Owner 9 is carol and 7 is alice: the owners sort by name, not by id.
            Assert.True(createdBy.Compare(OwnedBranch("9"), OwnedBranch("7")) > 0);
        }

        static BranchTreeNode OwnedBranch(string owner)
        {
            return new BranchTreeNode(
                new BranchInfo { Name = "/main", Owner = new SEID(owner, false) },
                new RepositorySpec { Name = "docs", Server = "acme@cloud" }, "main");
        }

        /// <summary>
        /// Runs the action on the user dialog that the next synchronous call shows, once its
        /// list has loaded.
        /// </summary>
        static void WhenDialogReady(Window parent, Action<Window> action)
        {
            // Three rows means every user from users.txt has loaded; checking for one owned window
            // first keeps the index from failing before the dialog opens.
            When(() => parent.OwnedWindows.Count == 1 && Table(parent.OwnedWindows[0]).Rows.Count == 3,
                () => action(parent.OwnedWindows[0]));
        }

        static TreeDataGrid Table(Window dialog)
        {
            // Single assumes the dialog holds exactly one grid.
            return dialog.GetLogicalDescendants().OfType<TreeDataGrid>().Single();
        }

        static TextBox[] EditableTextBoxes(Window dialog)
        {
            // Read-only boxes are left out, so the first or last of these is a field the user
            // types in.
            return dialog.GetLogicalDescendants().OfType<TextBox>().Where(t => !t.IsReadOnly).ToArray();
        }
    }
}
