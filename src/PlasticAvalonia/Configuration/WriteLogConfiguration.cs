using System.IO;

namespace PlasticAvalonia.Configuration
{
    /// <summary>
    /// Writes the default log configuration: everything from Info up goes to
    /// logs/&lt;logName&gt;.log.txt beside the configuration file, one line an entry.
    /// </summary>
    internal static class WriteLogConfiguration
    {
        internal static void To(string configFile, string logName, string appName)
        {
            string logFile = Path.Combine(
                Path.GetDirectoryName(Path.GetFullPath(configFile)), "logs", logName + ".log.txt");

            File.WriteAllText(configFile, string.Format(TEMPLATE, logFile, appName));
        }

        const string TEMPLATE =
@"<log4net>
  <appender name=""File"" type=""log4net.Appender.RollingFileAppender"">
    <file value=""{0}"" />
    <appendToFile value=""true"" />
    <rollingStyle value=""Size"" />
    <maximumFileSize value=""10MB"" />
    <maxSizeRollBackups value=""5"" />
    <layout type=""log4net.Layout.PatternLayout"">
      <conversionPattern value=""%date {1} %-5level %logger - %message%newline"" />
    </layout>
  </appender>
  <root>
    <level value=""INFO"" />
    <appender-ref ref=""File"" />
  </root>
</log4net>
";
    }
}
