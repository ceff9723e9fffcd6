/*
 * Declares the contract for a wizard page: lifecycle calls, navigation handlers that may take
 * callbacks, and the wizard, controller and layout the page is attached to.
 */
using System;
using SOLRELIO.UI;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Callback type taken by Adjust; it has no parameters.
    /// </summary>
    public delegate void LoadAdjustCallback();

    /// <summary>
    /// Page interface
    /// </summary>
    public interface IWPGMethodPage : IDisposable
    {
        void Enter();
        void Leave();
        void ReEnter();
        void OnNext(LoadNextCallback nextCallback);
        void OnBack();
        void OnCancel(LoadCancelCallback nextCallback);
        void OnFinish();
        void WidgetClosing();
        void Adjust(LoadAdjustCallback nextCallback);
        void GetFlow(GenericCallback callback);

        IWizard                                   Wizard            { get; set; }
        IWidgetController                         Controller        { get; set; }
        LayoutDefinition                          PageDefinition    { get; set; }
    }
}
