using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Feature;
using SOLRELIO.Formatters;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Validators;

namespace SOLRELIO
{
    /// <summary>
    /// The device of a UI. It is built from a device definition of the package's registry and takes
    /// the package, type loader and logger from the UI's container. Its asynchronous reads and writes
    /// run each on a thread of its own through the synchronous Read and Write that a subclass
    /// supplies, and wait where that subclass queues them (the UI device passes them on to the DTM
    /// business object, whose queue runs them one at a time and cancels them by session).
    /// </summary>
    public abstract class ClientDevice : IClientDevice
    {
        /// <summary>The language file loaded when no other language was asked for.</summary>
        public const string DefaultLanguageFile = "_1033.Application.lang";

        protected ILogger _Log;
        protected IDPIPackage _Package;
        protected ITypeLoader _TypeLoader;
        protected IDPIContainer _Container;
        protected ResourceProvider _ResourceProvider;
        protected ConfigChangeManager _ConfigChangeManager;
        protected ShowOverlayDelegate _ShowOverlay;
        protected ShowMethodOverlayDelegate _ShowMethodOverlay;

        private readonly DeviceDefinition _DeviceDefinition;
        private DeviceConfiguration _DeviceConfiguration;
        private UIConfiguration _UIConfiguration;
        private FeatureManager _FeatureManager;
        private IControlFactory _ControlFactory;
        private readonly List<IWidgetController> _Widgets = new List<IWidgetController>();
        private readonly DeviceDataSubscriptionCollection _Subscriptions = new DeviceDataSubscriptionCollection();
        private readonly Dictionary<string, IVariable> _Variables = new Dictionary<string, IVariable>();
        private readonly Dictionary<string, IValidator> _Validators = new Dictionary<string, IValidator>();
        private readonly Dictionary<string, IFormatter> _Formatters = new Dictionary<string, IFormatter>();

        public ClientDevice(DeviceDefinition deviceDefinition, IDPIContainer dpiContainer)
        {
            _DeviceDefinition = deviceDefinition;
            _Container = dpiContainer;
            _Log = dpiContainer.Resolve<ILogger>();
            _Package = dpiContainer.Resolve<IDPIPackage>();
            _TypeLoader = dpiContainer.Resolve<ITypeLoader>();
            _ResourceProvider = new ResourceProvider(_Package, deviceDefinition.LanguageFolder, _Log);
        }

        #region Properties

        public DeviceDefinition DeviceDefinition { get { return _DeviceDefinition; } }
        public string DeviceName { get { return _DeviceDefinition.Name; } }
        public OperationMode OperationMode { get; set; }
        public int UserLevel { get; set; }
        public DeviceCommunicationStatus DeviceCommunicationStatus { get; set; }
        public DeviceConfiguration FDADeviceConfiguration { get { return _DeviceConfiguration; } }
        public UIConfiguration UIConfiguration { get { return _UIConfiguration; } }
        public FeatureManager FeatureManager { get { return _FeatureManager; } }
        /// <summary>The control factory the registry names for the client device, created on first use.</summary>
        public IControlFactory ControlFactory
        {
            get
            {
                ClientDeviceDefinition clientDefinition = _DeviceDefinition.ClientDeviceDefinition;
                if (_ControlFactory == null && clientDefinition != null && !string.IsNullOrEmpty(clientDefinition.ControlFactory))
                {
                    _ControlFactory = CreateByTypeName<IControlFactory>(clientDefinition.ControlFactory, _Log);
                    if (_ControlFactory != null && !_ControlFactory.Initialize(_Package, clientDefinition.ControlDictionary))
                    {
                        _Log.Error(string.Format("ClientDevice::ControlFactory: control factory {0} could not be initialized", clientDefinition.ControlFactory));
                        _ControlFactory = null;
                    }
                }
                return _ControlFactory;
            }
        }
        public IResourceProvider ResourceProvider { get { return _ResourceProvider; } }
        public IDPIPackage Package { get { return _Package; } }
        public ITypeLoader TypeLoader { get { return _TypeLoader; } }
        public ILogger Logger { get { return _Log; } }

        public IEnumerable<IWidgetController> WidgetCollection
        {
            get { lock (_Widgets) return _Widgets.ToList(); }
        }

        public event ShowOverlayDelegate ShowOverlay
        {
            add { _ShowOverlay += value; }
            remove { _ShowOverlay -= value; }
        }

        public event ShowMethodOverlayDelegate ShowMethodOverlay
        {
            add { _ShowMethodOverlay += value; }
            remove { _ShowMethodOverlay -= value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Loads the device configuration, the UI configuration and the language file of the
        /// definition, creates the features and, when the definition names one, the control factory.
        /// A missing language file is only logged: the keys are shown instead of texts.
        /// </summary>
        public virtual bool Initialize()
        {
            _DeviceConfiguration = new DeviceConfiguration();
            if (!_DeviceConfiguration.Load(_Package.GetFileStream(_DeviceDefinition.DeviceConfiguration)))
            {
                _Log.Error(string.Format("ClientDevice::Initialize: device configuration {0} could not be read", _DeviceDefinition.DeviceConfiguration));
                return false;
            }

            _UIConfiguration = new UIConfiguration();
            if (!_UIConfiguration.Load(_Package.GetFileStream(_DeviceDefinition.UIConfiguration)))
            {
                _Log.Error(string.Format("ClientDevice::Initialize: UI configuration {0} could not be read", _DeviceDefinition.UIConfiguration));
                return false;
            }

            if (!_ResourceProvider.Load(_ResourceProvider.LanguageFile ?? DefaultLanguageFile))
            {
                _Log.Error("ClientDevice::Initialize: the language file could not be read");
            }

            _FeatureManager = new FeatureManager(this, _UIConfiguration.FindAll<FeatureDefinition>(), _TypeLoader, _Log);

            return true;
        }

        /// <summary>
        /// Takes over the change manager and starts it. On a configuration change the cache is
        /// expired, the features are marked stale and the widgets are told.
        /// </summary>
        protected void InitializeConfigChangeManager(ConfigChangeManager configChangeManager)
        {
            _ConfigChangeManager = configChangeManager;
            _ConfigChangeManager.ConfigurationChanged += ConfigChangeManager_ConfigurationChanged;
            _ConfigChangeManager.Start();
        }

        private void ConfigChangeManager_ConfigurationChanged(object sender, EventArgs e)
        {
            _Log.Info("ClientDevice: the configuration of the device changed");
            ExpireCache();
            if (_FeatureManager != null)
                _FeatureManager.Expire();
            foreach (IWidgetController widget in WidgetCollection)
                widget.OnDeviceConfigurationChanged();
        }

        #endregion

        #region Data access

        /// <summary>Reads from the device or its cache; called on the request's thread.</summary>
        protected abstract StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);

        /// <summary>Writes to the device or its dataset; called on the request's thread.</summary>
        protected abstract StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection);

        public abstract bool ExpireCache();

        public abstract bool ExpireCacheParameters(List<string> parameters);

        /// <summary>
        /// Starts a read; the callback gets its response on the request's thread. A request without
        /// a mode takes the device's OperationMode.
        /// </summary>
        public IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback callback)
        {
            return Start(RequestQueue.ReadRequest(WithMode(context), itemsToRead, Read, callback));
        }

        /// <summary>Starts a write, as ReadAsync.</summary>
        public IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback callback)
        {
            return Start(RequestQueue.WriteRequest(WithMode(context), itemsToWrite, Write, callback));
        }

        /// <summary>
        /// Drops the waiting requests of the session (only its reads when ignoreWriteRequests) where
        /// the subclass queues them. A request already running finishes.
        /// </summary>
        public abstract void CancelRequests(string sessionID, bool ignoreWriteRequests = true);

        private OperationContext WithMode(OperationContext context)
        {
            return context == null || context.OperationMode != OperationMode.Unknown ? context
                : new OperationContext { Priority = context.Priority, OperationMode = OperationMode, SessionID = context.SessionID };
        }

        /// <summary>Runs the request on a thread of its own, as it may wait long in the queue it is handed to.</summary>
        private IAsyncResult Start(Action request)
        {
            DeviceReadWriteAsyncResult result = new DeviceReadWriteAsyncResult();
            new Thread(() =>
            {
                try
                {
                    request();
                }
                catch (Exception ex)
                {
                    _Log.Exception("ClientDevice: a request failed", ex);
                }
                result.IsCompleted = true;
            }) { IsBackground = true }.Start();
            return result;
        }

        #endregion

        #region Subscriptions

        public IDeviceDataSubscription CreateSubscription(string name, string sessionID)
        {
            return new DeviceDataSubscription(name, sessionID, this, _Log);
        }

        public void AddSubscription(IDeviceDataSubscription subscription)
        {
            lock (_Subscriptions)
                if (!_Subscriptions.Contains(subscription))
                    _Subscriptions.Add(subscription);
        }

        /// <summary>Stops the subscription and forgets it.</summary>
        public void RemoveSubscription(IDeviceDataSubscription subscription)
        {
            subscription.Unsubscribe();
            lock (_Subscriptions)
                _Subscriptions.Remove(subscription);
        }

        #endregion

        #region Variables, items and texts

        public VariableDefinition GetVariableDefinition(string name)
        {
            return _DeviceConfiguration == null ? null : _DeviceConfiguration.GetVariableDefinition(name);
        }

        public EnumerationDefinition GetEnumeration(string name)
        {
            return _DeviceConfiguration == null ? null : _DeviceConfiguration.GetEnumeration(name);
        }

        /// <summary>
        /// Creates the data item of a variable: the class its definition names by type, else
        /// SOLRELIO.Controls.EnumDataItem for a variable with an enumeration, else
        /// SOLRELIO.Controls.DataItem. Null when the variable is not defined.
        /// </summary>
        public IDataItem CreateBindableDataItem(string name)
        {
            VariableDefinition definition = GetVariableDefinition(name);
            if (definition == null)
            {
                _Log.Error(string.Format("ClientDevice::CreateBindableDataItem: variable {0} is not defined", name));
                return null;
            }
            string typeName = !string.IsNullOrEmpty(definition.Type) ? definition.Type
                : !string.IsNullOrEmpty(definition.Enum) ? "SOLRELIO.Controls.EnumDataItem" : "SOLRELIO.Controls.DataItem";
            return CreateByTypeName<IDataItem>(typeName, definition, this, _ResourceProvider, _Log);
        }

        public IVariable GetOrCreateVariable(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (_Variables)
            {
                IVariable variable;
                if (!_Variables.TryGetValue(name, out variable))
                    _Variables[name] = variable = new Variable(name);
                return variable;
            }
        }

        /// <summary>The text of the variable's label, or the name of an undefined variable.</summary>
        public string GetLabelForItem(string name)
        {
            VariableDefinition definition = GetVariableDefinition(name);
            return definition == null ? name : _ResourceProvider.GetString(definition.Label);
        }

        /// <summary>
        /// Formats through the formatter defined under that name in the device configuration, or the
        /// formatter class a variable names by type; without one, a formattable value takes the
        /// format string itself.
        /// </summary>
        public string GetFormattedText(string formatter, object value, string formatString)
        {
            IFormatter valueFormatter = GetFormatter(formatter);
            if (valueFormatter != null)
                return valueFormatter.Format(value, formatString);
            IFormattable formattable = value as IFormattable;
            if (formattable != null && !string.IsNullOrEmpty(formatString))
            {
                try
                {
                    return formattable.ToString(formatString, CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    _Log.Error(string.Format("ClientDevice::GetFormattedText: {0} is not a format for {1}", formatString, value));
                }
            }
            return value == null ? null : value.ToString();
        }

        /// <summary>Initializes the named formatters again, so they take the device's current settings.</summary>
        public void RefreshFormatters(List<string> formatters)
        {
            foreach (string name in formatters.Distinct())
            {
                IFormatter formatter;
                lock (_Formatters)
                    _Formatters.TryGetValue(name, out formatter);
                if (formatter != null)
                    formatter.InitializeFormatter();
            }
        }

        private IFormatter GetFormatter(string name)
        {
            if (string.IsNullOrEmpty(name) || _DeviceConfiguration == null)
                return null;
            lock (_Formatters)
            {
                IFormatter formatter;
                if (_Formatters.TryGetValue(name, out formatter))
                    return formatter;
                FormatterDefinition definition = _DeviceConfiguration.FindAll<FormatterDefinition>().FirstOrDefault(f => f.Name == name);
                if (definition == null && _DeviceConfiguration.Variables.Any(variable => variable.Formatter == name))
                    definition = new FormatterDefinition { Name = name, Type = name };
                formatter = definition == null ? null : CreateByTypeName<IFormatter>(definition.Type, this, definition, _Log);
                if (formatter != null)
                    formatter.InitializeFormatter();
                _Formatters[name] = formatter;
                return formatter;
            }
        }

        /// <summary>The validator of that class, created and initialized on first use.</summary>
        public IValidator GetValidator(string type)
        {
            if (string.IsNullOrEmpty(type))
                return null;
            lock (_Validators)
            {
                IValidator validator;
                if (!_Validators.TryGetValue(type, out validator))
                {
                    validator = CreateByTypeName<IValidator>(type, this, _Log);
                    if (validator != null)
                        validator.InitializeValidator();
                    _Validators[type] = validator;
                }
                return validator;
            }
        }

        #endregion

        #region Features

        public bool IsFeatureSetMatch(string expression)
        {
            return _FeatureManager == null ? string.IsNullOrWhiteSpace(expression) : _FeatureManager.IsFeatureSetMatch(expression);
        }

        /// <summary>A condition of an enumeration group is a feature expression.</summary>
        public bool IsConditionValid(string condition)
        {
            return IsFeatureSetMatch(condition);
        }

        /// <summary>Reads the features of these expressions that have not read their state yet.</summary>
        public void RefreshFeatures(List<string> expressions)
        {
            if (_FeatureManager != null)
                _FeatureManager.Refresh(expressions);
        }

        #endregion

        #region Widgets and dialogs

        public void AddWidget(IWidgetController widget)
        {
            lock (_Widgets)
                if (widget != null && !_Widgets.Contains(widget))
                    _Widgets.Add(widget);
        }

        public void RemoveWidget(IWidgetController widget)
        {
            lock (_Widgets)
                _Widgets.Remove(widget);
        }

        /// <summary>Applies the enable and visible rules of every widget again.</summary>
        public void RefreshWidgets()
        {
            foreach (IWidgetController widget in WidgetCollection)
                widget.RefreshControls();
        }

        /// <summary>False while any widget holds an invalid value that the user entered.</summary>
        public bool ValidateBeforeWrite()
        {
            return !WidgetCollection.Any(widget => widget.IsInValidHotItemsExist());
        }

        public abstract bool IsObserver();

        /// <summary>Asks the view to show the popup.</summary>
        public virtual void LaunchPopup(string popupName)
        {
            if (_ShowOverlay != null)
                _ShowOverlay(popupName);
        }

        /// <summary>Asks the view to show the method wizard.</summary>
        public virtual void LaunchMethod(string methodName)
        {
            if (_ShowMethodOverlay != null)
                _ShowMethodOverlay(methodName);
        }

        /// <summary>Called when a popup or method wizard closes.</summary>
        public virtual void OnOverlayClosed(object sender)
        {
        }

        public abstract void LogAuditTrailVaraibleEvents(List<VariableAuditTrailData> auditTrailCollection);

        public abstract MessageBoxResult ShowUserDialog(string msgContent, string title, MessageButtons msgBoxBtn, MessageType msgType, MessageDefault defaultBtn, bool localizedString = false);

        #endregion

        #region Disposal

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Stops the change manager and the subscriptions.</summary>
        protected virtual void Dispose(bool disposable)
        {
            if (!disposable)
                return;
            if (_ConfigChangeManager != null)
                _ConfigChangeManager.Dispose();
            lock (_Subscriptions)
                _Subscriptions.Dispose();
        }

        #endregion

        /// <summary>Creates the class of that name with these constructor arguments, or logs and returns null.</summary>
        private T CreateByTypeName<T>(string typeName, params object[] arguments) where T : class
        {
            Type type = _TypeLoader.LoadType(typeName);
            T instance = null;
            try
            {
                instance = type == null ? null : Activator.CreateInstance(type, arguments) as T;
            }
            catch (MissingMethodException ex)
            {
                _Log.Exception(string.Format("ClientDevice: {0} has no fitting constructor", typeName), ex);
            }
            if (instance == null)
                _Log.Error(string.Format("ClientDevice: could not create {0} as {1}", typeName, typeof(T).Name));
            return instance;
        }
    }
}
