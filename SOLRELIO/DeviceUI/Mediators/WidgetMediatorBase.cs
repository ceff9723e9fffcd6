using System;
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace SOLRELIO.DeviceUI.Mediators
{
    /// <summary>
    /// Base of the widget mediators. The controller creates the class a mediator definition names,
    /// with (name, controller, logger), and calls it around its reads, writes and subscription
    /// updates; a mediator overrides the calls it reacts to, the others do nothing.
    /// </summary>
    public class WidgetMediatorBase : IWidgetMediator, IDisposable
    {
        protected string _Name;
        protected IWidgetController _WidgetController;
        protected IClientDevice _Device;
        protected ILogger _Log;

        public WidgetMediatorBase(string name, IWidgetController controller, ILogger logger)
        {
            _Name = name;
            _WidgetController = controller;
            _Device = controller == null ? null : controller.Device;
            _Log = logger;
        }

        public string Name
        {
            get { return _Name; }
        }

        public virtual void Initialize()
        {
        }

        public virtual void InitializeSubscription()
        {
        }

        public virtual void OnWidgetActivate()
        {
        }

        public virtual void OnWidgetDeactivate()
        {
        }

        public virtual void BeforeCloseWidget()
        {
        }

        public virtual void DeviceValueChanged(object sender, DataItemEventArgs eventArgs)
        {
        }

        public virtual void UserValueChanged(object sender, DataItemEventArgs eventArgs)
        {
        }

        public virtual void OnUserSelect(object sender, EventArgs eventArgs)
        {
        }

        public virtual void BeforeReadItems(ItemCollection itemsToRead)
        {
        }

        public virtual void AfterReadItems(object sender, ResultValueItemsEventArgs eventArgs)
        {
        }

        public virtual void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
        }

        public virtual void BeforeWriteItems(object sender, WriteItemsEventArgs eventArgs)
        {
        }

        public virtual void AfterWriteItems(object sender, ResultItemsEventArgs eventArgs)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Lets go of the controller and the device.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _WidgetController = null;
                _Device = null;
            }
        }
    }
}
