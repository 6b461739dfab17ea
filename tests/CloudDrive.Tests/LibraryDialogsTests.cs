/*
 * Drives the library's dialogs in a headless Avalonia session, all owned by a shown parent window:
 * message boxes, the about box, the new-version dialog and the encryption password prompt, plus
 * the shortcut gestures. Synchronous dialog calls block until their dialog closes, so the click
 * that closes the dialog is posted to the UI dispatcher first and runs while the call waits.
 * Asynchronous calls return at once with the dialog already owned by the parent, and jobs are
 * pumped until their task completes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using static CloudDrive.Tests.Ui;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.Utils;
using PlasticGui;
using PlasticGui.NewVersion;
using PlasticAvalonia;
using PlasticAvalonia.NewVersion;
using PlasticAvalonia.Ui;

namespace CloudDrive.Tests
{
    public class LibraryDialogsTests
    {
        [AvaloniaFact]
        public void MessageBoxOfEachKindReturnsTheButtonPressed()
        {
            Window parent = ShowParent();
            GuiMessage.IGuiMessage messages = new PlasticGuiMessage(parent);

            // ClickLater must come before each blocking call, because the posted click can only
            // run while that call waits for its box.
            ClickLater(parent, "OK");
            messages.ShowMessage("t", "Done.", GuiMessage.GuiMessageType.Informational);

            ClickLater(parent, "No");
            Assert.False(messages.ShowYesNoQuestion("t", "Keep?"));

            ClickLater(parent, "Yes");
            // In a yes/no/cancel box Yes answers Positive and No answers Neutral.
            Assert.Equal(GuiMessage.GuiMessageResponseButton.Positive, messages.ShowYesNoCancelQuestion("t", "Save?"));

            ClickLater(parent, "No");
            Assert.Equal(GuiMessage.GuiMessageResponseButton.Neutral, messages.ShowYesNoCancelQuestion("t", "Save?"));

            // With three custom labels the middle one, Keep both, answers Neutral like No above.
            ClickLater(parent, "Keep both");
            Assert.Equal(GuiMessage.GuiMessageResponseButton.Neutral,
                messages.ShowQuestion("t", "Replace?", "Replace", "Keep both", "Skip"));

            // Each click closed its box, so no box is left owned by the parent.
            Assert.Empty(parent.OwnedWindows);
        }

        [AvaloniaFact]
        public void AboutDialogOpensAndClosesByItsButton()
        {
            Window parent = ShowParent();

            // ShowAsync returns before the dialog closes, so the dialog is already the parent's
            // single owned window.
            Task shown = AboutWindow.ShowAsync("About Drive", parent);
            AboutWindow dialog = (AboutWindow)parent.OwnedWindows.Single();

            Assert.Contains(Texts(dialog), t => t == "About Drive");
            Click(dialog.CloseButton);
            RunJobsUntil(() => shown.IsCompleted);

            Assert.Empty(parent.OwnedWindows);
        }

        [AvaloniaFact]
        public void NewVersionDialogShowsTheStoreVersionOrUpToDate()
        {
            string store = StartupTests.NewFolder();
            Environment.SetEnvironmentVariable(StandInServer.StandInStore.DIR_ENV_VARIABLE, store);
            // The file gives the version the updater finds, an empty download link and a text.
            File.WriteAllText(Path.Combine(store, "newversion.txt"), "version=999.1\nlink=\ntext=Faster **sync**.\n");
            Window parent = ShowParent();
            NewVersionUpdater updater = new NewVersionUpdater(new PlasticWebRestApi());

            NewVersionDialog dialog = ShowNewVersion(parent, updater);
            // The version is fetched in the background, so jobs run until the panel appears.
            RunJobsUntil(() => dialog.NewVersionPanel != null);
            Assert.Contains("999.1", Texts(dialog));
            dialog.Close();

            // Opened again, the dialog shows the version the updater keeps and can download it (the
            // empty link opens no browser here).
            dialog = ShowNewVersion(parent, updater);
            Assert.True(dialog.DownloadUpdateButton.IsVisible);
            Click(dialog.DownloadUpdateButton);
            Assert.False(dialog.IsVisible);

            File.Delete(Path.Combine(store, "newversion.txt"));
            // With the file gone, a new updater finds no version and the dialog shows its
            // up-to-date panel instead.
            dialog = ShowNewVersion(parent, new NewVersionUpdater(new PlasticWebRestApi()));
            RunJobsUntil(() => dialog.NoNewVersionPanel != null);
            Assert.Null(dialog.NewVersionPanel);
            dialog.Close(); // an open dialog keeps the headless session from ending
            // The variable is process-wide, so it is cleared before other tests run.
            Environment.SetEnvironmentVariable(StandInServer.StandInStore.DIR_ENV_VARIABLE, null);
        }

        [AvaloniaFact]
        public void EncryptionDialogRefusesAnEmptyPasswordReturnsOneAndCancels()
        {
            Window parent = ShowParent();
            MissingEncryptionPasswordPromptHandler prompt = new MissingEncryptionPasswordPromptHandler(() => parent);

            // The prompt call below blocks until its dialog closes, so both clicks are posted
            // first; the first OK has an empty password and must leave the dialog open.
            Dispatcher.UIThread.Post(() =>
            {
                Window dialog = parent.OwnedWindows.Single();
                Click(FindButton(dialog, "OK"));
                // Posted again so the error text from the first click is in place before it is
                // read.
                Dispatcher.UIThread.Post(() =>
                {
                    Assert.Contains("The password cannot be empty.", Texts(dialog));
                    // The password box is the text box with a mask character; the spaces are
                    // trimmed off, as the expected result is the encrypted form of the bare word.
                    dialog.GetLogicalDescendants().OfType<TextBox>().First(t => t.PasswordChar != 0).Text = " secret ";
                    Click(FindButton(dialog, "OK"));
                });
            });
            Assert.Equal(CryptoServices.GetEncryptedPassword("secret"), prompt.GetEncryptionEncryptedPassword("srv:8087"));

            ClickLater(parent, "Cancel");
            // Cancelling gives null instead of a password.
            Assert.Null(prompt.GetEncryptionEncryptedPassword("srv:8087"));
        }

        [Fact]
        public void ShortcutTextsDifferOnMacAndElsewhere()
        {
            // The expected gestures are the non-Mac ones, so the test fails on a Mac host.
            Assert.False(PlatformIdentifier.IsMac());
            Assert.Equal(new KeyGesture(Key.S, KeyModifiers.Control), GetPlasticShortcut.ForSave());
            Assert.Equal(new KeyGesture(Key.F5), GetPlasticShortcut.ForMainMenuAction(MainMenuAction.Refresh));

            string macText = PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSaveMac);
            // The Mac text still parses here, its command key becoming the Meta modifier.
            Assert.Equal(new KeyGesture(Key.S, KeyModifiers.Meta), GetPlasticShortcut.TryBuildKeyGesture(macText));
        }

        static NewVersionDialog ShowNewVersion(Window parent, NewVersionUpdater updater)
        {
            // The returned task is not awaited; the dialog is taken as the parent's only owned
            // window, so any earlier one must be closed first.
            NewVersionDialog.ShowAsync(null, null, updater, parent);
            return (NewVersionDialog)parent.OwnedWindows.Single();
        }

        /// <summary>
        /// Clicks the button of the dialog that the next synchronous call shows.
        /// </summary>
        static void ClickLater(Window parent, string buttonText)
        {
            // Single throws if, when the job runs, the parent owns no dialog or more than one.
            Dispatcher.UIThread.Post(() => Click(FindButton(parent.OwnedWindows.Single(), buttonText)));
        }
    }
}
