using System;

namespace SOLRELIO.Util
{
    /// <summary>
    /// Logging contract of the framework. The log type is optional, since callers pass one argument or two.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message, LogType type = LogType.FileOnly);
        void Info(string message, LogType type = LogType.FileOnly);
        void Warning(string message, LogType type = LogType.FileOnly);
        void Error(string message, LogType type = LogType.FileOnly);
        void Fatal(string message, LogType type = LogType.FileOnly);
        void Exception(string message, Exception ex, LogType type = LogType.FileOnly);
        void EnterBlockMessage(string message, LogType type = LogType.FileOnly);
        void LeaveBlockMessage(string message, LogType type = LogType.FileOnly);
    }

    /// <summary>
    /// Where a log entry goes; every value the callers use.
    /// </summary>
    public enum LogType
    {
        FileOnly,
        _FILE_ONLY,
        FILE,
        DebugOnly,
        USER,
        System,
        Diagnosis,
        FILE_AND_CONSOLE,
        FileAndDisplay,
        FileAndLog,
        ExceptMessageToLogAndMessageBox,
        InternalServiceIO,
        ANY,
        APPLICATION,
        ASL,
        ERROR,
        Error,
        Info,
        Log,
        Normal
    }
}
