// Stand-in for the maker's Codice.LogWrapper library: a thin wrapper that hands logging on to
// log4net, configured from the XML file the program names.
using System.IO;

namespace Codice.LogWrapper
{
    public interface ILog
    {
        bool IsDebugEnabled();
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void ErrorFormat(string format, params object[] args);
    }

    public static class LogManager
    {
        public static ILog GetLogger(string name)
        {
            return new Log(log4net.LogManager.GetLogger(typeof(LogManager).Assembly, name));
        }

        class Log : ILog
        {
            internal Log(log4net.ILog log)
            {
                mLog = log;
            }

            public bool IsDebugEnabled() { return mLog.IsDebugEnabled; }
            public void Debug(object message) { mLog.Debug(message); }
            public void DebugFormat(string format, params object[] args) { mLog.DebugFormat(format, args); }
            public void Info(object message) { mLog.Info(message); }
            public void InfoFormat(string format, params object[] args) { mLog.InfoFormat(format, args); }
            public void Warn(object message) { mLog.Warn(message); }
            public void WarnFormat(string format, params object[] args) { mLog.WarnFormat(format, args); }
            public void Error(object message) { mLog.Error(message); }
            public void ErrorFormat(string format, params object[] args) { mLog.ErrorFormat(format, args); }

            readonly log4net.ILog mLog;
        }
    }

    public static class Configurator
    {
        /// <summary>
        /// Applies the log4net XML configuration in the file to every logger.
        /// </summary>
        public static void Configure(string configFile)
        {
            log4net.Config.XmlConfigurator.Configure(
                log4net.LogManager.GetRepository(typeof(LogManager).Assembly),
                new FileInfo(configFile));
        }
    }
}
