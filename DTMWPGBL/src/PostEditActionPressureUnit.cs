/*
 * Warns the user when a newly chosen pressure unit disagrees with the unit of the dial scale
 * selected by the check. On a change to pressure_units it disables that control, reads the three
 * dial scale variables and their three units from the device asynchronously, and compares them
 * with the user's new value inside the read callback. The fields hold the last values read and are
 * overwritten on each change. The control is enabled again only when the callback reaches its
 * final comparison.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DTMWPGBL
{
    class PostEditActionPressureUnit : WidgetMediatorBase, IWidgetMediator
    {
        IWidgetController Controller;
        IControl _Control;
        /// <summary>
        /// Each field starts at -1 and is overwritten by int.TryParse in the read callback; a
        /// failed parse sets it to 0.
        /// </summary>
        int _PrimaryVariable = -1;
        int _SecondaryVariable = -1;
        int _TertiaryVariable = -1;
        int _PrimaryUnit = -1;
        int _SecondaryUnit = -1;
        int _TertiaryUnit = -1;
        int pressureUnit = -1;
        public PostEditActionPressureUnit(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {
            this.Controller = dataConfiguration;
        }

        /// <summary>
        /// Reads the three dial scale variables and units each time the user changes the pressure
        /// unit, then checks them against the new pressure unit.
        /// </summary>
        public override void UserValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            base.UserValueChanged(sender, eventArgs);
            if (eventArgs.Item.Name == null && eventArgs.Item.Value == null && eventArgs == null)
            {
                _Log.Info("PostEditActionPressureUnit : UserValueChanged : eventArgs is null", LogType.Error);
                return;
            }
            // Changes to any other item are ignored after the base handler has run.
            if (eventArgs.Item.Name != "pressure_units")
                return;
            // All six items go into one read so the callback can judge them together.
            SOLRELIO.Data.ItemCollection itemCollection = new SOLRELIO.Data.ItemCollection();
            itemCollection.Add(new SOLRELIO.Data.Item("dial_primary_scale_variable"));
            itemCollection.Add(new SOLRELIO.Data.Item("dial_secondary_scale_variable"));
            itemCollection.Add(new SOLRELIO.Data.Item("dial_tertiary_scale_variable"));
            itemCollection.Add(new SOLRELIO.Data.Item("dial_primary_scale_units"));
            itemCollection.Add(new SOLRELIO.Data.Item("dial_secondary_scale_units"));
            itemCollection.Add(new SOLRELIO.Data.Item("dial_tertiary_scale_units"));

            if (Controller == null)
            {
                _Log.Error("UserValueChanged : Controller is Null.", LogType.Error);
                return;
            }

            _Control = Controller.GetControl("pressure_units");
            if (_Control == null)
            {
                _Log.Error("UserValueChanged : pressure_units control is Null.", LogType.Error);
                return;
            }

            // Disabled before the read so the unit cannot be changed again while the check is
            // pending.
            _Control.Enabled = false;
            Controller.ReadAsync(new OperationContext(), itemCollection, (readResponse) =>
           {
               // Every early return in this callback leaves the pressure_units control disabled;
               // only the warning path and the final line enable it again.
               if (readResponse == null || readResponse.ResultCollection == null)
               {
                   _Log.Error("PostEditActionPressureUnit :: UserValueChanged :: ReadAsync : ResultCollection is Null.", LogType.Error);
                   return;
               }
               // All six items must be present in the response, or the callback stops here.
               if (!readResponse.ResultCollection.Contains("dial_primary_scale_variable") ||
                    !readResponse.ResultCollection.Contains("dial_secondary_scale_variable") ||
                    !readResponse.ResultCollection.Contains("dial_tertiary_scale_variable") ||
                    !readResponse.ResultCollection.Contains("dial_primary_scale_units") ||
                    !readResponse.ResultCollection.Contains("dial_secondary_scale_units") ||
                    !readResponse.ResultCollection.Contains("dial_tertiary_scale_units"))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : readResponse.ResultCollection is Null.", LogType.Error);
                   return;
               }
               //Primary Variable Value
               if (!int.TryParse(readResponse.ResultCollection["dial_primary_scale_variable"].Value.ToString(), out _PrimaryVariable))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : TryParse for _PrimaryVariable value is Null.", LogType.Error);
                   return;
               }

               //Secondary Variable Value
               if (!int.TryParse(readResponse.ResultCollection["dial_secondary_scale_variable"].Value.ToString(), out _SecondaryVariable))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : TryParse for _SecondaryVariable value is Null.", LogType.Error);
                   return;
               }

               //Tertiary Variable Value
               if (!int.TryParse(readResponse.ResultCollection["dial_tertiary_scale_variable"].Value.ToString(), out _TertiaryVariable))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : TryParse for _TertiaryVariable value is Null.", LogType.Error);
                   return;
               }

               //Primary Variable Unit
               if (!int.TryParse(readResponse.ResultCollection["dial_primary_scale_units"].Value.ToString(), out _PrimaryUnit))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : TryParse for _PrimaryVariable value is Null.", LogType.Error);
                   return;
               }

               //Secondary Variable Unit
               if (!int.TryParse(readResponse.ResultCollection["dial_secondary_scale_units"].Value.ToString(), out _SecondaryUnit))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : TryParse for _SecondaryVariable value is Null.", LogType.Error);
                   return;
               }

               //Tertiary Variable Unit
               if (!int.TryParse(readResponse.ResultCollection["dial_tertiary_scale_units"].Value.ToString(), out _TertiaryUnit))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : TryParse for _TertiaryVariable value is Null.", LogType.Error);
                   return;
               }

               // The new unit comes from the captured eventArgs' UserValue, not from the read, so
               // the check uses the user's pending value against the device's current dial
               // settings.
               if (!int.TryParse(eventArgs.Item.UserValue.ToString(), out pressureUnit))
               {
                   _Log.Error("UserValueChanged :: ReadAsync : TryParse for pressureUnit value is Null.", LogType.Error);
                   return;
               }

               // && binds tighter than ||, giving three clauses: the first of primary, secondary
               // and tertiary whose value is 2 decides, and the warning follows when its unit
               // differs from the new pressure unit. Example: primary 1, secondary 2 with unit 4,
               // new pressure unit 3 warns. With primary 2 and a matching primary unit there is no
               // warning, whatever the others hold; with no value of 2 there is none either.
               if (_PrimaryVariable == 2 && pressureUnit != _PrimaryUnit ||
                   _PrimaryVariable != 2 && _SecondaryVariable == 2 && pressureUnit != _SecondaryUnit ||
                   _PrimaryVariable != 2 && _SecondaryVariable != 2 && _TertiaryVariable == 2 && pressureUnit != _TertiaryUnit)
               {
                   if (Controller == null || Controller.Device == null || _Device == null)
                   {
                       _Log.Error("UserValueChanged :: ReadAsync : Controller or Controller.Device or _Device is NULL", LogType.Error);
                       return;
                   }
                   // The warning text comes from the device's resource provider under
                   // pressure_units_warning_text; the new unit is not reverted here.
                   Controller.Device.ShowUserDialog(Controller.Device.ResourceProvider.GetString("pressure_units_warning_text"), "res_headerDevice", MessageButtons.OK, MessageType.Warning, MessageDefault.First, false);
                   _Control.Enabled = true;
                   return;
               }
               _Control.Enabled = true;
           });
        }
    }
}
