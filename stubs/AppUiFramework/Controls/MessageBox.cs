// Stand-in for the maker's AppUiFramework message box: a modal Avalonia window that returns the
// button pressed, and the label with links that it can show.
using System.Collections.Generic;
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

using Codice.Client.Common;
using Codice.Utils;
using PlasticGui;

namespace AppUiFramework.Controls
{
    public enum MessageBoxButtons { Ok, OkCancel, YesNo, YesNoCancel }

    public enum MessageBoxIcon { None, Information, Question, Warning, Error }

    public static class MessageBox
    {
        public static DialogResult ShowStandardMessage(
            Window parent, string title, string message,
            MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            List<(string, DialogResult)> choices = new List<(string, DialogResult)>();

            switch (buttons)
            {
                case MessageBoxButtons.Ok:
                    choices.Add((Text(PlasticLocalization.Name.OkButton), DialogResult.OK));
                    break;
                case MessageBoxButtons.OkCancel:
                    choices.Add((Text(PlasticLocalization.Name.OkButton), DialogResult.OK));
                    choices.Add((Text(PlasticLocalization.Name.CancelButton), DialogResult.Cancel));
                    break;
                case MessageBoxButtons.YesNo:
                    choices.Add((Text(PlasticLocalization.Name.YesButton), DialogResult.Yes));
                    choices.Add((Text(PlasticLocalization.Name.NoButton), DialogResult.No));
                    break;
                case MessageBoxButtons.YesNoCancel:
                    choices.Add((Text(PlasticLocalization.Name.YesButton), DialogResult.Yes));
                    choices.Add((Text(PlasticLocalization.Name.NoButton), DialogResult.No));
                    choices.Add((Text(PlasticLocalization.Name.CancelButton), DialogResult.Cancel));
                    break;
            }

            return Show(parent, title, message, choices, null);
        }

        /// <summary>
        /// The positive button answers Yes, the neutral one None and the negative one Cancel; a
        /// null text leaves its button out.
        /// </summary>
        public static DialogResult ShowCustomMessage(
            Window parent, string title, string message,
            string positiveButtonText, string neutralButtonText, string negativeButtonText,
            MessageBoxIcon icon)
        {
            return Show(parent, title, message,
                CustomChoices(positiveButtonText, neutralButtonText, negativeButtonText),
                null);
        }

        public static DialogResult ShowCustomMessageWithLearnMore(
            Window parent, string title, string message,
            string positiveButtonText, string neutralButtonText, string negativeButtonText,
            MessageBoxIcon icon, Control learnMoreContent = null)
        {
            return Show(parent, title, message,
                CustomChoices(positiveButtonText, neutralButtonText, negativeButtonText),
                learnMoreContent);
        }

        public static DialogResult ShowCustomMessageWithDontShowAgainCheckBox(
            Window parent, string title, string message,
            string positiveButtonText, out bool checkBoxValue,
            string neutralButtonText, string negativeButtonText,
            MessageBoxIcon icon, Control checkBoxControl = null)
        {
            CheckBox checkBox = new CheckBox { Content = checkBoxControl };

            DialogResult result = Show(parent, title, message,
                CustomChoices(positiveButtonText, neutralButtonText, negativeButtonText),
                checkBox);

            checkBoxValue = checkBox.IsChecked == true;
            return result;
        }

        static List<(string, DialogResult)> CustomChoices(
            string positive, string neutral, string negative)
        {
            List<(string, DialogResult)> result = new List<(string, DialogResult)>();

            if (positive != null)
                result.Add((positive, DialogResult.Yes));
            if (neutral != null)
                result.Add((neutral, DialogResult.None));
            if (negative != null)
                result.Add((negative, DialogResult.Cancel));

            return result;
        }

        /// <summary>
        /// Shows the box modal to the parent and runs a nested dispatcher loop until it closes, so
        /// the caller gets the answer synchronously. Closing the window answers Cancel.
        /// </summary>
        static DialogResult Show(
            Window parent, string title, string message,
            List<(string, DialogResult)> choices, Control extraContent)
        {
            DialogResult result = DialogResult.Cancel;

            StackPanel buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8
            };

            StackPanel content = new StackPanel { Margin = new Thickness(16), Spacing = 12 };
            content.Children.Add(new TextBlock
            {
                Text = message,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                MaxWidth = 460
            });
            if (extraContent != null)
                content.Children.Add(extraContent);
            content.Children.Add(buttons);

            Window box = new Window
            {
                Title = title,
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                CanResize = false,
                MinWidth = 280,
                WindowStartupLocation = parent != null ?
                    WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };

            foreach ((string text, DialogResult value) in choices)
            {
                Button button = new Button { Content = text, MinWidth = 80 };
                button.Click += (s, e) => { result = value; box.Close(); };
                buttons.Children.Add(button);
            }

            CancellationTokenSource closed = new CancellationTokenSource();
            box.Closed += (s, e) => closed.Cancel();

            if (parent != null && parent.IsVisible)
                box.ShowDialog(parent);
            else
                box.Show();

            Dispatcher.UIThread.MainLoop(closed.Token);
            return result;
        }

        static string Text(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }
    }

    /// <summary>
    /// A text in which each link text is a button that opens its address in the browser.
    /// </summary>
    public class MultiLinkLabel : WrapPanel
    {
        public readonly List<TextBlock> TextBlocks = new List<TextBlock>();
        public readonly List<Button> Buttons = new List<Button>();

        public MultiLinkLabel(string text, string linkText, string url)
            : this(text, new List<string> { linkText }, new List<string> { url })
        {
        }

        public MultiLinkLabel(string text, List<string> linkTexts, List<string> urls)
        {
            string rest = text ?? string.Empty;

            for (int i = 0; i < linkTexts.Count; i++)
            {
                int index = rest.IndexOf(linkTexts[i]);
                if (index < 0)
                    continue;

                AddText(rest.Substring(0, index));
                AddLink(linkTexts[i], urls[i]);
                rest = rest.Substring(index + linkTexts[i].Length);
            }

            AddText(rest);

            for (int i = 0; i < linkTexts.Count; i++)
            {
                if (text == null || !text.Contains(linkTexts[i]))
                    AddLink(linkTexts[i], urls[i]);
            }
        }

        public static Control BuildForMessageBox(MultiLinkLabelData data)
        {
            if (data == null)
                return null;

            return new MultiLinkLabel(
                data.Text, new List<string>(data.LinkTexts), new List<string>(data.Urls));
        }

        void AddText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            TextBlock textBlock = new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
            TextBlocks.Add(textBlock);
            Children.Add(textBlock);
        }

        void AddLink(string linkText, string url)
        {
            Button button = new Button
            {
                Content = linkText,
                Padding = new Thickness(0),
                Background = Avalonia.Media.Brushes.Transparent,
                Foreground = Avalonia.Media.Brushes.RoyalBlue,
                Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand)
            };
            button.Click += (s, e) => OpenBrowser.TryOpen(url);
            Buttons.Add(button);
            Children.Add(button);
        }
    }
}
