using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using static CloudDrive.Tests.Ui;

using AppUiFramework.Controls;
using Codice.Client.Common;
using Codice.Client.Common.Connection.AskCredentialsToUser;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;
using PlasticAvalonia.Ui;
using StandInServer;

namespace CloudDrive.Tests
{
    public class AccountDialogsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test.
        /// </summary>
        public AccountDialogsTests()
        {
            string store = StartupTests.NewFolder();
            Environment.SetEnvironmentVariable(StandInStore.DIR_ENV_VARIABLE, store);
            // The folder makes "acme@cloud" an available cloud server. "nope" gets no folder, so
            // it is listed in organizations.txt but is not available.
            Directory.CreateDirectory(Path.Combine(store, "organizations", "acme"));
            File.WriteAllText(Path.Combine(store, "users.txt"), "ann@acme.com\t1\ncat@acme.com\t2\nbob\t3\n");
            // The second user belongs to both "nope" and "acme". Only acme has a folder, so
            // acme@cloud is the server the cloud sign-in test expects to be saved.
            File.WriteAllText(Path.Combine(store, "organizations.txt"), "nope\teu\tcat@acme.com\nacme\teu\tann@acme.com,cat@acme.com\n");
            // Two on-premises servers. The first uses user and password, which the on-premises
            // test relies on. The second uses SSO with GitHub and is the row that the discovery
            // test picks at index 1.
            File.WriteAllText(Path.Combine(store, "servers.txt"),
                "localhost:8087\tUPWorkingMode\t11.0.16\nbuild.local:8088\tSSOWorkingMode\t11.0.17\tGitHub\n");

            UserConfigFolder.Initialize(StartupTests.NewFolder());
            ClientConfig.UseCloudDriveWorkingDir();
            // client.conf starts with this one line. The first test expects it to stay first, with
            // the user and the server lines written after it.
            File.WriteAllText(UserConfigFolder.GetConfigFile("client.conf"), "clouddrivewkconfigdir=.wk\n");
        }

        [AvaloniaFact]
        public void CloudSignInWithEmailReturnsTheCloudAccountAndSavesIt()
        {
            Task<CreateAccountDialog.CreateAccountResult> result = OpenAccountDialog(out Window dialog);

            // Log events are captured in memory so that the test can find the "Opening '...'"
            // message written when the Terms of Service link is clicked.
            log4net.Appender.MemoryAppender log = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(
                log4net.LogManager.GetRepository(typeof(Codice.LogWrapper.LogManager).Assembly), log);
            // The statement label is found by the start of its text, and Single throws if no
            // label, or more than one, starts that way.
            MultiLinkLabel statement = dialog.GetLogicalDescendants().OfType<MultiLinkLabel>()
                .Single(l => l.TextBlocks.Any(t => t.Text.StartsWith("We use your email")));
            Click(statement.Buttons.Single(b => (string)b.Content == "Terms of Service"));
            Assert.Contains("Opening '" + UnityUrl.DevOps.GetTermsOfService() + "'",
                log.GetEvents().Select(e => e.RenderedMessage));

            Box(dialog, "Email address").Text = "cat@acme.com";
            Box(dialog, "Password").Text = "pw";
            Click(FindButton(dialog, "Sign in"));
            // The fields can't be edited while the organizations are looked up.
            Assert.False(Box(dialog, "Email address").IsEnabled);
            Assert.False(Box(dialog, "Password").IsEnabled);
            // The organization lookup finishes asynchronously, so jobs are run until the dialog's
            // task has a result.
            RunJobsUntil(() => result.IsCompleted);

            Assert.Equal(UserAccount.Type.Cloud, result.Result.Type);
            Assert.Equal("cat@acme.com", result.Result.UserName);
            // Exact line order: the existing line, then user, then server. Dropping the first line
            // or reordering fails the test.
            Assert.Equal(new[] { "clouddrivewkconfigdir=.wk", "user=cat@acme.com", "server=acme@cloud" },
                File.ReadAllLines(UserConfigFolder.GetConfigFile("client.conf")));
        }

        [AvaloniaFact]
        public void UnknownEmailShowsTheNoAccountNoticeAndEscapeCancelsToNull()
        {
            Task<CreateAccountDialog.CreateAccountResult> result = OpenAccountDialog(out Window dialog);

            // This email is not in users.txt, so no organization is found and the dialog shows its
            // notice instead of closing.
            Box(dialog, "Email address").Text = "zed@acme.com";
            Box(dialog, "Password").Text = "pw";
            Click(FindButton(dialog, "Sign in"));
            RunJobsUntil(() => dialog.GetLogicalDescendants().OfType<TextBlock>().Any(
                t => t.Text != null && t.Text.StartsWith("No account found") && t.IsEffectivelyVisible));

            // Escape closes the dialog without an account, so the task completes with null rather
            // than a result.
            dialog.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Escape });
            RunJobsUntil(() => result.IsCompleted);
            Assert.Null(result.Result);
        }

        [AvaloniaFact]
        public void BrowserSignInSignsInAsTheStoresFirstUser()
        {
            Task<CreateAccountDialog.CreateAccountResult> result = OpenAccountDialog(out Window dialog);

            // This button's content is a StackPanel rather than a string, so it is matched on the
            // TextBlock inside it.
            Click(dialog.GetLogicalDescendants().OfType<Button>().Single(b => b.Content is StackPanel panel &&
                panel.Children.OfType<TextBlock>().Any(t => t.Text == "Sign in with Unity ID")));
            RunJobsUntil(() => result.IsCompleted);

            Assert.Equal(UserAccount.Type.Cloud, result.Result.Type);
            // Browser sign-in uses the first line of users.txt, which is why the first user is
            // expected here rather than the one typed in the other tests.
            Assert.Equal("ann@acme.com", result.Result.UserName);
        }

        [AvaloniaFact]
        public void OnPremisesSignInConnectsAndReturnsTheServersCredentials()
        {
            Task<CreateAccountDialog.CreateAccountResult> result = OpenAccountDialog(out Window dialog);

            Click(FindButton(dialog, "Connect to an on-premises server"));
            // This address is listed in servers.txt with UPWorkingMode, so the dialog asks for a
            // user name and a password.
            Box(dialog, "Server (host:port)").Text = "localhost:8087";
            Click(FindButton(dialog, "Connect"));
            // The User name box is only waited for after Connect, and it is filled once it is
            // visible.
            RunJobsUntil(() => Box(dialog, "User name").IsEffectivelyVisible);

            Box(dialog, "User name").Text = "bob";
            Box(dialog, "Password").Text = "pw";
            Click(FindButton(dialog, "Sign in"));
            RunJobsUntil(() => result.IsCompleted);

            Assert.Equal(UserAccount.Type.OnPremises, result.Result.Type);
            Assert.Equal("bob", result.Result.UserName);
            // The mode comes from the second field of this server's line in servers.txt.
            Assert.Equal(SEIDWorkingMode.UPWorkingMode, result.Result.Credentials.Mode);
            Assert.Contains("server=localhost:8087", File.ReadAllLines(UserConfigFolder.GetConfigFile("client.conf")));
        }

        [AvaloniaFact]
        public void CredentialsUiGivesSuccessOnSignInAndFailureOnCancel()
        {
            Window parent = ShowParent();
            CredentialsUIImpl gui = new CredentialsUIImpl(() => parent);

            // The callback is registered before the call because AskUserForCredentials returns
            // only once its dialog has been closed. It fires when the parent owns exactly one
            // window.
            When(() => parent.OwnedWindows.Count == 1, () =>
            {
                Box(parent.OwnedWindows[0], "User name").Text = "bob";
                Box(parent.OwnedWindows[0], "Password").Text = "pw";
                Click(FindButton(parent.OwnedWindows[0], "Sign in"));
            });
            DialogData signedIn = gui.AskUserForCredentials("localhost:8087", SEIDWorkingMode.UPWorkingMode);

            Assert.True(signedIn.Result);
            Assert.Equal("bob", signedIn.Credentials.User.Data);

            When(() => parent.OwnedWindows.Count == 1, () => parent.OwnedWindows[0].RaiseEvent(
                new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Escape }));
            DialogData cancelled = gui.AskUserForCredentials("localhost:8087", SEIDWorkingMode.UPWorkingMode);

            Assert.False(cancelled.Result);
            // On cancel the result is false, but the working mode that was asked for is still
            // carried in the returned data.
            Assert.Equal(SEIDWorkingMode.UPWorkingMode, cancelled.Mode);
        }

        [AvaloniaFact]
        public void DiscoverServersListsTheStoresServersAndReturnsTheChosenOne()
        {
            Window parent = ShowParent();

            Task<DiscoveredServer> chosen = DiscoverServersDialog.DiscoverServersAsync(parent);
            Window dialog = parent.OwnedWindows.Single();
            TreeDataGrid table = dialog.GetLogicalDescendants().OfType<TreeDataGrid>().Single();
            // The dialog polls discovery on a dispatcher timer, which needs the dispatcher's loop.
            using (CancellationTokenSource found = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                // The main loop stops as soon as both servers are listed. Otherwise the ten-second
                // token ends it, and the count assertion below then fails.
                When(() => table.Rows.Count == 2, found.Cancel);
                Dispatcher.UIThread.MainLoop(found.Token);
            }
            Assert.Equal(2, table.Rows.Count);

            // Row index 1 is the second line of servers.txt, which is build.local:8088.
            table.RowSelection.Select(new IndexPath(1));
            Click(FindButton(dialog, "OK"));
            RunJobsUntil(() => chosen.IsCompleted);

            Assert.Equal("build.local", chosen.Result.Address);
            Assert.Equal(8088, chosen.Result.Port);
        }

        /// <summary>
        /// The dialog is the only window owned by the parent, and Single throws otherwise. The
        /// returned task completes when the dialog closes.
        /// </summary>
        static Task<CreateAccountDialog.CreateAccountResult> OpenAccountDialog(out Window dialog)
        {
            Window parent = ShowParent();
            Task<CreateAccountDialog.CreateAccountResult> result =
                CreateAccountDialog.CreateAccountAsync(string.Empty, new PlasticWebRestApi(), parent);
            dialog = parent.OwnedWindows.Single();
            return result;
        }

        static TextBox Box(Window dialog, string watermark)
        {
            // Fields are identified by watermark. Single throws when no visible-tree TextBox, or
            // more than one, has that watermark.
            return dialog.GetLogicalDescendants().OfType<TextBox>().Single(t => t.Watermark == watermark);
        }
    }
}
