using System;
using System.Linq;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>
    /// What the headless UI tests do to a window or a panel: find and click buttons, read its
    /// texts and let the dispatcher run until a condition holds.
    /// </summary>
    static class Ui
    {
        internal static Button FindButton(Control window, string text)
        {
            return window.GetLogicalDescendants().OfType<Button>().Single(b => (b.Content as string) == text);
        }

        internal static void Click(Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        internal static string[] Texts(Window window)
        {
            return window.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text)
                .Concat(window.GetLogicalDescendants().OfType<TextBox>().Select(t => t.Text)).ToArray();
        }

        internal static void RunJobsUntil(Func<bool> condition)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < limit)
            {
                // Due timers are only run after a job.
                Dispatcher.UIThread.Post(() => { });
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(20);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// Runs the action once the condition holds, checking from the dispatcher's loop: for
        /// dialogs that a synchronous call shows and waits for.
        /// </summary>
        internal static void When(Func<bool> condition, Action action)
        {
            DispatcherTimer.RunOnce(() =>
            {
                if (condition())
                    action();
                else
                    When(condition, action);
            }, TimeSpan.FromMilliseconds(20));
        }

        internal static Window ShowParent()
        {
            Window result = new Window();
            result.Show();
            return result;
        }
    }
}
