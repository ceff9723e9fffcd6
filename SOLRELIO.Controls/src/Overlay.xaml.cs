/*
 * Hosts a widget, or a tab set of widgets, in a popup with Apply, Apply All and Close buttons, and
 * binds those buttons to itself through DataContext. Launch resolves the widget definition and
 * creates the widget, wrapping it in a TabControlWidget if it is not one already. It then
 * subscribes to selection and hot-state changes, which recompute which buttons are enabled. Apply
 * and Apply All first collect data items flagged invalid and show them in one warning dialog, then
 * write each dirty widget's hot items asynchronously while counting the writes still outstanding.
 * Cancel can defer closing until that count reaches zero; closing flows through the internal
 * CloseOverlay event to OnCloseWindow, which raises CloseOverlayClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using SOLRELIO.Device;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Client;
using SOLRELIO.Configuration;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Core;
using System.Windows.Threading;
using System.Text;

namespace SOLRELIO.Controls
{
    public partial class Overlay : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Events and Delegates

        /// <summary>
        /// Backing delegate for CloseOverlayClicked; it is raised only from OnCloseWindow.
        /// </summary>
        private CloseOverlayEventHandler _CloseOverlayClicked;

        public event CloseOverlayEventHandler CloseOverlayClicked
        {
            add { _CloseOverlayClicked += value; }
            remove { _CloseOverlayClicked -= value; }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Bound button states; change them only through the properties so PropertyChanged reaches
        /// the bindings.
        /// </summary>
        bool _IsApplyButtonEnabled;
        bool _IsApplyAllButtonEnabled;

        string _ApplyLabel = string.Empty;
        string _ApplyAllLabel = string.Empty;
        string _CloseLabel = string.Empty;
        string _Title = string.Empty;

        BitmapFrame _Icon;

        ILogger _Log;
        IClientDevice _Device;
        TabControlWidget _SelectedLauncher;
        /// <summary>
        /// Counts asynchronous writes that have started but not yet been answered. WriteWidgetItem
        /// increments it before each call, and the callback decrements it once it receives a usable
        /// response. OnApply and OnApplyAll reset it to zero.
        /// </summary>
        private int _NoOfWidgetsBeingWritten;
        /// <summary>
        /// Set by OnCancel once closing is requested. While it is true, IsInvalidHotItemsExist
        /// reverts invalid items, and the write callback closes the overlay after the last
        /// outstanding write is answered.
        /// </summary>
        private bool _IsCloseRequestFired;
        #endregion

        #region Public Properties

        /// <summary>
        /// Re-reads the resource on every get so the text follows the current language; without a
        /// provider it returns the cached value, which starts empty.
        /// </summary>
        public string ApplyLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
                }
                return _ApplyLabel;
            }
        }

        public string ApplyAllLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider!=null)
                {
                    _ApplyAllLabel = _Device.ResourceProvider.GetString("res_ApplyAll");
                }
                return _ApplyAllLabel;
            }
        }

        public string CloseLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                   _CloseLabel = _Device.ResourceProvider.GetString("res_Close");
                }
                return _CloseLabel;
            }
        }
       

        /// <summary>
        /// The setter raises PropertyChanged even when the value does not change.
        /// SetButtonEnableStatus depends on this because it sets both flags to false before
        /// recomputing them.
        /// </summary>
        public bool IsApplyButtonEnabled
        {
            get { return _IsApplyButtonEnabled; }
            set
            {
                _IsApplyButtonEnabled = value;
               OnPropertyChanged("IsApplyButtonEnabled");                
            }
        }

        public bool IsApplyAllButtonEnabled
        {
            get { return _IsApplyAllButtonEnabled; }
            set
            {
                _IsApplyAllButtonEnabled = value;
                OnPropertyChanged("IsApplyAllButtonEnabled");
                
            }
        }

        /// <summary>
        /// Filled in by InitializeTitle during Launch. It raises no change notification, so Launch
        /// also copies it into txtTitle directly.
        /// </summary>
        public string Title
        {
            get { return _Title; }
        }

        public BitmapFrame Icon
        {
            get { return _Icon; }
        }

        /// <summary>
        /// Returns the same object as SelectedLauncher, typed as FrameworkElement.
        /// </summary>
        public FrameworkElement Launcher
        {
            get { return _SelectedLauncher; }           
        }

        public TabControlWidget SelectedLauncher
        {
            get { return _SelectedLauncher; }
            set { _SelectedLauncher = value; }
        }

       
        #endregion

        #region Constructor

        /// <summary>
        /// The language subscription dereferences device.ResourceProvider without a check, so the
        /// device and its provider must be non-null here.
        /// </summary>
        public Overlay(IClientDevice device, ILogger log)
        {
            InitializeComponent();                       
            _Log = log;
            _Device = device;
            svOverlay.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);
            _Device.ResourceProvider.LanguageChanged += new Localization.LanguageChangedDelegate(OnLanguageChanged);
        }

        #endregion

        #region Private/Protected methods      
        /// <summary>
        /// Refreshes the cached fallback labels; the label getters reload their text on each read
        /// anyway.
        /// </summary>
        private void OnLanguageChanged(string culture)
        {
            _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
            _ApplyAllLabel = _Device.ResourceProvider.GetString("res_ApplyAll");
            _CloseLabel = _Device.ResourceProvider.GetString("res_Close");
        }

        /// <summary>
        /// When any element other than a ComboBox holds mouse capture, the wheel event is marked
        /// handled and re-raised as MouseWheel on svOverlay, so the scroll viewer scrolls instead
        /// of the captured control. The type comparison is exact, so subclasses of ComboBox are not
        /// exempt. With no capture the event passes through unchanged.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.MouseDevice != null && e.MouseDevice.Captured != null)
            {
                Type type = e.MouseDevice.Captured.GetType();

                if (type != null && !type.Equals(typeof(ComboBox)))
                {
                    e.Handled = true;
                    MouseWheelEventArgs eventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArgs.RoutedEvent = MouseWheelEvent;
                    svOverlay.RaiseEvent(eventArgs);
                }
            }
        }

        /// <summary>
        /// Only the active tab is checked and written. The invalid-item warning does not stop the
        /// write: WriteWidgetItem runs whether or not invalid items were found.
        /// </summary>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            _NoOfWidgetsBeingWritten = 0;
            if (_SelectedLauncher == null)
            {
                _Log.Error("Overlay::OnApply: Failed to write widget items. Select launcher is Null", LogType.FileOnly);
                return;
            }
            if (_SelectedLauncher.ActiveWidget == null)
            {
                _Log.Error("Overlay::OnApply: Failed to write widget items. Active Widget is Null", LogType.FileOnly);
                return;
            }
            List<IWidget> widgetsToCheck = new List<IWidget> ();
            widgetsToCheck.Add(_SelectedLauncher.ActiveWidget);
            StringBuilder errorMsg=null;
            bool isInvalidHotItemExists = IsInvalidHotItemsExist(widgetsToCheck,out errorMsg);
            if (isInvalidHotItemExists)
            {
                string invalidHotItems = errorMsg.ToString();
                ShowInvalidItems(invalidHotItems);
            }
            WriteWidgetItem(_SelectedLauncher.ActiveWidget);
        }
        
        private void OnApplyAll(object sender, RoutedEventArgs e)
        {
            OnApplyAll();
        }

        /// <summary>
        /// The flag is set before the dialog, so if the user answers Yes, OnApplyAll reverts
        /// invalid items and the write callbacks close the overlay after the last write. The code
        /// here closes at once only when nothing is left dirty. No clears the flag and keeps the
        /// overlay open. Cancel closes without writing, and a clean launcher closes immediately.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupWindow::OnCancel: Failed to close popup window. Select launcher is Null", LogType.FileOnly);
                return;
            }
            _IsCloseRequestFired = true;
            if (_SelectedLauncher.IsDirty)
            {
                SOLRELIO.Common.MessageBoxResult result = this._Device.ShowUserDialog("res_ApplyMsgbox", "res_ApplicationTitle", MessageButtons.YesNoCancel, MessageType.Question, MessageDefault.No, false);

                if (result == SOLRELIO.Common.MessageBoxResult.Yes)
                {
                    OnApplyAll();
                    if (!_SelectedLauncher.IsDirty && _CloseOverlay != null)
                    {
                        _CloseOverlay();
                    }
                }
                else if (result == SOLRELIO.Common.MessageBoxResult.No)
                {
                    _IsCloseRequestFired = false;
                    return;
                }
                else if (_CloseOverlay != null)
                {
                    _CloseOverlay();
                }
            }
            else if (_CloseOverlay != null)
            {
                _CloseOverlay();
            }
        }

        /// <summary>
        /// DataContext points at the overlay itself so the XAML binds to its labels, flags and
        /// icon. Each failure after the icon step logs and returns before _SelectedLauncher is
        /// replaced.
        /// </summary>
        public void Launch(string widgetName)
        {
            if (string.IsNullOrEmpty(widgetName))
            {
                _Log.Error("OverLayPopup::Launch :Failed to launch widget, Widget name is Null or Empty",LogType.FileOnly);
                return;
            }

            this.DataContext = this;
            InitializeIcon();

            if (string.IsNullOrEmpty(widgetName))
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. Widget name is null or Empty.", LogType.FileOnly);
                return;
            }

            if (_Device == null)
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. Device object is null.", LogType.FileOnly);
                return;
            }

            if (_Device.UIConfiguration == null)
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. UI Configuration is null.", LogType.FileOnly);
                return;
            }
            
            WidgetDefinition widgetDef = _Device.UIConfiguration.GetWidgetDefinition(widgetName) as WidgetDefinition;

            if (widgetDef == null)
            {
                _Log.Error("Overlay :: Launch : Failed to get widget definition. WidgetDefinition is null.", LogType.FileOnly);
                return;
            }

            IWidget widget = _Device.ControlFactory.CreateWidget(_Device, widgetDef);

            if (widget == null)
            {
                _Log.Error("Overlay :: Launch : Failed to Create widget. widget is null.", LogType.FileOnly);
                return;
            }
            widget.Logger=_Log;

            // A TabControlWidget builds its own tabs from the widget name. Any other widget is
            // wrapped as the only tab of a new TabControlWidget, so the rest of the class can
            // always work through _SelectedLauncher.
            if (widget is TabControlWidget)
            {
                _SelectedLauncher = widget as TabControlWidget;
                _SelectedLauncher.BuildWidget(widgetName);
            }
            else
            {
                _SelectedLauncher = new TabControlWidget { Device = _Device };
                _SelectedLauncher.AddWidget(widget);
            }

            _SelectedLauncher.SelectionChanged += new SelectionChangedEventHandler(OnWidgetSelectionChanged);
            _SelectedLauncher.WidgetHotStateChanged += new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);
            
            // Title must be computed before it is copied into txtTitle, and buttons are evaluated
            // once so they match the freshly built widgets.
            this.InitializeTitle(widgetDef.Label);
            this.SetButtonEnableStatus();
            txtTitle.Text = this.Title;

            this.CloseOverlay += new CloseOverlayDelegate(OnCloseWindow);

        }

        /// <summary>
        /// _Icon is cleared first so a failed load leaves no stale icon. OnLoad caching decodes the
        /// image before the stream is closed.
        /// </summary>
        private void InitializeIcon()
        {
            _Icon = null;

            if (this._Device == null)
            {
                _Log.Error("Overlay::InitializeIcon: Failed to initialize Icon. Device object is Null", LogType.FileOnly);
                return;
            }

            if (this._Device.Package == null)
            {
                _Log.Error("Overlay::InitializeIcon: Failed to initialize Icon. Package object is Null", LogType.FileOnly);
                return;
            }

            using (var iconStream = _Device.Package.GetFileStream("devicesmall.ico"))
            {
                if (iconStream != null)
                {
                    _Icon = BitmapFrame.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    iconStream.Close();
                }
                else
                {
                    _Log.Error(string.Format("Overlay::InitializeIcon:Failed to load Image Source. Unable to get stream object for the resource {0}", "devicesmall.ico"), LogType.FileOnly);
                }
            }
        }

        /// <summary>
        /// The label is treated as a resource key, then prefixed with the device name if there is
        /// one; for example, a device named "Dev1" and a label that resolves to "Settings" give
        /// "Dev1 - Settings".
        /// </summary>
        private void InitializeTitle(string windowName)
        {
            _Title = (_Device == null || _Device.ResourceProvider == null) ? windowName : _Device.ResourceProvider.GetString(windowName);
            if (_Device != null && !string.IsNullOrEmpty(_Device.DeviceName))
            {
                _Title = string.Format("{0} - {1}", _Device.DeviceName, _Title);
            }
        }

        /// <summary>
        /// Validates every widget together so the user sees one combined warning, then writes each
        /// widget regardless of that result. Null entries are logged and skipped, and widgets that
        /// are not dirty are skipped silently inside WriteWidgetItem.
        /// </summary>
        public virtual void OnApplyAll()
        {
            bool isInvalidHotItemExists = false;
            if (_SelectedLauncher == null)
            {
                _Log.Error("Overlay::OnApplyAll: Failed to write all widget items. Select launcher is Null", LogType.FileOnly);
                return;
            }
            if (_SelectedLauncher.Widgets == null)
            {
                _Log.Error("Overlay::OnApplyAll: Failed to write all widget items. Widgets is Null", LogType.FileOnly);
                return;
            }
            List<IWidget> widgetSet = _SelectedLauncher.Widgets;
            StringBuilder errorMsg = null;
            _NoOfWidgetsBeingWritten = 0;
            if (widgetSet != null)
            {
                isInvalidHotItemExists = IsInvalidHotItemsExist(widgetSet,out errorMsg);
            }
            if (isInvalidHotItemExists)
            {
                string invalidHotItems=errorMsg.ToString();
                ShowInvalidItems(invalidHotItems);                
            }
            foreach (IWidget widget in widgetSet)
            {
                if (widget == null)
                {
                    _Log.Error("Overlay::OnApplyAll: Failed to get widget from widgetSet. Widget is Null", LogType.FileOnly);
                    continue;
                }              

              WriteWidgetItem(widget);
              
            }           
            
        }
        /// <summary>
        /// Widgets that are not dirty return without touching the counter. Every write that is
        /// started increments _NoOfWidgetsBeingWritten before WriteHotItemsAsync, so the count is
        /// already correct when a fast callback runs.
        /// </summary>
        private void WriteWidgetItem(IWidget widget)
        {
            if(widget==null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Widget object is Null", LogType.FileOnly);
                return;
            }
            if (!widget.IsDirty)
                return;

            if (widget.Controller == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Widget Controller object is Null", LogType.FileOnly);
                return;
            }
            if (_Device == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Device object is Null", LogType.FileOnly);
                return;
            }
            _NoOfWidgetsBeingWritten++;
            widget.Controller.WriteHotItemsAsync(Priorities.Highest, delegate(WriteResponse writeResponse)
            {
                if (widget == null || widget.Controller == null)
                {
                    this._Log.Error(String.Format("Overlay::WriteWidgetItem: Failed to write widget items. Write response is Null"), LogType.FileOnly);
                    return;
                }

                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    this._Log.Error(String.Format("Overlay::WriteWidgetItem: Failed to write widget items for {0}. Write response is Null", widget), LogType.FileOnly);
                    return;
                }

                // The count drops only after the response has passed the checks above, and
                // HandleErrorWarningMessages sees the response before the hot items are cleared
                // below.
                _NoOfWidgetsBeingWritten--;
                widget.Controller.HandleErrorWarningMessages(writeResponse);

                // If the callback's current dispatcher grants access, the tab's hot style is
                // cleared and the buttons are refreshed inline; otherwise the same update is
                // queued through BeginInvoke. Either way this happens only once the widget is no
                // longer dirty.
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher.CheckAccess())
                {
                    if (!widget.IsDirty)
                    {
                        if (_SelectedLauncher != null)
                        {
                            _SelectedLauncher.ClearTabItemHotStyle(widget);
                            SetButtonEnableStatus();
                        }
                    }
                }
                else
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
                    {
                        if (!widget.IsDirty)
                        {
                            if (_SelectedLauncher != null)
                            {
                                _SelectedLauncher.ClearTabItemHotStyle(widget);
                                SetButtonEnableStatus();
                            }
                        }
                    }));
                }

                // Closes once the user has asked to close and every started write has been
                // answered.
                if (_IsCloseRequestFired && _NoOfWidgetsBeingWritten == 0 && _CloseOverlay != null)
                {
                    _CloseOverlay();
                }

                if (widget != null && widget.Controller != null)
                {
                    widget.Controller.ClearHotItems(writeResponse.ResultCollection);
                }
            });
        }
        /// <summary>
        /// Builds one "label : value" line per invalid data item and returns true if any were
        /// found; for example, two invalid items labelled A and B give "Parameter : A \nParameter :
        /// B \n" once the resource keys are translated. errorMsg is always non-null, even when
        /// widgets is null. The foreach casts each element to Widget, so the list must hold Widget
        /// instances or nulls.
        /// </summary>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets,out StringBuilder errorMsg)
        {
            bool isInvalidHotItemExists = false;
            errorMsg = new StringBuilder();
            if (widgets == null)
            {
                return isInvalidHotItemExists;
            }
            List<IDataItem> invalidItems;
            string lable,value;
            foreach (Widget widget in widgets)
            {
                if (widget == null || widget.Controller == null || widget.Controller.BindableItemCollection==null )
                {
                    _Log.Error("Overlay::IsInvalidHotItemsExist: Failed to get widget from widgetSet. Widget is Null", LogType.FileOnly);
                    continue;
                }
                // Only DataItem entries with IsInvalidData set are counted.
                invalidItems = widget.Controller.BindableItemCollection.Where(D => (D is DataItem) && (D as DataItem).IsInvalidData).ToList();
                if (invalidItems == null)
                {
                    _Log.Error(string.Format("Overlay::IsInvalidHotItemsExist: Failed to get invalid items from widget {0}. Invalid Items is Null", widget), LogType.FileOnly);
                    continue;
                }
                
                foreach (DataItem invalidItem in invalidItems)
                {
                    if (invalidItem == null)
                    {
                        _Log.Error(string.Format("Overlay::IsInvalidHotItemsExist: Failed to get invalid item from invalid items for widget {0}. Invalid Item is Null", widget), LogType.FileOnly);
                        continue;
                    }
                    lable = "res_Parameter";
                    // Uses the definition label, or the item name when there is no definition;
                    // both are looked up as resource keys when a provider exists.
                    value = invalidItem.Definition == null ? invalidItem.Name : invalidItem.Definition.Label;
                    if (_Device != null && _Device.ResourceProvider != null)
                    {
                        lable = _Device.ResourceProvider.GetString(lable);
                        value = _Device.ResourceProvider.GetString(value);
                    }
                    errorMsg.Append(string.Format("{0} : {1} \n", lable, value));
                    if (!isInvalidHotItemExists)
                    {
                        isInvalidHotItemExists = true;
                    }
                    // While a close is in progress, each rejected entry is reset to the device
                    // value when there is one, marked not hot and stripped of its validation
                    // error, so closing discards it instead of leaving it pending.
                    if (_IsCloseRequestFired)
                    {
                        if (invalidItem.DeviceValue != null)
                        {
                            invalidItem.Value = invalidItem.DeviceValue;
                        }
                        invalidItem.IsHot = false;
                        invalidItem.ValidationError = null;
                    }
                }
            }
            return isInvalidHotItemExists;
        }

        /// <summary>
        /// The dialog shows the translated mask message, a blank line and the item list, and
        /// appears only when a resource provider exists.
        /// </summary>
        private void ShowInvalidItems(string invalidItems)
        {
            string msg = "res_CharacterDoesNotMatchInputMask";
            if (_Device != null && _Device.ResourceProvider != null)
            {
                msg = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");

                this._Device.ShowUserDialog(string.Format("{0} \n\n {1}", msg, invalidItems), "res_ApplicationTitle", MessageButtons.Ok, MessageType.Warning, MessageDefault.DefaultButton1, false);
            }
        }
        /// <summary>
        /// Both flags are reset first, and an observer device keeps them off. Apply follows the
        /// dirty state of the active tab. Apply All is enabled only when there are at least two
        /// widgets and one of them is dirty; for example, with three tabs where only the second is
        /// dirty and the first is active, Apply is off and Apply All is on.
        /// </summary>
        private void  SetButtonEnableStatus()
        {
            IsApplyButtonEnabled = false;
            IsApplyAllButtonEnabled = false;
            if (_Device != null && _Device.IsObserver())
                return;

            if (Dispatcher.CurrentDispatcher.CheckAccess())
            {
                if (_SelectedLauncher != null)
                {
                    if (_SelectedLauncher.ActiveWidget != null)
                    {
                        IWidget activeWidget = _SelectedLauncher.ActiveWidget;
                        if (activeWidget != null || !string.IsNullOrEmpty(activeWidget.WidgetName))
                        {
                            IsApplyButtonEnabled = activeWidget.IsDirty;
                        }                       
                    }
                    if (_SelectedLauncher.Widgets !=null && _SelectedLauncher.Widgets.Count > 1)
                    {
                       
                        foreach (IWidget widget in _SelectedLauncher.Widgets)
                        {
                            if (widget != null && widget.IsDirty)
                            {
                                IsApplyAllButtonEnabled = widget.IsDirty;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
                {
                  SetButtonEnableStatus();  
                }));
            }           
        }

        private void OnWidgetHotStateChanged()
        {
            SetButtonEnableStatus();
        }


        private void OnWidgetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetButtonEnableStatus();
        }

        /// <summary>
        /// Unhooks the selection and hot-state handlers before disposing. Afterwards
        /// _SelectedLauncher is null, so Apply and Cancel only log and return.
        /// </summary>
        public void DisposeTabControlWidget()
        {
            if (_SelectedLauncher != null)
            {
                _SelectedLauncher.SelectionChanged -= OnWidgetSelectionChanged;
                _SelectedLauncher.WidgetHotStateChanged -= OnWidgetHotStateChanged;
                _SelectedLauncher.Dispose();
                _SelectedLauncher = null;
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the OverLay object by clearing event Handles
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup, then forces a full collection and waits for it.
            this.Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// Detaches the scroll handler, the internal close route, the tab control and the language
        /// subscription, then empties popupContent; a false argument does nothing.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (svOverlay != null)
                {
                    svOverlay.PreviewMouseWheel -= OnPreviewMouseWheel;
                }

                CloseOverlay -= OnCloseWindow;
                DisposeTabControlWidget();

                if (this._Device != null && this._Device.ResourceProvider != null)
                {
                    this._Device.ResourceProvider.LanguageChanged -= this.OnLanguageChanged;
                }

                if (popupContent != null)
                {
                    popupContent.Content = null;
                }
            }
        }

        #endregion

        #region Property Change Notification

        /// <summary>
        /// Backing delegate for PropertyChanged; OnPropertyChanged raises it with the property
        /// name.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion

        #region Event Handlers

        /// <summary>
        /// Raises CloseOverlayClicked with this overlay as sender; it is reached through the
        /// CloseOverlay event that Launch subscribes.
        /// </summary>
        private void OnCloseWindow()
        {
            if (_CloseOverlayClicked != null)
            {
                _CloseOverlayClicked(this);
            }
        }
        #endregion

        #region delegate

        /// <summary>
        /// Internal close route: Launch attaches OnCloseWindow, and both OnCancel and the write
        /// callback invoke _CloseOverlay to close the overlay.
        /// </summary>
        public delegate void CloseOverlayDelegate();
        private CloseOverlayDelegate _CloseOverlay;

        public event CloseOverlayDelegate CloseOverlay
        {
            add { _CloseOverlay += value; }
            remove { _CloseOverlay -= value; }
        }
        #endregion
    }
}
