/*
 * Relays device subscription events to its own listeners on a single UI thread. The constructor
 * subscribes to the given IDeviceDataSubscription and creates a Button on the constructing thread.
 * Each incoming event is then re-raised through that Button's Dispatcher, so the handlers run on
 * the constructing thread. Dispatcher.Invoke is synchronous, so the thread that raised the event
 * waits until every handler has finished.
 */
using SOLRELIO.Client;
using SOLRELIO.Util;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;

namespace SOLRELIO.Controls
{
    public class UIDispatcher
    {
        /// <summary>
        /// The button is used only for its Dispatcher, which belongs to the thread that constructs
        /// this object.
        /// </summary>
        private Button btn;
        public UIDispatcher(IDeviceDataSubscription subscription)
        {
            _Subscription = subscription;
            _Subscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(_Subscription_DeviceSubscriptionEvent);
            btn = new Button();

        }

        public event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent
        {
            add { this._DeviceSubscriptionEvent += value; }
            remove { this._DeviceSubscriptionEvent -= value; }
        }

        private IDeviceDataSubscription _Subscription;
        private DeviceSubscriptionEventDelegate _DeviceSubscriptionEvent;


        void _Subscription_DeviceSubscriptionEvent(object sender, SubscriptionEvent eventArgs)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and
            // Invoke cannot make the call use null.
            DeviceSubscriptionEventDelegate handler = _DeviceSubscriptionEvent;
            if (handler == null)
            {
                return;
            }
            btn.Dispatcher.Invoke(handler, sender, eventArgs);
        }
    }
}
