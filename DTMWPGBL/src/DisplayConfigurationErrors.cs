/*
 * Turns the 16-bit configuration error mask stored under "configuration_errors" into readable
 * text. DetailsMethodGetFlow reads that item, stores the parsed int with SetObject, and routes to
 * this page. Enter converts the mask to ushort and appends the localized label of each set bit,
 * from the lowest bit to the highest. It shows the result in the "configurationErrors" text block,
 * or shows a no-errors text when the mask is 0.
 */
using System;
using System.Linq;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// This gets the string resource from the device and displays it in the page
    /// according to the enum ipset on display depending upon the bit which is on
    /// display
    /// </summary>
    public class DisplayConfigurationErrors : MethodPage
    {
        #region Constructor

        ///<summary>
        ///Constructor
        ///</summary>
        public DisplayConfigurationErrors(ILogger logger)
            : base(logger)
        {
        }
        #endregion

        #region Enter Method

        /// <summary>
        /// This gets the string resource from the device and displays it in the page
        /// according to the enum ipset on display depending upon the bit which is on
        /// display
        /// </summary>
		public override void Enter()
        {
            // Registered before the checks below, so it is in place even when one of them returns
            // early.
            Wizard.AddAbortMethod("OperationCancelled", true);
            // If any of these is missing, the method returns without setting text or buttons.
            if (Controller == null || Controller.Device == null || Controller.ResourceProvider == null)
            {
                _Log.Error("DisplayConfigurationErrors :: Enter : Controller is null");
                return;
            }
            string detailedValue = string.Empty;
            // Convert.ToUInt16 turns a null object into 0, which takes the no-errors branch. A
            // stored value above 65535 or below 0 makes it throw OverflowException.
            ushort val = Convert.ToUInt16(Controller.GetObject("configuration_errors"));
            // The as-cast yields null if the control is missing or is not a StaticTextBlock.
            StaticTextBlock textBlock = Controller.GetControl("configurationErrors") as StaticTextBlock;

            if (val != 0)
            {
                // Example: val = 0x0005 has bits 0x0001 and 0x0004 set, so detailedValue becomes
                // the enum_1 label, a newline, the enum_4 label and a newline. Each resource key
                // uses the bit's hex value, so 0x0010 maps to
                // "configuration_errors_enum_10_label".
                if ((val & 0x0001) == 0x0001)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_1_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0002) == 0x0002)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_2_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0004) == 0x0004)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_4_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0008) == 0x0008)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_8_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0010) == 0x0010)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_10_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0020) == 0x0020)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_20_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0040) == 0x0040)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_40_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0080) == 0x0080)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_80_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0100) == 0x0100)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_100_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0200) == 0x0200)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_200_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0400) == 0x0400)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_400_label");
                    detailedValue += "\n";
                }
                if ((val & 0x0800) == 0x0800)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_800_label");
                    detailedValue += "\n";
                }
                if ((val & 0x1000) == 0x1000)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_1000_label");
                    detailedValue += "\n";
                }
                if ((val & 0x2000) == 0x2000)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_2000_label");
                    detailedValue += "\n";
                }
                if ((val & 0x4000) == 0x4000)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_4000_label");
                    detailedValue += "\n";
                }
                // The highest bit is the only one whose label is added without a trailing newline.
                if ((val & 0x8000) == 0x8000)
                {
                    detailedValue += Controller.ResourceProvider.GetString("configuration_errors_enum_8000_label");
                }
                // Every lower bit adds a newline even when its label comes back null or empty, so
                // detailedValue is empty here only when 0x8000 is the only set bit and its label
                // is empty. That case, or a missing text block, aborts to "OperationCancelled".
                if (string.IsNullOrEmpty(detailedValue) || textBlock == null)
                {
                    _Log.Error("ReadConfigurationError :: Enter : detailedValue value is null");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                    return;
                }
                textBlock.SetLabelText(detailedValue);
            }
            else
            {
                _Log.Info("ReadConfigurationError :: Enter : _DetailedInvalidConfigValue value is 0 as the alert is cleared");
                // A zero mask shows the "no_user_configuration_errors_text" resource instead of a
                // list.
                textBlock.SetLabelText(Controller.ResourceProvider.GetString("no_user_configuration_errors_text"));
            }
            // Reached from both branches once the text is set; the abort path returns before this
            // line.
            Wizard.SetActionButtonState(MethodPageButtonState.OK);
        }
        #endregion
    }
}
