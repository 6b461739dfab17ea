/*
 * Forwards an exception to ExceptionsHandler under the "Plastic" key, either to handle or only to
 * log it. Anything thrown while doing so is caught and discarded, so the caller is never
 * interrupted.
 */
using System;
using Codice.Client.Common.Threading;

namespace PlasticAvalonia
{
    internal static class PlasticExceptionHandler
    {
        internal static void HandleException(Exception ex)
        {
            try
            {
                ExceptionsHandler.HandleException("Plastic", ex);
            }
            catch
            {
            }
        }

        internal static void LogException(Exception ex)
        {
            try
            {
                ExceptionsHandler.LogException("Plastic", ex);
            }
            catch
            {
            }
        }
    }
}
