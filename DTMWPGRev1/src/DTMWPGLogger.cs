/*
 * Implements ILogger by forwarding each message to the DTM's Log method with a level name; the
 * LogType argument is ignored.
 */
namespace DTMWPGRev1 {
    using System;
    using SOLRELIO.Util;

    public class DTMWPGLogger : ILogger {
        private IWPGDeviceDtm _DtmBO;

        public DTMWPGLogger(IWPGDeviceDtm dtmBO) {
            _DtmBO = dtmBO;

        }

        #region ILogger members


        public void Debug(string message, LogType type) {
            _DtmBO.Log("Debug", message);
        }


        public void Info(string message, LogType type) {
            _DtmBO.Log("Info", message);
        }


        public void Warning(string message, LogType type) {
            _DtmBO.Log("Warning", message);
        }


        public void Error(string message, LogType type) {
            _DtmBO.Log("Error", message);
        }


        public void Fatal(string message, LogType type) {
            _DtmBO.Log("Fatal", message);
        }


        public void Exception(string message, Exception ex, LogType type) {
            // Exceptions are logged at the "Error" level, with the exception's text appended
            // directly to the message and no separator between them.
            _DtmBO.Log("Error", message + ex);
        }

        public void EnterBlockMessage(string message, LogType type) {
            _DtmBO.Log("EnterBlock", message);
        }

        public void LeaveBlockMessage(string message, LogType type) {
            _DtmBO.Log("LeaveBlock", message);
        }

        #endregion
    }
}
