/*
 * Moves a file or folder, trying up to five times with a 200 ms pause between attempts. Each
 * failure is logged with its attempt number. The last failure is rethrown, so callers see the
 * final exception.
 */
using System;
using System.IO;
using System.Threading;

using Codice.LogWrapper;

namespace CloudDrive
{
    internal static class MoveWithRetries
    {
        internal static void Move(string oldPath, string newPath)
        {
            for (int i = 1; i <= RETRIES; i++)
            {
                try
                {
                    // Checked on every attempt. A path that is neither a folder nor a file goes to
                    // File.Move, which throws, and is retried like any other failure.
                    if (Directory.Exists(oldPath))
                    {
                        Directory.Move(oldPath, newPath);
                        break;
                    }

                    File.Move(oldPath, newPath);
                    break;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat(
                        "Error moving from '{0}' to '{1}' ({2}/{3}). {4}",
                        oldPath, newPath, i, RETRIES, ex.Message);

                    if (i == RETRIES)
                        throw;

                    // Sleeps at most four times, 800 ms in all, because the fifth failure throws
                    // before reaching this line.
                    Thread.Sleep(RETRY_WAIT);
                    continue;
                }
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");

        const int RETRIES = 5;
        const int RETRY_WAIT = 200;
    }
}
