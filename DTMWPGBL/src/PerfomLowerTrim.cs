/*
 * Writes the value 600 to high_power_timeout when Next is clicked. AppliedCalibration routes to
 * this page when its trim-points write returns one of its listed statuses. The write uses a
 * default OperationContext rather than the high priority the other pages set. On success
 * StabalizeMeasurement is added and the callback loads it; otherwise an abort or error page is
 * shown.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Client;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Controls;

namespace DTMWPGBL
{
    //---------------------------------------------------------------------
    // PerfomLowerTrim
    //---------------------------------------------------------------------
    
    class PerfomLowerTrim : MethodPage
    {
        public PerfomLowerTrim(ILogger logger) : base(logger)
        {

        }

        //---------------------------------------------------------------------
        // OnNext
        // This method is called when the Next button is clicked for this page.
        // then you can load whatever page you need for the result to this action.
        //---------------------------------------------------------------------
        public override void OnNext(LoadNextCallback callback)
        {
            ItemValueCollection writeinput = new ItemValueCollection();
            writeinput.Add(new ItemValue("high_power_timeout", 600));

            Controller.WriteAsync(new OperationContext(), writeinput, delegate (WriteResponse writeRespons)
            {
                if ((writeRespons == null) || (writeRespons.ResultCollection == null))
                {
                    _Log.Error("CalibrateOptions :: OnNext : writeCompleted is null");
                    Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                    {

                    });
                    return;
                }
                // Success is judged by the item's own status, while the log line shows the
                // response's overall code.
                if (!StatusCode.IsGood(writeRespons.ResultCollection["high_power_timeout"].StatusCode))
                {
                    _Log.Error(string.Format("CalibrateOptions :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code));
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }

                Wizard.AddMethodPage("StabalizeMeasurement");
                callback();
            });

        }
    }
}
