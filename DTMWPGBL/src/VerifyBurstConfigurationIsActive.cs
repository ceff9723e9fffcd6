/*
 * Checks the device's burst settings against two fixed layouts and queues the matching wizard
 * page. Enter reads compat_update_per_0, divides it by 32000 and stores the result in the
 * update_rate item for the user to see or edit. OnNext validates that item and multiplies it back
 * by 32000. It then reads fifteen burst-related items in one asynchronous request, parses them
 * into the ushort fields and writes update_rate back. Finally it compares the fields with
 * ConfigureUpdateRate and DeviceVariableCodes constants, adds BurstConfigurationOneIsActive,
 * BurstConfigurationTwoIsActive or NonStandardOptimization, and calls the wizard callback.
 */
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Text;

namespace DTMWPGBL
{
    /// <summary>
    /// This class implements a WPF Page which derives from MethodPage.
    /// </summary>
    class VerifyBurstConfigurationIsActive : MethodPage
    {
        /// <summary>
        /// These fields are filled from the read in OnNext. An item missing from the response or
        /// holding a null value leaves its field at the value from an earlier OnNext, or at 0. A
        /// value that fails to parse sets it to 0, because ushort.TryParse writes the default on
        /// failure.
        /// </summary>
        private ushort _burstModeOne;
        private ushort _burstModeTwo;
        private ushort _burstModeThree;
        private ushort _commandNumOne;
        private ushort _commandNumTwo;
        private ushort _triggerModeOne;
        private ushort _triggerModeTwo;
        private ushort _burstVar;
        private ushort _burstVarOne;
        private ushort _burstVarTwo;
        private ushort _burstVarThree;
        private ushort _burstVarFour;
        private ushort _burstVarFive;
        private ushort _burstVarSix;
        private ushort _eventNotify;
        /// <summary>
        /// Device-side rate computed in OnNext as the user value times 32000; it is written to
        /// update_rate inside the burst read callback.
        /// </summary>
        private int _localUpdateRate;
        /// <summary>
        /// User-facing rate from Enter, the device value divided by 32000. It is also the value
        /// restored when the user leaves the field empty.
        /// </summary>
        private int _updateRateLocal;

        public VerifyBurstConfigurationIsActive(ILogger logger)
            : base(logger)
        {
        }
        /// <summary>
        /// Executed when this method is first loaded and entered by the wizard.
        /// Use this to initialize your page.
        /// </summary>
        public override void Enter()
        {
            //Enable the Widget
            Wizard.IsWidgetEnabled = true;

            // The button stays Initial until the read completes. OperationCancelled is registered
            // before the read so that each failure path below can invoke it by name.
            Wizard.SetActionButtonState(MethodPageButtonState.Initial);
            Wizard.AddAbortMethod("OperationCancelled", true);

            ItemCollection dataItemCollection = new ItemCollection();
            dataItemCollection.Add(new SOLRELIO.Data.Item("compat_update_per_0"));
            OperationContext context = new OperationContext();

            Controller.ReadAsync(context, dataItemCollection, delegate (SOLRELIO.Client.ReadResponse readResponse)
            {
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("VerifyBurstConfigurationIsActive :: ReadItems : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { });
                    return;
                }
                // Relies on compat_update_per_0 being in the result with a non-null value; text
                // that is not an integer aborts through OperationCancelled.
                if (!int.TryParse(readResponse.ResultCollection["compat_update_per_0"].Value.ToString(), out int updateRate))
                {
                    _Log.Error("VerifyBurstConfigurationIsActive :: Enter : updateRate value is null");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { });
                    return;
                }
                // Integer division drops the remainder. For example, 256000 gives 256000 / 32000 =
                // 8, while 100000 gives 3.
                _updateRateLocal = updateRate / 32000;

                if (Controller == null)
                {
                    _Log.Error("VerifyBurstConfigurationIsActive :: Enter : Controller is null");
                    return;
                }

                // The button becomes Normal only on this path; the failure branches above either
                // abort or leave it Initial.
                Controller.SetValue("update_rate", _updateRateLocal);
                Wizard.SetActionButtonState(MethodPageButtonState.Normal);
            });
        }
        /// <summary>
        /// Executed after the user clicks the "Next" button of the wizard.
        /// </summary>
        /// <param name="callback">Call this function after processing the method to instruct the wizard to step forward.</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Busy is set before any check. The Controller-null return leaves the button Busy and
            // never calls callback, so the wizard does not step forward.
            Wizard.SetActionButtonState(MethodPageButtonState.Busy);
            bool isResult = false;

            if (Controller == null)
            {
                _Log.Error("VerifyBurstConfigurationIsActive :: OnNext : Controller is Null.");
                return;
            }

            DataItem supplyVolItem = Controller.GetItem("update_rate") as DataItem;

            if (supplyVolItem == null || supplyVolItem.UserValue == null)
            {
                _Log.Error("SupplyVoltageValueSimulation :: OnNext : supplyVolItem or supplyVolItem.UserValue is Null.");
                Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { });
                return;
            }

            // An empty user value is rejected. A warning dialog names the parameter, the item is
            // reset to the value computed in Enter and marked not hot, and the button returns to
            // Normal so the user can try again on the same page.
            if (supplyVolItem.UserValue.Equals(string.Empty))
            {
                string label = supplyVolItem.Definition != null ? supplyVolItem.Definition.Label : supplyVolItem.Name;
                string resourceName = Controller.ResourceProvider.GetString(supplyVolItem.Name);
                string message = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} \n\nParameter : {1}", Controller.Device.ResourceProvider.GetString("empty_value_not_allowed_label"), Controller.Device.ResourceProvider.GetString(supplyVolItem.Definition.Label));
                Controller.Device.ShowUserDialog(message, "res_ApplicationTitle", MessageButtons.OK, MessageType.Warning, MessageDefault.Button1, false);
                supplyVolItem.SetUserValue(_updateRateLocal);
                supplyVolItem.IsHot = false;
                Wizard.SetActionButtonState(MethodPageButtonState.Normal);
                return;
            }
            // This reverses the scaling from Enter: a user value of 8 becomes 8 * 32000 = 256000.
            // Convert.ToInt32 throws on text that is not a number, and under the default unchecked
            // arithmetic, values above 67108 wrap when multiplied.
            int supplyVolINput = Convert.ToInt32(supplyVolItem.UserValue);
            _localUpdateRate = supplyVolINput * 32000;

            // All fifteen items are requested in one read. The callback below does all parsing and
            // page selection, so OnNext returns before any of it happens.
            ItemCollection burstModeList = new ItemCollection();
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_mode_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_mode_1"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_mode_2"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_cmd_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_cmd_1"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_trig_mode_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_trig_mode_1"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_vars_0_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_vars_1_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_vars_2_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_vars_3_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_vars_4_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_vars_5_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("compat_burst_vars_6_0"));
            burstModeList.Add(new SOLRELIO.Data.Item("event_notification_control_n"));

            Controller.ReadAsync(new SOLRELIO.Common.OperationContext(), burstModeList, delegate (SOLRELIO.Client.ReadResponse readResponse)
            {

                // A missing response aborts through OperationCancelled without calling callback,
                // so no next page is added.
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("VerifyBurstConfigurationIsActive :: ReadItems : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { });
                    return;
                }
                // Each block parses one item only when the response contains it with a non-null
                // value; otherwise its field keeps its old value.
                if (readResponse.ResultCollection.Contains("compat_burst_mode_0") && readResponse.ResultCollection["compat_burst_mode_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_mode_0"].Value.ToString(), out _burstModeOne);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_mode_1") && readResponse.ResultCollection["compat_burst_mode_1"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_mode_1"].Value.ToString(), out _burstModeTwo);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_mode_2") && readResponse.ResultCollection["compat_burst_mode_2"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_mode_2"].Value.ToString(), out _burstModeThree);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_cmd_0") && readResponse.ResultCollection["compat_burst_cmd_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_cmd_0"].Value.ToString(), out _commandNumOne);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_cmd_1") && readResponse.ResultCollection["compat_burst_cmd_1"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_cmd_1"].Value.ToString(), out _commandNumTwo);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_trig_mode_0") && readResponse.ResultCollection["compat_burst_trig_mode_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_trig_mode_0"].Value.ToString(), out _triggerModeOne);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_trig_mode_1") && readResponse.ResultCollection["compat_burst_trig_mode_1"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_trig_mode_1"].Value.ToString(), out _triggerModeTwo);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_vars_0_0") && readResponse.ResultCollection["compat_burst_vars_0_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_vars_0_0"].Value.ToString(), out _burstVar);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_vars_1_0") && readResponse.ResultCollection["compat_burst_vars_1_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_vars_1_0"].Value.ToString(), out _burstVarOne);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_vars_2_0") && readResponse.ResultCollection["compat_burst_vars_2_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_vars_2_0"].Value.ToString(), out _burstVarTwo);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_vars_3_0") && readResponse.ResultCollection["compat_burst_vars_3_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_vars_3_0"].Value.ToString(), out _burstVarThree);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_vars_4_0") && readResponse.ResultCollection["compat_burst_vars_4_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_vars_4_0"].Value.ToString(), out _burstVarFour);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_vars_5_0") && readResponse.ResultCollection["compat_burst_vars_5_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_vars_5_0"].Value.ToString(), out _burstVarFive);
                }
                if (readResponse.ResultCollection.Contains("compat_burst_vars_6_0") && readResponse.ResultCollection["compat_burst_vars_6_0"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["compat_burst_vars_6_0"].Value.ToString(), out _burstVarSix);
                }
                if (readResponse.ResultCollection.Contains("event_notification_control_n") && readResponse.ResultCollection["event_notification_control_n"].Value != null)
                {
                    isResult = ushort.TryParse(readResponse.ResultCollection["event_notification_control_n"].Value.ToString(), out _eventNotify);
                }

                if (Controller == null)
                {
                    return;
                }

                // The update rate is written back before the page choice, so it is set on every
                // branch, including NonStandardOptimization.
                Controller.SetValue("update_rate", _localUpdateRate);

                Wizard.SetActionButtonState(MethodPageButtonState.Busy);

                // First layout: burst mode one is WIRELESS_HART_ENABLED with command one
                // COMMAND_NUMBER and trigger mode one DISABLE. Burst modes two and three and event
                // notification are DISABLE. The burst variables, command two and trigger mode two
                // are not compared.
                if (_burstModeOne == ConfigureUpdateRate.WIRELESS_HART_ENABLED
                    && _commandNumOne == ConfigureUpdateRate.COMMAND_NUMBER
                    && _triggerModeOne == ConfigureUpdateRate.DISABLE
                    && _burstModeTwo == ConfigureUpdateRate.DISABLE
                    && _burstModeThree == ConfigureUpdateRate.DISABLE
                    && _eventNotify == ConfigureUpdateRate.DISABLE)
                {
                    Wizard.AddMethodPage("BurstConfigurationOneIsActive");
                    callback();
                }
                else
                if (_burstModeOne == ConfigureUpdateRate.WIRELESS_HART_ENABLED && _commandNumOne == ConfigureUpdateRate.COMMAND_NUMBER_9
                    && _triggerModeOne == ConfigureUpdateRate.DISABLE && _burstVar == DeviceVariableCodes.DEV_VAR_PRESSURE && _burstVarOne == DeviceVariableCodes.DEV_VAR_CUSTOM_SCALE
                    && _burstVarTwo == DeviceVariableCodes.DEV_VAR_SNSR_TEMP && _burstVarThree == DeviceVariableCodes.DEV_VAR_ELEC_TEMP && _burstVarFour == DeviceVariableCodes.DEV_VAR_SUPPLY
                    && _burstVarFive == DeviceVariableCodes.DEV_VAR_PCNT_RNG && _burstVarSix == DeviceVariableCodes.DEV_VAR_ANALOG_OUTPUT
                    && _burstModeTwo == ConfigureUpdateRate.WIRELESS_HART_ENABLED && _burstModeThree == ConfigureUpdateRate.DISABLE
                    && _commandNumTwo == ConfigureUpdateRate.COMMAND_NUMBER_48 && _triggerModeTwo == ConfigureUpdateRate.DISABLE && _eventNotify == ConfigureUpdateRate.DISABLE)
                {
                    // Reached only when the first layout did not match and every field fits the
                    // second layout. Burst modes one and two are enabled and mode three is
                    // disabled. Command one is COMMAND_NUMBER_9, with the seven variable slots in
                    // the fixed order PRESSURE, CUSTOM_SCALE, SNSR_TEMP, ELEC_TEMP, SUPPLY,
                    // PCNT_RNG and ANALOG_OUTPUT. Command two is COMMAND_NUMBER_48, and both
                    // trigger modes and event notification are DISABLE.
                    Wizard.AddMethodPage("BurstConfigurationTwoIsActive");
                    callback();
                }
                else
                {
                    // Any other combination falls through to here, including one with just two
                    // variable slots swapped; each branch adds exactly one page before calling
                    // callback.
                    Wizard.AddMethodPage("NonStandardOptimization");
                    callback();
                }
            });

        }
    }
}
