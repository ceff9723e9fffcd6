using System.Windows;
using SOLRELIO.Common;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Data;

namespace DTMWPGBL
{
    /// <summary>
    /// This page will handle abort the Pressure simulation.
    /// </summary>
    public class AbortPressureSimulation : MethodPage
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the AbortPressureSimulation page class
        /// </summary>
        /// <param name="logger">The logger</param>
        public AbortPressureSimulation(SOLRELIO.Util.ILogger @logger)
             : base(@logger)
        {
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Overrides the Enter to set the action button state when the page is entered.
        /// </summary>
        public override void Enter()
        {
            // The Cancel only state is replaced at once, leaving Cancel and Next.
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel | MethodPageButtonState.Next);
        }

        /// <summary>
        /// Overrides the OnNext to control behaviour when a designated page is navigated next.
        /// Update the next method page to DisablePressureSimulation.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            //Update the next method page to DisablePressureSimulation
            Wizard.RemoveAllPages();
            // All pages are removed so that leaving this page always goes to disabling the
            // simulation, with no path back into it.
            Wizard.AddMethodPage("DisablePressureSimulation");
            callback();
        }
        #endregion
    }
}
