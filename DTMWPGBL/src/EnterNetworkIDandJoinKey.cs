/*
 * Runs a wizard page where the user enters a network ID and four join keys and sends them to the
 * device. Enter clears the join-key fields to "00000000", reads the device's network_id into
 * _NetWorkId and the network_id field, and then unlocks the page. OnNext validates the bound
 * fields and writes the four join keys. Only if that succeeds does it write network_id, and only
 * after that does it read join_mode and wireless_control_mode to pick the next page. Each step
 * runs inside the previous read or write callback, so the order is fixed. Rejected input is put
 * back to the cached network ID or the zero key.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.HART;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Documents;


namespace DTMWPGBL
{
    class EnterNetworkIDandJoinKey : MethodPage
    {
        /// <summary>
        /// Network ID read from the device in Enter; it stays 0 until that read parses.
        /// ResetDeviceValues writes it back into the network_id field when the user's entry is
        /// rejected.
        /// </summary>
        private int _NetWorkId;

        public EnterNetworkIDandJoinKey(ILogger Logger) : base(Logger)
        {
        }

        public override void Enter()
        {
            // Buttons stay blocked until the network_id read below succeeds; the read callback
            // sets them back to Allowed.
            Wizard.SetActionButtonState(MethodPageButtonState.NotAllowed);
            // The abort method is removed and then re-added, so entering the page again does not
            // leave an earlier "OperationCancelled" registration next to the new one.
            Wizard.RemoveAbortMethod("OperationCancelled");
            Wizard.AddAbortMethod("OperationCancelled", true);

            // If Controller is null, Enter returns with the buttons still NotAllowed, so the page
            // cannot be advanced.
            if (Controller == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: Enter : Controller is Null.");
                return;
            }

            // Reset the join key text boxes
            Controller.SetValue("join_key_1", "00000000");
            Controller.SetValue("join_key_2", "00000000");
            Controller.SetValue("join_key_3", "00000000");
            Controller.SetValue("join_key_4", "00000000");

            // Only network_id is read here; the join keys are never read back and always start
            // from the zero value set above.
            ItemCollection networkTagVariable = new ItemCollection
            {
                new Item("network_id")
            };

            Controller.ReadAsync(new OperationContext(), networkTagVariable, delegate (ReadResponse readResponse)
            {
                // A null response or result collection runs every registered abort method. A bad
                // status, a missing value or a non-numeric value runs only "OperationCancelled".
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("EnterNetworkIDandJoinKey :: OnNext : UserValue is Null.");
                    Wizard.ProcessAbortMethods(delegate { });
                    return;
                }
                if (!StatusCode.IsGood(readResponse.Status))
                {
                    _Log.Info("EnterNetworkIDandJoinKey :: Enter : ReadAsync ,readResponse or  readResponse.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, delegate { });
                    return;
                }
                if (!readResponse.ResultCollection.Contains("network_id") || readResponse.ResultCollection["network_id"].Value == null)
                {
                    _Log.Info("EnterNetworkIDandJoinKey :: Enter : network_id Item doesn't contain or ResultCollection value is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, delegate { });
                    return;
                }
                // The value is parsed from its text form: a value of 1229 becomes "1229" and then
                // 1229, while non-numeric text aborts the page.
                if (!int.TryParse(readResponse.ResultCollection["network_id"].Value.ToString(), out this._NetWorkId))
                {
                    _Log.Error("EnterNetworkIDandJoinKey :: Enter : network_id is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, delegate { });
                    return;
                }

                // Controller is checked again because this callback runs after the asynchronous
                // read completes, not during Enter.
                if (Controller == null)
                {
                    _Log.Error("EnterNetworkIDandJoinKey :: Enter : Controller is Null.");
                    return;
                }

                // Seeds the editable network_id field with the device's current ID.
                Controller.SetValue("network_id", this._NetWorkId);

                // Widgets and Next are enabled only on this success path, so the user cannot act
                // before the device ID is known.
                Wizard.IsWidgetEnabled = true;
                Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
            });
        }

        /// <summary>
        /// Validates input, then chains three device operations through callbacks: write the join
        /// keys, write network_id, read the join and wireless modes. The wizard callback is called
        /// only at an exit that has added a page or handed off to an error page.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            bool validUserData = ValidateUserInputData();

            // On invalid input the buttons are re-allowed and the callback is not called, so the
            // wizard stays on this page for the user to correct the values.
            if (!validUserData)
            {
                Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
                return;
            }

            // Widgets stay disabled while the writes are in flight, so the values cannot change
            // after they are collected below.
            Wizard.IsWidgetEnabled = false;

            if (Controller == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: OnNext : Controller is Null");
                return;
            }

            // network_id's UserValue is captured now but written only after the device accepts the
            // join keys.
            DataItem networkID = Controller.GetItem("network_id") as DataItem;
            if (networkID == null || networkID.UserValue == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: OnNext : networkID Or networkID.UserValue is Null.");
                Wizard.ProcessAbortMethods(delegate { });
                return;
            }

            // The four join keys are fetched in the same way; any missing item or null UserValue
            // runs every abort method.
            DataItem joinKey1 = Controller.GetItem("join_key_1") as DataItem;
            if (joinKey1 == null || joinKey1.UserValue == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: OnNext : joinKey1 Or joinKey1.UserValue is Null.");
                Wizard.ProcessAbortMethods(delegate { });
                return;
            }

            DataItem joinKey2 = Controller.GetItem("join_key_2") as DataItem;
            if (joinKey2 == null || joinKey2.UserValue == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: OnNext : joinKey2 Or joinKey2.UserValue is Null.");
                Wizard.ProcessAbortMethods(delegate { });
                return;
            }

            DataItem joinKey3 = Controller.GetItem("join_key_3") as DataItem;
            if (joinKey3 == null || joinKey3.UserValue == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: OnNext : joinKey3 Or joinKey3.UserValue is Null.");
                Wizard.ProcessAbortMethods(delegate { });
                return;
            }

            DataItem joinKey4 = Controller.GetItem("join_key_4") as DataItem;
            if (joinKey4 == null || joinKey4.UserValue == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: OnNext : joinKey4 Or joinKey4.UserValue is Null.");
                Wizard.ProcessAbortMethods(delegate { });
                return;
            }

            // All four keys go in one write request, so a failure in any key is reported in the
            // same response.
            ItemValueCollection itemValueCollection = new ItemValueCollection
            {
                new ItemValue("join_key_1", joinKey1.UserValue),
                new ItemValue("join_key_2", joinKey2.UserValue),
                new ItemValue("join_key_3", joinKey3.UserValue),
                new ItemValue("join_key_4", joinKey4.UserValue)
            };
            //Adding progress bar and hiding remaining items
            HandleVisible();

            //Disabling the action button causes problem in keeping in sync with adding progress bar
            Wizard.SetActionButtonState(MethodPageButtonState.NotAllowed);
            Wizard.SetActionButtonState(MethodPageButtonState.Processing);

            // The first write sends the join keys; everything after it happens inside this
            // callback.
            Controller.WriteAsync(new OperationContext() { Priority = Priorities.Normal }, itemValueCollection, delegate (WriteResponse writeResponse)
            {
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("EnterNetworkIDandJoinKey :: OnNext : UserValue is Null.");
                    Wizard.ProcessAbortMethods(delegate { });
                    return;
                }
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    _Log.Error(string.Format("EnterNetworkIDandJoinKey :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                    // On a failed status the per-item codes are checked. ERR_ACCESS_RESTRICTED on
                    // join_key_1, or on any of keys 2 to 4, re-allows the buttons, queues
                    // join_error_1_page and calls the callback to load it.
                    if (writeResponse.ResultCollection.Contains("join_key_1") && writeResponse.ResultCollection["join_key_1"].StatusCode.SpecErrorCode == CommErrorCode.ERR_ACCESS_RESTRICTED)
                    {
                        Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
                        Wizard.AddMethodPage("join_error_1_page");
                        callback();
                        return;
                    }
                    else if ((writeResponse.ResultCollection.Contains("join_key_2") && writeResponse.ResultCollection["join_key_2"].StatusCode.SpecErrorCode == CommErrorCode.ERR_ACCESS_RESTRICTED)
                    || (writeResponse.ResultCollection.Contains("join_key_3") && writeResponse.ResultCollection["join_key_3"].StatusCode.SpecErrorCode == CommErrorCode.ERR_ACCESS_RESTRICTED)
                    || writeResponse.ResultCollection.Contains("join_key_4") && writeResponse.ResultCollection["join_key_4"].StatusCode.SpecErrorCode == CommErrorCode.ERR_ACCESS_RESTRICTED)
                    {
                        Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
                        Wizard.AddMethodPage("join_error_1_page");
                        callback();
                        return;
                    }
                    else
                    {
                        // Any other write failure is passed to the wizard with the
                        // "OperationCancelled" abort name, the "ErrorPage" name and the callback,
                        // which chooses and loads the outcome.
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    }
                    return;
                }
                // The collection is reused: clearing it leaves only network_id in the second
                // write, so the keys are not sent twice.
                itemValueCollection.Clear();

                itemValueCollection.Add(new ItemValue("network_id", networkID.UserValue));

                // The network ID is written only after the device has accepted all four join keys.
                Controller.WriteAsync(new OperationContext() { Priority = Priorities.Normal }, itemValueCollection, delegate (WriteResponse networkidwriteResponse)
                {
                    if (networkidwriteResponse == null || networkidwriteResponse.ResultCollection == null)
                    {
                        _Log.Error("EnterNetworkIDandJoinKey :: OnNext : writeResponse1 is Null.");
                        Wizard.ProcessAbortMethods(delegate { });
                        return;
                    }
                    if (!StatusCode.IsGood(networkidwriteResponse.Status))
                    {
                        _Log.Error(string.Format("EnterNetworkIDandJoinKey :: OnNext : Write is Failed and Response status code is {0}", networkidwriteResponse.Status.Code));
                        // ERR_ACCESS_RESTRICTED on network_id leads to join_error_1_page, a
                        // SpecErrorCode of 8 leads to join_error_2_page, and any other failure
                        // goes to the wizard's abort or error handling.
                        if (networkidwriteResponse.ResultCollection.Contains("network_id") && networkidwriteResponse.ResultCollection["network_id"].StatusCode.SpecErrorCode == CommErrorCode.ERR_ACCESS_RESTRICTED)
                        {
                            Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
                            Wizard.AddMethodPage("join_error_1_page");
                            callback();
                            return;
                        }
                        else if (networkidwriteResponse.ResultCollection.Contains("network_id") && networkidwriteResponse.ResultCollection["network_id"].StatusCode.SpecErrorCode == 8)
                        {
                            Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
                            Wizard.AddMethodPage("join_error_2_page");
                            callback();
                            return;
                        }
                        else
                        {
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(networkidwriteResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        }
                        return;
                    }

                    // After both writes succeed, these two modes decide whether the device still
                    // needs joining enabled.
                    ItemCollection networkInformationTagVariable = new ItemCollection
                    {
                        new Item("join_mode"),
                        new Item("wireless_control_mode")
                    };

                    Controller.ReadAsync(new OperationContext() { Priority = Priorities.Normal }, networkInformationTagVariable, delegate (ReadResponse readResponse)
                    {
                        // A non-null response with a bad status is checked first and handed to the
                        // wizard's read-failure page handling. A null response or result
                        // collection runs every abort method.
                        if (readResponse != null && !StatusCode.IsGood(readResponse.Status))
                        {
                            _Log.Error("EnterNetworkIDandJoinKey :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                            Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                            return;
                        }
                        if (readResponse == null || readResponse.ResultCollection == null)
                        {
                            _Log.Error("EnterNetworkIDandJoinKey :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                            Wizard.ProcessAbortMethods(delegate { });
                            return;
                        }
                        // Both values are indexed directly; a null value for either runs every
                        // abort method.
                        if (readResponse.ResultCollection["join_mode"].Value == null || readResponse.ResultCollection["wireless_control_mode"].Value == null)
                        {
                            _Log.Error("EnterNetworkIDandJoinKey :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                            Wizard.ProcessAbortMethods(delegate { });
                            return;
                        }

                        int joinMode = -1;

                        // Each mode is parsed from its text form, and a non-integer value runs
                        // every abort method.
                        if (!int.TryParse(readResponse.ResultCollection["join_mode"].Value.ToString(), out joinMode))
                        {
                            _Log.Error(string.Format("EnterNetworkIDandJoinKey :: OnNext : Failed to convert join_mode value {0} ", joinMode));
                            Wizard.ProcessAbortMethods(delegate { });
                            return;
                        }
                        int wirelessControlMode = -1;

                        if (!int.TryParse(readResponse.ResultCollection["wireless_control_mode"].Value.ToString(), out wirelessControlMode))
                        {
                            _Log.Error(string.Format("EnterNetworkIDandJoinKey :: OnNext : Failed to convert wireless_control_mode value {0} ", wirelessControlMode));
                            Wizard.ProcessAbortMethods(delegate { });
                            return;
                        }

                        // If either mode is 0, EnableDisableJoinState comes next. For example,
                        // join_mode 1 with wireless_control_mode 0 goes there, while 1 and 1
                        // re-allow the buttons and go to DeviceJoinedtoNetwork.
                        if (joinMode == 0 || wirelessControlMode == 0)
                        {
                            Wizard.AddMethodPage("EnableDisableJoinState");
                        }
                        else
                        {
                            Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
                            Wizard.AddMethodPage("DeviceJoinedtoNetwork");
                        }

                        // Loads whichever page was just added above.
                        callback();

                    });
                });
            });
        }

        /// <summary>
        /// Returns false if the controller or its bindable items are missing. It also returns false
        /// if any bound DataItem with a UserValue is empty (non-String types only) or flagged
        /// IsInvalidData, after warning about and resetting each such item. For example, a
        /// network_id emptied to "" with a non-String type is warned about with
        /// empty_value_not_allowed_label and restored to _NetWorkId.
        /// </summary>
        bool ValidateUserInputData()
        {
            if (Controller == null || Controller.BindableItemCollection == null)
            {
                _Log.Error("JoinDeviceToNetwork :: ValidateUserInputData : Controller Or Controller.BindableItemCollection is Null");
                return false;
            }

            // String-typed items are exempt from the empty check, so an empty string counts as
            // empty only for other data types.
            List<IDataItem> emptyValueItems = Controller.BindableItemCollection.Where(bindableitemcollection => bindableitemcollection is DataItem && (bindableitemcollection as DataItem).UserValue != null
                                && (bindableitemcollection as DataItem).Definition.DataType != "String" && (bindableitemcollection as DataItem).UserValue.Equals(string.Empty)).ToList();

            List<IDataItem> invalidDataItems = Controller.BindableItemCollection.Where(bindableitemcollection => bindableitemcollection is DataItem && (bindableitemcollection as DataItem).UserValue != null
                                && (bindableitemcollection as DataItem).IsInvalidData).ToList();

            if (emptyValueItems == null || invalidDataItems == null)
            {
                _Log.Error("JoinDeviceToNetwork :: ValidateUserInputData : Unable to get the EmptyItems because emptyValueItems is Null.");
                return false;
            }

            // An item that is both empty and invalid is in both lists, so it gets two warnings and
            // is reset twice.
            if (emptyValueItems.Count > 0 || invalidDataItems.Count > 0)
            {
                if (emptyValueItems.Count > 0)
                {
                    DisplayInavlidMessgae(emptyValueItems, "empty_value_not_allowed_label");

                    ResetDeviceValues(emptyValueItems);

                }
                if (invalidDataItems.Count > 0)
                {
                    DisplayInavlidMessgae(invalidDataItems, "res_InvalidDataMessage");

                    ResetDeviceValues(invalidDataItems);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows one modal warning per item. The text is the resource string for
        /// displayErrorMessage followed by the item's label, resolved through the controller's
        /// resource provider; the label is Definition.Label when a Definition exists, otherwise
        /// Name.
        /// </summary>
        private void DisplayInavlidMessgae(List<IDataItem> dataItems, string displayErrorMessage)
        {
            if (Controller == null || Controller.Device == null || Controller.Device.ResourceProvider == null)
            {
                _Log.Error("JoinDeviceToNetwork :: DisplayInavlidMessgae : Controller Or Controller.Device Or Controller.Device.ResourceProvider is Null.");
                return;
            }

            foreach (IDataItem emptyItem in dataItems)
            {
                // Items are cast directly; the lists passed in were built only from DataItem
                // instances.
                DataItem dataItem = (DataItem)emptyItem;
                if (dataItem == null || string.IsNullOrEmpty(dataItem.Name))
                {
                    continue;
                }

                string itemName = dataItem.Definition == null ? dataItem.Name : dataItem.Definition.Label;

                itemName = Controller.ResourceProvider.GetString(itemName);

                // An empty resolved label ends the loop, and no warning is shown for this item.
                if (string.IsNullOrEmpty(itemName))
                {
                    _Log.Error("JoinDeviceToNetwork :: Enter : itemName is Null");
                    return;
                }

                // MessageBox.Show blocks until the user presses OK, so several bad items produce
                // one dialog after another.
                System.Windows.MessageBox.Show(string.Format("{0} \n\nParameter : {1}", Controller.Device.ResourceProvider.GetString(displayErrorMessage),
                            itemName), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Restores known fields: network_id to the value read in Enter, and each join key to
        /// "00000000". Every item processed, including ones with other names, gets IsHot set to
        /// false.
        /// </summary>
        private void ResetDeviceValues(List<IDataItem> EmptyItems)
        {
            foreach (IDataItem item in EmptyItems)
            {
                DataItem dataitem = (DataItem)item;
                if (dataitem == null || String.IsNullOrEmpty(dataitem.Name))
                {
                    continue;
                }
                if (dataitem.Name.Equals("network_id"))
                {
                    dataitem.SetValue(this._NetWorkId);
                }
                if (dataitem.Name.Equals("join_key_1") || dataitem.Name.Equals("join_key_2")
                    || dataitem.Name.Equals("join_key_3") || dataitem.Name.Equals("join_key_4"))
                {
                    dataitem.SetValue("00000000");
                }
                dataitem.IsHot = false;
            }
        }

        /// <summary>
        /// Swaps the input layout for the progress layout before the writes start. If
        /// Join_wireless_layout is missing it returns before the progress layout is shown.
        /// </summary>
        private void HandleVisible()
        {
            if (Controller == null)
            {
                _Log.Error("JoinDeviceToNetwork :: Enter : Controller is Null");
                return;
            }

            IControl unvisibleItem = Controller.GetControl("Join_wireless_layout");

            if (unvisibleItem == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: HandleVisible : Unable to get the Join_wireless_layout is Null.");
                return;
            }

            unvisibleItem.Visible = false;

            IControl joinProgressBar = Controller.GetControl("Joinwirelessprogresslayout");

            if (joinProgressBar == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: HandleVisible : Unable to get the Joinwirelessprogresslayout value is Null.");
                return;
            }

            joinProgressBar.Visible = true;
        }

    }
}
