/*
 * Handles a dial calibration that was aborted or failed. On entry it writes dial_update_rate 1. If
 * that write is not good, it flags the page as errored and shows the first warning or error
 * message from the response in AbortLayoutLabel1. OnNext reads that flag: when set, it goes
 * straight to MethodCancelPage. Otherwise it switches the visible layouts, writes dial_trim_mode 0
 * and moves on to DisableDialCalibration.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Util;
using SOLRELIO.UI;
using SOLRELIO.Device;

namespace DTMWPGBL
{
    /// <summary>
    /// Display Information About Dilal Calibration Failed Or Aborted
    /// </summary>
    public class DialCalibrationAbortPage : MethodPage
    {
        /// <summary>
        /// Set only in the Enter write callback when the write's status is not good, and never
        /// cleared here.
        /// </summary>
        bool _IsError;
        /// <summary>
        /// Constructor
        /// </summary>
        public DialCalibrationAbortPage(ILogger logger)
            : base(logger)
        {
        }

        public override void Enter()
        {
            ///// Write dial update rate to 1
            ItemValueCollection item = new ItemValueCollection();
            item.Add(new ItemValue("dial_update_rate", 1));
            Controller.WriteAsync(new OperationContext(), item, writeResponse =>
            {
                // Any status that is not good sets _IsError. Status 5100 then returns at once, so
                // nothing is logged and the label is left unchanged.
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    _IsError = true;
                    if (writeResponse.Status == 5100)////(Unreachable)
                    {
                        return;
                    }

                }

                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    _IsError = true;
                    _Log.Error(string.Format("DialCalibrationAbortPage :: Enter : Write is Failed and Response status code is {0}", writeResponse.Status.Code), LogType.ASL);
                    // Picks the first result whose status classification, compared in lower case,
                    // is warning or error. Null results and results without a classification are
                    // skipped, and objResult is null when none match.
                    var objResult = writeResponse.ResultCollection.ToList().Where(RC => RC != null && RC.StatusCode != null && !string.IsNullOrEmpty(RC.StatusCode.Classification) && (RC.StatusCode.Classification.ToLower().Equals("warning") || RC.StatusCode.Classification.ToLower().Equals("error"))).FirstOrDefault();
                    var stringDispplayResult = string.Empty;
                    if ((Controller == null) || (Controller.ResourceProvider == null))
                    {
                        _Log.Error("DialCalibrationAbortPage :: Enter : writeCompleted is null", LogType.ASL);
                        return;
                    }

                    // With no match the classification is empty, so the label below is set to an
                    // empty string. Otherwise the status message is treated as a resource key and
                    // localized.
                    var stringDispplsayResult = objResult != null ? objResult.StatusCode.Classification : string.Empty;
                    if (stringDispplsayResult.ToLower().Equals("error") || stringDispplsayResult.ToLower().Equals("warning"))
                    {
                        if ((Controller == null) || (Controller.ResourceProvider == null))
                        {
                            stringDispplayResult = objResult.StatusCode.Message;
                        }
                        else
                        {
                            stringDispplayResult = Controller.ResourceProvider.GetString(objResult.StatusCode.Message);
                        }
                    }
                    IControl ctrlRow = Controller.GetControl("AbortLayoutLabel1");
                    if (ctrlRow != null)
                    {

                        var labelRow = ctrlRow as StaticTextBlock;
                        if (labelRow != null)
                        {
                            labelRow.SetLabelText(stringDispplayResult);
                        }
                    }
                }
            });
            // These are requested right after the write is issued, not inside its callback.
            Wizard.SetActionButtonState(MethodPageButtonState.Next);
            Wizard.SetActionButtonState(MethodPageButtonState.Abort);

        }
        public override void OnNext(LoadNextCallback callback)
        {
            // An errored entry skips the trim-mode reset and goes straight to MethodCancelPage.
            if (_IsError)
            {
                Wizard.AddMethodPage("MethodCancelPage");
                callback.Invoke();
                return;
            }
            // The layouts are swapped before the trim-mode write is issued.
            HandleVisible();
            Wizard.SetActionButtonState(MethodPageButtonState.Back);
            Wizard.SetActionButtonState(MethodPageButtonState.Abort);

            ///// Write normal dial trim mode
            ItemValueCollection item = new ItemValueCollection();
            item.Add(new ItemValue("dial_trim_mode", 0));
            Controller.WriteAsync(new OperationContext(), item, writeResponse =>
            {
                if ((writeResponse == null) || writeResponse.ResultCollection == null)
                {
                    _Log.Error("DialCalibrationAbortPage :: OnNext : writeCompleted is null", LogType.ASL);
                    Wizard.ProcessAbortMethod("MethodCancelPage", true, abortCallback => { });
                    return;
                }

                // On failure LoadAbortOrErrorPageAfterWriteFail is given MethodCancelPage and
                // ErrorPage as the two possible targets. On success DisableDialCalibration is
                // queued before callback runs.
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    _Log.Error(string.Format("DialCalibrationAbortPage :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code), LogType.ASL);
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty,"MethodCancelPage", "ErrorPage", callback);
                    return;
                }
                Wizard.AddMethodPage("DisableDialCalibration");
                callback.Invoke();
            });
        }

        /// <summary>
        /// Hides VerifyCalibrateAbortLayout and shows DialDisableinProgressLayout. If the first
        /// control is missing, it returns before touching the second; a missing control is only
        /// logged, never aborted.
        /// </summary>
        private void HandleVisible()
        {
            if (Controller == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Controller is Null", LogType.ASL);
                return;
            }

            var ctrl = Controller.GetControl("VerifyCalibrateAbortLayout");
            if (ctrl == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Unable to get the VerifyCalibrateAbortLayout is Null.", LogType.ASL);
                return;
            }
            ctrl.Visible = false;

            var ctrl3 = Controller.GetControl("DialDisableinProgressLayout");
            if (ctrl3 == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Unable to get the DialDisableinProgressLayout value is Null.", LogType.ASL);
                return;
            }
            ctrl3.Visible = true;
        }
    }
}
