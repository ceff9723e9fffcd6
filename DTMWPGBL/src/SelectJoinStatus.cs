/*
 * Runs a wizard page that asks whether to attempt a join. On Next it reads the Attempttojoin item;
 * if that reads as "true", it shows the joinstart control and writes wireless_control_mode = 1.
 * Only after that write succeeds does it write join_mode and join_shed_time together and move to
 * DeviceJoiningtoWirelessNetwork. Any other value skips the writes and moves to
 * DeviceJoinedtoNetwork. Failed writes go to the wizard's abort or error-page handling.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace DTMWPGBL
{
    class SelectJoinStatus : MethodPage
    {
        public SelectJoinStatus(ILogger Logger) : base(Logger)
        {
        }

        /// <summary>
        /// Unlike the network-ID page, nothing is read from the device here, so the page is usable
        /// as soon as it is entered.
        /// </summary>
        public override void Enter()
        {
            Wizard.IsWidgetEnabled = true;
            Wizard.SetActionButtonState(MethodPageButtonState.Allowed);
        }

        public override void OnNext(LoadNextCallback callback)
        {
            // Widgets are disabled before the checks. If Controller or the Attempttojoin value is
            // null, the method returns without calling the callback, so no next page is loaded.
            Wizard.IsWidgetEnabled = false;

            if (Controller == null)
            {
                _Log.Error("SelectJoinStatus :: OnNext : Controller is Null");
                return;
            }
            DataItem dataItem = Controller.GetItem("Attempttojoin") as DataItem;

            if (dataItem == null || dataItem.Value == null)
            {
                _Log.Error("SelectJoinStatus :: OnNext : DataItem is Null");
                return;
            }

            // The comparison is on lower-cased text: a boolean true gives "True", which becomes
            // "true" and matches, and "TRUE" also matches. Any other value, such as "1" or
            // "false", takes the else branch.
            if (dataItem.Value.ToString().ToLower() == "true")
            {
                // Adding progress bar and hiding remaining items
                HandleVisible();

                // Disabling the action button causes problem in keeping in sync with adding progress bar
                Wizard.SetActionButtonState(MethodPageButtonState.NotAllowed);
                Wizard.SetActionButtonState(MethodPageButtonState.Processing);

                ItemValueCollection itemValue = new ItemValueCollection();

                // The first write sets wireless_control_mode to 1, and the later writes run only
                // in its callback.
                ItemValue wirelesscontrolenabled = new ItemValue("wireless_control_mode", 1);
                itemValue.Add(wirelesscontrolenabled);

                Controller.WriteAsync(new OperationContext() { Priority = Priorities.Normal }, itemValue, delegate (WriteResponse writeResponse)
                {
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("SelectJoinStatus :: OnNext : writeCompleted is null");
                        Wizard.ProcessAbortMethods(delegate { });
                        return;
                    }

                    // A failed status is passed to the wizard with the "OperationCancelled" and
                    // "ErrorPage" names and the callback, and the second write is skipped.
                    if (!StatusCode.IsGood(writeResponse.Status))
                    {
                        _Log.Error(string.Format("SelectJoinStatus :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }
                    // The collection is cleared and reused, so the second request carries only
                    // join_mode and join_shed_time.
                    itemValue.Clear();

                    ItemValue joinMode = new ItemValue("join_mode", 1);
                    itemValue.Add(joinMode);

                    // join_shed_time goes in the same request as join_mode, so one status covers
                    // both.
                    ItemValue joinShedTime = new ItemValue("join_shed_time", 28800000);
                    itemValue.Add(joinShedTime);

                    Controller.WriteAsync(new OperationContext() { Priority = Priorities.Normal }, itemValue, delegate (WriteResponse writeRespons)
                    {
                        if (writeRespons == null || writeRespons.ResultCollection == null)
                        {
                            _Log.Error("SelectJoinStatus :: OnNext : writeCompleted is null");
                            Wizard.ProcessAbortMethods(delegate { });
                            return;
                        }

                        if (!StatusCode.IsGood(writeRespons.Status))
                        {
                            _Log.Error(string.Format("SelectJoinStatus :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code));
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "OperationCancelled", "ErrorPage", callback);
                            return;
                        }

                        // Reached only when both writes report a good status.
                        Wizard.AddMethodPage("DeviceJoiningtoWirelessNetwork");
                        callback();

                    });

                });

            }

            else
            {
                // Declining the join writes nothing to the device.
                Wizard.AddMethodPage("DeviceJoinedtoNetwork");
                callback();
            }
        }

        /// <summary>
        /// Hides the join_disabled control and shows joinstart; if join_disabled is missing it
        /// returns before joinstart is made visible.
        /// </summary>
        private void HandleVisible()
        {
            if (Controller == null)
            {
                _Log.Error("SelectJoinStatus :: Enter : Controller is Null");
                return;
            }

            IControl unvisibleItem = Controller.GetControl("join_disabled");

            if (unvisibleItem == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: HandleVisible : Unable to get the join_disabled is Null.");
                return;
            }

            unvisibleItem.Visible = false;

            IControl joinInformation = Controller.GetControl("joinstart");

            if (joinInformation == null)
            {
                _Log.Error("EnterNetworkIDandJoinKey :: HandleVisible : Unable to get the joinstart value is Null.");
                return;
            }

            joinInformation.Visible = true;
        }
    }
}
