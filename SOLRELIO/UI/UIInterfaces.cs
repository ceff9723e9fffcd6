using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.UI
{
    /// <summary>Tells that the hot state (values entered and not yet written) of a widget changed.</summary>
    public delegate void WidgetHotStateChangeDelegate();

    /// <summary>Shows the help text of the control the user is on.</summary>
    public delegate void HelpTextChangedDelegate(string text);

    /// <summary>Shows the label of the control the user is on, above its help text.</summary>
    public delegate void HelpLabelChangedDelegate(string text);

    /// <summary>A method page is done with Next; the wizard loads the next page.</summary>
    public delegate void LoadNextCallback();

    /// <summary>A method page is done with Cancel; the wizard runs the abort methods or shows the cancel page.</summary>
    public delegate void LoadCancelCallback();

    /// <summary>Answers with a name, e.g. the page a condition page chose.</summary>
    public delegate void GenericCallback(string pageName);

    /// <summary>Tells that an abort method (or all of them) finished, and whether it succeeded.</summary>
    public delegate void AbortMethodCallback(bool result);

    /// <summary>A control of a screen, created by the control factory from its definition.</summary>
    public interface IControl : IDisposable
    {
        ControlDefinition Definition { get; set; }
        IWidgetController Controller { get; set; }
        IClientDevice Device { get; set; }
        ILogger Logger { get; set; }
        bool Enabled { get; set; }
        bool Visible { get; set; }

        /// <summary>Builds the control from its definition, device and controller.</summary>
        void Initialize();
    }

    /// <summary>
    /// A widget: a screen part with its own controller, data items and subscriptions. The control
    /// factory creates it as a control.
    /// </summary>
    public interface IWidget : IControl
    {
        string Name { get; }
        string WidgetName { get; set; }
        UIWidgetCollection Widgets { get; }
        bool IsDirty { get; }
        bool EnableCloseWidget { get; set; }

        event WidgetHotStateChangeDelegate WidgetHotStateChanged;

        /// <summary>The selection of the widget changed (a tab widget's tab); WPF's event type, the one WPF member of SOLRELIO.UI.</summary>
        event System.Windows.Controls.SelectionChangedEventHandler SelectionChanged;

        void ActivateWidget();
        void DeactivateWidget();
        void SetEnableState(bool state);
        void ClearHotItems();
        void Close();
    }

    /// <summary>The controller of a widget on screen: its data items, controls, subscriptions, mediators and requests.</summary>
    public interface IWidgetController : IDisposable
    {
        ControlDefinition Definition { get; set; }
        IClientDevice Device { get; set; }
        IWidget Widget { get; set; }
        bool IsSubscribable { get; set; }

        /// <summary>True while a data item of the widget holds a value the user entered and not yet written.</summary>
        bool IsDirty { get; }

        IResourceProvider ResourceProvider { get; }
        DataItemCollection BindableItemCollection { get; }

        event WidgetHotStateChangeDelegate WidgetHotStateChanged;

        /// <summary>Creates the subscriptions and mediators of the definition.</summary>
        bool Initialize();
        void Activate();
        void Deactivate();
        void Close();
        void CancelChanges();
        void CancelRequests();

        void AddControl(IControl control);
        IControl GetControl(string name);
        void EnableControl(string controlName);
        void DisableControl(string controlName);
        void ShowControl(string controlName);
        void HideControl(string controlName);
        void ClearControlDictionary();

        /// <summary>Applies the enable and visible rules to the widget's controls again.</summary>
        void RefreshControls();

        /// <summary>True when a value the user entered and not yet written is invalid.</summary>
        bool IsInValidHotItemsExist();

        /// <summary>Told when the configuration of the device changed (its features may differ now).</summary>
        void OnDeviceConfigurationChanged();

        IDataItem GetItem(string itemName);
        IDataItem GetOrCreateBindableDataItem(string dataItemName);
        object GetValue(string itemName);
        void SetValue(string itemName, object value);
        object GetObject(string key);
        void SetObject(string key, object value);
        void ClearAllHotItems();
        void ClearInvalidHotItems();
        void ClearHotItems(ItemResultCollection itemResultCollection);
        ItemValueCollection GetHotItems();

        IDeviceDataSubscription CreateSubscription(SubscriptionDefinition subscriptionDefintion);
        void Subscribe();
        void Subscribe(IDeviceDataSubscription subscription);
        void UnSubscribe(IDeviceDataSubscription subscription);

        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWritecallback);
        IAsyncResult WriteHotItemsAsync(Priorities priority, DeviceWriteCallback callback = null);
        void RefreshAsync();

        /// <summary>Runs the operations of the named event of the widget definition.</summary>
        bool ExecuteEvent(string eventName);

        bool HandleErrorWarningMessages(WriteResponse writeResponse);
        void ShowControlHelp(string text);
        void ShowControlLabel(string text);
    }

    /// <summary>Creates the controls and widgets of the screens from their definitions.</summary>
    public interface IControlFactory
    {
        /// <summary>Loads the control dictionary of the package.</summary>
        bool Initialize(IDPIPackage package, string ctrlDictionaryPath);

        /// <summary>Creates the control of the definition, initialized and added to the controller.</summary>
        IControl CreateControl(IWidgetController widget, ControlDefinition controlDefinition);

        /// <summary>Creates the widget of the definition, initialized and added to the device.</summary>
        IWidget CreateWidget(IClientDevice device, ControlDefinition controlDefinition);
    }

    /// <summary>
    /// Business logic of a widget, created by type name from the widget definition: the controller
    /// calls it before and after reads, writes and subscription updates and on value changes.
    /// </summary>
    public interface IWidgetMediator
    {
        string Name { get; }

        void Initialize();
        void InitializeSubscription();
        void OnWidgetActivate();
        void OnWidgetDeactivate();
        void BeforeCloseWidget();
        void DeviceValueChanged(object sender, DataItemEventArgs eventArgs);
        void UserValueChanged(object sender, DataItemEventArgs eventArgs);
        void OnUserSelect(object sender, EventArgs eventArgs);
        void BeforeReadItems(ItemCollection itemsToRead);
        void AfterReadItems(object sender, ResultValueItemsEventArgs eventArgs);
        void AfterSubscribe(object sender, SubscriptionEvent eventArgs);
        void BeforeWriteItems(object sender, WriteItemsEventArgs eventArgs);
        void AfterWriteItems(object sender, ResultItemsEventArgs eventArgs);
    }

    /// <summary>An operation of a widget event, created by type name and executed once.</summary>
    public interface IOperation : IDisposable
    {
        /// <summary>Runs the operation; false stops the event's later operations.</summary>
        bool Execute();
    }

    /// <summary>The method wizard as its pages see it: buttons, page list and abort methods.</summary>
    public interface IWizard
    {
        /// <summary>Enables or disables the page area.</summary>
        bool IsWidgetEnabled { set; }

        void SetActionButtonState(MethodPageButtonState state);

        /// <summary>Adds the page after the current one, so that Next goes there.</summary>
        void AddMethodPage(string pageName);
        void RemovePage(string pageName);

        /// <summary>Removes the pages after the current one.</summary>
        void RemoveAllPages();

        /// <summary>Registers a method of the abort-method class, to be run when the method is cancelled.</summary>
        void AddAbortMethod(string name, bool hasGUI);
        void RemoveAbortMethod(string name);
        void ProcessAbortMethod(string name, bool hasGUI, AbortMethodCallback callback);
        void ProcessAbortMethods(AbortMethodCallback callback);

        /// <summary>After a failed read: shows the error page with the failure's message, or the abort page.</summary>
        void LoadAbortOrErrorPageAfterReadFail(ReadResponse readResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback);

        /// <summary>After a failed write: shows the error page with the failure's message, or the abort page.</summary>
        void LoadAbortOrErrorPageAfterWriteFail(WriteResponse writeResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback);
    }

    /// <summary>
    /// What a method page asks of the wizard's buttons. The wizard acts on the states it knows
    /// (Default, Enter, Load, ExecuteEnd, Complete, NextTransition, TransitionPage); Next is
    /// Enter. The others and their combinations leave the buttons as they are.
    /// </summary>
    [Flags]
    public enum MethodPageButtonState : long
    {
        None = 0,
        Default = 1L << 0,
        Enter = 1L << 1,
        Load = 1L << 2,
        ExecuteEnd = 1L << 3,
        Complete = 1L << 4,
        NextTransition = 1L << 5,
        TransitionPage = 1L << 6,
        Normal = 1L << 7,
        Initial = 1L << 8,
        Next = Enter,
        Back = 1L << 10,
        Cancel = 1L << 11,
        Finish = 1L << 12,
        Abort = 1L << 13,
        Save = 1L << 14,
        OK = 1L << 15,
        Reset = 1L << 16,
        Enable = 1L << 17,
        Enabled = 1L << 18,
        Disabled = 1L << 19,
        Hidden = 1L << 20,
        Visible = 1L << 21,
        Busy = 1L << 22,
        Processing = 1L << 23,
        Allowed = 1L << 24,
        NotAllowed = 1L << 25,
        Cancelable = 1L << 26,
        BackOff = 1L << 27,
        PreviousEnabled = 1L << 28,
        NextEnabled = 1L << 29,
        NextDisabled = 1L << 30,
        NextCancel = 1L << 31,
        NextCancelEnabled = 1L << 32,
        NextCancelVisibility = 1L << 33,
        OnlyNext = 1L << 34,
        FinishDisabled = 1L << 35,
        HelpDisabled = 1L << 36,
        HelpHide = 1L << 37,
        ButtonEnabled = 1L << 38,
        ButtonDisabled = 1L << 39,
        ButtonBusy = 1L << 40
    }
}
