// Stand-in for the maker's AppUiFramework.PlasticDialog: a Window laid out as a dialog (title,
// explanation, components, a buttons row) that closes with a DialogResult and is shown modal to
// its owner.
using System.Threading;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

using AppUiFramework.ControlBuilder;

namespace AppUiFramework
{
    public interface IPlasticDialogCloser
    {
        void CloseDialog();
    }

    public class PlasticDialog : Window, IPlasticDialogCloser
    {
        public DialogResult DialogResult { get; private set; }

        public Panel ButtonsPanel { get { return mButtonsPanel; } }

        public PlasticDialog(Window parent)
        {
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            WindowStartupLocation = parent != null ?
                WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            mTitle = TextBlocks.CreateBoldTextBlock(null);
            TextBlocks.AddH2Class(mTitle);
            mTitle.IsVisible = false;

            mExplanation = TextBlocks.CreateMultilineTextBlock(null);
            mExplanation.Margin = ControlBuilder.Margin.DefaultTop;
            mExplanation.IsVisible = false;

            mComponentsPanel = new StackPanel { Spacing = 6, Margin = ControlBuilder.Margin.DefaultVertical };

            mButtonsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom
            };

            mButtonsArea = new DockPanel();
            DockPanel.SetDock(mButtonsPanel, Dock.Right);
            mButtonsArea.Children.Add(mButtonsPanel);

            DockPanel content = new DockPanel { Margin = new Thickness(20) };
            DockPanel.SetDock(mTitle, Dock.Top);
            DockPanel.SetDock(mExplanation, Dock.Top);
            DockPanel.SetDock(mButtonsArea, Dock.Bottom);
            content.Children.Add(mTitle);
            content.Children.Add(mExplanation);
            content.Children.Add(mButtonsArea);
            content.Children.Add(mComponentsPanel);

            Content = content;
        }

        public void SetTitle(string title)
        {
            mTitle.Text = title;
            mTitle.IsVisible = !string.IsNullOrEmpty(title);
        }

        public void SetExplanation(string explanation)
        {
            mExplanation.Text = explanation;
            mExplanation.IsVisible = !string.IsNullOrEmpty(explanation);
        }

        public void AddComponents(params Control[] controls)
        {
            foreach (Control control in controls)
                mComponentsPanel.Children.Add(control);
        }

        /// <summary>
        /// Fills the buttons row left of the buttons.
        /// </summary>
        public void AddLeftPanelInButtonsArea(Control control)
        {
            mButtonsArea.Children.Add(control);
        }

        /// <summary>
        /// Adds the buttons given, in their order, leaving out the null ones.
        /// </summary>
        public void AddButtons(Button primary, Button second, Button third = null)
        {
            foreach (Button button in new[] { primary, second, third })
            {
                if (button != null)
                    mButtonsPanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Adds the buttons to the panel in the order given.
        /// </summary>
        public static void AddButtonsToPanelInSpecificOrder(Panel panel, params Button[] buttons)
        {
            panel.Children.AddRange(buttons);
        }

        public void Close(DialogResult result)
        {
            DialogResult = result;
            base.Close(result);
        }

        /// <summary>
        /// Shows the dialog modal to the owner (on its own when the owner is not shown) and runs a
        /// nested dispatcher loop until it closes, so the caller gets the result synchronously.
        /// A dialog closed by its window frame gives the default result.
        /// </summary>
        public T ShowDialogSync<T>(Window owner)
        {
            CancellationTokenSource closed = new CancellationTokenSource();
            Closed += (s, e) => closed.Cancel();

            Task<T> task = null;
            if (owner != null && owner.IsVisible)
                task = ShowDialog<T>(owner);
            else
                Show();

            Dispatcher.UIThread.MainLoop(closed.Token);

            if (task != null)
                return task.GetAwaiter().GetResult();

            return DialogResult is T result ? result : default;
        }

        void IPlasticDialogCloser.CloseDialog()
        {
            Close(DialogResult.OK);
        }

        readonly TextBlock mTitle;
        readonly TextBlock mExplanation;
        readonly StackPanel mComponentsPanel;
        readonly StackPanel mButtonsPanel;
        readonly DockPanel mButtonsArea;
    }
}
