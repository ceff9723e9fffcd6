/*
 * Shows or hides the "custom_scale_group" control after a subscription delivers the three dial
 * scale variables. AfterSubscribe first runs the base handler, then requires all three keys in the
 * result. It parses primary, secondary and tertiary in that order, stopping at the first that
 * equals DEV_VAR_CUSTOM_SCALE. The group is visible only if one of them does. A null or
 * non-integer value met on the way, a missing controller or control, or a control that is not a
 * GroupBoxLayout, logs and leaves the visibility as it was.
 */
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using System;
using System.Linq;

namespace DTMWPGBL
{
    /// <summary>
    /// Implements IWidgetMediator and IDisposable explicitly, forwarding both to the base mediator.
    /// </summary>
    internal class CustomScaleGroup : WidgetMediatorBase,IWidgetMediator,IDisposable
    {
        public CustomScaleGroup(string name, IWidgetController dataConfiguration, SOLRELIO.Util.ILogger logger)
            : base(name, dataConfiguration, logger)
        {
        }

        /// <summary>
        /// Will be executed after variable subscription to update UI
        /// </summary>

        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            // The base handler runs before any check, so it sees every event, including ones this
            // method later rejects.
            base.AfterSubscribe(sender, eventArgs);
            if (eventArgs == null || eventArgs.Response == null)
            {
                _Log.Error("CustomScale :: AfterSubscribe : eventArgs or eventArgs.Response is Null.", SOLRELIO.Util.LogType.Log);
                return;
            }           
            // A null ResultCollection falls through silently: no log and no visibility change.
            if (eventArgs.Response.ResultCollection != null)
            {
                // All three keys must be present even though the later ones may never be read. For
                // example, if primary is already the custom scale, a missing tertiary key still
                // aborts here.
                if (!eventArgs.Response.ResultCollection.Contains("dial_primary_scale_variable") || !eventArgs.Response.ResultCollection.Contains("dial_secondary_scale_variable") || !eventArgs.Response.ResultCollection.Contains("dial_tertiary_scale_variable"))
                {
                    _Log.Error("CustomScale :: AfterSubscribe : Item doesn't contain in ResultCollection.", SOLRELIO.Util.LogType.Log);
                    return;
                }
                // -1 is overwritten by each TryParse. visibility starts false and becomes true
                // only on a match.
                int variableCode = -1;
                bool visibility = false;
                if (eventArgs.Response.ResultCollection["dial_primary_scale_variable"].Value == null)
                {
                    _Log.Error("CustomScale :: AfterSubscribe : dial_primary_scale_variable Item ResultCollection collection value is Null.", SOLRELIO.Util.LogType.Log);
                    return;
                }
                string str = eventArgs.Response.ResultCollection["dial_primary_scale_variable"].Value.ToString();
                // Text such as "abc" fails the parse and ends the handler, leaving the group's
                // current visibility in place.
                if (!int.TryParse(str, out variableCode))
                {
                    _Log.Error(string.Format("CustomScaleGroup :: Failed to convert dial_primary_scale_variable value {0} ", str), SOLRELIO.Util.LogType.Log);
                    return;
                }
                // A match here decides the result. The secondary and tertiary values are not
                // parsed, so a bad value in them does not matter.
                if (variableCode == (int)DeviceVariableCodes.DEV_VAR_CUSTOM_SCALE)
                {
                    visibility = true;
                    
                }
                else
                {
                    // Reached only when primary is some other code. For example, primary = another
                    // variable and secondary = DEV_VAR_CUSTOM_SCALE gives visible = true, and
                    // tertiary is skipped.
                    if (eventArgs.Response.ResultCollection["dial_secondary_scale_variable"].Value == null)
                    {
                        _Log.Error("CustomScale :: AfterSubscribe : dial_secondary_scale_variable Item ResultCollection collection value is Null.", SOLRELIO.Util.LogType.Log);
                        return;
                    }
                    str = eventArgs.Response.ResultCollection["dial_secondary_scale_variable"].Value.ToString();
                    if (!int.TryParse(str, out variableCode))
                    {
                        _Log.Error(string.Format("CustomScaleGroup :: Failed to convert dial_secondary_scale_variable value {0} ", str), SOLRELIO.Util.LogType.Log);
                        return;
                    }
                    if (variableCode == (int)DeviceVariableCodes.DEV_VAR_CUSTOM_SCALE)
                    {
                        visibility = true;
                        
                    }
                    else
                    {
                        // The last fallback: only here is the tertiary value read and parsed.
                        if (eventArgs.Response.ResultCollection["dial_tertiary_scale_variable"].Value == null)
                        {
                            _Log.Error("CustomScale :: AfterSubscribe : dial_tertiary_scale_variable Item ResultCollection collection value is Null.", SOLRELIO.Util.LogType.Log);
                            return;
                        }
                        str = eventArgs.Response.ResultCollection["dial_tertiary_scale_variable"].Value.ToString();
                        if (!int.TryParse(str, out variableCode))
                        {
                            _Log.Error(string.Format("CustomScaleGroup :: Failed to convert dial_tertiary_scale_variable value {0} ", str), SOLRELIO.Util.LogType.Log);
                            return;
                        }
                        if (variableCode == (int)DeviceVariableCodes.DEV_VAR_CUSTOM_SCALE)
                        {
                            visibility = true;
                        }
                        else
                        {
                            // No dial uses the custom scale, so the group is hidden.
                            visibility = false;
                        }
                    }
                }

                // Controller and control are checked only after the visibility has been worked
                // out. A failure here discards that result without applying it.
                if (_WidgetController == null)
                {
                    _Log.Error("CustomScale :: AfterSubscribe : _WidgetController is Null.", SOLRELIO.Util.LogType.Log);
                    return;
                }
                SOLRELIO.UI.IControl customScaleGroupMediatorControl = _WidgetController.GetControl("custom_scale_group");
                if (customScaleGroupMediatorControl == null)
                {
                    _Log.Error("CustomScale :: AfterSubscribe : CustomScaleGroupMediator is Null.", SOLRELIO.Util.LogType.Log);
                    return;
                }
                SOLRELIO.Controls.GroupBoxLayout customScaleGroupBoxLayoutControl = null;
                // The `as` cast yields null for a control of any other type, which is then logged
                // and skipped rather than thrown.
                customScaleGroupBoxLayoutControl = customScaleGroupMediatorControl as SOLRELIO.Controls.GroupBoxLayout;
                if (customScaleGroupBoxLayoutControl == null)
                {
                    _Log.Error("CustomScale :: AfterSubscribe : CustomScaleGroupBoxLayout is Null.", SOLRELIO.Util.LogType.Log);
                    return;
                }
                // The only place the UI changes. Every early return above leaves the previous
                // Visible value.
                customScaleGroupBoxLayoutControl.Visible = visibility;
                              
            }                
        }
     
        /// <summary>
        /// Explicit implementation, so Dispose through IDisposable reaches base.Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Exposes the base name through the IWidgetMediator interface.
        /// </summary>
        string IWidgetMediator.Name
        {
            get
            {
                return base.Name;
            }
        }
    }
}
