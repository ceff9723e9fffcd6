/*
 * Writes default values to four join key items when reading them fails on widget activation.
 * OnWidgetActivate reads the four keys from the device. In the callback, an error status with the
 * write not yet done triggers a write of the default strings. A good write status then copies the
 * same strings into those widget items that exist. The isWidgetChanged flag persists across
 * activations, so the default write is tried at most once per instance.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    internal class JoinKeysDefaultValuesMediator : WidgetMediatorBase
    {
        /// <summary>
        /// Set true just before the default write is sent. Nothing in this class sets it back, so a
        /// later activation whose read also fails skips the write, even if the first write failed.
        /// </summary>
        private bool isWidgetChanged = false;
        /// <summary>
        /// Default strings written to the device and then to the UI. Nothing in this class assigns
        /// them after construction.
        /// </summary>
        private string join_key_1_value = "00000000";
        private string join_key_2_value = "00000000";
        private string join_key_3_value = "00000000";
        private string join_key_4_value = "00000000";

        public JoinKeysDefaultValuesMediator(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {
            
        }

        
        #region "Methods"
        /// <summary>
        /// To set default values to Join Keys through Write on Activate.
        /// </summary>
        public override void OnWidgetActivate()
        {
            // Both the controller and its Device must exist before the read. If either is null,
            // nothing is read or written.
            if (_WidgetController == null || _WidgetController.Device == null)
            {
                _Log.Error("JoinKeysDefaultValues :: OnWidgetActivate : _WidgetController is Null.");
                return;
            }

            ItemCollection items = new ItemCollection();
            items.AddItems("join_key_1");
            items.AddItems("join_key_2");
            items.AddItems("join_key_3");
            items.AddItems("join_key_4");        

            // Medium priority is used for both this read and the follow-up write.
            _Device.ReadAsync(new OperationContext() { Priority = Priorities.Medium }, items, readresponse =>
            {
                // Repeated inside the callback so that no write is sent, and no UI item set,
                // through a missing controller or device.
                if (_WidgetController == null || _WidgetController.Device == null)
                {
                    _Log.Error("JoinKeysDefaultValues :: ReadAsync : _WidgetController is Null.");
                    return;
                }
                // Only an error status starts the default write; a good read leaves the device and
                // UI untouched. Because the flag is set first, any later failed read skips this
                // block.
                if (StatusCode.IsError(readresponse.Status) && !isWidgetChanged) // if join key value is not available.
                {
                    isWidgetChanged = true; // to avoid further call of this callback function.

                    ItemValueCollection writeItems = new ItemValueCollection();
                    writeItems.Add(new ItemValue("join_key_1", join_key_1_value));
                    writeItems.Add(new ItemValue("join_key_2", join_key_2_value));
                    writeItems.Add(new ItemValue("join_key_3", join_key_3_value));
                    writeItems.Add(new ItemValue("join_key_4", join_key_4_value));
                    // There is no branch for a failed write: nothing is logged and the UI keeps
                    // its values.
                    _Device.WriteAsync(new OperationContext() { Priority = Priorities.Medium }, writeItems, writeresponse =>
                    {
                        if (_WidgetController == null || _WidgetController.Device == null)
                        {
                            _Log.Error("JoinKeysDefaultValuesMediator :: WriteAsync : _WidgetController is Null.");
                            return;
                        }
                        if (StatusCode.IsGood(writeresponse.Status)) // when the write completes successfully , set the values in the UI as well
                        {
                            // Each key is set in the UI only when GetItem returns a DataItem. A
                            // key missing from the widget, or of another item type, is skipped
                            // without stopping the others.
                            DataItem dataItemJoinKey1 = _WidgetController.GetItem("join_key_1") as DataItem;
                            DataItem dataItemJoinKey2 = _WidgetController.GetItem("join_key_2") as DataItem;
                            DataItem dataItemJoinKey3 = _WidgetController.GetItem("join_key_3") as DataItem;
                            DataItem dataItemJoinKey4 = _WidgetController.GetItem("join_key_4") as DataItem;

                            if (dataItemJoinKey1 != null) { _WidgetController.SetValue("join_key_1", join_key_1_value); }
                            if (dataItemJoinKey2 != null) { _WidgetController.SetValue("join_key_2", join_key_2_value); }
                            if (dataItemJoinKey3 != null) { _WidgetController.SetValue("join_key_3", join_key_3_value); }
                            if (dataItemJoinKey4 != null) { _WidgetController.SetValue("join_key_4", join_key_4_value); }
                        }

                    });
                }
            });
        }

#endregion
    }
}
