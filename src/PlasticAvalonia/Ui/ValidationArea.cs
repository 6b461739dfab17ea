/*
 * Builds a dock panel with a progress ring docked left and a selectable multiline text box filling
 * the rest, for validation progress and messages. Both controls are exposed so callers can drive
 * them.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using AppUiFramework;

namespace PlasticAvalonia.Ui
{
    internal class ValidationArea : DockPanel
    {
        internal TextBox Label
        {
            get { return mNotificationLabel; }
        }

        internal ProgressBar Progress
        {
            get { return mValidationProgress; }
        }

        internal ValidationArea()
        {
            mNotificationLabel =
                ControlBuilder.TextBoxes.CreateSelectableMultilineLabel();
            mNotificationLabel.Height = VALIDATION_LABEL_HEIGHT;

            mValidationProgress =
                ControlBuilder.ProgressBars.CreateProgressRing();

            mValidationProgress.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            // The ring starts hidden, and callers show it through Progress.
            mValidationProgress.IsVisible = false;
            DockPanel.SetDock(mValidationProgress, Dock.Left);

            this.Children.Add(mValidationProgress);
            // Order matters here. By default a DockPanel's last child fills the remaining space,
            // so the label is added after the docked ring.
            this.Children.Add(mNotificationLabel);

            // The minimum height equals the fixed 48-unit label height, so the area does not
            // shrink below the label.
            this.MinHeight = VALIDATION_LABEL_HEIGHT;
        }

        TextBox mNotificationLabel;

        ProgressBar mValidationProgress;

        const int VALIDATION_LABEL_HEIGHT = 48;
    }
}
