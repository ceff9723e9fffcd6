/*
 * Appends timestamped lines to one log file and drops entries below a level read from an optional
 * XML configuration. The constructor settles the level (Info unless configured) and the file name
 * (DTM.log unless configured), then creates the folder. Every ILogger method maps to a level and
 * goes through Write, which filters and then appends under a lock.
 */
using System;
using System.IO;
using System.Xml;

namespace SOLRELIO.Util
{
    /// <summary>
    /// Writes log entries to a file under the log folder, at the level its XML configuration names:
    /// <c>&lt;logConfig level="Debug|Info|Warning|Error|Fatal|Off" fileName="..."/&gt;</c>.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// Declaration order drives the comparison in Write: with Off configured, every level is
        /// below it and nothing is written.
        /// </summary>
        private enum Level { Debug, Info, Warning, Error, Fatal, Off }

        private readonly object _Lock = new object();
        private readonly Level _Level = Level.Info;

        public string LogFile { get; private set; }

        public Logger(string logFolder, string logConfigPath)
        {
            string fileName = "DTM.log";
            if (File.Exists(logConfigPath))
            {
                XmlDocument config = new XmlDocument();
                config.Load(logConfigPath);
                XmlElement root = config.DocumentElement;
                // The level name is matched ignoring case, and a name outside Level makes
                // Enum.Parse throw, so the constructor fails.
                if (root.HasAttribute("level"))
                    _Level = (Level)Enum.Parse(typeof(Level), root.GetAttribute("level"), true);
                if (root.HasAttribute("fileName"))
                    fileName = root.GetAttribute("fileName");
            }
            // a Windows folder (C:\...) is a relative one elsewhere, with this system's separators
            logFolder = logFolder.Replace('\\', Path.DirectorySeparatorChar);
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(logFolder);
            LogFile = Path.Combine(logFolder, fileName);
        }

        public void Debug(string message, LogType type = LogType.FileOnly) { Write(Level.Debug, message); }
        public void Info(string message, LogType type = LogType.FileOnly) { Write(Level.Info, message); }
        public void Warning(string message, LogType type = LogType.FileOnly) { Write(Level.Warning, message); }
        public void Error(string message, LogType type = LogType.FileOnly) { Write(Level.Error, message); }
        public void Fatal(string message, LogType type = LogType.FileOnly) { Write(Level.Fatal, message); }
        public void Exception(string message, Exception ex, LogType type = LogType.FileOnly) { Write(Level.Error, message + " " + ex); }
        public void EnterBlockMessage(string message, LogType type = LogType.FileOnly) { Write(Level.Debug, "Enter " + message); }
        public void LeaveBlockMessage(string message, LogType type = LogType.FileOnly) { Write(Level.Debug, "Leave " + message); }

        private void Write(Level level, string message)
        {
            // For example, with Warning configured, Debug, Info, EnterBlockMessage and
            // LeaveBlockMessage all return here.
            if (level < _Level)
                return;
            // The lock serializes appends from threads that share this instance, so their lines
            // don't interleave.
            lock (_Lock)
                File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
        }
    }
}
