using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// Method Page shown when method exited.
    /// </summary>
    class ZeroCancelled : MethodPage
    {
        /// <summary>
        /// Constructor for the class ZeroCancelled.
        /// </summary>
        /// <param name="logger">The logger instance of the method runtime.</param>
        public ZeroCancelled(ILogger logger)
            : base(logger)
        {
        }

        /// <summary>
        /// Method to be called whenever the navigation entry into the page is done
        /// </summary>
        public override void Enter()
        {
            // Disable the action button first, then mark it busy, so the user cannot advance the
            // wizard while the timeout write is pending.
            base.Wizard.SetActionButtonState(MethodPageButtonState.ButtonDisabled);
            base.Wizard.SetActionButtonState(MethodPageButtonState.ButtonBusy);

            ItemValueCollection writeData = new ItemValueCollection();
            // Writes zero to the device's high-power timeout setting on entry to this page.
            writeData.Add(new ItemValue("high_power_timeout", 0));
            Controller.WriteAsync(
                new OperationContext(),
                writeData,
                (writeResponse) =>
                {
                    // Runs when the write is answered, whatever its result, since writeResponse is
                    // never checked; the button is re-enabled and then set busy again.
                    Wizard.SetActionButtonState(MethodPageButtonState.ButtonEnabled);
                    Wizard.SetActionButtonState(MethodPageButtonState.ButtonBusy);
                });
        }
    }
}
