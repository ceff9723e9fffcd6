using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.Util;

using System.Diagnostics.CodeAnalysis;

namespace DTMWPGBL
{
    /// <summary>
    /// This class implements a WPF Page which derives from MethodPage.
    /// </summary>
    class NonStandardOptimization : MethodPage
    {
        public NonStandardOptimization(ILogger logger)
            : base(logger)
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
        public override void OnNext(LoadNextCallback callback)
        {
            // Checks the user's choices in order; the first one that is on decides the next page.
            DataItemCollection bindableItems = Controller.BindableItemCollection;

            // A missing item counts as off, so the next choice is tried.
            if (bindableItems.Contains("EnableVelledex") && System.Convert.ToBoolean(bindableItems["EnableVelledex"].UserValue))
            {
                Wizard.AddMethodPage("ChangingVelledexConfiguration");
            }
            else if (bindableItems.Contains("EnableGeneric") && System.Convert.ToBoolean(bindableItems["EnableGeneric"].UserValue))
            {
                Wizard.AddMethodPage("ChangingGenericConfiguration");
            }
            else
            {
                // With neither option chosen the method goes straight to completion.
                Wizard.AddMethodPage("MethodCompletePage");
            }

            callback();
        }
    }
}
