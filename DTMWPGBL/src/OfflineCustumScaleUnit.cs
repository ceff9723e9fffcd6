/*
 * Keeps two custom point displays labelled with the custom scale unit text prefixed with "*", and
 * stores that starred text on the device. After a write that included custom_scale_unit_string, it
 * rebuilds the starred text from the bound value, writes it asynchronously to
 * custom_scale_unit_string_with_star, and relabels custom_point_0_y and custom_point_1_y. After
 * subscription it builds the same text from the bound value, starts a read of
 * custom_scale_unit_string, and relabels the same two controls at once without waiting for the
 * read. Both handlers share the customScaleUnitString field, and each overwrites it before use.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    internal class OfflineCustumScaleUnit : WidgetMediatorBase
    {
        public OfflineCustumScaleUnit(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger) { }

        #region Members

        /// <summary>
        /// Shared by both handlers; each assigns it from the bound value before setting labels, so
        /// no value carries over between calls.
        /// </summary>
        private string customScaleUnitString = string.Empty;

        #endregion

        /// <summary>
        /// Runs after any item write. It acts only when the write results list
        /// custom_scale_unit_string; writes of other items only produce an error log.
        /// </summary>
        public override void AfterWriteItems(object sender, ResultItemsEventArgs eventArgs)
        {
            if (eventArgs != null && eventArgs.ItemResultCollection != null)
            {
                if (eventArgs.ItemResultCollection.Contains("custom_scale_unit_string"))
                {
                    if (_WidgetController == null)
                    {
                        _Log.Error("OfflineCustumScaleUnit :: AfterWriteItems : _WidgetController is null.", LogType.Normal);
                        return;
                    }

                    if (_WidgetController.BindableItemCollection["custom_scale_unit_string"].Value == null)
                    {
                        _Log.Error("OfflineCustumScaleUnit :: AfterWriteItems : custom scale unit string is null.", LogType.Normal);
                        return;
                    }

                    // The value comes from BindableItemCollection rather than from the write
                    // results. Example: a bound "mm" becomes "*mm".
                    customScaleUnitString = _WidgetController.BindableItemCollection["custom_scale_unit_string"].Value.ToString();

                    customScaleUnitString = "*" + customScaleUnitString;

                    ItemValueCollection valueCollection = new ItemValueCollection();

                    valueCollection.Add(new ItemValue("custom_scale_unit_string_with_star", customScaleUnitString));

                    // The write is not awaited, so the labels below are set before it completes. A
                    // failed write is only logged, and the labels keep the new text.
                    _WidgetController.WriteAsync(new OperationContext()
                    {
                        OperationMode = OperationMode.Standard
                    }, valueCollection, delegate(WriteResponse writeResponse)
                    {
                        if (!StatusCode.IsGood(writeResponse.Status))
                        {
                            _Log.Error(string.Format("DeviceResetOptions :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code), LogType.Normal);
                        }
                    });

                    // Both point controls must be TextControls; if the first is missing or of
                    // another type, the second is not labelled either.
                    SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("custom_point_0_y");
                    if (controlUNITS == null)
                    {
                        _Log.Error("OfflineCustumScaleUnit :: AfterWriteItems : customScaleUnitStringControl value is Null.", LogType.Normal);
                        return;
                    }

                    TextControl textControlUnits = controlUNITS as TextControl;
                    if (textControlUnits == null)
                    {
                        _Log.Error("OfflineCustumScaleUnit :: AfterWriteItems : textControl value is Null.", LogType.Normal);
                        return;
                    }

                    textControlUnits.SetUnitLabel(customScaleUnitString);

                    // The same local variables are reused for the second control, which is looked
                    // up fresh by name.
                    controlUNITS = _WidgetController.GetControl("custom_point_1_y");
                    if (controlUNITS == null)
                    {
                        _Log.Error("OfflineCustumScaleUnit :: AfterWriteItems : customScaleUnitStringControl value is Null.", LogType.Normal);
                        return;
                    }

                    textControlUnits = controlUNITS as TextControl;
                    if (textControlUnits == null)
                    {
                        _Log.Error("OfflineCustumScaleUnit :: AfterWriteItems : textControl value is Null.", LogType.Normal);
                        return;
                    }

                    textControlUnits.SetUnitLabel(customScaleUnitString);
                }
                else
                {
                    _Log.Error("CustumScaleUnit :: AfterSubscribe : Item doesn't contain in ResultCollection.", LogType.Normal);
                }
            }
            else
            {
                _Log.Error("CustumScaleUnit :: AfterSubscribe : eventArgs or eventArgs.Response is Null.", LogType.Normal);
            }
        }

        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            // Unlike in AfterWriteItems, the unit item must also resolve to a DataItem through
            // GetItem before anything is labelled.
            if (_WidgetController == null)
            {
                _Log.Error("OfflineCustumScaleUnit :: AfterSubscribe : Controller or Controller.Device is null", LogType.Normal);
                return;
            }

            DataItem customScaleUnit = _WidgetController.GetItem("custom_scale_unit_string") as DataItem;

            if (customScaleUnit == null)
            {
                _Log.Error("OfflineCustumScaleUnit :: AfterSubscribe : customUnit DataItem is null.", LogType.Normal);
                return;
            }

            // A null bound value stops the handler before the read is issued, so no read and no
            // labelling follow.
            if (_WidgetController.BindableItemCollection["custom_scale_unit_string"].Value == null)
            {
                _Log.Error("OfflineCustumScaleUnit :: AfterSubscribe : custom scale unit string is null.", LogType.Normal);
                return;
            }

            customScaleUnitString = _WidgetController.BindableItemCollection["custom_scale_unit_string"].Value.ToString();

            customScaleUnitString = "*" + customScaleUnitString;

            ItemCollection itemCollection = new ItemCollection();

            itemCollection.Add(new SOLRELIO.Data.Item("custom_scale_unit_string"));

            // The read starts here, but the labels below use the text built above from the current
            // bound value, not the result of this read. The callback only logs a non-good status.
            _WidgetController.ReadAsync(new OperationContext(), itemCollection, delegate(ReadResponse readResponse)
            {
                if (!StatusCode.IsGood(readResponse.Status))
                {
                    _Log.Error(string.Format("OfflineCustumScaleUnit :: AfterSubscribe : Write is Failed and Response status code is {0}", readResponse.Status.Code), LogType.Normal);
                }
            });

            // Same two-control labelling as in AfterWriteItems, with the same early return if the
            // first control is missing or is not a TextControl.
            SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("custom_point_0_y");
            if (controlUNITS == null)
            {
                _Log.Error("OfflineCustumScaleUnit :: AfterSubscribe : customScaleUnitStringControl value is Null.", LogType.Normal);
                return;
            }

            TextControl textControlUnits = controlUNITS as TextControl;
            if (textControlUnits == null)
            {
                _Log.Error("OfflineCustumScaleUnit :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                return;
            }

            textControlUnits.SetUnitLabel(customScaleUnitString);

            controlUNITS = _WidgetController.GetControl("custom_point_1_y");
            if (controlUNITS == null)
            {
                _Log.Error("OfflineCustumScaleUnit :: AfterSubscribe : customScaleUnitStringControl value is Null.", LogType.Normal);
                return;
            }

            textControlUnits = controlUNITS as TextControl;
            if (textControlUnits == null)
            {
                _Log.Error("OfflineCustumScaleUnit :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                return;
            }

            textControlUnits.SetUnitLabel(customScaleUnitString);
        }
    }
}
