// Stand-in for the maker's AppUiFramework.Exceptions: event handlers run inside a catch that
// reports the exception through GuiMessage, so a failing handler never reaches the dispatcher.
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.Controls;
using Codice.Client.Common.Threading;

namespace AppUiFramework.Exceptions
{
    public static class GUIExceptionHandler
    {
        public static void HandleException(Exception ex)
        {
            ExceptionsHandler.HandleException("GUI", ex);
        }
    }

    /// <summary>
    /// Keeps the protected form of each handler it wraps, so the same handler can be unhooked
    /// later.
    /// </summary>
    public class ProtectedEventsTranslator
    {
        internal EventHandler<T> Protect<T>(object source, EventHandler<T> handler)
        {
            EventHandler<T> result = (sender, args) => Run(() => handler(sender, args));

            mProtected.Add((source, handler, result));
            return result;
        }

        static void Run(Action handle)
        {
            try
            {
                handle();
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
            }
        }

        internal EventHandler Protect(object source, EventHandler handler)
        {
            EventHandler result = (sender, args) => Run(() => handler(sender, args));
            Keep(source, handler, result);
            return result;
        }

        internal EventHandler Release(object source, EventHandler handler)
        {
            return (EventHandler)Take(source, handler);
        }

        /// <summary>
        /// The protected form that was made for this source and handler, or null if none was.
        /// </summary>
        internal EventHandler<T> Release<T>(object source, EventHandler<T> handler)
        {
            int index = mProtected.FindIndex(
                p => ReferenceEquals(p.Source, source) && Equals(p.Handler, handler));

            if (index < 0)
                return null;

            Delegate result = mProtected[index].Protected;
            mProtected.RemoveAt(index);
            return (EventHandler<T>)result;
        }

        /// <summary>
        /// Keeps the form hooked for a handler that is not an event handler (see
        /// SetObservableTextProperty), so Take gives it back to unhook.
        /// </summary>
        internal void Keep(object source, Delegate handler, Delegate hooked)
        {
            mProtected.Add((source, handler, hooked));
        }

        internal Delegate Take(object source, Delegate handler)
        {
            int index = mProtected.FindIndex(
                p => ReferenceEquals(p.Source, source) && Equals(p.Handler, handler));

            if (index < 0)
                return null;

            Delegate result = mProtected[index].Protected;
            mProtected.RemoveAt(index);
            return result;
        }

        readonly List<(object Source, Delegate Handler, Delegate Protected)> mProtected =
            new List<(object, Delegate, Delegate)>();
    }

    public static class EventExceptionsCatcher
    {
        public static void SetClickEvent(
            this Button button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            button.Click += translator.Protect(button, handler);
        }

        public static void UnsetClickEvent(
            this Button button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            button.Click -= translator.Release(button, handler);
        }

        public static void SetClickEvent(
            NativeMenuItem item, EventHandler handler, ProtectedEventsTranslator translator)
        {
            item.Click += translator.Protect(item, handler);
        }

        public static void UnsetClickEvent(
            NativeMenuItem item, EventHandler handler, ProtectedEventsTranslator translator)
        {
            item.Click -= translator.Release(item, handler);
        }

        public static void SetSelectionChangedEvent(
            SelectingItemsControl control, EventHandler handler, ProtectedEventsTranslator translator)
        {
            control.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(translator.Protect(control, handler));
        }

        public static void UnsetSelectionChangedEvent(
            SelectingItemsControl control, EventHandler handler, ProtectedEventsTranslator translator)
        {
            EventHandler protectedHandler = translator.Release(control, handler);
            if (protectedHandler != null)
                control.SelectionChanged -= new EventHandler<SelectionChangedEventArgs>(protectedHandler);
        }

        public static void SetTemplateAppliedEvent(
            TemplatedControl control, EventHandler<TemplateAppliedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            control.TemplateApplied += translator.Protect(control, handler);
        }

        public static void UnsetTemplateAppliedEvent(
            TemplatedControl control, EventHandler<TemplateAppliedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            control.TemplateApplied -= translator.Release(control, handler);
        }

        public static void SetClosingEvent(
            PopupFlyoutBase flyout, EventHandler<CancelEventArgs> handler, ProtectedEventsTranslator translator)
        {
            flyout.Closing += translator.Protect(flyout, handler);
        }

        public static void UnsetClosingEvent(
            PopupFlyoutBase flyout, EventHandler<CancelEventArgs> handler, ProtectedEventsTranslator translator)
        {
            flyout.Closing -= translator.Release(flyout, handler);
        }

        public static void SetPointerMovedEvent(
            this Control control, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            control.PointerMoved += translator.Protect(control, handler);
        }

        public static void UnsetPointerMovedEvent(
            this Control control, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            control.PointerMoved -= translator.Release(control, handler);
        }

        public static void SetDoubleTappedEvent(
            this Control control, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            control.DoubleTapped += new EventHandler<TappedEventArgs>(translator.Protect(control, handler));
        }

        public static void UnsetDoubleTappedEvent(
            this Control control, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            EventHandler<RoutedEventArgs> protectedHandler = translator.Release(control, handler);
            if (protectedHandler != null)
                control.DoubleTapped -= new EventHandler<TappedEventArgs>(protectedHandler);
        }

        public static void SetSelectionChangedEvent(
            ITreeSelectionModel selection,
            EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler,
            ProtectedEventsTranslator translator)
        {
            selection.SelectionChanged += translator.Protect(selection, handler);
        }

        public static void UnsetSelectionChangedEvent(
            ITreeSelectionModel selection,
            EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler,
            ProtectedEventsTranslator translator)
        {
            selection.SelectionChanged -= translator.Release(selection, handler);
        }

        public static void SetClosingEvent(
            Window window, EventHandler<CancelEventArgs> handler, ProtectedEventsTranslator translator)
        {
            window.Closing += new EventHandler<WindowClosingEventArgs>(translator.Protect(window, handler));
        }

        public static void UnsetClosingEvent(
            Window window, EventHandler<CancelEventArgs> handler, ProtectedEventsTranslator translator)
        {
            EventHandler<CancelEventArgs> protectedHandler = translator.Release(window, handler);
            if (protectedHandler != null)
                window.Closing -= new EventHandler<WindowClosingEventArgs>(protectedHandler);
        }

        public static void SetKeyDownEvent(
            InputElement element, EventHandler<KeyEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.KeyDown += translator.Protect(element, handler);
        }

        public static void UnsetKeyDownEvent(
            InputElement element, EventHandler<KeyEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.KeyDown -= translator.Release(element, handler);
        }

        /// <summary>
        /// Runs the action with the new text each time the text box's text changes (not for the
        /// text it has now), inside the same catch as the event handlers.
        /// </summary>
        public static void SetObservableTextProperty(
            this TextBox textBox, Action<string> onTextChanged, ProtectedEventsTranslator translator)
        {
            EventHandler<AvaloniaPropertyChangedEventArgs> handler = (sender, args) =>
            {
                if (args.Property == TextBox.TextProperty)
                    onTextChanged((string)args.NewValue);
            };

            EventHandler<AvaloniaPropertyChangedEventArgs> protectedHandler = translator.Protect(textBox, handler);
            translator.Release(textBox, handler);
            translator.Keep(textBox, onTextChanged, protectedHandler);
            textBox.PropertyChanged += protectedHandler;
        }

        public static void UnsetObservableTextProperty(
            this TextBox textBox, Action<string> onTextChanged, ProtectedEventsTranslator translator)
        {
            if (translator.Take(textBox, onTextChanged) is EventHandler<AvaloniaPropertyChangedEventArgs> protectedHandler)
                textBox.PropertyChanged -= protectedHandler;
        }

        public static void SetClickEvent(
            MenuItem menuItem, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            menuItem.Click += translator.Protect(menuItem, handler);
        }

        public static void UnsetClickEvent(
            MenuItem menuItem, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            menuItem.Click -= translator.Release(menuItem, handler);
        }

        public static void SetClearFilterClickEvent(
            FilterButton button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            button.ClearFilterClick += translator.Protect(button, handler);
        }

        public static void UnsetClearFilterClickEvent(
            FilterButton button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            button.ClearFilterClick -= translator.Release(button, handler);
        }

        public static void SetFlyoutOpenedEvent(
            FlyoutBase flyout, EventHandler<EventArgs> handler, ProtectedEventsTranslator translator)
        {
            flyout.Opened += new EventHandler(translator.Protect(flyout, handler));
        }

        public static void UnsetFlyoutOpenedEvent(
            FlyoutBase flyout, EventHandler<EventArgs> handler, ProtectedEventsTranslator translator)
        {
            EventHandler<EventArgs> protectedHandler = translator.Release(flyout, handler);
            if (protectedHandler != null)
                flyout.Opened -= new EventHandler(protectedHandler);
        }

        public static void SetContainerClearingEvent(
            ItemsControl items, EventHandler<ContainerClearingEventArgs> handler, ProtectedEventsTranslator translator)
        {
            items.ContainerClearing += translator.Protect(items, handler);
        }

        public static void UnsetContainerClearingEvent(
            ItemsControl items, EventHandler<ContainerClearingEventArgs> handler, ProtectedEventsTranslator translator)
        {
            items.ContainerClearing -= translator.Release(items, handler);
        }

        public static void SetTextChangedEvent(
            TextBox textBox, EventHandler<TextChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            textBox.TextChanged += translator.Protect(textBox, handler);
        }

        public static void UnsetTextChangedEvent(
            TextBox textBox, EventHandler<TextChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            textBox.TextChanged -= translator.Release(textBox, handler);
        }

        public static void SetSelectedDatesChangedEvent(
            Calendar calendar, EventHandler<SelectionChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            calendar.SelectedDatesChanged += translator.Protect(calendar, handler);
        }

        public static void UnsetSelectedDatesChangedEvent(
            Calendar calendar, EventHandler<SelectionChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            calendar.SelectedDatesChanged -= translator.Release(calendar, handler);
        }

        public static void SetGotFocusEvent(
            InputElement element, EventHandler<GotFocusEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.GotFocus += translator.Protect(element, handler);
        }

        public static void UnsetGotFocusEvent(
            InputElement element, EventHandler<GotFocusEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.GotFocus -= translator.Release(element, handler);
        }

        public static void SetLostFocusEvent(
            InputElement element, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.LostFocus += translator.Protect(element, handler);
        }

        public static void UnsetLostFocusEvent(
            InputElement element, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.LostFocus -= translator.Release(element, handler);
        }

        public static void SetPointerEnteredEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.PointerEntered += translator.Protect(element, handler);
        }

        public static void UnsetPointerEnteredEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.PointerEntered -= translator.Release(element, handler);
        }

        public static void SetPointerExitedEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.PointerExited += translator.Protect(element, handler);
        }

        public static void UnsetPointerExitedEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            element.PointerExited -= translator.Release(element, handler);
        }

        /// <summary>
        /// Unhooked by the button group's Dispose.
        /// </summary>
        public static void SetSelectedSegmentChangedEvent(
            ButtonGroup buttonGroup, EventHandler<EventArgs> handler, ProtectedEventsTranslator translator)
        {
            buttonGroup.SelectedSegmentChanged += translator.Protect(buttonGroup, handler);
        }
    }
}
