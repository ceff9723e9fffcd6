/*
 * Supplies a fixed DTM version string as a print-report item: Read stores the string through
 * SetValue, marks the item's status good and then passes that status to the caller's callback.
 */
using System;
using SOLRELIO.DTM;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    public class DTMRevisonMediator : PrintItem
    {
        #region Constructor

        public DTMRevisonMediator(string name, DeviceDTMBase dtm, ILogger logger)
            : base(name, dtm, logger)
        {
        }

        #endregion

       
        /// <summary>
        /// This method reads the DTM Version and adds it to the print report.
        /// </summary>
        /// <param name="callback"></param>
        public override void Read(PrintItemReadDelegate callback)
        {
            string dtmVersion = "1.0.2";
            if (string.IsNullOrEmpty(dtmVersion))
            {
                _Log.Error("DTMRevisonMediator :: Read : dtmVersion is Null.", LogType.ANY);
                return;
            }

            SetValue(dtmVersion);
            // The status is set before the callback runs, so the callback receives Good.
            _Status = StatusCode.Good;
            callback(_Status);
        }
    }
}
