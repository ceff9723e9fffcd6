/*
 * Marks scale range fields with the fixed unit label "Custom" once the widget has subscribed.
 * After subscription it asynchronously reads nine items: a units item plus lower and upper range
 * items for each of three scales (primary, secondary, tertiary). All later work happens in the
 * read callback. The callback goes on only when both the read response and the subscription event
 * response carry result collections, and all nine items have non-null values. Then, scale by scale
 * in fixed order, a units value whose text is "240" gives both of that scale's range controls the
 * "Custom" label; a missing or non-text control ends the callback and skips the remaining scales.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// Mediator with no fields of its own; it works only through the base class's controller and
    /// logger, and every subscription starts a fresh read.
    /// </summary>
    internal class CustomScaleUnitPrintOffLine : WidgetMediatorBase
    {
        public CustomScaleUnitPrintOffLine(string name, SOLRELIO.UI.IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger) { }

        /// <summary>
        /// Returns as soon as the read has been issued, so labels change only later, when the read
        /// callback runs.
        /// </summary>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            // The names requested here must match the names checked in the callback; an item left
            // out here could never pass the all-present check below, and no scale would be
            // labelled.
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item("dial_primary_scale_units"));
            itemCollection.Add(new Item("dial_secondary_scale_units"));
            itemCollection.Add(new Item("dial_tertiary_scale_units"));
            itemCollection.Add(new Item("dial_primary_scale_lrv"));
            itemCollection.Add(new Item("dial_primary_scale_urv"));
            itemCollection.Add(new Item("dial_secondary_scale_lrv"));
            itemCollection.Add(new Item("dial_secondary_scale_urv"));
            itemCollection.Add(new Item("dial_tertiary_scale_lrv"));
            itemCollection.Add(new Item("dial_tertiary_scale_urv"));

            OperationContext operationContext = new OperationContext() { OperationMode = OperationMode.Standard };

            // The delegate captures eventArgs, so the subscription event it inspects is the one
            // that triggered this call, even though the inspection happens after the read
            // completes.
            _WidgetController.ReadAsync(operationContext, itemCollection, delegate(ReadResponse readResponse)
            {
                // The field is read again when the callback runs, not when the read was issued; if
                // it is null at that point, nothing is labelled.
                if (_WidgetController == null)
                {
                    _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : _WidgetController is null", LogType.Normal);
                    return;
                }

                // This casts the subscription event to ResultValueItemsEventArgs, so any other
                // event type throws InvalidCastException inside the callback. It checks
                // readResponse as well as the subscription response.
                if (readResponse == null || readResponse.ResultCollection == null ||
                    ((ResultValueItemsEventArgs)eventArgs).Response == null || ((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection == null)
                {
                    _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : ResultCollection is null.", LogType.Normal);
                    return;
                }

                // All nine items must be present with a non-null value. A single missing range
                // item for any one scale blocks labelling for all three scales, and that case is
                // not logged.
                if (readResponse.ResultCollection.Contains("dial_primary_scale_units") && (readResponse.ResultCollection["dial_primary_scale_units"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_secondary_scale_units") && (readResponse.ResultCollection["dial_secondary_scale_units"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_tertiary_scale_units") && (readResponse.ResultCollection["dial_tertiary_scale_units"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_primary_scale_urv") && (readResponse.ResultCollection["dial_primary_scale_urv"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_primary_scale_lrv") && (readResponse.ResultCollection["dial_primary_scale_lrv"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_secondary_scale_lrv") && (readResponse.ResultCollection["dial_secondary_scale_lrv"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_secondary_scale_urv") && (readResponse.ResultCollection["dial_secondary_scale_urv"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_tertiary_scale_urv") && (readResponse.ResultCollection["dial_tertiary_scale_urv"]).Value != null &&
                    readResponse.ResultCollection.Contains("dial_tertiary_scale_lrv") && (readResponse.ResultCollection["dial_tertiary_scale_lrv"]).Value != null)
                {
                    if (readResponse.ResultCollection["dial_primary_scale_units"].Value == null)
                    {
                        _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : dial_primary_scale_units value is Null", LogType.Normal);
                        return;
                    }

                    // The units value is compared by its ToString() text, so any value whose text
                    // is "240" matches and any other text leaves this scale unchanged. Example:
                    // units texts "240", "32", "240" label only the primary and tertiary range
                    // controls.
                    if (((readResponse.ResultCollection["dial_primary_scale_units"]).Value).ToString() == "240")
                    {
                        // The lower range control is looked up under the same name as its data
                        // item. A null or non-TextControl result logs an error and returns from
                        // the whole callback, so the upper control and the later scales are not
                        // labelled.
                        SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("dial_primary_scale_lrv");
                        if (controlUNITS == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : CustomScaleUnitString value is Null.", LogType.Normal);
                            return;
                        }

                        TextControl textControlUnits = controlUNITS as TextControl;
                        if (textControlUnits == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                            return;
                        }

                        // The label is the literal "Custom", not a value read from the device.
                        textControlUnits.SetUnitLabel("Custom");

                        // By the time this lookup runs, the lower range control already shows
                        // "Custom"; returning here does not undo that.
                        SOLRELIO.UI.IControl controlSV = _WidgetController.GetControl("dial_primary_scale_urv");
                        if (controlSV == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : CustomScaleUnitStringOne value is Null.", LogType.Normal);
                            return;
                        }

                        TextControl textControlSV = controlSV as TextControl;
                        if (textControlSV == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : textControlOne value is Null.", LogType.Normal);
                            return;
                        }

                        textControlSV.SetUnitLabel("Custom");
                    }

                    if ((readResponse.ResultCollection["dial_secondary_scale_units"]).Value == null)
                    {
                        _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : dial_secondary_scale_units value is Null", LogType.Normal);
                        return;
                    }

                    // Same steps as for the primary scale, applied to the secondary range
                    // controls; reached only if the primary branch did not return early.
                    if (((readResponse.ResultCollection["dial_secondary_scale_units"]).Value).ToString() == "240")
                    {
                        SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("dial_secondary_scale_lrv");
                        if (controlUNITS == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : CustomScaleUnitString value is Null.", LogType.Normal);
                            return;
                        }

                        TextControl textControlUnits = controlUNITS as TextControl;
                        if (textControlUnits == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                            return;
                        }

                        textControlUnits.SetUnitLabel("Custom");

                        SOLRELIO.UI.IControl controlSV = _WidgetController.GetControl("dial_secondary_scale_urv");
                        if (controlSV == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : CustomScaleUnitStringOne value is Null.", LogType.Normal);
                            return;
                        }

                        TextControl textControlSV = controlSV as TextControl;
                        if (textControlSV == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : textControlOne value is Null.", LogType.Normal);
                            return;
                        }

                        textControlSV.SetUnitLabel("Custom");
                    }

                    if ((readResponse.ResultCollection["dial_tertiary_scale_units"]).Value == null)
                    {
                        _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : dial_tertiary_scale_units value is Null", LogType.Normal);
                        return;
                    }

                    // The tertiary scale is handled last, so any early return above means it is
                    // never checked.
                    if (((readResponse.ResultCollection["dial_tertiary_scale_units"]).Value).ToString() == "240")
                    {
                        SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("dial_tertiary_scale_lrv");
                        if (controlUNITS == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : CustomScaleUnitString value is Null.", LogType.Normal);
                            return;
                        }

                        TextControl textControlUnits = controlUNITS as TextControl;
                        if (textControlUnits == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                            return;
                        }

                        textControlUnits.SetUnitLabel("Custom");

                        SOLRELIO.UI.IControl controlSV = _WidgetController.GetControl("dial_tertiary_scale_urv");
                        if (controlSV == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : CustomScaleUnitStringOne value is Null.", LogType.Normal);
                            return;
                        }

                        TextControl textControlSV = controlSV as TextControl;
                        if (textControlSV == null)
                        {
                            _Log.Error("CustomScaleUnitPrintOffLine :: AfterSubscribe : textControlOne value is Null.", LogType.Normal);
                            return;
                        }

                        textControlSV.SetUnitLabel("Custom");
                    }
                }
            });
        }
    }
}
