using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using SOLRELIO.Device;

using SOLRELIO.UI;
using SOLRELIO.Core;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Configuration;

using System.Windows.Threading;
using System.Linq;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A widget whose view is built from its definition: the first child of the definition's View
    /// is created through the control factory and shown as the widget's content.
    /// </summary>
    public class Widget : WidgetControl
    {
        /// <summary>
        /// Initializes the controller (subscriptions, mediators), builds the view, then subscribes,
        /// so no update arrives before the controls exist.
        /// </summary>
        public override void Initialize()
        {
            // The control factory gives a widget its device, not a logger; the device's is used.
            if (Logger == null && Device != null)
            {
                Logger = Device.Logger;
            }
            base.Initialize();
            if (Controller == null)
            {
                if (Logger != null)
                    Logger.Error("Widget :: Initialize : Failed to initialize. Controller is Null", LogType.FileOnly);
                return;
            }
            Controller.Initialize();
            BuildLayout();
            Controller.Subscribe();
        }

        private void BuildLayout()
        {
            WidgetDefinition widgetDefinition = Definition as WidgetDefinition;
            if (widgetDefinition == null || widgetDefinition.View == null)
            {
                Logger.Error(string.Format("Widget :: BuildLayout : Widget {0} has no view", Definition), LogType.FileOnly);
                return;
            }

            ControlDefinition layoutDefinition = widgetDefinition.View.Children.FirstOrDefault() as ControlDefinition;
            if (layoutDefinition == null || Device == null || Device.ControlFactory == null)
            {
                Logger.Error(string.Format("Widget :: BuildLayout : Failed to build the view of {0}. Layout, Device or ControlFactory is Null", Definition), LogType.FileOnly);
                return;
            }

            IControl control = Device.ControlFactory.CreateControl(Controller, layoutDefinition);
            if (control != null)
            {
                Content = control;
            }
        }

        /// <summary>
        /// The view is disposed before the controller.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                IControl control = Content as IControl;
                if (control != null)
                {
                    control.Dispose();
                }
                Content = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
