/*
 * Shows or hides three dial scale controls on a faceplate, based on three scale values. When a
 * subscription completes, AfterSubscribe reads the three scale items through the controller. If
 * that read succeeds and returns all three names, it calls the three scale methods in order,
 * passing the original subscription event. Each scale method takes its value from the subscription
 * event's results, not from the read, and parses it to an integer. It hides its named control when
 * the value is 250 and shows it otherwise. The methods stop independently, so a bad primary value
 * still lets the secondary and tertiary controls update.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Linq;
namespace DTMWPGBL
{
    internal class DialFacePlateGroup : WidgetMediatorBase
    {
        /// <summary>
        /// Last parsed scale values, one per dial. Each is written by int.TryParse in its own scale
        /// method and read only there, so no state carries between calls. On a failed parse
        /// TryParse leaves 0 here, but the method returns before touching visibility.
        /// </summary>
        private int _PrimaryVariableValue;
        private int _SecondaryVariableValue;
        private int _TertiaryVariableValue;
        /// <summary>
        /// Widget Controller
        /// </summary>
        public IWidgetController _Controller;
        #region "Constructor"

        public DialFacePlateGroup(string name, IWidgetController Controller, ILogger logger)
            : base(name, Controller, logger)
        {
            // Keeps its own reference to the controller passed to the base. AfterSubscribe uses
            // this field for the read, while the scale methods use the base's _WidgetController.
            _Controller = Controller;
        }
        #endregion
        
        #region "Methods"
        /// <summary>
        /// The visibility update is done inside the read callback, not in this method's own body.
        /// </summary>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            if (_Controller == null)
            {
                _Log.Error("DialFacePlateGroup :: AfterSubscribe : _WidgetController is null");
                return;
            }
            // The scale methods index eventArgs.Response.ResultCollection directly, so these null
            // checks protect them too. The collection is not checked here for the three item
            // names.
            if (eventArgs == null || eventArgs.Response == null || eventArgs.Response.ResultCollection == null)
            {
                _Log.Error("DialFacePlateGroup :: AfterSubscribe : eventArgs or eventArgs.Response.ResultCollection is null");
                return;
            }
            // These three names must match the keys the callback checks and the keys the scale
            // methods look up in the subscription results.
            ItemCollection dialScaleItems = new ItemCollection();
            dialScaleItems.Add(new Item("dial_primary_scale_variable"));
            dialScaleItems.Add(new Item("dial_secondary_scale_variable"));
            dialScaleItems.Add(new Item("dial_tertiary_scale_variable"));

            // The callback captures eventArgs, so the scale methods work on the subscription data
            // once the read returns.
            _Controller.ReadAsync(new OperationContext(), dialScaleItems
                , delegate(ReadResponse readResponse)
                {
                    if (readResponse == null || readResponse.ResultCollection == null)
                    {
                        _Log.Error("DialFacePlateGroup :: AfterSubscribe : ReadAsync or  ReadAsync.ResultCollection is Null.");
                        return;
                    }
                    // An error status stops all three updates, leaving each control as it was.
                    if (StatusCode.IsError(readResponse.Status))
                    {
                        _Log.Error("DialFacePlateGroup :: AfterSubscribe : Read faild.");
                        return;
                    }

                    // All three names must come back. If any is missing, no scale is updated,
                    // including those whose item was returned.
                    if (!readResponse.ResultCollection.Contains("dial_primary_scale_variable") ||
                        !readResponse.ResultCollection.Contains("dial_secondary_scale_variable") ||
                        !readResponse.ResultCollection.Contains("dial_tertiary_scale_variable")
                        )
                    {
                        _Log.Error("DialFacePlateGroup :: AfterSubscribe : ResultCollection is null");
                        return;
                    }
                    // Called in fixed order, each with the subscription event rather than
                    // readResponse; the read only decides whether they run. An early return inside
                    // one method does not stop the next.
                    PrimaryScaleGroup(eventArgs);
                    SecondaryScaleGroup(eventArgs);
                    TertiaryScaleGroup(eventArgs);
                });


        }
        /// <summary>
        /// Primary Scale
        /// Handles the Primary Scale control visibility based on Primary Scale Variable Value
        /// Primary scale turned off if ,if its recieves the response value as 250 essentially this Primary Scale control Should set to Hide.
        /// </summary>
        /// <param name="eventArgs"></param>
        public void PrimaryScaleGroup(SubscriptionEvent eventArgs)
        {
            
            // The value comes from the subscription results. A null value leaves the control's
            // visibility unchanged.
            if (eventArgs.Response.ResultCollection["dial_primary_scale_variable"].Value == null)
            {
                _Log.Error("DialFacePlateGroup :: PrimaryScaleGroup : ResultCollection is Null for primary scale variable.");
                return;
            }
            // ToString then int.TryParse accepts any value whose text is an integer, such as a
            // boxed 250 or the string "250". Text such as "250.0" fails, and the method returns
            // without a change.
            if (!int.TryParse((eventArgs.Response.ResultCollection["dial_primary_scale_variable"].Value).ToString(), out _PrimaryVariableValue))
            {
                _Log.Error("DialFacePlateGroup :: PrimaryScaleGroup : Failed to convert dial_primary_scale_variable value");
                return;
            }
            if (_WidgetController == null)
            {
                _Log.Error("DialFacePlateGroup :: _WidgetController is null");
                return;
            }
            IControl c_Primary_Scale = _WidgetController.GetControl("PrimaryScale");
            if (c_Primary_Scale == null)
            {
                _Log.Error("DialFacePlateGroup :: PrimaryScaleGroup : primary scale control value is null");
                return;
            }
            // Only exactly 250 hides the control: 250 gives Visible false, while 0, 249 or 251
            // give true. A control hidden earlier is therefore shown again once the value changes.
            c_Primary_Scale.Visible = ((_PrimaryVariableValue == 250) ? false : true);
        }

        /// <summary>
        /// Secondary Scale
        /// Handles the Secondary Scale control visibility based on Secondary Scale Variable Value
        /// Secondary scale turned off if ,if its recieves the response value as 250 essentially this Secondary Scale control Should set to Hide.
        /// </summary>
        /// <param name="eventArgs"></param>
        public void SecondaryScaleGroup(SubscriptionEvent eventArgs)
        {
            // Same checks as the primary scale, keyed on dial_secondary_scale_variable. A null
            // value stops only this scale.
            if (eventArgs.Response.ResultCollection["dial_secondary_scale_variable"].Value == null)
            {
                _Log.Error("DialFacePlateGroup :: SecondaryScaleGroup : ResultCollection is Null for secondary scale variable.");
                return;
            }
            // A non-integer value logs and returns, leaving the secondary control as it was.
            if (!int.TryParse((eventArgs.Response.ResultCollection["dial_secondary_scale_variable"].Value).ToString(), out _SecondaryVariableValue))
            {
                _Log.Error("DialFacePlateGroup :: SecondaryScaleGroup : Failed to convert dial_secondary_scale_variable value");
                return;
            }
            if (_WidgetController == null)
            {
                _Log.Error("DialFacePlateGroup :: _WidgetController is null");
                return;
            }
            IControl c_Secondary_Scale = _WidgetController.GetControl("SecondaryScale");
            if (c_Secondary_Scale == null)
            {
                _Log.Error("DialFacePlateGroup :: SecondaryScaleGroup : secondary scale control value is null");
                return;
            }

            // Hidden only for exactly 250, shown for any other integer.
            c_Secondary_Scale.Visible = ((_SecondaryVariableValue == 250) ? false : true);
        }

        /// <summary>
        /// Tertiary Scale
        /// Handles the Tertiary Scale control visibility based on Tertiary Scale Variable Value
        /// Tertiary scale turned off if ,if its recieves the response value as 250 essentially this Tertiary Scale control Should set to Hide.
        /// </summary>
        /// <param name="eventArgs"></param>
        public void TertiaryScaleGroup(SubscriptionEvent eventArgs)
        {
            // Same checks as the other scales, keyed on dial_tertiary_scale_variable.
            if (eventArgs.Response.ResultCollection["dial_tertiary_scale_variable"].Value == null)
            {
                _Log.Error("DialFacePlateGroup :: TertiaryScaleGroup : ResultCollection is Null for tertiary scale variable.");
                return;
            }
            // A failed parse stops only the tertiary update; the other two were already handled
            // before this call.
            if (!int.TryParse((eventArgs.Response.ResultCollection["dial_tertiary_scale_variable"].Value).ToString(), out _TertiaryVariableValue))
            {
                _Log.Error("DialFacePlateGroup :: TertiaryScaleGroup : Failed to convert dial_tertiary_scale_variable value");
                return;
            }
            if (_WidgetController == null)
            {
                _Log.Error("DialFacePlateGroup :: _WidgetController is null");
                return;
            }
            IControl c_Tertiary_Scale = _WidgetController.GetControl("TertiaryScale");
            if (c_Tertiary_Scale == null)
            {
                _Log.Error("DialFacePlateGroup :: TertiaryScaleGroup : tertiary scale control value is null");
                return;
            }
            // Exactly 250 hides the tertiary control; any other integer shows it.
            c_Tertiary_Scale.Visible = ((_TertiaryVariableValue == 250) ? false : true);

        }


        #endregion

    }
}
