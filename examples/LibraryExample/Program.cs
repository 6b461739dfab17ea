/*
 * Runs one library dialog from the command line and prints what it returned. Main checks that the
 * first argument is a key of DIALOGS, prepares the user config folder, and starts Avalonia with a
 * lifetime that ends only on an explicit shutdown. App builds a small owner window. When the
 * window opens, App posts the chosen DIALOGS delegate with the remaining arguments, then shuts the
 * lifetime down once the delegate's task completes. Each delegate receives the owner window and
 * either the joined extra arguments or null, and writes one result line to the console.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;

using Codice.Client.Common;
using Codice.Client.Common.Connection.AskCredentialsToUser;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;
using PlasticGui.NewVersion;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;
using PlasticAvalonia.NewVersion;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace LibraryExample
{
    /// <summary>
    /// Opens the library dialog named on the command line over a small main window, prints what the
    /// dialog returned and ends.
    /// </summary>
    class Program
    {
        public static int Main(string[] args)
        {
            // A missing or unknown dialog name prints the valid keys and exits with 1, before any
            // configuration or UI is touched.
            if (args.Length == 0 || !DIALOGS.ContainsKey(args[0]))
            {
                Console.WriteLine("usage: LibraryExample <dialog> [argument]; dialogs: "
                    + string.Join(", ", DIALOGS.Keys));
                return 1;
            }

            // Both setup calls run only after the argument check passes, and before the UI starts.
            UserConfigFolder.Initialize("branomex");
            ClientConfig.UseCloudDriveWorkingDir();

            // StartWithClassicDesktopLifetime blocks until App calls Shutdown. Main then returns 0
            // whatever the dialog returned, because results go to the console and not to the exit
            // code.
            AppBuilder.Configure(() => new App(args))
                .UsePlatformDetect()
                .StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);
            return 0;
        }

        /// <summary>
        /// The kind picks which question is shown: "yesno", "yesnocancel" or "custom". Any other
        /// value, null included, falls to the default branch, which shows an informational message
        /// and prints "OK".
        /// </summary>
        static async Task ShowMessageBox(Window owner, string kind)
        {
            GuiMessage.IGuiMessage messages = new PlasticGuiMessage(owner);

            switch (kind)
            {
                case "yesno":
                    // The question calls return their answer directly, so the answer is printed as
                    // soon as the call returns.
                    Console.WriteLine(messages.ShowYesNoQuestion("Example", "Keep the changes?"));
                    break;
                case "yesnocancel":
                    Console.WriteLine(messages.ShowYesNoCancelQuestion("Example", "Save the changes?"));
                    break;
                case "custom":
                    Console.WriteLine(messages.ShowQuestion(
                        "Example", "Replace the file?", "Replace", "Keep both", "Skip"));
                    break;
                default:
                    messages.ShowMessage("Example", "The work is done.", GuiMessage.GuiMessageType.Informational);
                    Console.WriteLine("OK");
                    break;
            }

            // Every branch above is synchronous. The await only lets the method match the
            // Func<Window, string, Task> shape that DIALOGS needs.
            await Task.CompletedTask;
        }

        static async Task ShowNewVersion(Window owner, string unused)
        {
            // Completed from the dialog window's Closed event, so the method's task ends only when
            // the user closes that window.
            TaskCompletionSource closed = new TaskCompletionSource();

            NewVersionDialog.ShowAsync(null, null, new NewVersionUpdater(new PlasticWebRestApi()), owner);
            // The show call is not awaited, so this relies on the dialog already being the owner's
            // first owned window at this point.
            owner.OwnedWindows[0].Closed += (s, e) => closed.SetResult();

            await closed.Task;
            Console.WriteLine("closed");
        }

        static async Task ShowEncryptionConfiguration(Window owner, string server)
        {
            // With no argument the prompt targets "localhost:8087". A null result, shown as
            // "cancelled", is printed in place of the password.
            string password = new MissingEncryptionPasswordPromptHandler(() => owner)
                .GetEncryptionEncryptedPassword(server ?? "localhost:8087");

            Console.WriteLine(password ?? "cancelled");
            await Task.CompletedTask;
        }

        static async Task ShowCreateAccount(Window owner, string unused)
        {
            CreateAccountDialog.CreateAccountResult result = await CreateAccountDialog.CreateAccountAsync(
                string.Empty, new PlasticWebRestApi(), owner);

            // A null result means the dialog was dismissed. Otherwise the account type and user
            // name are printed.
            Console.WriteLine(result == null ? "cancelled" : result.Type + " " + result.UserName);
        }

        /// <summary>
        /// The argument is "SERVER [WORKING MODE]", e.g. "localhost:8087 UPWorkingMode".
        /// </summary>
        static Task AskForCredentials(Window owner, string argument)
        {
            // Words are split on single spaces. For "localhost:8087 UPWorkingMode", words[0] is
            // the server and words[1] is parsed as the mode. Any further words are ignored, and an
            // unknown mode name makes Enum.Parse throw.
            string[] words = (argument ?? "localhost:8087").Split(' ');
            SEIDWorkingMode mode = words.Length > 1 ?
                Enum.Parse<SEIDWorkingMode>(words[1]) : SEIDWorkingMode.SEIDWorkingModeDefaultOnPremMode;

            DialogData data = new CredentialsUIImpl(() => owner).AskUserForCredentials(words[0], mode);

            // On failure the working mode that DialogData reports is printed in place of the user.
            Console.WriteLine(data.Result ?
                "signed in " + data.Credentials.User.Data + " " + data.Credentials.Mode : "failed " + data.Mode);
            return Task.CompletedTask;
        }

        static async Task DiscoverServers(Window owner, string unused)
        {
            // The awaited result is null when the dialog is closed without choosing a server.
            DiscoveredServer server = await DiscoverServersDialog.DiscoverServersAsync(owner);

            Console.WriteLine(server == null ? "cancelled" : server.Address + ":" + server.Port + " " + server.Version);
        }

        /// <summary>
        /// The argument is "REPOSITORY [VIEW TYPE]", e.g. "docs@acme@cloud BranchesView"; the view
        /// type (ChangesetsView by default) chooses the filter bar's buttons.
        /// </summary>
        static async Task ShowQueryView(Window owner, string argument)
        {
            // A null argument becomes an empty string, so words always has at least one element
            // for words[0].
            string[] words = (argument ?? string.Empty).Split(' ');
            QueryViewWindow window = new QueryViewWindow(
                new SpecGenerator().GenRepositorySpec(false, words[0], null),
                words.Length > 1 ? Enum.Parse<FilterableViewType>(words[1]) : FilterableViewType.ChangesetsView);

            // The window is modal. Query and ShownChangesets are read after it closes, so they
            // hold the values from its last state.
            await window.ShowDialog(owner);

            // Prints the query followed by the IDs of the changesets the filters left, for example
            // "find changeset: 3 7 12".
            Console.WriteLine(window.Query + ": " + string.Join(" ", window.ShownChangesets.ConvertAll(c => c.ChangesetId)));
        }

        /// <summary>
        /// Maps each command-line dialog name to a handler taking the owner window and the optional
        /// argument. The usage message lists these keys.
        /// </summary>
        static readonly Dictionary<string, Func<Window, string, Task>> DIALOGS =
            new Dictionary<string, Func<Window, string, Task>>
            {
                { "messagebox", ShowMessageBox },
                { "about", async (owner, arg) =>
                    {
                        // Awaiting ShowAsync waits for the About window to close before "closed"
                        // is printed.
                        await AboutWindow.ShowAsync("About Library Example", owner);
                        Console.WriteLine("closed");
                    } },
                { "newversion", ShowNewVersion },
                { "encryption", ShowEncryptionConfiguration },
                { "branch", async (owner, repSpec) => Console.WriteLine(await BranchesExplorerDialog.AskForBranchAsync(
                    owner, "find branch on repository '" + repSpec + "'", null) is BranchInfo b ? b.Name + " " + b.Id : "cancelled") },
                { "user", (owner, server) => { UserGroupData user = SelectUserGroupDialog.SelectUser(server, owner);
                    // The selection is synchronous. A chosen user is printed as the name the
                    // library resolves for it on the given server.
                    Console.WriteLine(user.Result ? Plastic.API.GetUserName(server, user.User) : "cancelled"); return Task.CompletedTask; } },
                { "account", ShowCreateAccount },
                { "credentials", AskForCredentials },
                { "discover", DiscoverServers },
                { "filters", ShowQueryView },
            };

        /// <summary>
        /// Holds the command-line arguments so the opened window can pick and feed the dialog. Main
        /// has already checked that mArgs[0] is a DIALOGS key.
        /// </summary>
        class App : Application
        {
            internal App(string[] args)
            {
                mArgs = args;
            }

            public override void Initialize()
            {
                Styles.Add(new FluentTheme());
            // The text editor of the library's dialogs (new version) needs its own styles.
            Styles.Add(new StyleInclude(new Uri("avares://LibraryExample/"))
            {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
            }

            public override void OnFrameworkInitializationCompleted()
            {
                IClassicDesktopStyleApplicationLifetime desktop =
                    (IClassicDesktopStyleApplicationLifetime)ApplicationLifetime;

                // The owner window that parents every dialog. Its text echoes the dialog name from
                // mArgs[0].
                Window owner = new Window
                {
                    Title = "Library example",
                    Width = 480,
                    Height = 320,
                    Content = new TextBlock { Text = "Library example: " + mArgs[0], Margin = new Thickness(20) }
                };
                // Library code that reports through GuiMessage shows its messages over this owner
                // window.
                GuiMessage.Initialize(new PlasticGuiMessage(owner), "Library example");

                // Posted, so the dialog runs once the lifetime has shown the window.
                owner.Opened += (s, e) => Dispatcher.UIThread.Post(async () =>
                {
                    // Arguments after the first are joined back with spaces. For example, "filters
                    // docs@acme@cloud BranchesView" passes "docs@acme@cloud BranchesView", and a
                    // lone dialog name passes null so the handler applies its own default.
                    await DIALOGS[mArgs[0]](owner, mArgs.Length > 1 ? string.Join(" ", mArgs, 1, mArgs.Length - 1) : null);
                    // Needed because the lifetime uses explicit shutdown: closing the dialog or
                    // the window alone would leave the process running.
                    desktop.Shutdown();
                });

                // Setting MainWindow makes the lifetime show the window, which raises the Opened
                // handler registered above.
                desktop.MainWindow = owner;

                base.OnFrameworkInitializationCompleted();
            }

            readonly string[] mArgs;
        }
    }
}
