using SOLRELIO.Controls;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// Show Appropriate message based on user cancellation
    /// </summary>
    public class OperationCancelled : MethodPage
    {
     #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">Logger reference</param>
        public OperationCancelled(ILogger logger) : base(logger)
        { }
     #endregion

     #region Override Methods

        /// <summary>
        /// Wizard step shown after cancellation that leads to the method complete page.
        /// </summary>
        public override void Enter()
        {
            // The enable is followed at once by a disable, so the button ends up disabled.
            Wizard.SetActionButtonState(MethodPageButtonState.Enable);
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
        }

        /// <summary>
        /// To load next page "Method Complete" with the appropriate messages based on user cancellation
        /// </summary>
        /// <param name="callback">Indicates that the next method has been loaded</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // The complete page is added before the callback so it is the page loaded next.
            Wizard.AddMethodPage("MethodCompletePage");
            callback();
        }
     #endregion
    }
}
