using SOLRELIO.Client;
using SOLRELIO.Device;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// The controller of an alert widget: every subscription update is shown by the widget as
    /// alerts, after the mediators had it.
    /// </summary>
    public class AlertWidgetController : WidgetController
    {
        public AlertWidgetController(IClientDevice device, ILogger logger)
            : base(device, logger)
        {
        }

        /// <summary>The alert widget the controller serves.</summary>
        public new AlertWidget Widget
        {
            get { return base.Widget as AlertWidget; }
            set { base.Widget = value; }
        }

        public override void OnSubscribe(SubscriptionEvent eventArgs)
        {
            base.OnSubscribe(eventArgs);
            AlertWidget widget = Widget;
            if (widget != null && eventArgs != null)
            {
                widget.ShowAlert(eventArgs);
            }
        }
    }
}
