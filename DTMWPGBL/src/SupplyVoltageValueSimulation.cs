/*
 * Reads the drilled supply-voltage value, units, PDQ and limit status from the device, shows them,
 * and checks the voltage the user enters. Enter issues one asynchronous read; its callback keeps
 * the voltage as a float for later restores, passes the limit-status and PDQ results to the
 * following pages through the controller objects "drilledSupplyLs" and "drilledSupplyPdq", and
 * pushes each result into its matching data item. Next and Cancel are offered only after the whole
 * callback succeeds. OnNext rejects an empty or malformed entry by restoring the read value, and
 * otherwise stores the entry under "supplVoltageUserValue" for SupplyVoltagePDQStatus.OnNext to
 * write.
 */
namespace DTMWPGBL
{
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.Device;
        using SOLRELIO.UI;
    using SOLRELIO.Util;
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// class for SupplyVoltageValueSimulation
    /// </summary>
    public class SupplyVoltageValueSimulation : MethodPage
    {
        #region private members

        /// <summary>
        /// Stores Drilled supply voltage value
        /// </summary>
        private float _drilledSupplyValue;

        #endregion private members

        #region Constructor

        /// <summary>
        /// Initializes an instance of SupplyVoltageValueSimulation page
        /// </summary>
        /// <param name="logger">logger to log the information</param>
        public SupplyVoltageValueSimulation(ILogger Logger)
            : base(Logger)
        {
        }

        #endregion Constructor
        /// <summary>
        /// Simulate Supply Voltage :- Device Enter Method Triggered)
        /// </summary>
        public override void Enter()
        {
            // Input is locked with only Next offered while the read is pending, and the abort
            // method is registered under the name that the ProcessAbortMethod calls on these pages
            // pass.
            Wizard.IsWidgetEnabled = false;       
            Wizard.SetActionButtonState(MethodPageButtonState.OnlyNext);
            Wizard.AddAbortMethod("AbortSupplyVoltageSimulation", true);

            // Items list for Supply Voltage Value,limit status,PDQ Status
            ItemCollection items = new ItemCollection();
            // All four items are read in one request; the checks below require the value, LS and
            // PDQ results, while units is only copied into its data item if it comes back.
            items.Add(new Item("drilled_supply_voltage_value"));
            items.Add(new Item("drilled_supply_voltage_units"));
            items.Add(new Item("drilled_supply_voltage_PDQ"));
            items.Add(new Item("drilled_supply_voltage_LS"));
            this.Controller.ReadAsync(new OperationContext(), items, new DeviceReadCallback(readresponse =>
            {
                // Failures are checked in order: null response, missing value result, error
                // status, null value, unparsable value; each logs and aborts before input is
                // re-enabled.
                if (readresponse == null || readresponse.ResultCollection == null)
                {
                    this._Log.Error("SupplyVoltageValueSimulation :: Enter : readresponse or  readresponse.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback =>
                    {
                        return;
                    });
                    return;
                }

                if (!readresponse.ResultCollection.Contains("drilled_supply_voltage_value"))
                {
                    this._Log.Error("SupplyVoltageValueSimulation :: Enter : readresponse or  readresponse.ResultCollection is Null.");
                    Wizard.ProcessAbortMethods(abortmethodcallback =>
                    {
                        return;
                    });
                    return;
                }
                if (StatusCode.IsError(readresponse.Status))
                {
                    _Log.Error(string.Format("SupplyVoltageValueSimulation :: Enter : Read is Failed , StatusCode is {0}", readresponse.Status.Code));
                    Wizard.ProcessAbortMethods(abortmethodcallback =>
                    {
                        return;
                    });
                    return;
                }
                if (readresponse.ResultCollection["drilled_supply_voltage_value"].Value == null)
                {
                    _Log.Error("SupplyVoltageValueSimulation :: Enter : readresponse or  readresponse.ResultCollection value is Null.");
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback =>
                    {
                        return;
                    });
                    return;
                }
                // TryParse writes straight into the field that OnNext later uses to restore a
                // rejected entry; if parsing fails the field holds 0, but the simulation aborts.
                if (!float.TryParse(readresponse.ResultCollection["drilled_supply_voltage_value"].Value.ToString(), out this._drilledSupplyValue))
                {
                    _Log.Error("SupplyVoltageValueSimulation :: Enter : _drilledSupplyValue is Null.");
                    Wizard.ProcessAbortMethods(abortmethodcallback =>
                    {
                        return;
                    });
                    return;
                }

                // Retriving the value for Drilled limited status
                var itemValueResult = (from R1 in readresponse.ResultCollection where R1.Name == "drilled_supply_voltage_LS" select R1).FirstOrDefault();
                if (itemValueResult == null || itemValueResult.Value == null)
                {
                    _Log.Error("SupplyVoltageValueSimulation :: Enter : itemValueResult.Value is null");
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback =>
                    {
                        return;
                    });
                    return;
                }

                // A null controller here only logs and returns, leaving input disabled.
                if (Controller == null)
                {
                    _Log.Error("SupplyVoltageValueSimulation :: Enter : Controller is Null");
                    return;
                }

                // The whole ItemValueResult is stored, not just its value;
                // SupplyVoltageLimitStatus.Enter casts it back and parses its Value.
                Controller.SetObject("drilledSupplyLs", itemValueResult);

                // Retriving the value for Drilled PDQ status
                itemValueResult = (from RC in readresponse.ResultCollection where RC.Name == "drilled_supply_voltage_PDQ" select RC).FirstOrDefault();
                if (itemValueResult == null || itemValueResult.Value == null)
                {
                    _Log.Error("SupplyVoltageValueSimulation :: Enter : itemValueResult.Value is null");
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback =>
                    {
                        return;
                    });
                    return;
                }

                // Stored the same way for SupplyVoltagePDQStatus.Enter to cast back and parse.
                Controller.SetObject("drilledSupplyPdq", itemValueResult);

                // Each result that has a data item of the same name gets its device value, so the
                // edit field starts with what the device reported; results without a data item are
                // skipped.
                foreach (ItemValueResult itemValue in readresponse.ResultCollection)
                {
                    if (itemValue != null)
                    {
                        DataItem dataItems = this.Controller.GetItem(itemValue.Name) as DataItem;
                        if (dataItems != null)
                        {
                            dataItems.SetDeviceValue(itemValue);
                        }
                    }
                }
                // Input and the Next and Cancel buttons come back only when every check above has
                // passed.
                Wizard.IsWidgetEnabled = true;
                Wizard.SetActionButtonState(MethodPageButtonState.NextCancel);
            }));
        }
        /// <summary>
        /// OnNext()
        /// </summary>
        /// <param name="callback">callback is function pointer</param>
        public override void OnNext(LoadNextCallback callback)
        {
            if (Controller == null)
            {
                _Log.Error("PressureValueSimulation :: OnNext : Controller is Null");
                return;
            }

            // Retrieving the supply voltage Value
            DataItem supplyVolItem = Controller.GetItem("drilled_supply_voltage_value") as DataItem;

            // A missing item or user value makes OnNext return without a message and without
            // calling callback, so the wizard stays on this page.
            if (supplyVolItem == null || supplyVolItem.UserValue == null)
            {
                _Log.Error("SupplyVoltageValueSimulation :: OnNext : supplyVolItem or supplyVolItem.UserValue is Null.");
                return;
            }

            // Check if Dialed current user value is empty,then restore the device data
            if ((supplyVolItem.UserValue).Equals(string.Empty))
            {
                // An empty entry shows a warning and puts back the voltage read in Enter;
                // returning without callback keeps the user on this page to try again.
                string itemLabel = supplyVolItem.Definition != null ? supplyVolItem.Definition.Label : supplyVolItem.Name;
                var invalidDataToolTip = Controller.ResourceProvider.GetString(supplyVolItem.Name);

                MessageBox.Show(string.Format("{0} \n\nParameter : {1}", this.Controller.Device.ResourceProvider.GetString("empty_value_not_allowed_label"), this.Controller.Device.ResourceProvider.GetString(supplyVolItem.Definition.Label)), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                supplyVolItem.SetUserValue(this._drilledSupplyValue);
                supplyVolItem.IsHot = false;  // setting the flag IsHot manually to false bcz value is restored to its initial value
                Wizard.SetActionButtonState(MethodPageButtonState.NextCancel);
                return;
            }
            // Check if Dialed  value doesn't match with the input mask and restore the device data
            if (supplyVolItem.IsInvalidData || (supplyVolItem.UserValue.ToString() == "NaN"))
            {
                // An entry the data item marks invalid, or whose text is "NaN", is restored the
                // same way with an input-mask warning; for example, if Enter read 24.5, the field
                // shows 24.5 again and the page stays.
                string itemLabel = supplyVolItem.Definition != null ? supplyVolItem.Definition.Label : supplyVolItem.Name;
                var invalidDataToolTip = Controller.ResourceProvider.GetString(supplyVolItem.Name);
                MessageBox.Show(string.Format("{0} \n\nParameter : {1}", this.Controller.Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask"), this.Controller.Device.ResourceProvider.GetString(supplyVolItem.Definition.Label)), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                supplyVolItem.SetUserValue(this._drilledSupplyValue);
                supplyVolItem.IsHot = false;  // setting the flag IsHot manually to false bcz value is restored to its initial value
                Wizard.SetActionButtonState(MethodPageButtonState.NextCancel);
                return;
            }
            // The raw UserValue is stored without converting it to float, and
            // SupplyVoltagePDQStatus.OnNext writes it unchanged as supply_voltage_value.
            Controller.SetObject("supplVoltageUserValue", supplyVolItem.UserValue);
            callback();
        }
    }
}
