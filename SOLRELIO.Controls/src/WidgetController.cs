/*
 * Connects one widget to a client device: it keeps a name-keyed collection of bindable data items,
 * groups the widget's controls by definition name, builds device subscriptions and mediators from
 * the widget's configuration definition, and sends reads and writes through the device. Definition
 * must be set before Initialize, because both subscription and mediator setup read its children.
 * Activate refreshes the device's feature and formatter lists, reads the items no subscription
 * covers, starts subscriptions and notifies mediators; Deactivate stops the subscriptions again.
 * Incoming values from subscription events skip items the user has edited ("hot"), while read
 * results do not, and both also reach the items that list the value's name as related. Each stage
 * (before/after read, subscribe, before/after write, value changes) is fanned out to every
 * registered mediator, and user callbacks for reads and writes are queued on the widget's
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Feature;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Holds all state for one widget: bindable items, controls, subscriptions, mediators, feature
    /// and formatter names, and a per-instance session ID that tags every device request so
    /// CancelRequests can cancel them together.
    /// </summary>
    public class WidgetController : IWidgetController, IDisposable
    {
        /// <summary>
        /// Set by Activate and cleared by Deactivate; OnDeviceConfigurationChanged refreshes device
        /// features only while it is true.
        /// </summary>
        private bool _IsActive;
        protected ILogger _Log;
        /// <summary>
        /// Captured by the Widget setter only when the widget is a FrameworkElement; the read and
        /// write callbacks queue the caller's callback through it, so a widget must be assigned
        /// before those requests complete.
        /// </summary>
        protected Dispatcher _Dispatcher;
        /// <summary>
        /// Individual feature names parsed out of controls' IncludeIf and EnableIf expressions by
        /// AddFeature, without duplicates; handed to the device's RefreshFeatures on Activate and
        /// on configuration change.
        /// </summary>
        private List<string> _Features;
        /// <summary>
        /// One key per distinct formatter in use, added by AddDataItem: the item definition's
        /// Formatter if set, otherwise its DataType. Passed to the device's RefreshFormatters on
        /// Activate.
        /// </summary>
        private List<string> _Formatters;
        protected MediatorCollection _MediatorCollection;
        /// <summary>
        /// Backing field for WidgetHotStateChanged; invoked each time a bound item reports a user
        /// change.
        /// </summary>
        private WidgetHotStateChangeDelegate _WidgetHotStateChanged;
        protected IWidget _Widget;
        protected DeviceDataSubscriptionCollection _Subscriptions;
        protected SOLRELIO.Device.IClientDevice _Device;
        /// <summary>
        /// Several controls can share one definition name, so each name maps to a list; GetControl
        /// and the Enable/Disable/Show/Hide methods act only on the first control in a list, while
        /// RefreshControls visits all of them.
        /// </summary>
        protected Dictionary<string, List<IControl>> _ControlDictionary = new Dictionary<string, List<IControl>>();
        /// <summary>
        /// The central name-keyed store of bindable items; reads, writes, hot-state queries and
        /// incoming device values all look items up here by name.
        /// </summary>
        protected DataItemCollection _BindableItemCollection = new DataItemCollection();
        private ControlDefinition _Definition;
        /// <summary>
        /// Free-form key/value storage used only by SetObject and GetObject.
        /// </summary>
        private Dictionary<string, object> _ObjectCollections = new Dictionary<string, object>();
        /// <summary>
        /// Maps a related item's name to the bindable items whose GetRelatedDataItems lists it.
        /// Filled by ResumeSubscription and the RefreshAsync overloads; UpdateItemValueInternal
        /// uses it to pass an incoming value on to every dependent item.
        /// </summary>
        public Dictionary<string, List<IDataItem>> _RelatedItemToBindableItemMap = new Dictionary<string, List<IDataItem>>();
        /// <summary>
        /// One GUID per controller, stamped on every subscription, read and write context this
        /// class creates, so CancelRequests can cancel all of this widget's outstanding requests by
        /// session.
        /// </summary>
        protected string _SessionID = Guid.NewGuid().ToString();
        /// <summary>
        /// Holds the handle of the most recent refresh read started by either RefreshAsync
        /// overload; each new refresh replaces it.
        /// </summary>
        protected IAsyncResult _RefreshAsyncResult;
        private HelpTextChangedDelegate _HelpTextChanged;
        private HelpLabelChangedDelegate _HelpLabelChanged;

        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
        }

        public MediatorCollection MediatorCollection
        {
            get
            {
                return _MediatorCollection;
            }

            set
            {
                _MediatorCollection = value;
            }
        }

        public DataItemCollection BindableItemCollection
        {
            get
            {
                return _BindableItemCollection;
            }
        }

        /// <summary>
        /// Explicit add/remove over a private delegate field so OnWidgetHotStateChanged can invoke
        /// the handlers directly.
        /// </summary>
        public event WidgetHotStateChangeDelegate WidgetHotStateChanged
        {
            add
            {
                this._WidgetHotStateChanged += value;
            }
            remove
            {
                this._WidgetHotStateChanged -= value;
            }
        }

        public void SetParentWindow(Window window)
        {
            this.ParentWindow = window;
        }

        public Window ParentWindow { get; set; }

        public bool IsSubscribable { get; set; }

        /// <summary>
        /// Assigning a widget that is not a FrameworkElement leaves the previously captured
        /// Dispatcher in place.
        /// </summary>
        public IWidget Widget
        {
            get
            {
                return _Widget;
            }

            set
            {
                _Widget = value;
                if (value is FrameworkElement)
                {
                    _Dispatcher = (value as FrameworkElement).Dispatcher;
                }
            }
        }

        public DeviceDataSubscriptionCollection WidgetSubscriptions
        {
            get
            {
                return _Subscriptions;
            }
        }

        /// <summary>
        /// Returns null when no Definition has been set yet.
        /// </summary>
        public string Name
        {
            get
            {
                if (Definition == null)
                {
                    return null;
                }
                return Definition.Name;
            }
        }

        public IClientDevice Device
        {
            get
            {
                return _Device;
            }

            set
            {
                _Device = value;
            }
        }

        /// <summary>
        /// Returns null when there is no device or the device has no resource provider; the
        /// message-building methods check for null before using it.
        /// </summary>
        public IResourceProvider ResourceProvider
        {
            get
            {
                if (_Device == null || _Device.ResourceProvider == null)
                {
                    return null;
                }
                return _Device.ResourceProvider;
            }
        }

        public ControlDefinition Definition
        {
            get
            {
                return _Definition;
            }

            set
            {
                _Definition = value;
            }
        }

        /// <summary>
        /// True as soon as one non-null bindable item is hot; the scan stops at the first hot item.
        /// An empty collection gives false.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_BindableItemCollection == null)
                {
                    return false;
                }

                foreach (IDataItem dataItem in _BindableItemCollection)
                {
                    if (dataItem != null && dataItem.IsHot)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string SessionID
        {
            get
            {
                return _SessionID;
            }
        }

        /// <summary>
        /// Creates empty mediator, subscription, feature and formatter collections; Definition and
        /// Widget are set separately afterwards and must be in place before Initialize and
        /// Activate.
        /// </summary>
        public WidgetController(IClientDevice device, ILogger logger)
        {
            _Log = logger;
            _Device = device;
            _MediatorCollection = new MediatorCollection();
            _Subscriptions = new DeviceDataSubscriptionCollection();
            _Features = new List<string>();
            _Formatters = new List<string>();
        }

        public void OnWidgetHotStateChanged()
        {
            if (_WidgetHotStateChanged != null)
            {
                _WidgetHotStateChanged();
            }
        }

        /// <summary>
        /// Runs subscription setup and then mediator setup. The returned value reflects the
        /// mediator step alone, because the variable is reassigned; a subscription failure is only
        /// logged at debug level.
        /// </summary>
        public virtual bool Initialize()
        {
            bool isInit = false;

            isInit = InitializeSubscriptions();
            if (!isInit)
            {
                _Log.Debug("WidgetController :: Initialize : Failed to initialize the subscriptions");
            }

            isInit = InitializeMediators();
            if (!isInit)
            {
                _Log.Debug("WidgetController :: Initialize : Failed to initialize the mediators");
            }
            return isInit;
        }

        /// <summary>
        /// Resolves the operation's type name through the device's TypeLoader and constructs it
        /// with (definition, this controller, logger). Returns null, with an error logged, when the
        /// definition, its name or type, the device, the loader or the loaded type is missing, or
        /// when the constructor throws.
        /// </summary>
        public IOperation CreateOperation(OperationDefinition definition)
        {
            IOperation operation = null;

            if (definition == null || string.IsNullOrEmpty(definition.Name))
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create Operation, Operation definition or Name is null or Empty");
                return operation;
            }

            if (_Device == null)
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create operation, Device object is null");
                return operation;
            }

            if (_Device.TypeLoader == null)
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create operation, Device TypeLoader is null");
                return operation;
            }

            if (string.IsNullOrEmpty(definition.Type))
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create operation, Defintion type not defined");
                return operation;
            }

            Type objectType = _Device.TypeLoader.LoadType(definition.Type);
            if (objectType == null)
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create the operation, Operation Type is null");
                return operation;
            }

            try
            {
                // Activator.CreateInstance picks the constructor matching these three arguments;
                // the "as" cast yields null when the created type does not implement IOperation.
                operation = Activator.CreateInstance(objectType, definition, this, _Log) as IOperation;
            }
            catch (Exception exception)
            {
                _Log.Exception("WidgetController :: CreateOperation : Failed to create the operation", exception);
            }

            return operation;
        }

        /// <summary>
        /// Empty or null names are ignored; otherwise the name is wrapped in an Item and handled by
        /// the overload below.
        /// </summary>
        public void SubscribeItem(string itemName)
        {
            if (!string.IsNullOrEmpty(itemName))
            {
                SubscribeItem(new Item(itemName));
            }
        }

        /// <summary>
        /// Each call asks the device for a fresh subscription under a new GUID and this
        /// controller's session, then adds the item and its related items to it through the
        /// recursive overload.
        /// </summary>
        public void SubscribeItem(Item item)
        {
            if (_Device == null)
            {
                _Log.Error("WidgetController :: SubscribeItem : Failed to create subscription");
                return;
            }

            IDeviceDataSubscription subscription = _Device.CreateSubscription(Guid.NewGuid().ToString(), _SessionID);

            if (subscription != null)
            {
                SubscribeItem(item, ref subscription);
            }
        }

        /// <summary>
        /// Hooks the event handler before calling Subscribe so events raised once the subscription
        /// starts reach this controller; afterwards every mediator gets InitializeSubscription.
        /// </summary>
        public void Subscribe(IDeviceDataSubscription subscription)
        {
            if (subscription != null && this.Device != null)
            {
                subscription.DeviceSubscriptionEvent += Subscription_DeviceSubscriptionEvent;
                this.Device.AddSubscription(subscription);
                subscription.Subscribe();
                foreach (IWidgetMediator mediator in MediatorCollection)
                {
                    mediator.InitializeSubscription();
                }
            }
        }

        /// <summary>
        /// Detaches the handler and removes the subscription from the device; unlike
        /// PauseSubscription it does not call Unsubscribe on the subscription itself.
        /// </summary>
        public void UnSubscribe(IDeviceDataSubscription subscription)
        {
            if (subscription != null && this.Device != null)
            {
                subscription.DeviceSubscriptionEvent -= Subscription_DeviceSubscriptionEvent;
                this.Device.RemoveSubscription(subscription);
            }
        }

        /// <summary>
        /// Hands the name to the subscription collection's Remove when the collection exists.
        /// </summary>
        public void UnsubscribeItem(string itemName)
        {
            if (_Subscriptions != null)
            {
                _Subscriptions.Remove(itemName);
            }
        }

        /// <summary>
        /// Returns false only when Definition is null; it returns true when there is no
        /// subscription collection element or it is empty. Each subscription definition becomes one
        /// device subscription via CreateSubscription, stored in _Subscriptions but not started
        /// until ResumeSubscription runs.
        /// </summary>
        protected bool InitializeSubscriptions()
        {
            bool isInit = false;

            if (Definition == null)
            {
                _Log.Debug("WidgetController :: InitializeSubscriptions : WidgetConfiguration is null");
                return isInit;
            }

            isInit = true;

            // Matches on exact runtime type, so an element whose type derives from
            // SubscriptionCollctionDefinition is not picked; only the first match is used.
            IConfigurationElement subscriptionElement = _Definition.Children.Where(C => C.GetType() == typeof(SubscriptionCollctionDefinition)).FirstOrDefault();
            if (subscriptionElement != null)
            {
                SubscriptionCollctionDefinition subscriptionCollection = subscriptionElement as SubscriptionCollctionDefinition;

                if (subscriptionCollection == null)
                {
                    _Log.Info(string.Format("WidgetController :: InitializeSubscriptions : Subscription is not available for {0} widget", Definition.Name));
                    return isInit;
                }

                foreach (IConfigurationElement childElement in subscriptionCollection.Children)
                {
                    // Every child of the collection is expected to be a SubscriptionDefinition;
                    // the direct cast throws InvalidCastException for any other element type.
                    SubscriptionDefinition subscriptionDefinitions = (SubscriptionDefinition)childElement;
                    if (subscriptionDefinitions != null)
                    {
                        CreateSubscription(subscriptionDefinitions);
                    }
                }
            }
            return isInit;
        }

        /// <summary>
        /// Builds one device subscription from a definition: adds each child item (with related
        /// items) through the recursive SubscribeItem, copies the publishing interval, update-once
        /// flag and priority, and stores it in _Subscriptions. It is not started here;
        /// ResumeSubscription attaches the handler and subscribes. Returns null when the device or
        /// definition is missing, and whatever the device returned otherwise.
        /// </summary>
        public IDeviceDataSubscription CreateSubscription(SubscriptionDefinition subscriptionDefintion)
        {
            if (_Device == null || subscriptionDefintion == null)
            {
                _Log.Error("WidgetController :: CreateSubscription : Failed to create subscription, Device or subscriptionDefinition is null");
                return null;
            }

            IDeviceDataSubscription subscription = _Device.CreateSubscription(Guid.NewGuid().ToString(), _SessionID);
            if (subscription != null)
            {
                foreach (IConfigurationElement childElement in subscriptionDefintion.Children)
                {
                    // Children are expected to be SubscribeItemDefination elements; the direct
                    // cast throws for any other type.
                    SubscribeItemDefination item = (SubscribeItemDefination)childElement;

                    if (item != null)
                    {
                        Item subcribeItem = new Item(item.Name);
                        SubscribeItem(subcribeItem, ref subscription);
                    }
                }

                subscription.SubscriptionInterval = subscriptionDefintion.PublishingInterval;
                subscription.isUpdateOnce = subscriptionDefintion.UpdateOnce;
                // Enum.Parse matches the priority text against the Priorities member names
                // case-sensitively and throws for a null or unmatched string, so the configuration
                // must spell an existing member.
                subscription.Priority = (SOLRELIO.Core.Priorities)Enum.Parse(typeof(SOLRELIO.Core.Priorities), subscriptionDefintion.Priority);

                if (_Subscriptions != null)
                {
                    _Subscriptions.Add(subscription);
                }
            }
            return subscription;
        }

        /// <summary>
        /// Adds an item, then its related items, to one subscription. The ContainsItem check comes
        /// first, which both removes duplicates and ends cycles: if A lists B and B lists A, A is
        /// added, B is added, then A is found and recursion stops. Items without a variable
        /// definition, with a FixedUnitVariableDefinition, or whose definition source is
        /// "Application" are not added, and their related items are not walked.
        /// </summary>
        protected void SubscribeItem(Item item, ref IDeviceDataSubscription subscription)
        {
            if (subscription.ContainsItem(item.Name))
            {
                return;
            }

            if (_Device == null)
            {
                _Log.Error("WidgetController :: SubscribeItem : Failed to get variable definition, Device is null");
                return;
            }

            VariableDefinition def = _Device.GetVariableDefinition(item.Name);
            if (def == null)
            {
                return;
            }
            if (def is FixedUnitVariableDefinition)
            {
                return;
            }
            if (def.Source == "Application")
            {
                return;
            }

            subscription.AddItem(item);

            // Related items are only followed when a bindable item with this name already exists,
            // so bindable items should be created before subscriptions are built. Example: item X
            // whose related items are Y and Z adds X, then Y and Z, each passing through the same
            // filters.
            IDataItem dataItem = GetItem(item.Name);
            if (dataItem != null)
            {
                foreach (Item relatedItem in dataItem.GetRelatedDataItems())
                {
                    SubscribeItem(relatedItem, ref subscription);
                }
            }
        }

        /// <summary>
        /// Mirrors IsSubscribable, an auto-property that starts false, so Subscribe does nothing
        /// until a caller sets it to true.
        /// </summary>
        public bool CanSubscribe()
        {
            return IsSubscribable;
        }

        /// <summary>
        /// Starts every stored subscription through ResumeSubscription and then lets each mediator
        /// run InitializeSubscription; Activate calls this.
        /// </summary>
        public virtual void Subscribe()
        {
            if (!CanSubscribe())
            {
                return;
            }

            ResumeSubscription();

            if (_MediatorCollection != null)
            {
                foreach (IWidgetMediator mediator in _MediatorCollection)
                {
                    if (mediator != null)
                    {
                        mediator.InitializeSubscription();
                    }
                }
            }
        }
        /// <summary>
        /// For each stored subscription, first records every bindable item under each of its
        /// related item names in _RelatedItemToBindableItemMap, so values arriving for a related
        /// item reach the items that depend on it, then hooks the event handler, registers the
        /// subscription with the device and starts it.
        /// </summary>
        public virtual void ResumeSubscription()
        {
            if (_Subscriptions != null)
            {
                foreach (IDeviceDataSubscription subscription in _Subscriptions)
                {
                    if (subscription != null)
                    {
                        foreach (IDataItem bindableItem in _BindableItemCollection)
                        {
                            foreach (Item relatedItem in bindableItem.GetRelatedDataItems())
                            {
                                List<IDataItem> items = null;
                                if (_RelatedItemToBindableItemMap != null)
                                {
                                    if (_RelatedItemToBindableItemMap.ContainsKey(relatedItem.Name))
                                    {
                                        items = _RelatedItemToBindableItemMap[relatedItem.Name];
                                    }
                                    else
                                    {
                                        items = new List<IDataItem>();
                                        _RelatedItemToBindableItemMap[relatedItem.Name] = items;
                                    }
                                }
                                items.Add(bindableItem);
                            }
                        }
                        subscription.DeviceSubscriptionEvent += Subscription_DeviceSubscriptionEvent;
                        if (_Device != null)
                        {
                            _Device.AddSubscription(subscription);
                        }
                        subscription.Subscribe();
                    }
                }
            }
        }

        /// <summary>
        /// Stops each subscription and detaches the handler but leaves it registered with the
        /// device; ResumeSubscription re-adds and restarts the same objects.
        /// </summary>
        public virtual void PauseSubscription()
        {
            if (_Subscriptions != null)
            {
                foreach (IDeviceDataSubscription subscription in _Subscriptions)
                {
                    if (subscription != null)
                    {
                        subscription.Unsubscribe();
                        subscription.DeviceSubscriptionEvent -= Subscription_DeviceSubscriptionEvent;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handler and removes each subscription from the device; the subscriptions
        /// stay in _Subscriptions so a later Subscribe or Activate can start them again.
        /// </summary>
        public virtual void UnSubscribe()
        {
            if (_Subscriptions != null)
            {
                foreach (IDeviceDataSubscription subscription in _Subscriptions)
                {
                    if (subscription != null)
                    {
                        subscription.DeviceSubscriptionEvent -= Subscription_DeviceSubscriptionEvent;

                        if (_Device != null)
                        {
                            _Device.RemoveSubscription(subscription);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores events missing the response, its results or its diagnostics. Values go only to
        /// items that are not hot, so a user edit in progress is not overwritten; mediators then
        /// receive the response. Finally the widget is enabled once every subscription reports
        /// UpdatedOnce and the device is online. Example: with two subscriptions, the first event
        /// from one leaves the other not updated, so the widget stays disabled until the second has
        /// reported.
        /// </summary>
        protected virtual void Subscription_DeviceSubscriptionEvent(object sender, SubscriptionEvent eventArgs)
        {
            if (eventArgs == null || eventArgs.Response == null || eventArgs.Response.ResultCollection == null || eventArgs.Response.DiagnosticInfoColleciton == null)
            {
                return;
            }
            UpdateItemsValueIfNotChanged(eventArgs.Response.ResultCollection, eventArgs.Response.DiagnosticInfoColleciton);

            OnSubscribe(eventArgs.Response);
            if (_Subscriptions == null)
            {
                return;
            }

            // Picks the first subscription that has not yet delivered a first update; null means
            // all have, or there are none.
            IDeviceDataSubscription subscription = ((from S in _Subscriptions where !S.UpdatedOnce select S).FirstOrDefault());
            if (subscription == null && this.Device.DeviceCommunicationStatus == DeviceCommunicationStatus.Online)
            {
                this.Widget.SetEnableState(true);
            }

        }

        /// <summary>
        /// A mediator is added only when its name is non-empty and no mediator with that name is
        /// already registered, so unnamed mediators and later duplicates are silently dropped.
        /// </summary>
        public virtual void RegisterMediator(IWidgetMediator mediator)
        {
            if (mediator == null)
            {
                _Log.Error("WidgetController :: RegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }

            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: RegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }

            if (!string.IsNullOrEmpty(mediator.Name) && !_MediatorCollection.Contains(mediator.Name))
            {
                _MediatorCollection.Add(mediator);
            }
        }

        /// <summary>
        /// Builds one mediator from its definition. The given logger replaces the controller's
        /// logger for all later logging. Returns null when Definition, the mediator definition or
        /// the device is missing, when its IncludeIf expression does not match the device's feature
        /// set, or when the type cannot be loaded. The instance is constructed with (name,
        /// controller, logger) and initialized before registration; it is returned even if
        /// registration skips it as a duplicate name.
        /// </summary>
        public IWidgetMediator RegisterMediator(WidgetMediatorDefinition mediatorDefinition, ILogger logger)
        {
            _Log = logger;
            IWidgetMediator mediator = null;
            if (Definition == null)
            {
                _Log.Debug("WidgetController :: RegisterMediator : WidgetConfiguration is null ");
                return null;
            }
            if (mediatorDefinition == null)
            {
                _Log.Debug("WidgetController :: RegisterMediator : Failed to register the mediator, mediator definition is null");
                return null;
            }

            if (_Device == null)
            {
                _Log.Error("WidgetController :: RegisterMediator : Failed to register the mediator, Device is null");
                return null;
            }

            if (!string.IsNullOrEmpty(mediatorDefinition.IncludeIf) && !_Device.IsFeatureSetMatch(mediatorDefinition.IncludeIf))
            {
                return null;
            }

            Type objectType = _Device.TypeLoader.LoadType(mediatorDefinition.Type);
            if (objectType == null)
            {
                _Log.Error(string.Format("WidgetController :: RegisterMediator : Unable to load the type {0} part of mediator element {1}", mediatorDefinition.Type, mediatorDefinition.Name));
                return null;
            }

            try
            {
                if (this != null)
                {
                    mediator = Activator.CreateInstance(objectType, mediatorDefinition.Name, this, _Log) as IWidgetMediator;
                    mediator.Initialize();
                    RegisterMediator(mediator);
                }
            }
            catch (Exception exception)
            {
                // Exceptions from construction, Initialize or registration are logged here; the
                // method then returns whatever was assigned before the exception.
                _Log.Exception(string.Format("WidgetController :: RegisterMediator : Failed to register a mediator Instance for the Mediator {0}", mediatorDefinition.Name), exception);
            }

            return mediator;
        }

        /// <summary>
        /// Returns false only when the group's IncludeIf expression fails to match; otherwise true,
        /// even when individual mediators fail to load. Each child must be a
        /// WidgetMediatorDefinition, since the cast is direct.
        /// </summary>
        public bool RegisterMediators(WidgetMediatorsDefinition mediatorsDefinition)
        {
            bool isLoaded = false;

            if (!string.IsNullOrEmpty(mediatorsDefinition.IncludeIf) && !_Device.IsFeatureSetMatch(mediatorsDefinition.IncludeIf))
            {
                return isLoaded;
            }

            foreach (IConfigurationElement mediatorElement in mediatorsDefinition.Children)
            {
                WidgetMediatorDefinition mediatorDefinition = (WidgetMediatorDefinition)mediatorElement;
                RegisterMediator(mediatorDefinition, _Log);
            }

            return isLoaded = true;
        }

        /// <summary>
        /// Membership is checked by the mediator's name, and the instance itself is then handed to
        /// Remove.
        /// </summary>
        public void UnRegisterMediator(IWidgetMediator mediator)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: UnRegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }

            if (mediator != null && MediatorCollection.Count > 0 && _MediatorCollection.Contains(mediator.Name))
            {
                _MediatorCollection.Remove(mediator);
            }
        }

        /// <summary>
        /// Returns false when the definition or its children are missing or no child has exactly
        /// the WidgetMediatorsDefinition type; otherwise returns RegisterMediators' result.
        /// </summary>
        protected bool InitializeMediators()
        {
            bool isMediatorsLoaded = false;

            if (Definition == null || Definition.Children == null)
            {
                _Log.Debug("WidgetController :: InitializeMediators : WidgetConfiguration is null ");
                return isMediatorsLoaded;
            }

            IConfigurationElement subscriptionElement = _Definition.Children.Where(M => M.GetType() == typeof(WidgetMediatorsDefinition)).FirstOrDefault();
            if (subscriptionElement == null)
            {
                return isMediatorsLoaded;
            }

            WidgetMediatorsDefinition mediatorsDefinition = subscriptionElement as WidgetMediatorsDefinition;
            if (mediatorsDefinition != null)
            {
                isMediatorsLoaded = RegisterMediators(mediatorsDefinition);
            }

            return isMediatorsLoaded;
        }

        /// <summary>
        /// Records the feature names used by the control's IncludeIf and EnableIf expressions, then
        /// files the control under its definition name. The Contains test compares the whole
        /// expression text, whereas AddFeature stores the individual names it parses, so the test
        /// only short-circuits single-feature expressions already listed; AddFeature itself skips
        /// duplicates either way.
        /// </summary>
        public void AddControl(IControl control)
        {
            if (control == null)
            {
                return;
            }

            if (control.Definition != null)
            {
                if (!string.IsNullOrEmpty(control.Definition.IncludeIf))
                {
                    if (!_Features.Contains(control.Definition.IncludeIf))
                    {
                        AddFeature(control.Definition.IncludeIf);
                    }
                }

                if (!string.IsNullOrEmpty(control.Definition.EnableIf))
                {
                    if (!_Features.Contains(control.Definition.EnableIf))
                    {
                        AddFeature(control.Definition.EnableIf);
                    }
                }
            }

            // The first control for a name creates its list; later controls with the same name are
            // appended, which keeps GetControl returning the earliest one.
            if (_ControlDictionary != null)
            {
                List<IControl> controlList = null;
                if (_ControlDictionary.ContainsKey(control.Definition.Name))
                {
                    controlList = _ControlDictionary[control.Definition.Name];
                }
                else
                {
                    controlList = new List<IControl>();
                    _ControlDictionary[control.Definition.Name] = controlList;
                }
                controlList.Add(control);
            }
        }

        /// <summary>
        /// Removes the bindable item sharing the control's definition name and the whole list of
        /// controls under that name, not only this control.
        /// </summary>
        public void RemoveControl(IControl control)
        {
            if (control != null)
            {
                if (_BindableItemCollection != null && _BindableItemCollection.Contains(control.Definition.Name))
                {
                    _BindableItemCollection.Remove(control.Definition.Name);
                }
                if (_ControlDictionary != null && _ControlDictionary.ContainsKey(control.Definition.Name))
                {
                    _ControlDictionary.Remove(control.Definition.Name);
                }
            }
        }

        /// <summary>
        /// Returns the first control registered under the name, or null for an empty name, an
        /// unknown name or an empty list.
        /// </summary>
        public virtual IControl GetControl(string name)
        {
            if (!string.IsNullOrEmpty(name) && _ControlDictionary != null && _ControlDictionary.ContainsKey(name) && _ControlDictionary[name].Count > 0)
            {
                return _ControlDictionary[name][0];
            }
            return null;
        }

        /// <summary>
        /// Re-evaluates every control against the device's feature set: Enabled follows EnableIf
        /// and Visible follows IncludeIf, each only when that expression is non-empty, so controls
        /// without expressions keep their current state. Child widgets' controllers are refreshed
        /// recursively afterwards.
        /// </summary>
        public void RefreshControls()
        {
            if (_ControlDictionary == null)
            {
                _Log.Error("WidgetController :: RefreshControl :: _ControlDictionary is null, failed to refresh controls");
                return;
            }

            // Dictionary.ValueCollection has no ForEach, so the values are copied to a List first.
            _ControlDictionary.Values.ToList().ForEach(LV =>
            {
                if (LV != null && LV.Count > 0)
                {
                    foreach (IControl control in LV)
                    {
                        if (control == null || control.Definition == null)
                        {
                            _Log.Error("WidgetController :: RefreshControl:: Failed to get control definition. control object or ControlDefintion is Null");
                            continue;
                        }

                        if (!string.IsNullOrEmpty(control.Definition.EnableIf))
                        {
                            control.Enabled = CanEnable(control.Definition.EnableIf);
                        }

                        if (!string.IsNullOrEmpty(control.Definition.IncludeIf))
                        {
                            control.Visible = CanInclude(control.Definition.IncludeIf);
                        }
                    }
                }
            });

            if (_Widget != null && _Widget.Widgets != null)
            {
                // ToList takes a snapshot of the child widgets before recursing into them.
                foreach (IWidget subWidget in _Widget.Widgets.ToList())
                {
                    if (subWidget != null && subWidget.Controller != null)
                    {
                        subWidget.Controller.RefreshControls();
                    }
                }
            }
        }

        /// <summary>
        /// Re-applies formatting to each item's current UserValue, for example after the device's
        /// formatters were refreshed; items whose UserValue is null are left as they are.
        /// </summary>
        public void RefreshFormattedValue()
        {
            if (_BindableItemCollection == null)
            {
                _Log.Error("WidgetController::RefreshFormattedValue::_BindableItemCollection is null, failed to refresh formatted values");
                return;
            }
            _BindableItemCollection.ToList().ForEach(dataItem =>
            {
                if (dataItem != null && dataItem.UserValue != null)
                {
                    dataItem.SetFormatedValue(dataItem.UserValue);
                }
            });

            if (_Widget != null && _Widget.Widgets != null)
            {
                foreach (IWidget subWidget in _Widget.Widgets.ToList())
                {
                    if (subWidget != null && subWidget.Controller != null)
                    {
                        subWidget.Controller.RefreshControls();
                    }
                }
            }
        }

        /// <summary>
        /// Enabling is refused while the device reports observer mode, so controls stay disabled
        /// for observers; DisableControl, ShowControl and HideControl have no such check.
        /// </summary>
        public void EnableControl(string controlName)
        {
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }
            if (_Device == null)
            {
                _Log.Error("WidgetController :: EnableControl : _Device Pointer is null");
            }

            IControl control = GetControl(controlName);
            if (control != null && !_Device.IsObserver())
            {
                control.Enabled = true;
            }
        }

        public void DisableControl(string controlName)
        {
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }

            IControl control = GetControl(controlName);
            if (control != null)
            {
                control.Enabled = false;
            }
        }

        public void ShowControl(string controlName)
        {
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }

            IControl control = GetControl(controlName);
            if (control != null)
            {
                control.Visible = true;
            }
        }

        public void HideControl(string controlName)
        {
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }

            IControl control = GetControl(controlName);
            if (control != null)
            {
                control.Visible = false;
            }
        }

        /// <summary>
        /// Applies EnableControl to each non-empty name; as with the single-name form, only the
        /// first control under each name changes.
        /// </summary>
        public void EnableControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }

            foreach (string control in controls)
            {
                if (!string.IsNullOrEmpty(control))
                {
                    EnableControl(control);
                }
            }
        }

        public void DisableControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }

            foreach (string control in controls)
            {
                if (!string.IsNullOrEmpty(control))
                {
                    DisableControl(control);
                }
            }
        }

        public void ShowControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }

            foreach (string control in controls)
            {
                if (!string.IsNullOrEmpty(control))
                {
                    ShowControl(control);
                }
            }
        }

        public void HideControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }

            foreach (string control in controls)
            {
                if (!string.IsNullOrEmpty(control))
                {
                    HideControl(control);
                }
            }
        }

        /// <summary>
        /// Wraps the item in DataItemEventArgs and relays it to every mediator's
        /// DeviceValueChanged.
        /// </summary>
        protected void OnDeviceValueChanged(IDataItem dataItem)
        {
            if (dataItem != null)
            {
                OnDeviceValueChanged(new DataItemEventArgs(dataItem));
            }
        }

        protected void OnDeviceValueChanged(DataItemEventArgs eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnDeviceValueChanged : Failed to execute the event, Mediator Collection is null");
                return;
            }

            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.DeviceValueChanged(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Relays a user selection to each mediator's OnUserSelect with this controller as sender.
        /// </summary>
        protected void OnUserSelect(EventArgs eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: BeforeUserSelect : Failed to execute the event, Mediator Collection is null");
                return;
            }

            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.OnUserSelect(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Lets every mediator see the items about to be read; called by all read paths before the
        /// device request is issued.
        /// </summary>
        public void OnBeforeRead(ItemCollection itemsToRead)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnBeforeRead : Failed to execute the event, Mediator Collection is null");
                return;
            }

            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.BeforeReadItems(itemsToRead);
                }
            }
        }

        /// <summary>
        /// Wraps a read response in a SubscriptionEvent so the subscription handler can reuse the
        /// mediator fan-out below.
        /// </summary>
        public void OnSubscribe(ReadResponse response)
        {
            if (response != null)
            {
                OnSubscribe(new SubscriptionEvent(response));
            }
        }

        /// <summary>
        /// Virtual so a derived controller can intercept subscription data before or instead of the
        /// mediators' AfterSubscribe.
        /// </summary>
        public virtual void OnSubscribe(SubscriptionEvent eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnSubscribe : Failed to execute the event, Mediator Collection is null");
                return;
            }

            if (eventArgs == null)
            {
                return;
            }

            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.AfterSubscribe(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Public entry taking a raw read response; the private overload fans the wrapped event out
        /// to every mediator's AfterReadItems.
        /// </summary>
        public void OnAfterRead(ReadResponse response)
        {
            if (response != null)
            {
                OnAfterRead(new ResultValueItemsEventArgs(response));
            }
        }

        private void OnAfterRead(ResultValueItemsEventArgs eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnAfterRead : Failed to execute the event, Mediator Collection is null");
                return;
            }

            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.AfterReadItems(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Wraps the outgoing values in WriteItemsEventArgs; every write path calls this before the
        /// device request is made.
        /// </summary>
        public void OnBeforeWrite(ItemValueCollection itemsToWriteCollection)
        {
            if (itemsToWriteCollection != null)
            {
                OnBeforeWrite(new WriteItemsEventArgs(itemsToWriteCollection));
            }
        }

        private void OnBeforeWrite(WriteItemsEventArgs eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnBeforeWrite : Failed to execute the event, Mediator Collection is null");
                return;
            }

            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.BeforeWriteItems(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Builds the result event only when the status, item results and diagnostics are all
        /// present; the fan-out goes to each mediator's AfterWriteItems.
        /// </summary>
        public void OnAfterWrite(StatusCode statusCode, ItemValueCollection itemsToWrite, ItemResultCollection itemResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (statusCode != null && itemResultCollection != null && diagnosticInfoCollection != null)
            {
                OnAfterWrite(new ResultItemsEventArgs(statusCode, itemResultCollection, diagnosticInfoCollection));
            }
        }

        private void OnAfterWrite(ResultItemsEventArgs eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnAfterWrite : Failed to execute the event, Mediator Collection is null");
                return;
            }

            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.AfterWriteItems(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Same as OnBeforeWrite for a non-null collection.
        /// </summary>
        public void OnBeforeWriteDataItems(ItemValueCollection dataItems)
        {
            if (dataItems != null)
            {
                OnBeforeWrite(dataItems);
            }
        }

        /// <summary>
        /// Adds the item unless one with the same name exists, then records its formatter key: the
        /// definition's Formatter if set, otherwise its DataType. Example: Formatter empty and
        /// DataType "Float" gives the key "Float". The key is recorded even when the item itself
        /// was already present.
        /// </summary>
        protected void AddDataItem(IDataItem bindableDataItem)
        {
            if (bindableDataItem == null || _BindableItemCollection == null)
            {
                _Log.Error("WidgetController::AddDataItem:Failed to add dataItem, argument bindableDataItem or _BindableItemCollection is null");
                return;
            }

            if (!_BindableItemCollection.Contains(bindableDataItem.Name))
            {
                _BindableItemCollection.Add(bindableDataItem);
            }

            if (bindableDataItem == null || bindableDataItem.Definition == null)
            {
                _Log.Error("WidgetController::AddDataItem:Failed to add dataItem, argument bindableDataItem or bindableDataItem.Definition is null");
                return;
            }

            string key = string.Empty;
            if (!string.IsNullOrEmpty(bindableDataItem.Definition.Formatter))
            {
                key = bindableDataItem.Definition.Formatter;
            }
            else if (!string.IsNullOrEmpty(bindableDataItem.Definition.DataType))
            {
                key = bindableDataItem.Definition.DataType;
            }

            if (!_Formatters.Contains(key))
            {
                _Formatters.Add(key);
            }
        }

        /// <summary>
        /// Collects read requests for items no stored subscription contains, since subscribed items
        /// get their values from subscription events. Example: items A (subscribed) and B (not)
        /// yield a read for B only. Each item supplies its own request through GetItemToRead; null
        /// requests are skipped.
        /// </summary>
        public ItemCollection GetDeviceItemToReadCollection()
        {
            ItemCollection deviceItemCollection = new ItemCollection();

            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem != null)
                {
                    bool isIncludedInSubscription = IsIncludedInSubscription(dataItem.Name);
                    if (!isIncludedInSubscription)
                    {
                        Item item = dataItem.GetItemToRead();
                        if (item != null)
                        {
                            deviceItemCollection.Add(item);
                        }
                    }
                }
            }

            return deviceItemCollection;
        }

        /// <summary>
        /// Stops at the first subscription containing the name; returns false for an empty name or
        /// when no subscription contains it.
        /// </summary>
        private bool IsIncludedInSubscription(string itemName)
        {
            bool isIncludedInSubscription = false;

            if (string.IsNullOrEmpty(itemName))
            {
                _Log.Warning("WidgetController :: IsIncludedInSubscription : Failed to check condition, itemName (argument) is null");
                return isIncludedInSubscription;
            }

            foreach (IDeviceDataSubscription deviceDataSubscription in _Subscriptions)
            {
                if (deviceDataSubscription != null)
                {
                    isIncludedInSubscription = deviceDataSubscription.ContainsItem(itemName);
                    if (isIncludedInSubscription)
                    {
                        break;
                    }
                }
            }

            return isIncludedInSubscription;
        }

        /// <summary>
        /// First passes the value to every bindable item registered as depending on this name, then
        /// sets it as the device value of the bindable item with the same name, if any.
        /// </summary>
        private void UpdateItemValueInternal(ItemValueResult valueResult, DiagnosticInfo diagnosticInfo)
        {
            if (valueResult != null)
            {
                IDataItem dataItem = GetItem(valueResult.Name);

                if (_RelatedItemToBindableItemMap != null && _RelatedItemToBindableItemMap.ContainsKey(valueResult.Name))
                {
                    foreach (IDataItem bindableItem in _RelatedItemToBindableItemMap[valueResult.Name])
                    {
                        bindableItem.UpdateRelatedItem(valueResult);
                    }
                }

                if (dataItem != null)
                {
                    dataItem.SetDeviceValue(valueResult);
                }
            }
        }

        /// <summary>
        /// Applies each non-null result regardless of the item's hot state; used by the read
        /// callbacks through UpdateItemsValue.
        /// </summary>
        private void UpdateItemsValueInternal(ItemValueResultCollection valueResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (valueResultCollection != null)
            {
                foreach (ItemValueResult valueResult in valueResultCollection)
                {
                    if (valueResult != null)
                    {
                        UpdateItemValueInternal(valueResult, null);
                    }
                }
            }
        }

        /// <summary>
        /// Skips items the user has edited so a pending change is not replaced by an incoming
        /// device value. Example: the user typed 5 into item P, making it hot, and a subscription
        /// then reports 3; P keeps 5 until written or cancelled.
        /// </summary>
        private void UpdateItemValueIfNotChangedInternal(ItemValueResult valueResult, DiagnosticInfo diagnosticInfo)
        {
            if (valueResult != null && !IsItemHot(valueResult.Name))
            {
                UpdateItemValueInternal(valueResult, diagnosticInfo);
            }
        }

        private void UpdateItemsValueIfNotChangedInternal(ItemValueResultCollection valueResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (valueResultCollection != null)
            {
                foreach (ItemValueResult valueResult in valueResultCollection)
                {
                    if (valueResult != null)
                    {
                        UpdateItemValueIfNotChangedInternal(valueResult, null);
                    }
                }
            }
        }

        public void UpdateItemValueIfNotChanged(ItemValueResult valueResult, DiagnosticInfo diagnosticInfo)
        {
            if (valueResult != null)
            {
                UpdateItemValueIfNotChangedInternal(valueResult, diagnosticInfo);
            }
        }

        public void UpdateItemsValueIfNotChanged(ItemValueResultCollection valueResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (valueResultCollection != null)
            {
                UpdateItemsValueIfNotChangedInternal(valueResultCollection, diagnosticInfoCollection);
            }
        }

        /// <summary>
        /// Virtual entry for read results; unlike the IfNotChanged variants it does not consult the
        /// hot flag.
        /// </summary>
        public virtual void UpdateItemsValue(ItemValueResultCollection valueResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (valueResultCollection != null)
            {
                UpdateItemsValueInternal(valueResultCollection, diagnosticInfoCollection);
            }
        }

        /// <summary>
        /// Only a good status changes anything: the hot flag is cleared and the item's device value
        /// is set to the user value that was written, so it matches the device without another
        /// read. A bad status leaves the item hot, keeping the edit pending. Example: writing P=5
        /// succeeds, so P is no longer hot and its device value becomes 5.
        /// </summary>
        public void UpdateItemWriteResultInternal(ItemResult itemResult, DiagnosticInfo diagnosticInfo)
        {
            if (itemResult == null)
            {
                _Log.Error("WidgetController :: UpdateItemWriteResultInternal : Failed to update item write result, ItemResult is null");
                return;
            }

            if (StatusCode.IsGood(itemResult.StatusCode))
            {
                IDataItem dataItem = GetItem(itemResult.Name);
                if (dataItem == null)
                {
                    return;
                }

                ClearHotItem(itemResult);
                if (dataItem != null)
                {
                    dataItem.SetDeviceValue(new ItemValueResult { Name = itemResult.Name, Value = dataItem.UserValue });
                }
            }
        }

        /// <summary>
        /// Runs the per-item update for each non-null result; WriteHotItemsAsync uses this after a
        /// write completes.
        /// </summary>
        public void UpdateItemsWriteResultInternal(ItemResultCollection itemResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (itemResultCollection != null)
            {
                foreach (ItemResult itemResult in itemResultCollection)
                {
                    if (itemResult != null)
                    {
                        UpdateItemWriteResultInternal(itemResult, null);
                    }
                }
            }
        }

        public void UpdateItemWriteResult(ItemResult itemResult, DiagnosticInfo diagnosticInfo)
        {
            if (itemResult != null)
            {
                UpdateItemWriteResultInternal(itemResult, diagnosticInfo);
            }
        }

        public void UpdateItemsWriteResult(ItemResultCollection itemResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (itemResultCollection != null)
            {
                UpdateItemsWriteResultInternal(itemResultCollection, diagnosticInfoCollection);
            }
        }

        /// <summary>
        /// Empties both the control groups and the bindable item collection.
        /// </summary>
        public void ClearControlDictionary()
        {
            if (_ControlDictionary != null)
            {
                _ControlDictionary.Clear();
            }

            if (_BindableItemCollection != null)
            {
                _BindableItemCollection.Clear();
            }
        }

        /// <summary>
        /// Gathers writable values for hot items that are not flagged invalid and are either device
        /// items or come from an "Application" source definition; WriteHotItemsAsync sends this
        /// collection. Items whose GetWritableValue returns null are left out.
        /// </summary>
        public ItemValueCollection GetHotItems()
        {
            ItemValueCollection itemValueCollection = new ItemValueCollection();

            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem != null)
                {
                    ItemValue itemValue = GetItemValue(dataItem);

                    if (dataItem.IsHot && dataItem.IsDeviceItem && !dataItem.IsInvalidData && itemValue != null)
                    {
                        itemValueCollection.Add(itemValue);
                    }

                    if (dataItem.IsHot && dataItem.Definition.Source == "Application" && !dataItem.IsInvalidData && itemValue != null)
                    {
                        itemValueCollection.Add(itemValue);
                    }
                }
            }

            return itemValueCollection;
        }

        /// <summary>
        /// True when at least one item is both hot and flagged invalid; the scan stops at the first
        /// such item.
        /// </summary>
        public bool IsInValidHotItemsExist()
        {
            bool isInvalidItem = false;

            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem != null && dataItem.IsHot && dataItem.IsInvalidData)
                {
                    isInvalidItem = true;
                    break;
                }
            }

            return isInvalidItem;
        }

        /// <summary>
        /// A source of "Application" selects hot non-device items; any other source text selects
        /// hot device items. Unlike GetHotItems, items flagged invalid are not excluded.
        /// </summary>
        public ItemValueCollection GetHotItemsBySource(string source)
        {
            ItemValueCollection itemValueCollection = new ItemValueCollection();

            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem != null)
                {
                    ItemValue itemValue = GetItemValue(dataItem);

                    if (source == "Application")
                    {
                        if (!dataItem.IsDeviceItem && dataItem.IsHot && itemValue != null)
                        {
                            itemValueCollection.Add(itemValue);
                        }
                    }
                    else
                    {
                        if (dataItem.IsHot && dataItem.IsDeviceItem && itemValue != null)
                        {
                            itemValueCollection.Add(itemValue);
                        }
                    }

                }
            }

            return itemValueCollection;
        }

        /// <summary>
        /// Delegates to the item's GetWritableValue; the name and Item overloads below resolve the
        /// bindable item first and return null when it is unknown.
        /// </summary>
        public ItemValue GetItemValue(IDataItem dataItem)
        {
            if (dataItem == null)
            {
                _Log.Error("WidgetController :: GetItemValue :Failed to get a ItemValue, dataItem (argument) is null");
                return null;
            }

            ItemValue itemValue = dataItem.GetWritableValue();

            return itemValue;
        }

        public ItemValue GetItemValue(string itemName)
        {
            if (!string.IsNullOrEmpty(itemName))
            {
                IDataItem dataItem = GetItem(itemName);

                if (dataItem != null)
                {
                    return GetItemValue(dataItem);
                }
            }

            return null;
        }

        public ItemValue GetItemValue(Item item)
        {
            if (item == null)
            {
                _Log.Error("WidgetController :: GetItemValue : Failed to get item value, item is null");
                return null;
            }

            return GetItemValue(item.Name);
        }

        /// <summary>
        /// False for an empty name or an unknown item.
        /// </summary>
        public bool IsItemHot(string itemName)
        {
            if (!string.IsNullOrEmpty(itemName))
            {
                IDataItem dataItem = GetItem(itemName);

                if (dataItem != null)
                {
                    return dataItem.IsHot;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for an empty name, a missing collection or an unknown name, so callers only
        /// need a null check.
        /// </summary>
        public IDataItem GetItem(string itemName)
        {
            if (!string.IsNullOrEmpty(itemName))
            {
                if (_BindableItemCollection != null)
                {
                    if (!_BindableItemCollection.Contains(itemName))
                    {
                        return null;
                    }
                    return _BindableItemCollection[itemName];
                }
                else
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds one writable value per item of the given collection, in its order.
        /// </summary>
        public ItemValueCollection GetWritableItems(DataItemCollection bindableItemCollection)
        {
            if (bindableItemCollection == null)
            {
                _Log.Error("WidgetController :: GetWritableitems : Failed to get writable items, argument is null");
                return null;
            }
            ItemValueCollection itemValueCollection = new ItemValueCollection();
            foreach (IDataItem dataItem in bindableItemCollection)
            {
                itemValueCollection.Add(this.GetItemValue(dataItem));
            }
            return itemValueCollection;
        }

        /// <summary>
        /// Adds each item's own read request, in the collection's order.
        /// </summary>
        public ItemCollection GetItemsToReadFromBindableCollection(DataItemCollection itemsToRefresh)
        {
            if (itemsToRefresh == null)
            {
                _Log.Error("WidgetController :: GetItemsToReadFromBindableCollection : Failed to read item, argument is null");
                return null;
            }
            ItemCollection itemCollection = new ItemCollection();
            foreach (IDataItem dataItem in itemsToRefresh)
            {
                itemCollection.Add(dataItem.GetItemToRead());
            }
            return itemCollection;
        }

        public bool IsItemExists(string itemName)
        {
            bool isExists = false;

            if (!string.IsNullOrEmpty(itemName))
            {
                isExists = _BindableItemCollection.Contains(itemName);
            }

            return isExists;
        }

        /// <summary>
        /// False for empty or unknown names; otherwise the item's own Visible flag.
        /// </summary>
        public bool IsItemVisible(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                _Log.Error("WidgetController :: IsItemVisible : Failed to check condition, argument is null");
                return false;
            }

            if (_BindableItemCollection != null && _BindableItemCollection.Contains(itemName))
            {
                IDataItem dataItem = _BindableItemCollection[itemName];

                if (dataItem != null)
                {
                    return dataItem.Visible;
                }
            }
            return false;
        }

        /// <summary>
        /// False for empty or unknown names; otherwise the item's own Enabled flag.
        /// </summary>
        public bool IsItemEnabled(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                _Log.Error("WidgetController :: IsItemEnabled : Failed to check condition, argument is null");
                return false;
            }

            if (_BindableItemCollection != null && _BindableItemCollection.Contains(itemName))
            {
                IDataItem dataItem = _BindableItemCollection[itemName];

                if (dataItem != null)
                {
                    return dataItem.Enabled;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty name is only logged as a warning; the lookup that follows returns null for it,
        /// so nothing is marked.
        /// </summary>
        public void SetHotItem(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                _Log.Warning("WidgetController :: SetHotItem : Failed to set hot item, argument is null");
            }
            IDataItem dataItem = GetItem(itemName);
            if (dataItem != null)
            {
                dataItem.IsHot = true;
            }
        }

        public void SetHotItem(Item item)
        {
            if (item != null)
            {
                SetHotItem(item.Name);
            }
        }

        public void SetHotItems(ItemCollection itemCollection)
        {
            if (itemCollection == null)
            {
                _Log.Error("WidgetController :: SetHotItems : Set Hot Items failed. itemCollection is Null");
                return;
            }
            foreach (Item item in itemCollection)
            {
                if (item != null)
                {
                    SetHotItem(item);
                }
            }
        }

        /// <summary>
        /// Unknown or empty names are ignored.
        /// </summary>
        public void ClearHotItem(string itemName)
        {
            if (!string.IsNullOrEmpty(itemName))
            {
                IDataItem dataItem = GetItem(itemName);
                if (dataItem != null)
                {
                    dataItem.IsHot = false;
                }
            }
        }

        public void ClearHotItem(Item item)
        {
            if (item != null)
            {
                ClearHotItem(item.Name);
            }
        }

        public void ClearHotItems(ItemCollection itemCollection)
        {
            if (itemCollection == null)
            {
                _Log.Error("WidgetController :: ClearHotItems : Item collection is Null");
                return;
            }
            foreach (Item item in itemCollection)
            {
                if (item != null)
                {
                    ClearHotItem(item);
                }
            }
        }

        /// <summary>
        /// Items flagged invalid keep their hot flag, so invalid edits stay marked;
        /// ClearInvalidHotItems clears those and their validation errors.
        /// </summary>
        public void ClearAllHotItems()
        {
            if (_BindableItemCollection == null)
            {
                _Log.Error("WidgetController :: ClearAllHotItems : Bindable Item collection is Null");
                return;
            }
            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem != null && !dataItem.IsInvalidData && dataItem.IsHot)
                {
                    dataItem.IsHot = false;
                }
            }
        }

        /// <summary>
        /// Clears the hot flag and the validation error of every invalid item, whether it was hot
        /// or not.
        /// </summary>
        public void ClearInvalidHotItems()
        {
            if (_BindableItemCollection == null)
            {
                _Log.Error("WidgetController :: ClearInvalidHotItems : Bindable Item collection is Null");
                return;
            }
            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem != null && dataItem.IsInvalidData)
                {
                    dataItem.IsHot = false;
                    dataItem.ValidationError = null;
                }
            }
        }

        /// <summary>
        /// Same test as IsDirty: true when any non-null bindable item is hot.
        /// </summary>
        public bool IsHot
        {
            get
            {
                if (_BindableItemCollection == null)
                {
                    return false;
                }

                foreach (IDataItem dataItem in _BindableItemCollection)
                {
                    if (dataItem != null && dataItem.IsHot)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Uses the same source split as GetHotItemsBySource, but items flagged invalid keep their
        /// hot flag.
        /// </summary>
        public void ClearHotItemsBySource(string source)
        {
            if (_BindableItemCollection == null)
            {
                return;
            }

            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem != null && !dataItem.IsInvalidData)
                {
                    if (source == "Application")
                    {
                        if (!dataItem.IsDeviceItem && dataItem.IsHot)
                        {
                            dataItem.IsHot = false;
                        }
                    }
                    else
                    {
                        if (dataItem.IsHot && dataItem.IsDeviceItem)
                        {
                            dataItem.IsHot = false;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Clears the hot flag only when the write result for that item is good.
        /// </summary>
        public void ClearHotItem(ItemResult itemResult)
        {
            if (itemResult != null && (StatusCode.IsGood(itemResult.StatusCode)))
            {
                ClearHotItem(itemResult.Name);
            }
        }

        public void ClearHotItems(ItemResultCollection itemResultCollection)
        {
            if (itemResultCollection != null)
            {
                foreach (ItemResult itemResult in itemResultCollection)
                {
                    ClearHotItem(itemResult);
                }
            }
        }

        /// <summary>
        /// Builds one audit record (name, new value, old value, nulls shown as empty strings) per
        /// good result and hands the list to the device. If a good result names an item this
        /// controller does not hold, an error is logged and the method returns without logging any
        /// audit data. Example: results for A (good, 3 to 5) and B (bad) produce a single record
        /// for A.
        /// </summary>
        public void OnWriteCompleted(WriteResponse writeResponse)
        {
            if (writeResponse == null)
            {
                _Log.Error("WidgetController :: OnWriteComplete : Failed to get write response. writeResponse is null.");
                return;
            }

            List<VariableAuditTrailData> variableAuditTrailDataList = new List<VariableAuditTrailData>();
            foreach (ItemResult itemresult in writeResponse.ResultCollection)
            {
                if (itemresult != null && StatusCode.IsGood(itemresult.StatusCode))
                {
                    IDataItem dataItem = GetItem(itemresult.Name);
                    if (dataItem != null)
                    {
                        string oldValue = dataItem.OldValue == null ? string.Empty : dataItem.OldValue.ToString();
                        string newValue = dataItem.Value == null ? string.Empty : dataItem.Value.ToString();

                        VariableAuditTrailData variableAuditTrailData = new VariableAuditTrailData(dataItem.Name, newValue, oldValue);
                        variableAuditTrailDataList.Add(variableAuditTrailData);
                    }
                    else
                    {
                        _Log.Error(string.Format("WidgetController:: OnWriteComplete: DataItem is not found for {0}", itemresult.Name));
                        return;
                    }
                }
            }

            if (this.Device == null)
            {
                _Log.Error("WidgetController:: OnWriteComplete: device is null.");
                return;
            }
            this.Device.LogAuditTrailVaraibleEvents(variableAuditTrailDataList);
            return;
        }

        /// <summary>
        /// Writes the hot items to the device.
        /// </summary>
        /// <param name="priority">The priority of the write request.</param>
        /// <param name="callback">The callback invoked with the write response.</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult WriteHotItemsAsync(Priorities priority, DeviceWriteCallback callback = null)
        {
            // Prepared for the empty case below, where no device request is made.
            DeviceReadWriteAsyncResult result = new DeviceReadWriteAsyncResult();
            ItemValueCollection valueCollection = GetHotItems();

            // With nothing hot, no request is sent: the returned result is already marked complete
            // and the callback runs at once on the calling thread with a null response.
            if (valueCollection.Count == 0)
            {
                _Log.Debug("WidgetController :: WriteHotItemsAsync : Value collection is empty.");
                result.IsCompleted = true;
                if (callback != null)
                {
                    callback(null);
                }
                return result;
            }

            // Mediators see the outgoing values before the device request.
            this.OnBeforeWrite(valueCollection);

            // The device's result must be a DeviceReadWriteAsyncResult, since it is cast directly.
            // When the response arrives, mediators get the result event and hot flags are cleared
            // for good items; only when a callback was given are device variables updated, the
            // callback queued on the Dispatcher and audit data logged. BeginInvoke only queues the
            // callback, so OnWriteCompleted normally runs before it.
            result = (DeviceReadWriteAsyncResult)this._Device.WriteAsync(new OperationContext() { Priority = priority, OperationMode = _Device.OperationMode }, valueCollection, (DeviceWriteCallback)((WriteResponse writeResponse) =>
            {
                if (writeResponse != null)
                {
                    OnAfterWrite(new ResultItemsEventArgs(writeResponse.Status, writeResponse.ResultCollection, writeResponse.DiagnosticInfoColleciton));
                    this.UpdateItemsWriteResult(writeResponse.ResultCollection, writeResponse.DiagnosticInfoColleciton);
                    if (callback != null)
                    {
                        this.UpdateVariableCollection(valueCollection, writeResponse.ResultCollection);
                        _Dispatcher.BeginInvoke(callback, writeResponse);
                        OnWriteCompleted(writeResponse);
                    }
                }
            }));
            return result;
        }

        /// <summary>
        /// Returns null when there is nothing to write or no device; mediators are told about the
        /// write before the device check. The caller's context gets this controller's session ID
        /// and the device's operation mode, replacing whatever it held.
        /// </summary>
        public IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWritecallback)
        {
            IAsyncResult result = null;
            DeviceWriteCallback Del_Write_CB = null;

            if (itemsToWrite == null || itemsToWrite.Count == 0)
            {
                return result;
            }

            OnBeforeWrite(itemsToWrite);

            if (itemsToWrite.Count > 0)
            {
                if (_Device == null)
                {
                    return result;
                }

                context.SessionID = SessionID;
                context.OperationMode = _Device.OperationMode;

                result = _Device.WriteAsync(context, itemsToWrite, Del_Write_CB ??
                    (Del_Write_CB = (WriteResponse writeResponse) =>
                    {
                        // This path updates device variables, queues the caller's callback on the
                        // Dispatcher and logs audit data, but neither reports the result to
                        // mediators nor clears hot flags.
                        UpdateVariableCollection(itemsToWrite, writeResponse.ResultCollection);
                        _Dispatcher.BeginInvoke(deviceWritecallback, writeResponse);
                        OnWriteCompleted(writeResponse);
                    }));
            }

            return result;
        }

        /// <summary>
        /// For each good result with a known variable definition, gets or creates the device
        /// variable and, when the written collection holds a non-null value under that name, stores
        /// it and raises the variable's change notification. Example: writing A=5 and B=7 where
        /// only A succeeds updates A's variable to 5 and leaves B's untouched.
        /// </summary>
        public void UpdateVariableCollection(ItemValueCollection itemsToWrite, ItemResultCollection resultCollection)
        {
            if (resultCollection == null)
            {
                _Log.Warning("WidgetController :: UpdateVariableCollection : Failed to update variable collection, argument(resultCollection) is null");
                return;
            }

            foreach (ItemResult itemResult in resultCollection)
            {
                if (itemResult != null && _Device != null && StatusCode.IsGood(itemResult.StatusCode))
                {
                    VariableDefinition variableDefinition = _Device.GetVariableDefinition(itemResult.Name);
                    if (variableDefinition == null)
                    {
                        _Log.Error(string.Format("WidgetController :: UpdateVariableCollection : Unable to update variable, variable definition is null for Parameter {0} ", itemResult.Name));
                        continue;
                    }
                    else
                    {
                        IVariable variable = _Device.GetOrCreateVariable(itemResult.Name);
                        if (variable == null)
                        {
                            _Log.Error(string.Format("WidgetController :: UpdateVariableCollection : Failed to update variable, unable to get variable for Parameter {0} ", itemResult.Name));
                        }
                        else if (itemsToWrite.Contains(itemResult.Name) && itemsToWrite[itemResult.Name].Value != null)
                        {
                            variable.UpdateValue(itemsToWrite[itemResult.Name].Value);
                            variable.FireValueChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refresh read used by the parameterless overload: rebuilds the related-item map, reads at
        /// low priority under this session, and on a response updates device variables and item
        /// values (hot items included) and notifies mediators. A widget with no subscriptions is
        /// enabled here once the device is online, since no subscription event will do it.
        /// </summary>
        private void RefreshAsync(ItemCollection itemsToRead)
        {
            if (itemsToRead != null && itemsToRead.Count == 0)
            {
                return;
            }

            OnBeforeRead(itemsToRead);

            foreach (IDataItem bindableItem in _BindableItemCollection)
            {
                foreach (Item relatedItem in bindableItem.GetRelatedDataItems())
                {
                    List<IDataItem> items = null;
                    if (_RelatedItemToBindableItemMap != null)
                    {
                        if (_RelatedItemToBindableItemMap.ContainsKey(relatedItem.Name))
                        {
                            items = _RelatedItemToBindableItemMap[relatedItem.Name];
                        }
                        else
                        {
                            items = new List<IDataItem>();
                            _RelatedItemToBindableItemMap[relatedItem.Name] = items;
                        }
                    }
                    items.Add(bindableItem);
                }
            }

            if (_Device == null)
            {
                return;
            }

            _RefreshAsyncResult = _Device.ReadAsync(new OperationContext { Priority = Priorities.Low, SessionID = _SessionID, OperationMode = _Device.OperationMode }, itemsToRead, (DeviceReadCallback)((ReadResponse response) =>
            {
                if (response != null && response.ResultCollection != null)
                {
                    UpdateVariableCollection(response.ResultCollection);
                    UpdateItemsValue(response.ResultCollection, new DiagnosticInfoCollection());
                    OnAfterRead(response);
                    if (_Subscriptions != null && _Subscriptions.Count == 0 && this.Device != null && this.Device.DeviceCommunicationStatus == DeviceCommunicationStatus.Online)
                    {
                        this.Widget.SetEnableState(true);
                    }
                }
            }));
        }

        /// <summary>
        /// Reads only the items no subscription covers; when every item is subscribed no request is
        /// made.
        /// </summary>
        public void RefreshAsync()
        {
            ItemCollection itemsToRead = GetDeviceItemToReadCollection();
            if (itemsToRead.Count > 0)
            {
                RefreshAsync(itemsToRead);
            }
        }

        /// <summary>
        /// Same as the private refresh but with the caller's priority and items, and without
        /// enabling the widget.
        /// </summary>
        public void RefreshAsync(Priorities priority, ItemCollection itemsToRead)
        {
            if (itemsToRead == null || itemsToRead.Count == 0)
            {
                return;
            }

            OnBeforeRead(itemsToRead);

            foreach (IDataItem bindableItem in _BindableItemCollection)
            {
                foreach (Item relatedItem in bindableItem.GetRelatedDataItems())
                {
                    List<IDataItem> items = null;
                    if (_RelatedItemToBindableItemMap != null)
                    {
                        if (_RelatedItemToBindableItemMap.ContainsKey(relatedItem.Name))
                        {
                            items = _RelatedItemToBindableItemMap[relatedItem.Name];
                        }
                        else
                        {
                            items = new List<IDataItem>();
                            _RelatedItemToBindableItemMap[relatedItem.Name] = items;
                        }
                    }
                    items.Add(bindableItem);
                }
            }

            if (_Device == null)
            {
                return;
            }

            _RefreshAsyncResult = _Device.ReadAsync(new OperationContext { Priority = priority, SessionID = _SessionID, OperationMode = _Device.OperationMode }, itemsToRead, (DeviceReadCallback)((ReadResponse response) =>
            {
                if (response != null && response.ResultCollection != null)
                {
                    UpdateVariableCollection(response.ResultCollection);
                    UpdateItemsValue(response.ResultCollection, new DiagnosticInfoCollection());
                    OnAfterRead(response);
                }
            }));
        }

        /// <summary>
        /// Returns null for an empty request or a missing device, after mediators have seen the
        /// items. The response only updates device variables; bindable items and mediators are not
        /// touched, and the raw response is handed to the caller's callback on the Dispatcher. The
        /// caller's context receives this session ID and the device's operation mode.
        /// </summary>
        public IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback)
        {
            if (itemsToRead == null || itemsToRead.Count == 0)
            {
                return null;
            }

            OnBeforeRead(itemsToRead);

            if (_Device == null)
            {
                return null;
            }

            context.SessionID = _SessionID;
            context.OperationMode = _Device.OperationMode;

            IAsyncResult result = _Device.ReadAsync(context, itemsToRead, (DeviceReadCallback)((ReadResponse readResponse) =>
                {
                    UpdateVariableCollection(readResponse.ResultCollection);
                    _Dispatcher.BeginInvoke(deviceReadcallback, readResponse);
                }));
            return result;
        }

        /// <summary>
        /// Pushes every named result into the matching device variable, created if needed, without
        /// looking at its status.
        /// </summary>
        protected void UpdateVariableCollection(ItemValueResultCollection resultCollection)
        {
            if (resultCollection != null)
            {
                foreach (ItemValueResult itemResult in resultCollection)
                {
                    if (itemResult != null && _Device != null)
                    {
                        if (itemResult != null && !string.IsNullOrEmpty(itemResult.Name))
                        {
                            IVariable variable = _Device.GetOrCreateVariable(itemResult.Name);
                            if (variable != null)
                            {
                                variable.UpdateValue(itemResult);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty expression counts as a match; anything else is evaluated by the device against
        /// its current feature set.
        /// </summary>
        protected bool IsExpressionMatch(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return true;
            }

            if (_Device.IsFeatureSetMatch(expression))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike IsExpressionMatch, an empty expression yields false here, so a control needs a
        /// non-empty EnableIf to be enabled through this check.
        /// </summary>
        protected bool CanEnable(string expression)
        {
            return (!string.IsNullOrEmpty(expression) && IsExpressionMatch(expression));
        }

        protected bool CanEnable(ControlDefinition controlState)
        {
            return (controlState != null && CanEnable(controlState.EnableIf));
        }

        /// <summary>
        /// As with CanEnable, an empty IncludeIf yields false.
        /// </summary>
        protected bool CanInclude(string expression)
        {
            return (!string.IsNullOrEmpty(expression) && IsExpressionMatch(expression));
        }

        protected bool CanInclude(ControlDefinition controlDefintion)
        {
            return (controlDefintion != null && CanInclude(controlDefintion.IncludeIf));
        }

        /// <summary>
        /// Returns the existing item for the name, or creates one through the device, hooks its
        /// user-change and device-value events, stores it, and applies the definition's default
        /// value when the source is "Application". Each creation disables the widget; it stays
        /// disabled until every subscription has delivered an update, or, without subscriptions,
        /// until the refresh read answers while the device is online. Returns null for an empty
        /// name, a missing device or a failed creation.
        /// </summary>
        public IDataItem GetOrCreateBindableDataItem(string dataItemName)
        {
            if (!string.IsNullOrEmpty(dataItemName) && _BindableItemCollection != null)
            {
                IDataItem dataItem = null;
                if (_BindableItemCollection.Contains(dataItemName))
                {
                    dataItem = _BindableItemCollection[dataItemName];
                    return dataItem;
                }

                if (_Device == null)
                {
                    _Log.Error(string.Format("WidgetController :: GetorCreateBindableDataItem : Failed to create bindable DataItem {0}, Device is null", dataItemName));
                    return null;
                }

                dataItem = _Device.CreateBindableDataItem(dataItemName);
                if (dataItem == null)
                {
                    _Log.Error(string.Format("WidgetController :: GetorCreateBindableDataItem : Error while creating BindableDataItem {0}", dataItemName));
                    return null;
                }
                else
                {
                    IDataItem item = (IDataItem)dataItem;
                    if (item != null)
                    {
                        item.UserChangedDataItem += DataItem_UserChangedDataItem;
                        item.DeviceValueChanged += DataItem_DeviceValueChanged;
                        AddDataItem(item);
                    }

                    // Looked up by the created item's name; a missing definition is only logged
                    // and the item is still returned.
                    VariableDefinition variableDef = this.Device.GetVariableDefinition(item.Name);
                    if (variableDef != null)
                    {
                        if (variableDef.Source == "Application")
                        {
                            if ((!string.IsNullOrEmpty(variableDef.DefaultValue)))
                            {
                                item.SetValue(variableDef.DefaultValue);
                            }
                        }
                    }
                    else
                    {
                        _Log.Error(string.Format("WidgetController::GetOrCreateBindableDataItem: FDAVariable definition is not found for the item {0}", item.Name));
                    }
                    this.Widget.SetEnableState(false);
                    return dataItem;
                }
            }

            return null;
        }

        private void ResourceProvider_LanguageChanged(string culture)
        {
        }

        /// <summary>
        /// Relays device-side value changes of any bound item to the mediators.
        /// </summary>
        private void DataItem_DeviceValueChanged(object
            sender, DataItemEventArgs eventArgs)
        {
            OnDeviceValueChanged(eventArgs);
        }

        /// <summary>
        /// Raises the hot-state event first, then passes the original sender and arguments to every
        /// mediator's UserValueChanged.
        /// </summary>
        private void DataItem_UserChangedDataItem(object sender, DataItemEventArgs eventArgs)
        {
            OnWidgetHotStateChanged();
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: DataItem_UserChangedDataItem : Failed to execute mediator event, MediatorCollection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.UserValueChanged(sender, eventArgs);
                }
            }
        }

        /// <summary>
        /// Explicit add/remove over a private delegate field; ShowControlHelp raises it with the
        /// given text.
        /// </summary>
        public event HelpTextChangedDelegate HelpTextChanged
        {
            add
            {
                this._HelpTextChanged += value;
            }
            remove
            {
                this._HelpTextChanged -= value;
            }
        }

        public void ShowControlHelp(string text)
        {
            if (_HelpTextChanged != null)
            {
                _HelpTextChanged(text);
            }
        }

        /// <summary>
        /// Raised by ShowControlLabel with the given text.
        /// </summary>
        public event HelpLabelChangedDelegate HelpLabelChanged
        {
            add
            {
                this._HelpLabelChanged += value;
            }
            remove
            {
                this._HelpLabelChanged -= value;
            }
        }

        public void ShowControlLabel(string text)
        {
            if (_HelpLabelChanged != null)
            {
                _HelpLabelChanged(text);
            }
        }

        /// <summary>
        /// Returns false without showing anything when the response, its results or its status is
        /// missing.
        /// </summary>
        public bool HandleErrorWarningMessages(WriteResponse writeResponse)
        {
            if (writeResponse == null || writeResponse.ResultCollection == null || writeResponse.Status == null)
            {
                return false;
            }

            bool isHandled = HandleErrorWarningMessages(writeResponse.Status, writeResponse.ResultCollection);

            return isHandled;
        }

        /// <summary>
        /// Same checks for a result event, then the shared message builder below.
        /// </summary>
        public bool HandleErrorWarningMessages(ResultItemsEventArgs eventArgs)
        {
            if (eventArgs == null || eventArgs.ItemResultCollection == null || eventArgs.StatusCode == null)
            {
                return false;
            }

            bool isHandled = HandleErrorWarningMessages(eventArgs.StatusCode, eventArgs.ItemResultCollection);

            return isHandled;
        }

        /// <summary>
        /// For each result with a non-empty status message, adds localized lines to the error or
        /// warning text by the status classification; other classifications are ignored and the
        /// message itself is used as a resource key. At most two dialogs follow, one for errors and
        /// one for warnings, and the result is true when either was shown. Without a resource
        /// provider no lines are added, so no dialog appears.
        /// </summary>
        private bool HandleErrorWarningMessages(StatusCode writeStatus, ItemResultCollection resultCollection)
        {
            bool handled = false;
            StringBuilder errors = new StringBuilder();
            StringBuilder warnings = new StringBuilder();
            if (resultCollection != null)
            {
                foreach (ItemResult itemResult in resultCollection)
                {
                    if (itemResult != null && !string.IsNullOrEmpty(itemResult.StatusCode.Message) && _Device != null)
                    {
                        string label = _Device.GetLabelForItem(itemResult.Name);
                        string code = itemResult.StatusCode.Classification;
                        if (code == "Error")
                        {
                            if (ResourceProvider != null)
                            {
                                errors.AppendLine(ResourceProvider.GetString("res_TransmitterRejected"));
                                // Each entry is a heading line followed by "Parameter : label", a
                                // line break and "classification : localized message".
                                errors.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + label + "\n" + code + " : " + ResourceProvider.GetString(itemResult.StatusCode.Message));
                            }
                        }
                        else if (code == "Warning")
                        {
                            if (ResourceProvider != null)
                            {
                                warnings.AppendLine(ResourceProvider.GetString("res_TransmitterRejected"));
                                warnings.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + label + "\n" + code + " : " + ResourceProvider.GetString(itemResult.StatusCode.Message));
                            }
                        }
                    }
                }
            }

            if (_Device != null && !string.IsNullOrEmpty(errors.ToString()))
            {
                _Device.ShowUserDialog(errors.ToString(), "res_ApplicationTitle", MessageButtons.Ok, MessageType.Error, MessageDefault.Button1, true);
                handled = true;
            }

            if (_Device != null && !string.IsNullOrEmpty(warnings.ToString()))
            {
                _Device.ShowUserDialog(warnings.ToString(), "res_ApplicationTitle", MessageButtons.Ok, MessageType.Warning, MessageDefault.Button1, true);
                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Same idea for read results, without the heading line: errors and warnings are gathered
        /// separately and shown in up to two dialogs; returns true when either was shown.
        /// </summary>
        public bool HandleErrorWarningMessages(ReadResponse readResponse)
        {
            if (readResponse == null)
            {
                _Log.Error("WidgetController :: HandleErrorWarningMessages : Error handling error messages, read response is null");
                return false;
            }
            bool handled = false;
            StringBuilder errors = new StringBuilder();
            StringBuilder warnings = new StringBuilder();

            foreach (ItemValueResult valueResult in readResponse.ResultCollection)
            {
                if (valueResult != null && !string.IsNullOrEmpty(valueResult.StatusCode.Message) && _Device != null)
                {
                    string label = _Device.GetLabelForItem(valueResult.Name);
                    string code = valueResult.StatusCode.Classification;
                    if (ResourceProvider != null)
                    {
                        if (code == "Error")
                        {
                            errors.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + label + "\n" + code + " : " + ResourceProvider.GetString(valueResult.StatusCode.Message));
                        }
                        else if (code == "Warning")
                        {
                            warnings.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + label + "\n" + code + " : " + ResourceProvider.GetString(valueResult.StatusCode.Message));
                        }
                    }

                }
            }

            if (!string.IsNullOrEmpty(errors.ToString()))
            {
                _Device.ShowUserDialog(errors.ToString(), "res_ApplicationTitle", MessageButtons.Ok, MessageType.Warning, MessageDefault.Button1, true);
                handled = true;
            }

            if (!string.IsNullOrEmpty(warnings.ToString()))
            {
                _Device.ShowUserDialog(warnings.ToString(), "res_ApplicationTitle", MessageButtons.Ok, MessageType.Warning, MessageDefault.Button1, true);
                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Parses the expression and adds each non-empty feature name it references that is not yet
        /// listed; an expression naming two features adds both, skipping any already present.
        /// </summary>
        public void AddFeature(string feature)
        {
            ExpressionParser expression = new ExpressionParser(feature);

            if (expression.FeatureList == null)
            {
                return;
            }

            foreach (string currentFeature in expression.FeatureList)
            {
                if (!string.IsNullOrEmpty(currentFeature) && !_Features.Contains(currentFeature))
                {
                    _Features.Add(currentFeature);
                }
            }
        }

        /// <summary>
        /// Detaches and removes all subscriptions from the device, then asks the device to cancel
        /// the outstanding requests tagged with this controller's session.
        /// </summary>
        public virtual void CancelRequests()
        {
            UnSubscribe();
            if (_Device != null)
            {
                _Device.CancelRequests(_SessionID, true);
            }
        }

        /// <summary>
        /// Finds the "EventSubscription" element of the definition, then the child named after the
        /// event, and checks that event's IncludeIf. Its operation children then run in order, each
        /// only when its own IncludeIf is empty or matches. The first operation returning false
        /// stops the loop and the method returns false; otherwise the result of the last operation
        /// run is returned, and false when none ran.
        /// </summary>
        public virtual bool ExecuteEvent(string eventName)
        {
            bool isExecuted = false;

            if (string.IsNullOrEmpty(eventName))
            {
                _Log.Error("WidgetController :: ExecuteEvent : Failed to execute the event, Event name is null or Empty");
                return isExecuted;
            }

            if (_Definition == null)
            {
                _Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, Widget Definition is null", eventName));
                return isExecuted;
            }

            if (!_Definition.ContainsElement("EventSubscription"))
            {
                _Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, EventSubscription element not defined", eventName));
                return isExecuted;
            }

            IConfigurationElement subscriptionDefition = this.Definition.GetElement("EventSubscription");
            if (subscriptionDefition == null)
            {
                _Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to typecast EventSubscription defintion as IConfigurationElement for event {0}, Event Subscription Definition is null", eventName));
                return isExecuted;
            }

            EventSubscriptionDefinition subscriptionDefenition = null;
            if (subscriptionDefition is EventSubscriptionDefinition)
            {
                subscriptionDefenition = subscriptionDefition as EventSubscriptionDefinition;
            }

            IConfigurationElement eventDefinitionElement = subscriptionDefenition.GetElement(eventName);
            if (eventDefinitionElement == null)
            {
                _Log.Error(string.Format("WidgetController :: ExecuteEvent :  Failed to typecast Event defintion as IConfigurationElement for event {0}, Event Definition is null", eventName));
                return isExecuted;
            }

            EventDefinition eventDefention = null;
            if (eventDefinitionElement is EventDefinition)
            {
                eventDefention = eventDefinitionElement as EventDefinition;
            }

            if (_Device == null)
            {
                _Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, Device is null", eventName));
                return isExecuted;
            }

            if (!string.IsNullOrEmpty(eventDefention.IncludeIf) && !_Device.IsFeatureSetMatch(eventDefention.IncludeIf))
            {
                return isExecuted;
            }

            foreach (IConfigurationElement childElement in eventDefention.Children)
            {
                // Every child of an event is expected to be an OperationDefinition; the cast is
                // direct.
                OperationDefinition operationdefition = (OperationDefinition)childElement;
                if (operationdefition != null)
                {
                    if (string.IsNullOrEmpty(operationdefition.IncludeIf) || _Device.IsFeatureSetMatch(operationdefition.IncludeIf))
                    {
                        IOperation operation = CreateOperation(operationdefition);
                        // A using statement on a null reference is allowed and skips disposal, so
                        // failed creations fall through to the null check inside.
                        using (operation)
                        {
                            if (operation != null)
                            {
                                isExecuted = operation.Execute();
                                if (!isExecuted)
                                {
                                    _Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0} and operation {1}", eventName, operationdefition.Name));
                                    return isExecuted;
                                }
                            }
                        }
                    }
                }

            }
            return isExecuted;
        }
        /// <summary>
        /// Null values and empty names are rejected; unknown names are ignored.
        /// </summary>
        public void SetUserValue(string itemName, object value)
        {
            if (string.IsNullOrEmpty(itemName) || value == null)
            {
                _Log.Error("WidgetController :: SetUserValue : Failed to set user value, arguments is null");
                return;
            }

            if (_BindableItemCollection != null && _BindableItemCollection.Contains(itemName))
            {
                IDataItem dataItem = _BindableItemCollection[itemName];
                if (dataItem != null)
                {
                    dataItem.SetUserValue(value);
                }
            }
        }

        /// <summary>
        /// Returns null for a null name, an unknown item or an item without a value.
        /// </summary>
        public object GetValue(string itemName)
        {
            if (itemName == null)
            {
                _Log.Error("WidgetController :: GetValue : Failed to get the value, argument is null");
                return null;
            }

            if (_BindableItemCollection != null && _BindableItemCollection.Contains(itemName))
            {
                IDataItem dataItem = _BindableItemCollection[itemName];
                if (dataItem != null && dataItem.Value != null)
                {
                    return dataItem.Value;
                }
            }

            return null;
        }

        public void SetValue(string itemName, object value)
        {
            if (string.IsNullOrEmpty(itemName) || value == null)
            {
                _Log.Error("WidgetController :: SetValue : Failed to set value, arguments is null");
                return;
            }

            if (_BindableItemCollection != null && _BindableItemCollection.Contains(itemName))
            {
                IDataItem dataItem = _BindableItemCollection[itemName];
                if (dataItem != null)
                {
                    dataItem.SetValue(value);
                }
            }
        }

        /// <summary>
        /// Stores or overwrites the value under the key.
        /// </summary>
        public void SetObject(string key, object value)
        {
            if (_ObjectCollections != null)
            {
                _ObjectCollections[key] = value;
            }
        }

        /// <summary>
        /// Returns null for keys never stored.
        /// </summary>
        public object GetObject(string key)
        {
            if (_ObjectCollections.ContainsKey(key))
            {
                return _ObjectCollections[key];
            }
            return null;
        }

        /// <summary>
        /// Mediators get BeforeCloseWidget first, while subscriptions are still live; then
        /// subscriptions are removed, the language handler detached and the session's requests
        /// cancelled.
        /// </summary>
        public void Close()
        {
            if (_MediatorCollection == null)
            {
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.BeforeCloseWidget();
                }
            }

            UnSubscribe();
            ResourceProvider.LanguageChanged -= ResourceProvider_LanguageChanged;
            CancelRequests();
        }

        /// <summary>
        /// Hot items with a device value are set back to it and lose the hot flag; hot items
        /// without a device value stay hot.
        /// </summary>
        public void CancelChanges()
        {
            if (_BindableItemCollection != null)
            {
                foreach (IDataItem dataItme in _BindableItemCollection)
                {
                    if (dataItme != null && dataItme.IsHot && dataItme.DeviceValue != null)
                    {
                        dataItme.SetValue(dataItme.DeviceValue);
                        dataItme.IsHot = false;
                    }
                }
            }
        }

        /// <summary>
        /// Features are refreshed only while this controller is active, but every child widget's
        /// controller is always asked, and each applies its own active check.
        /// </summary>
        public void OnDeviceConfigurationChanged()
        {
            if (_IsActive && _Device != null)
            {
                _Device.RefreshFeatures(_Features);
            }

            if (_Widget != null && _Widget.Widgets != null)
            {
                foreach (IWidget subWidget in _Widget.Widgets)
                {
                    if (subWidget != null && subWidget.Controller != null)
                    {
                        subWidget.Controller.OnDeviceConfigurationChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: features are refreshed before RefreshControls so enable and visibility
        /// expressions see the current feature set, formatters are refreshed next, then
        /// unsubscribed items are read and subscriptions started (only when IsSubscribable is set),
        /// and finally each mediator gets OnWidgetActivate.
        /// </summary>
        public void Activate()
        {
            _IsActive = true;
            if (_Device != null)
            {
                _Device.RefreshFeatures(_Features);
                RefreshControls();
                _Device.RefreshFormatters(_Formatters);
            }

            RefreshAsync();

            if (WidgetSubscriptions != null)
            {
                this.Subscribe();
            }

            if (_MediatorCollection != null)
            {
                foreach (IWidgetMediator mediator in _MediatorCollection)
                {
                    if (mediator != null)
                    {
                        mediator.OnWidgetActivate();
                    }
                }
            }
        }

        /// <summary>
        /// Removes subscriptions from the device rather than pausing them; they stay in
        /// _Subscriptions, so the next Activate starts them again.
        /// </summary>
        public void Deactivate()
        {
            _IsActive = false;
            if (WidgetSubscriptions != null)
            {
                this.UnSubscribe();
            }

            if (_MediatorCollection != null)
            {
                foreach (IWidgetMediator mediator in _MediatorCollection)
                {
                    if (mediator != null)
                    {
                        mediator.OnWidgetDeactivate();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the cleanup and then tells the garbage collector no finalization is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subscriptions are detached, removed and disposed first, and the field nulled, so the
        /// UnSubscribe inside CancelRequests finds nothing left to do and only the session's device
        /// requests are cancelled. Item handlers are then detached before the collections are
        /// cleared and nulled; the device reference is dropped last because CancelRequests still
        /// uses it.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_Subscriptions != null)
                {
                    foreach (IDeviceDataSubscription subscription in _Subscriptions)
                    {
                        if (subscription != null)
                        {
                            subscription.DeviceSubscriptionEvent -= Subscription_DeviceSubscriptionEvent;
                            _Device.RemoveSubscription(subscription);
                        }
                    }
                    _Subscriptions.Dispose();
                    _Subscriptions = null;
                }

                CancelRequests();

                if (_BindableItemCollection != null)
                {
                    foreach (IDataItem itm in _BindableItemCollection)
                    {
                        if (itm != null)
                        {
                            itm.UserChangedDataItem -= DataItem_UserChangedDataItem;
                            itm.DeviceValueChanged -= DataItem_DeviceValueChanged;
                        }
                    }
                    _BindableItemCollection.Clear();
                    _BindableItemCollection = null;
                }

                if (_RelatedItemToBindableItemMap != null)
                {
                    _RelatedItemToBindableItemMap.Clear();
                    _RelatedItemToBindableItemMap = null;
                }

                if (_MediatorCollection != null)
                {
                    _MediatorCollection.Dispose();
                    _MediatorCollection = null;
                }

                if (_Features != null)
                {
                    _Features.Clear();
                    _Features = null;
                }

                if (_ControlDictionary != null)
                {
                    _ControlDictionary.Clear();
                    _ControlDictionary = null;
                }

                if (_Device != null)
                {
                    _Device = null;
                }

                if (_Definition != null)
                {
                    _Definition = null;
                }
            }
        }
    }
}
