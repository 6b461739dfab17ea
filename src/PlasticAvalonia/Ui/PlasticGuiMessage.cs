/*
 * Implements the GUI message interface with message boxes. Each entry point picks a button set and
 * icon, then hands off to a private helper that calls the message box API with a parent window and
 * maps the dialog result to a response button. The bool variants compare that response with
 * Positive. The parent is the window given to the constructor or, when that is null, a
 * foreground-window lookup built on first use and reused.
 */
using System;

using AppUiFramework;
using AppUiFramework.Controls;
using Avalonia.Controls;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using PlasticGui;

namespace PlasticAvalonia.Ui
{
    internal class PlasticGuiMessage : IGuiMessage
    {
        /// <summary>
        /// window may be null, in which case dialogs are parented to the foreground window found at
        /// the time each one is shown.
        /// </summary>
        internal PlasticGuiMessage(
            Window window)
        {
            mWindow = window;
        }

        void IGuiMessage.ShowMessage(
            string title,
            string message,
            GuiMessageType messageType)
        {
            ShowMessageWithOkbutton(title, message, messageType);
        }

        void IGuiMessage.ShowError(
            string message)
        {
            // The title comes from the shared GuiMessage default, and the icon is Error whatever
            // the caller passes.
            ShowMessageWithOkbutton(
                GuiMessage.GetTitle(),
                message,
                GuiMessageType.Error);
        }

        GuiMessageResponseButton IGuiMessage.ShowQuestion(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText)
        {
            // Custom-text questions here use the Warning icon regardless of content, and all three
            // button texts are passed through unchanged.
            return ShowQuestionWithCustomButtonTexts(
                title,
                message,
                positiveButtonText,
                neutralButtonText,
                negativeButtonText,
                GuiMessageType.Warning);
        }

        GuiMessageResponseButton IGuiMessage.ShowQuestionWithCheckBox(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            MultiLinkLabelData dontShowAgainContent,
            out bool checkBoxValue)
        {
            // checkBoxValue is handed straight to the message box call as an out argument, so its
            // value is whatever that dialog reports.
            return ShowQuestionWithCustomButtonTextsAndCheckBox(
                title,
                message,
                positiveButtonText,
                neutralButtonText,
                negativeButtonText,
                GuiMessageType.Warning,
                dontShowAgainContent,
                out checkBoxValue);
        }

        bool IGuiMessage.ShowQuestion(
            string title,
            string message,
            string yesButton)
        {
            // Shows yesButton, a localized No button and no third button. A No result maps to
            // Neutral in GetResponse, so it returns false, and so does Cancel.
            return
                ShowQuestionWithCustomButtonTexts(
                    title,
                    message,
                    yesButton,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoButton),
                    null,
                    GuiMessageType.Warning) == GuiMessageResponseButton.Positive;
        }

        bool IGuiMessage.ShowQuestionWithLearnMore(
            string title,
            string message,
            string yesButton,
            string noButton,
            MultiLinkLabelData learnMoreContent)
        {
            // The neutral slot is null, so only the yes and no texts are passed. The learn-more
            // data is built into a control before display.
            return
                ShowQuestionWithCustomButtonTextsAndLearnMore(
                    title,
                    message,
                    yesButton,
                    noButton,
                    null,
                    GuiMessageType.Warning,
                    learnMoreContent) == GuiMessageResponseButton.Positive;
        }

        bool IGuiMessage.ShowYesNoQuestion(
            string title,
            string message)
        {
            // Standard Yes and No labels are used. No maps to Neutral, so it reads as false here.
            return
                ShowQuestionWithStandardButtonTexts(
                    title,
                    message,
                    MessageBoxButtons.YesNo,
                    GuiMessageType.Warning) == GuiMessageResponseButton.Positive;
        }

        GuiMessageResponseButton IGuiMessage.ShowYesNoCancelQuestion(
            string title,
            string message)
        {
            // Unlike the bool variants, this returns the mapped response as is, so callers can
            // tell No (Neutral) from Cancel.
            return
                ShowQuestionWithStandardButtonTexts(
                    title,
                    message,
                    MessageBoxButtons.YesNoCancel,
                    GuiMessageType.Warning);
        }

        bool IGuiMessage.ShowYesNoQuestionWithType(
            string title,
            string message,
            GuiMessageType messageType)
        {
            // Same as ShowYesNoQuestion, except that the icon follows messageType instead of
            // always being Warning.
            return
                ShowQuestionWithStandardButtonTexts(
                    title,
                    message,
                    MessageBoxButtons.YesNo,
                    messageType) == GuiMessageResponseButton.Positive;
        }

        /// <summary>
        /// Shared path for custom button texts. The labels go to the message box in positive,
        /// neutral, negative order, and the result is mapped by GetResponse.
        /// </summary>
        GuiMessageResponseButton ShowQuestionWithCustomButtonTexts(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType type)
        {
            return GetResponse(
                MessageBox.ShowCustomMessage(
                    GetParentWindow(),
                    title,
                    message,
                    positiveButtonText,
                    neutralButtonText,
                    negativeButtonText,
                    GetMessageBoxIcon(type)));
        }

        GuiMessageResponseButton ShowQuestionWithCustomButtonTextsAndLearnMore(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType type,
            MultiLinkLabelData learnMoreContent)
        {
            // The learn-more data is turned into a control by MultiLinkLabel.BuildForMessageBox
            // and passed as a named argument.
            return GetResponse(
                MessageBox.ShowCustomMessageWithLearnMore(
                    GetParentWindow(),
                    title,
                    message,
                    positiveButtonText,
                    neutralButtonText,
                    negativeButtonText,
                    GetMessageBoxIcon(type),
                    learnMoreContent: MultiLinkLabel.BuildForMessageBox(learnMoreContent)));
        }

        GuiMessageResponseButton ShowQuestionWithCustomButtonTextsAndCheckBox(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType type,
            MultiLinkLabelData dontShowAgainContent,
            out bool checkBoxValue)
        {
            // Mind the argument order: the out checkBoxValue comes right after the positive text
            // and before the neutral and negative texts, unlike ShowCustomMessage.
            return GetResponse(
                MessageBox.ShowCustomMessageWithDontShowAgainCheckBox(
                    GetParentWindow(),
                    title,
                    message,
                    positiveButtonText,
                    out checkBoxValue,
                    neutralButtonText,
                    negativeButtonText,
                    GetMessageBoxIcon(type),
                    checkBoxControl: MultiLinkLabel.BuildForMessageBox(dontShowAgainContent)));
        }

        GuiMessageResponseButton ShowQuestionWithStandardButtonTexts(
            string title,
            string message,
            MessageBoxButtons buttons,
            GuiMessageType type)
        {
            return GetResponse(
                MessageBox.ShowStandardMessage(
                    GetParentWindow(),
                    title,
                    message,
                    buttons,
                    GetMessageBoxIcon(type)));
        }

        void ShowMessageWithOkbutton(
            string title,
            string message,
            GuiMessageType messageType)
        {
            // The dialog result is ignored, since an OK-only box offers no choice to report.
            MessageBox.ShowStandardMessage(
                GetParentWindow(),
                title,
                message,
                MessageBoxButtons.Ok,
                GetMessageBoxIcon(messageType));
        }

        /// <summary>
        /// Yes maps to Positive, No to Neutral and Cancel to Cancel. None maps to Neutral too, which
        /// is what a custom neutral button is read as here. Any other result falls back to
        /// Positive.
        /// </summary>
        static GuiMessageResponseButton GetResponse(DialogResult dialogResult)
        {
            GuiMessageResponseButton response = GuiMessageResponseButton.Positive;

            switch (dialogResult)
            {
                case DialogResult.Cancel:
                    response = GuiMessageResponseButton.Cancel;
                    break;
                case DialogResult.Yes:
                    response = GuiMessageResponseButton.Positive;
                    break;
                case DialogResult.No:
                    response = GuiMessageResponseButton.Neutral;
                    break;
                case DialogResult.None:
                    response = GuiMessageResponseButton.Neutral;
                    break;
            }
            return response;
        }

        static MessageBoxIcon GetMessageBoxIcon(GuiMessageType type)
        {
            // GuiMessageType values not listed in the switch keep MessageBoxIcon.None.
            MessageBoxIcon icon = MessageBoxIcon.None;

            switch (type)
            {
                case GuiMessageType.Error:
                    icon = MessageBoxIcon.Error;
                    break;
                case GuiMessageType.Informational:
                    icon = MessageBoxIcon.Information;
                    break;
                case GuiMessageType.Question:
                    icon = MessageBoxIcon.Question;
                    break;
                case GuiMessageType.Warning:
                    icon = MessageBoxIcon.Warning;
                    break;
            }
            return icon;
        }

        /// <summary>
        /// An explicit window always wins. Otherwise a foreground-window function is built once
        /// from the current Avalonia application and stored, and calling it on each request looks
        /// the window up again rather than reusing an earlier result.
        /// </summary>
        Window GetParentWindow()
        {
            if (mWindow != null)
                return mWindow;

            if (mGetWindow == null)
                mGetWindow = GetForegroundWindow.BuildFunction(Avalonia.Application.Current);

            return mGetWindow();        
        }

        /// <summary>
        /// Built lazily by GetParentWindow and never read while mWindow is set.
        /// </summary>
        System.Func<Window> mGetWindow;
        /// <summary>
        /// Set only by the constructor. When null, dialogs fall back to the foreground window.
        /// </summary>
        Window mWindow;
    }
}
