// Stand-in for the maker's AppUiFramework.Exceptions: event handlers run inside a catch that
// reports the exception through GuiMessage, so a failing handler never reaches the dispatcher.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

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
            EventHandler<T> result = (sender, args) =>
            {
                try
                {
                    handler(sender, args);
                }
                catch (Exception ex)
                {
                    GUIExceptionHandler.HandleException(ex);
                }
            };

            mProtected.Add((source, handler, result));
            return result;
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
    }
}
