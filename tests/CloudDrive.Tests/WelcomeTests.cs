/*
 * Drives the welcome wizard on Avalonia's headless platform. Each test writes tab-separated store
 * records for users, organizations and the docs repository and its branches, then starts App with
 * a real ClassicDesktopStyleApplicationLifetime and no drive config. StartWizard catches the
 * WelcomeWindow as it opens, and the tests walk its steps by clicking visible buttons found by
 * their text, waiting with RunJobsUntil for the next step. mIsShutDown, set from the lifetime's
 * Exit event, tells whether the program ended. Results are checked in the store files and in the
 * config folder's files.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using static CloudDrive.Tests.Ui;

using Codice.Client.Common;
using Codice.CM.WorkspaceServer;
using Codice.Utils;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using StandInServer;

using CloudDrive.Startup;
using CloudDrive.Welcome;

namespace CloudDrive.Tests
{
    /// <summary>
    /// The welcome wizard as the program opens it: App starts with no drive folder set, and
    /// browser sign-in signs in as ann, the store's first user. The store's organization acme
    /// has the repository docs with the branches /main and /main/fix.
    /// </summary>
    public class WelcomeTests
    {
        public WelcomeTests()
        {
            mRoot = StartupTests.NewFolder();
            Environment.SetEnvironmentVariable(StandInStore.DIR_ENV_VARIABLE, Path.Combine(mRoot, "store"));

            // Three users; ann comes first, so browser sign-in picks her.
            WriteStoreFile("ann\t1\nbob\t2\ncarol\t3", "users.txt");
            WriteStoreFile("acme\teu\tann", "organizations.txt");
            // The repository record of docs: a number and a new GUID.
            WriteStoreFile("1\t" + Guid.NewGuid(), "organizations", "acme", "repositories", "docs", "repository.txt");
            // Two branch records for docs: /main by ann and /main/fix by bob with the comment "a
            // fix".
            WriteStoreFile("1\t/main\t" + Guid.NewGuid() + "\tann\t2024-03-01T10:00:00Z\t0\tmain\n" +
                "2\t/main/fix\t" + Guid.NewGuid() + "\tbob\t2024-03-04T10:00:00Z\t0\ta fix",
                "organizations", "acme", "repositories", "docs", "branches.txt");

            // The only way the tests see that the program ended.
            mLifetime.Exit += (sender, e) => mIsShutDown = true;

            SyncTests.UseConfigFolder(Path.Combine(mRoot, "config"));
        }

        [AvaloniaFact]
        public void SignInAsksForOneOfTwoOrganizationsOrGoesOnWithTheOneSharingAWorkspace()
        {
            // Two organizations naming ann, each with a repository, so sign-in must ask which one
            // to use.
            WriteStoreFile("acme\teu\tann\nbeta\tus\tann", "organizations.txt");
            WriteStoreFile("1\t" + Guid.NewGuid(), "organizations", "beta", "repositories", "site", "repository.txt");
            Window wizard = SignIn(StartWizard(), "Continue");

            ComboBox organizations = wizard.GetLogicalDescendants().OfType<ComboBox>().Single();
            Assert.Equal(new[] { "acme", "beta" }, organizations.Items.Cast<string>());
            // Index 1 is beta; the next step names the chosen organization.
            organizations.SelectedIndex = 1;
            Click(Visible(wizard, "Continue").Single());
            RunJobsUntil(() => Texts(wizard).Contains("Create a workspace in beta"));

            // Back twice reaches the sign-in step again.
            Click(Visible(wizard, "Go back").Single());
            Click(Visible(wizard, "Go back").Single());
            // Shares the workspace site in beta with bob and ann, so on the next sign-in the
            // program goes on with beta without asking.
            WriteStoreFile("site\tbob,ann", "organizations", "beta", "shares.txt");
            SignIn(wizard, "OK");

            Assert.Equal(new[] { "user=ann", "server=beta@cloud" },
                File.ReadAllLines(UserConfigFolder.GetConfigFile("client.conf")));
        }

        [AvaloniaFact]
        public void SignInWithNoOrganizationCreatesOneWithAFreeNameAndADatacenter()
        {
            // The only organization names bob, so ann has none and sign-in leads to the create
            // step.
            WriteStoreFile("taken\teu\tbob", "organizations.txt");
            WriteStoreFile("acmegames\tg1", "unityorganizations.txt");
            Window wizard = SignIn(StartWizard(), "Create");
            // The name is filled in from the unityorganizations record.
            RunJobsUntil(() => Editable(wizard).Text == "acmegames");

            // With an empty name and no datacenters file, Create shows both messages at once.
            Editable(wizard).Text = string.Empty;
            Click(Visible(wizard, "Create").Single());
            RunJobsUntil(() => Texts(wizard).Contains("Please enter an organization name"));
            Assert.Contains("Please select a datacenter", Texts(wizard));

            // The datacenter list loads when the step opens, so the wizard goes back and signs in
            // again to reload it.
            WriteStoreFile("eu\tEurope", "datacenters.txt");
            Click(Visible(wizard, "Go back").Single());
            SignIn(wizard, "Create");
            RunJobsUntil(() => Datacenters(wizard).ItemCount == 1);

            // An existing organization's name is refused.
            Editable(wizard).Text = "taken";
            Click(Visible(wizard, "Create").Single());
            RunJobsUntil(() => Texts(wizard).Contains("The organization name is not available"));

            Editable(wizard).Text = "newco";
            Click(Visible(wizard, "Create").Single());
            RunJobsUntil(() => Texts(wizard).Contains("Create a workspace in newco"));

            // The new organization is recorded with the chosen datacenter and ann, and gets its
            // own store folder.
            Assert.Contains(new[] { "newco", "eu", "ann" }, StandInStore.ReadRecords("organizations.txt"));
            Assert.True(Directory.Exists(StandInStore.GetPath("organizations", "newco")));
        }

        [AvaloniaFact]
        public void FailedLoadOfTheSubscriptionStepShowsTheRetryButtons()
        {
            // No organizations, so sign-in leads to the create step, whose datacenter load fails.
            WriteStoreFile(string.Empty, "organizations.txt");
            WriteStoreFile("acmegames\tg1", "unityorganizations.txt");
            // A datacenters file that can't be read fails the step's first load.
            File.CreateSymbolicLink(StandInStore.GetPath("datacenters.txt"), StandInStore.GetPath("missing.txt"));
            Window wizard = SignIn(StartWizard(), "Retry");

            // The failed step shows two Retry buttons; the last one is clicked.
            Assert.Equal(2, Visible(wizard, "Retry").Length);

            // The link is deleted before writing, so the new file does not follow it.
            File.Delete(StandInStore.GetPath("datacenters.txt"));
            WriteStoreFile("eu\tEurope", "datacenters.txt");
            Click(Visible(wizard, "Retry").Last());

            RunJobsUntil(() => Datacenters(wizard).ItemCount == 1);
        }

        [AvaloniaFact]
        public void CancelledSignInLetsTheNextSignInThrough()
        {
            // No user to sign in as, so sign-in waits and offers Cancel.
            WriteStoreFile(string.Empty, "users.txt");
            Window wizard = SignIn(StartWizard(), "Cancel");

            Click(Visible(wizard, "Cancel").Single());
            // Cancelling brings the sign-in button back.
            RunJobsUntil(() => SignInButton(wizard) != null);

            WriteStoreFile("ann\t1", "users.txt");
            // The cancelled attempt must not block this one, which reaches the workspace step.
            SignIn(wizard, "Create workspace");
        }

        [AvaloniaFact]
        public void WorkspaceConnectedToAChosenBranchRefusesAnExistingName()
        {
            Window wizard = SignIn(StartWizard(), "Create workspace");
            // The suggested name is the repository's name.
            RunJobsUntil(() => Editable(wizard).Text == "docs");

            Click(Visible(wizard, "Create workspace").Single());
            // The repository docs already exists, so the suggested name is refused.
            RunJobsUntil(() => Texts(wizard).Contains(
                "Cannot create the workspace: A workspace named 'docs' already exists."));

            Click(Visible(wizard, "Choose...").Single());
            BranchesExplorerDialog dialog = (BranchesExplorerDialog)wizard.OwnedWindows.Single();
            // The branch dialog lists both branches before filtering.
            RunJobsUntil(() => dialog.Table.Rows.Count == 2);
            dialog.GetLogicalDescendants().OfType<TextBox>().Single(t => !t.IsReadOnly).Text = "fix";
            // Filtering by "fix" leaves only /main/fix.
            RunJobsUntil(() => dialog.Table.Rows.Count == 1);
            dialog.Table.RowSelection.Select(new IndexPath(0));
            Click(dialog.OkButton);
            // Choosing /main/fix turns the suggested name into the repository name, an underscore
            // and the branch's last segment.
            RunJobsUntil(() => Editable(wizard).Text == "docs_fix");

            Click(Visible(wizard, "Create workspace").Single());
            RunJobsUntil(() => Visible(wizard, "OK").Length == 1);

            // The connection record of the new repository; the first field is skipped and the next
            // six are compared.
            string[] connection = StandInStore.ReadRecords(
                "organizations", "acme", "repositories", "docs_fix", "uvcsconnection.txt").Single();
            Assert.Equal(new[] { "docs", "/", "acme@cloud", "1", "Branch", "2" }, connection.Skip(1).Take(6));
        }

        [AvaloniaFact]
        public void WorkspaceWithoutConnectionIsSharedWithTheCollaboratorsOnce()
        {
            Window wizard = SignIn(StartWizard(), "Create workspace");
            RunJobsUntil(() => Editable(wizard).Text == "docs");

            RadioButton withoutConnection = (RadioButton)Visible(wizard, "Workspace without connection").Single();
            // Setting IsChecked raises no Click event, so the test both sets it and raises the
            // click, as a user's click would.
            withoutConnection.IsChecked = true;
            Click(withoutConnection);
            // Switching mode clears the suggested name.
            Assert.Equal(string.Empty, Editable(wizard).Text);
            Editable(wizard).Text = "notes";

            AddCollaborator(wizard, "bob");
            AddCollaborator(wizard, "carol");
            // bob is added twice but must be listed once.
            AddCollaborator(wizard, "bob");
            Assert.Single(Texts(wizard), t => t == "bob");

            Click(Visible(wizard, "Create workspace").Single());
            RunJobsUntil(() => Visible(wizard, "OK").Length == 1);

            // The share record lists ann first, then the collaborators, each once.
            Assert.Contains(new[] { "notes", "ann,bob,carol" }, StandInStore.ReadRecords("organizations", "acme", "shares.txt"));
            // A workspace without connection writes no connection record.
            Assert.False(File.Exists(StandInStore.GetPath("organizations", "acme", "repositories", "notes", "uvcsconnection.txt")));
        }

        [AvaloniaFact]
        public void ModeChosenAfterARefusedNameIsTheOnlyOneCheckedAndTheOneCreated()
        {
            Window wizard = SignIn(StartWizard(), "Create workspace");
            RunJobsUntil(() => Editable(wizard).Text == "docs");
            RadioButton withConnection = (RadioButton)Visible(wizard, "Workspace with UVCS connection").Single();
            RadioButton withoutConnection = (RadioButton)Visible(wizard, "Workspace without connection").Single();

            // Without connection the name is cleared, so Create is refused for the empty name.
            withoutConnection.IsChecked = true;
            Click(withoutConnection);
            Click(Visible(wizard, "Create workspace").Single());
            RunJobsUntil(() => Texts(wizard).Contains("The workspace name can't be empty."));
            withConnection.IsChecked = true;
            Click(withConnection);
            // Checking the other mode after the refusal unchecks the first one.
            Assert.False(withoutConnection.IsChecked);

            Editable(wizard).Text = "notes";
            Click(Visible(wizard, "Create workspace").Single());
            RunJobsUntil(() => Visible(wizard, "OK").Length == 1);

            // The connection record proves the workspace was created in the mode checked last.
            Assert.True(File.Exists(StandInStore.GetPath("organizations", "acme", "repositories", "notes", "uvcsconnection.txt")));
        }

        [AvaloniaFact]
        public void ChosenFolderStartsTheDriveOnTheNewWorkspace()
        {
            string configFile = UserConfigFolder.GetConfigFile(Constants.CLOUD_DRIVE_CONFIG_FILE);
            // Update periods of 100 ms, so the drive's first passes come quickly once it starts.
            File.WriteAllLines(configFile, new[]
            {
                "updateorganizationsperiod=00:00:00.1",
                "updateworkspacelistperiod=00:00:00.1",
                "updateworkspacecontentperiod=00:00:00.1"
            });
            Window wizard = SignIn(StartWizard(), "Create workspace");
            RunJobsUntil(() => Editable(wizard).Text == "docs");
            Editable(wizard).Text = "notes";
            Click(Visible(wizard, "Create workspace").Single());
            RunJobsUntil(() => Visible(wizard, "OK").Length == 1);

            TextBox path = Editable(wizard);
            // The folder step suggests a folder under the user's home folder.
            Assert.Equal(Path.Combine(Platform.GetHomePath(), "unity-drive"), path.Text);
            path.Text = "rel/drive";
            Click(Visible(wizard, "OK").Single());
            // A relative path is refused before anything is saved.
            Assert.Contains("'rel/drive' is not a valid full path.", Texts(wizard));

            string drive = Path.Combine(mRoot, "drive");
            path.Text = drive;
            Click(Visible(wizard, "OK").Single());

            // A valid full path is saved in the drive config, and client.conf keeps ann on acme.
            Assert.Contains("clouddrivepath=" + drive, File.ReadAllLines(configFile));
            Assert.Equal(new[] { "user=ann", "server=acme@cloud" },
                File.ReadAllLines(UserConfigFolder.GetConfigFile("client.conf")));

            string workspace = Path.Combine(drive, "acme", "notes");
            // The drive starts on the new workspace and creates its folder under drive/acme/notes.
            RunJobsUntil(() => Directory.Exists(workspace));
            File.WriteAllText(Path.Combine(workspace, "hello.txt"), "hello");
            StandInRepositories.Repository repository = StandInRepositories.FindByName("acme", "notes");
            // A file written in the folder reaching the main branch's head shows the sync loop is
            // running.
            RunJobsUntil(() => StandInRepositories.ReadTree(
                repository, StandInRepositories.GetMainBranch(repository).Changeset).ContainsKey("/hello.txt"));

            // Quits through the tray icon App added when the drive started.
            NativeMenuItem quit = TrayIcon.GetIcons(mApp)[0].Menu.Items.OfType<NativeMenuItem>()
                .Single(i => i.Header == "Quit BranoMex");
            ((INativeMenuItemExporterEventsImplBridge)quit).RaiseClicked();
            RunJobsUntil(() => mIsShutDown);
        }

        [AvaloniaFact]
        public void ClosingTheWizardBeforeTheEndClosesTheProgram()
        {
            Window wizard = SignIn(StartWizard(), "Create workspace");

            // Closed before the last step: the program shuts down and writes no drive config.
            wizard.Close();

            Assert.True(mIsShutDown);
            Assert.False(File.Exists(UserConfigFolder.GetConfigFile(Constants.CLOUD_DRIVE_CONFIG_FILE)));
        }

        /// <summary>
        /// Starts the program's App and returns the welcome window it opens.
        /// </summary>
        Window StartWizard()
        {
            Window result = null;
            // The class handler catches the wizard as it opens; disposing it removes the handler,
            // so Start must open the window within this block or the result stays null.
            using (Window.WindowOpenedEvent.AddClassHandler(
                typeof(WelcomeWindow), (sender, e) => result = (Window)sender))
            {
                mApp.Start(mLifetime);
            }

            return result;
        }

        /// <summary>
        /// Clicks the sign-in button and waits for the next step, which shows a button with the text.
        /// </summary>
        static Window SignIn(Window wizard, string nextButton)
        {
            Click(SignInButton(wizard));
            // Sign-in is done when a visible button with the next step's text appears.
            RunJobsUntil(() => Visible(wizard, nextButton).Length > 0);
            return wizard;
        }

        static void AddCollaborator(Window wizard, string user)
        {
            // Armed before the click, because Add shows a dialog and waits for it; the check fills
            // the last editable text box and presses OK.
            When(() => wizard.OwnedWindows.Count == 1, () =>
            {
                Window dialog = wizard.OwnedWindows[0];
                dialog.GetLogicalDescendants().OfType<TextBox>().Last(t => !t.IsReadOnly).Text = user;
                Click(FindButton(dialog, "OK"));
            });
            Click(Visible(wizard, "Add").Single());
        }

        static Button SignInButton(Window wizard)
        {
            // The sign-in button's content is a panel holding its text; null when the step does
            // not show it.
            return wizard.GetLogicalDescendants().OfType<Button>().SingleOrDefault(b => b.Content is StackPanel panel &&
                panel.Children.OfType<TextBlock>().Any(t => t.Text == "Sign in with Unity ID"));
        }

        static Button[] Visible(Window wizard, string text)
        {
            // Buttons hidden themselves or through a parent are left out.
            return wizard.GetLogicalDescendants().OfType<Button>()
                .Where(b => b.IsEffectivelyVisible && (b.Content as string) == text).ToArray();
        }

        /// <summary>
        /// The step's last text box to type in: the organization, workspace or folder name (the
        /// workspace step's branch box comes before its name box).
        /// </summary>
        static TextBox Editable(Window wizard)
        {
            return wizard.GetLogicalDescendants().OfType<TextBox>().Last(t => !t.IsReadOnly);
        }

        static ComboBox Datacenters(Window wizard)
        {
            // The last combo box of the wizard, which on the create step lists the datacenters.
            return wizard.GetLogicalDescendants().OfType<ComboBox>().Last();
        }

        static void WriteStoreFile(string text, params string[] path)
        {
            string file = StandInStore.GetPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A trailing newline ends the last record.
            File.WriteAllText(file, text + Environment.NewLine);
        }

        readonly string mRoot;
        /// <summary>
        /// A new App and lifetime for each test.
        /// </summary>
        readonly App mApp = new App();
        readonly ClassicDesktopStyleApplicationLifetime mLifetime = new ClassicDesktopStyleApplicationLifetime();
        bool mIsShutDown;
    }
}
