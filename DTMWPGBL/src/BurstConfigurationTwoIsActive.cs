using SOLRELIO.Controls;
using SOLRELIO.UI;
using SOLRELIO.Util;

using System.Diagnostics.CodeAnalysis;

namespace DTMWPGBL
{
    /// <summary>
    /// This class implements a WPF Page which derives from MethodPage.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class coupling is not an issue here.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This class is complex.")]
    class BurstConfigurationTwoIsActive : MethodPage
    {

        public BurstConfigurationTwoIsActive(ILogger logger) : base(logger)
        {
        }
        /// <summary>
        /// Executed when this method is first loaded and entered by the wizard.
        /// Use this to initialize your page.
        /// </summary>
        public override void Enter()
        {
            //Enable the Widget
            Wizard.IsWidgetEnabled = true;

            Wizard.SetActionButtonState(MethodPageButtonState.Normal);
        }
        /// <summary>
        /// Executed after the user clicks the "Next" button of the wizard.
        /// </summary>
        /// <param name="callback">Call this function after processing the method to instruct the wizard to step forward.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Differing types of exceptions can be caught here.")]
        public override void OnNext(LoadNextCallback callback)
        {

            // "GenericOptimize" holds the user's choice on this page and must be a bool.
            DataItem dataItem = Controller.GetItem("GenericOptimize") as DataItem;

            // Without a choice the wizard's abort methods run instead of a step forward.
            if (dataItem == null || dataItem.UserValue == null)
            {
                _Log.Error("BurstConfigurationOneIsActive :: OnNext : dataItem is null");
                Wizard.ProcessAbortMethods(delegate (bool abortmethodcallback) { });
                return;
            }


            // False leads to ChangingVelledexConfiguration and true to the burst rate page.
            if (!(bool)dataItem.UserValue)
            {
                Wizard.AddMethodPage("ChangingVelledexConfiguration");
            }
            else
            {
                Wizard.AddMethodPage("ChangingBurstRate");
            }

            // Runs only after a page has been added, so the wizard moves to that page.
            callback();

        }

    }
}
