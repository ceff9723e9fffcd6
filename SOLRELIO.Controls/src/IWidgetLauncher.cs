using System;
using SOLRELIO.Device;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Provide an interface for widget launchers.
    /// </summary>
    public interface IWidgetLauncher : IDisposable
	{
        /// <summary>
        /// Gets and Sets the client device used by the launcher.
        /// </summary>
        IClientDevice Device { get; set; }

        /// <summary>
        /// Launch a user interface widget.
        /// </summary>
        /// <param name="widgetName">Name of the widget to lauch.</param>
        void Launch(String widgetName);

        /// <summary>
        /// Remove a user interface widget.
        /// </summary>
        /// <param name="widgetName">Name of the widget to remove.</param>
        void Remove(String widgetName);

        /// <summary>
        /// Remove all user interface widgets.
        /// </summary>
        void RemoveAll();
    }
}
