/*
 * Chooses the next wizard page from the device's lock status. GetFlow reads
 * lock_device_status_codes, parses it as an integer and stores it on the controller under the key
 * lock. It then passes LockedUnlockOptions to the callback for any nonzero value, or
 * UnlockedLockOptions for zero. A bad read status, missing value or non-integer value sends
 * MethodCancelPage instead.
 */
using System;

using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Device;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    class LockUnlockGetFlow : MethodPage
    {
        public delegate void ReadResultCallback(ReadResponse response);

        #region Public Methods

        public LockUnlockGetFlow(ILogger logger)
            : base(logger)
        {
        }

        /// <summary>
        /// The callback receives a page name rather than this method loading a page; every path
        /// except a null Controller after the read calls it exactly once.
        /// </summary>
        public override void GetFlow(GenericCallback callback)
        {
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item("lock_device_status_codes"));
            Controller.ReadAsync(new OperationContext(), itemCollection,
               delegate(SOLRELIO.Client.ReadResponse readResponse)
               {
                   //Read Communication Failed Response
                   if (!StatusCode.IsGood(readResponse.Status))
                   {
                       _Log.Error(String.Format("RestoreDefaultSettings :: GetFlow : Write is Failed and Response status code is {0}", readResponse.Status.Code), LogType.InternalServiceIO);
                       callback("MethodCancelPage");
                       return;
                   }

                   if ((readResponse == null) || (readResponse.ResultCollection == null))
                   {
                       _Log.Error(("LockUnlockGetFlow :: GetFlow : ReadAsync or  ReadAsync.ResultCollection is Null."), LogType.InternalServiceIO);
                       callback("MethodCancelPage");
                       return;
                   }
                   if (readResponse.ResultCollection["lock_device_status_codes"].Value == null)
                   {
                       _Log.Error(("LockUnlockGetFlow :: GetFlow : ReadAsync or  ReadAsync.ResultCollection is Null."), LogType.InternalServiceIO);
                       callback("MethodCancelPage");
                       return;
                   }
                   int lockValue = -1;
                   // The value is parsed from its string form, so a boxed integer 1 or the text
                   // "1" both give 1. Text such as "1.0" fails the parse and goes to
                   // MethodCancelPage.
                   if (!Int32.TryParse(readResponse.ResultCollection["lock_device_status_codes"].Value.ToString(), out lockValue))
                   {
                       _Log.Error(String.Format("LockUnlockGetFlow :: OnNext : Unable to get the value from object {0}", readResponse.ResultCollection["lock_device_status_codes"].Value), LogType.InternalServiceIO);
                       callback("MethodCancelPage");
                       return;
                   }
                   if (Controller == null)
                   {
                       _Log.Error(("LockUnlockGetFlow :: GetFlow : Controller is Null"), LogType.InternalServiceIO);
                       return;
                   }
                   // Stored before branching, so the parsed value is set on Controller on both the
                   // locked and unlocked paths.
                   Controller.SetObject("lock", lockValue);
                    //lock value set as '1' if the Device is Locked . Flow Navigate from LockedUnlockOptions Page
                   if (lockValue != 0)
                   {
                       // Any nonzero code counts as locked, so 2 leads here as well as 1; only 0
                       // goes to UnlockedLockOptions.
                       callback("LockedUnlockOptions");
                       return;
                   }
                   callback("UnlockedLockOptions");
                   return;
               }
           );

        }

        #endregion
    }
}
