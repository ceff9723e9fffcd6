/*
 * Decides where the wizard goes by checking two device items in order. GetFlow reads
 * write_protect. Only when that is a readable integer other than 1 does it issue a second read, of
 * lock_device_status_codes, from inside the first callback. Write protection takes priority: value
 * 1 routes to WriteProtectionPage, a nonzero lock code to HARTLockPage, and otherwise
 * LinearFlowPage. Any bad status, missing item or non-integer value at either step routes to
 * MethodCancelPage, and each path calls the callback once.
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
    public class VerifyWriteandHartLock : MethodPage
    {

        #region Public Methods

        public VerifyWriteandHartLock(ILogger logger)
            : base(logger)
        {
        }

        public override void GetFlow(GenericCallback callback)
        {
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item("write_protect"));
            Controller.ReadAsync(new OperationContext(), itemCollection, delegate(SOLRELIO.Client.ReadResponse readResponse)
            {
                //Read Communication Failed Response
                if (!StatusCode.IsGood(readResponse.Status))
                {
                    _Log.Info(String.Format("AcknowledgeOverPressure :: OnNext : Failed to read, response code is {0}.", readResponse.Status.Code), LogType.InternalServiceIO);
                    callback("MethodCancelPage");
                    return;
                }

                // The item is checked for presence and a non-null value before it is parsed, so a
                // response missing write_protect cancels instead of reaching the parse.
                if (!readResponse.ResultCollection.Contains("write_protect") ||
                    readResponse.ResultCollection["write_protect"].Value == null)
                {
                    _Log.Error("AcknowledgeOverPressureFlow :: GetFlow : WriteProtectStatus Item doesn't contain in  ReadAsync.ResultCollection is Null.", LogType.InternalServiceIO);
                    callback("MethodCancelPage");
                    return;
                }
                int value = -1;

                // Parsing goes through ToString, so a boxed integer or numeric text both work.
                if (!Int32.TryParse(readResponse.ResultCollection["write_protect"].Value.ToString(), out value))
                {
                    _Log.Error(String.Format("AcknowledgeOverPressureFlow :: GetFlow : Failed to convert WriteProtectStatus value {0} ", value), LogType.InternalServiceIO);
                    callback("MethodCancelPage");
                    return;
                }
                //WriteProtectStatus value will be 1to indicate that the device is write protected. Flow Navigate from WriteProtectPage
                if (value == 1)
                {
                    // Only exactly 1 means write protected here: a value of 2 or 0 falls through
                    // to the lock check, unlike the lock code below, where any nonzero value
                    // counts.
                    callback("WriteProtectionPage");
                    return;
                }

                // This callback captures the same collection, which is cleared and reused so the
                // second read asks only for the lock status.
                itemCollection.Clear();
                // Check for HART Lock.
                 
                itemCollection.Add(new Item("lock_device_status_codes"));
                Controller.ReadAsync(new OperationContext(), itemCollection, delegate(SOLRELIO.Client.ReadResponse readResponse1)
                {
                    //Read Communication Failed Response
                    if (!StatusCode.IsGood(readResponse1.Status))
                    {
                        _Log.Info(String.Format("AcknowledgeOverPressure :: OnNext : Failed to read , response code is {0}.", 
                            readResponse1.Status.Code), LogType.InternalServiceIO);
                        callback("MethodCancelPage");
                        return;
                    }

                    // Same presence and null checks as for write_protect.
                    if (!readResponse1.ResultCollection.Contains("lock_device_status_codes") ||
                        readResponse1.ResultCollection["lock_device_status_codes"].Value == null)
                    {
                        _Log.Error("AcknowledgeOverPressureFlow :: GetFlow : lock_device_status_codes Item doesn't contain in  ReadAsync.ResultCollection is Null.", LogType.InternalServiceIO);
                        callback("MethodCancelPage");
                        return;
                    }
                    int value1 = -1;
                    if (!Int32.TryParse(readResponse1.ResultCollection["lock_device_status_codes"].Value.ToString(), out value1))
                    {
                        _Log.Error(String.Format("AcknowledgeOverPressureFlow :: GetFlow : Failed to convert lock_device_status_codes value {0} ", value1), LogType.InternalServiceIO);
                        callback("MethodCancelPage");
                        return;
                    }
                    //HartLockStatus value will be '1' to indicate that the device is configuration locked by HART command.
                    if (value1 != 0)
                    {
                        // Any nonzero lock code, not only 1, leads to HARTLockPage; for example, 3
                        // goes here.
                        callback("HARTLockPage");
                        return;

                    }

                    // Reached only when write_protect is not 1 and the lock code is 0.
                    callback("LinearFlowPage");
                    return;
                });

                return;
            }); 
        }

        #endregion
    }
}
