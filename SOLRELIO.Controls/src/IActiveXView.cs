using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interface for LDMS Client device interaction pages.
    /// Some or all of the API methods can access server data through remote method 
    /// invocation methods.
    /// </summary>
    public interface IActiveXView : IDisposable
    {
        /// <summary>
        /// View initialization method
        /// </summary>
        /// <param name="menuName">A menu name or other string that can be used to uniquely identify an instance of a 
        /// view</param>
        /// <returns>true if the initialization was successful; otherwise false is returned.</returns>
        bool Initialize(string menuName);

        /// <summary>
        /// This method is called to notify the view of the online state change.
        /// </summary>
        /// <param name="state">true online, false offline</param>
        void OnOnlineStateChanged(bool state);

        /// <summary>
        /// Repaint the entire display of the view.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Prepare and check the state of the control before it will allow a release
        /// </summary>
        bool PrepareToRelease();

        /// <summary>
        /// Close event
        /// </summary>
        event CloseEventDelegate Close;
    }
}
