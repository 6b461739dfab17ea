// Stand-in for the maker's AppUiFramework.Theme.TraceTimer: times named steps into the log.
using System;
using System.Diagnostics;

using Codice.LogWrapper;

namespace AppUiFramework.Theme
{
    public static class TraceTimer
    {
        public static Span Create(string name)
        {
            return new Span(name);
        }

        public class Span
        {
            internal Span(string name)
            {
                mName = name;
            }

            /// <summary>
            /// Runs the step and logs how long it took.
            /// </summary>
            public void Add(string step, Action action)
            {
                Stopwatch watch = Stopwatch.StartNew();
                action();
                mLog.DebugFormat("{0}: {1} took {2} ms", mName, step, watch.ElapsedMilliseconds);
            }

            readonly string mName;
        }

        static readonly ILog mLog = LogManager.GetLogger("TraceTimer");
    }
}
