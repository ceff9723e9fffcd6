#region Using Directives

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.UI;
using SOLRELIO.Util;

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Implements the IWPGMethodPage.
    /// </summary>
    [CLSCompliant(false)]
    public class MethodPage : IWPGMethodPage, IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets/Sets Wizard.
        /// </summary>
        public IWizard Wizard { get; set; }

        /// <summary>
        /// Gets/Sets MethdWidgetController.
        /// </summary>
        public IWidgetController Controller { get; set; }

        /// <summary>
        /// Gets/Sets LayoutDefinition
        /// </summary>
        public LayoutDefinition PageDefinition { get; set; }
        #endregion Properties

        #region Member Variables

        private List<IDeviceDataSubscription> _PageSubscriptions;
        private List<IWidgetMediator> _PageMediators;
        protected ILogger _Log;

        #endregion Member Variables

        #region IMethodPage

        /// <summary>
        /// Constructor
        /// </summary>
        public MethodPage(ILogger logger)
        {
            _Log = logger;
            _PageSubscriptions = new List<IDeviceDataSubscription>();
            _PageMediators = new List<IWidgetMediator>();
        }

        /// <summary>
        /// Perform operations When entering this page.
        /// </summary>
        public virtual void Enter()
        {
            InitializeMethodPageMediators();
        }

        /// <summary>
        /// Perform operations When leaving this page.
        /// </summary>
        public virtual void Leave()
        {
            if (_PageSubscriptions == null)
            {
                _Log.Error("MethodPage :: Leave : PageSubscriptions is Null", LogType.System);
                return;
            }
            foreach (IDeviceDataSubscription subscription in _PageSubscriptions)
            {
                Controller.UnSubscribe(subscription);
            }
            foreach (IWidgetMediator mediator in _PageMediators)
            {
                ((MethodWidgetController)Controller).UnRegisterMediator(mediator);
            }
        }

        /// <summary>
        /// Perform operations When Backing to this page.
        /// </summary>
        public virtual void ReEnter()
        {
            foreach (IDeviceDataSubscription subscription in _PageSubscriptions)
            {
                Controller.Subscribe(subscription);
            }
            foreach (IWidgetMediator mediator in _PageMediators)
            {
                ((MethodWidgetController)Controller).RegisterMediator(mediator);
            }
        }

        /// <summary>
        /// Load next method page.
        /// </summary>
        /// <param name="callback">method to be called once it is loaded.</param>
        public virtual void OnNext(LoadNextCallback callback)
        {
            callback();
        }

        /// <summary>
        /// Adjust Screen in the wizard.
        /// </summary>
        /// <param name="callback">Load Adjust Screent callback delegat.</param>
        public virtual void Adjust(LoadAdjustCallback callback)
        {
            callback();
        }

        /// <summary>
        /// back button override to disable/enable operations.
        /// </summary>
        public virtual void OnBack()
        {
            //Make Sure that the hot control are erased.
            Controller.ClearAllHotItems();
            Controller.ClearInvalidHotItems();
        }

        /// <summary>
        /// Cancel override to disable/enable operations.
        /// </summary>
        /// <param name="callback">Cancel button callack delegate.</param>
        public virtual void OnCancel(LoadCancelCallback callback)
        {
            callback();
        }

        /// <summary>
        /// Perform operations when Finishing this page.
        /// </summary>
        public virtual void OnFinish()
        {
        }

        /// <summary>
        /// Perform operations when Closing this page.
        /// </summary>
        public virtual void WidgetClosing()
        {
        }

        /// <summary>
        /// Get Flow.
        /// </summary>
        /// <param name="callback">Call back is Generic call back delegate.</param>
        public virtual void GetFlow(GenericCallback callback)
        {
        }

        #endregion IMethodPage

        #region Private Methods

        /// <summary>
        /// Widget Mediator List Initialization.
        /// </summary>
        private void InitializeMethodPageMediators()
        {
            if (PageDefinition != null && PageDefinition.Children != null)
            {
                //Find Controls Collection
                var ctrlCollectionDefinition = PageDefinition.Children.Where(M => M.GetType() == typeof(WidgetMediatorsDefinition)).FirstOrDefault();

                if (ctrlCollectionDefinition == null)
                {
                    return;
                }

                WidgetMediatorsDefinition widgetMediatorCollection = ctrlCollectionDefinition as WidgetMediatorsDefinition;
                if (widgetMediatorCollection == null || widgetMediatorCollection.Children == null)
                {
                    return;
                }

                foreach (var widgetMediatorDefinition in widgetMediatorCollection.Children)
                {
                    WidgetMediatorDefinition mediatorDefinition = (WidgetMediatorDefinition)widgetMediatorDefinition;
                    if (mediatorDefinition != null)
                    {
                        IWidgetMediator disposable = ((MethodWidgetController)Controller).RegisterMediator(mediatorDefinition, _Log);
                        _PageMediators.Add(disposable);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize method page subscriptions; the wizard runs it before Enter, which a page may override.
        /// </summary>
        internal void InitializeMethodPageSubscriptions()
        {
            if (PageDefinition == null)
            {
                _Log.Error("MethodPageLayout :: InitializeMethodPageSubscriptions : MethodPageDefinition is null", LogType.System);
                return;
            }

            //Find Subscription Collection
            var ctrlSubscriptionDefinition = PageDefinition.Children.Where(C => C.GetType() == typeof(SubscriptionCollctionDefinition)).FirstOrDefault();

            if (ctrlSubscriptionDefinition != null)
            {
                SubscriptionCollctionDefinition subScriptCollection = ctrlSubscriptionDefinition as SubscriptionCollctionDefinition;
                if (subScriptCollection == null)
                {
                    _Log.Info(String.Format("MethodPageLayout :: InitializeMethodPageSubscriptions : Subscription is not available for {0} Method Page", PageDefinition.Name), LogType.System);
                    return;
                }
                foreach (IConfigurationElement childConfEle in subScriptCollection.Children)
                {
                    SubscriptionDefinition subScriptDef = (SubscriptionDefinition)childConfEle;
                    if (subScriptDef != null)
                    {
                        IDeviceDataSubscription subscription = Controller.CreateSubscription(subScriptDef);
                        Controller.Subscribe(subscription);
                        _PageSubscriptions.Add(subscription);
                    }
                }
            }
        }

        #endregion Private Methods

        #region IDisposable Method

        /// <summary>
        /// Dispose all objects.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose all objects.
        /// </summary>
        /// <param name="disposable">Call Dispose when disposable is true.</param>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_PageSubscriptions != null)
                {
                    foreach (IDeviceDataSubscription dataSubscription in _PageSubscriptions)
                    {
                        if (dataSubscription != null)
                        {
                            dataSubscription.Dispose();
                        }
                    }

                    _PageSubscriptions.Clear();
                    _PageSubscriptions = null;
                }

                if (_PageMediators != null)
                {
                    foreach (IWidgetMediator disposableWidesMediator in _PageMediators)
                    {
                        if (disposableWidesMediator != null)
                        {
                            ((IDisposable)disposableWidesMediator).Dispose();
                        }
                    }
                    _PageMediators.Clear();
                    _PageMediators = null;
                }

                Wizard = null;
                Controller = null;
                PageDefinition = null;
            }
        }
        #endregion IDisposable Method
    }
}
