/*
 * Hosts the parameter pages of a device in a WPF user control. A navigator tree picks a menu, and
 * LaunchWidget builds or reuses one TabControlWidget per menu name and makes it
 * ViewModel.SelectedLauncher. The Apply, Apply All and Close buttons then act on the edited (hot)
 * items of that tab widget's widgets. Before writing, the device's ValidateBeforeWrite is
 * consulted, and empty non-String values and items flagged as invalid data are listed in dialogs
 * and set back to their device values. Overlays requested by the device are pushed on _WidgetStack
 * and disable the parameter grid until popped. The device constructor must run before Initialize,
 * which creates the view model every handler reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using System.Collections;
using System.Collections.ObjectModel;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Core;
using SOLRELIO.Util;
using SOLRELIO.Localization;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Device;
using System.Windows.Threading;
using System.Windows.Documents;


namespace SOLRELIO.Controls
{
    /// <summary>
    /// View used to Parameterize the DTM Device
    /// </summary>
    public partial class ParameterizeView : UserControl, IActiveXView
    {
        #region Events
        /// <summary>
        /// Delegate to notify close request
        /// </summary>
        public event CloseEventDelegate Close;

        /// <summary>
        /// Notifies the selection of a navigation menu
        /// </summary>
        public event OutlookBarTreeView_Selected MenuSelected
        {
            // Handlers are stored in the private _MenuSelected delegate because OnTreeViewSelected
            // needs to invoke them, and an event with custom accessors can only be raised through
            // its backing delegate.
            add { _MenuSelected += value; }
            remove { _MenuSelected -= value; }
        }

        #endregion Events

        #region Private Fields

        /// <summary>
        /// Currently selected menu
        /// </summary>
        private MenuDefinitionData _SelectedMenu;

        /// <summary>
        /// Collection of the tab control widgets launched per menu name
        /// </summary>
        private TabControlWidgetCollection _WidgetSetLauncherMap;

        /// <summary>
        /// Stores an instance of the Device
        /// </summary>
        private IClientDevice _Device;

        /// <summary>
        /// Pointer to logger
        /// </summary>
        protected ILogger _Log;

        /// <summary>
        /// flag indicating whether the instance is disposed
        /// </summary>
        private bool _IsDisposed;

        /// <summary>
        /// Navigator bar index read on each preview mouse-down. When the user answers Cancel to the
        /// apply prompt in NavigatorBar_MenuSelected, the navigator is set back to this index.
        /// </summary>
        private int _SelectedIndex;

        /// <summary>
        /// Set to true when the apply prompt for a dirty menu is shown, and back to false on the
        /// next preview mouse-down on the navigator. While it is true, OnTreeViewSelected and
        /// NavigatorBar_SelectionChanged ignore selection changes, so selections made in that
        /// window are not turned into menu launches.
        /// </summary>
        private bool _CheckNavigation;

        /// <summary>
        /// Package of the device, taken in the constructor and released in Dispose.
        /// </summary>
        private IDPIPackage _Package;

        /// <summary>
        /// To store the selected tabitem index
        /// </summary>
        private int _TabSelectedIndex;

        /// <summary>
        /// Set by a left mouse-down on the navigator and cleared after use in OnTreeViewSelected.
        /// This marks the first child of a parent menu as launcher once per click, not on every
        /// selection event.
        /// </summary>
        private bool _CheckTreeNavigation;

        /// <summary>
        /// Last state passed to OnOnlineStateChanged, applied by LaunchWidget to tab widgets
        /// created later.
        /// </summary>
        private bool _IsEnabled;

        /// <summary>
        /// True once OnOnlineStateChanged has run. Until then, LaunchWidget leaves new tab widgets
        /// in their default control state instead of applying _IsEnabled.
        /// </summary>
        private bool _IsOnlineStateChangeFired;

        /// <summary>
        /// Most recent overlay created by ShowOverlay. Each call replaces it, and Dispose unhooks
        /// the close handler of the instance held here.
        /// </summary>
        private Overlay _Overlay;

        /// <summary>
        /// Most recent method overlay created by ShowMethodOverlay, held so Dispose can unhook its
        /// close handler.
        /// </summary>
        private MethodOverlay _MethodOverlay;

        /// <summary>
        /// To store the information items where value exceed from the ActiveWidget
        /// </summary>
        private List<IDataItem> _ExceddedValueItemsOfApply;

        ///<summary>
        /// To store the information items where value exceed from all  widgets
        /// </summary>
        private List<IDataItem> _ExceddedValueItemsApplyAll;


        /// <summary>
        /// While true, SetActionAreaStatus keeps Apply and Apply All disabled. The callback in
        /// WriteWidget sets it back to false after each write response that carries results.
        /// </summary>
        private bool _isHotCleared = false;

        /// <summary>
        /// Handlers of the menu selection
        /// </summary>
        private OutlookBarTreeView_Selected _MenuSelected;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Ctor for ParameterizeView
        /// </summary>
        public ParameterizeView()
        {
            InitializeComponent();
            // The view subscribes to its own event, so invoking _MenuSelected from
            // OnTreeViewSelected runs NavigatorBar_MenuSelected together with any outside
            // handlers.
            this.MenuSelected += new OutlookBarTreeView_Selected(NavigatorBar_MenuSelected);
            _WidgetSetLauncherMap = new TabControlWidgetCollection();
            // Cycle keeps Tab focus inside this control, wrapping from the last focusable element
            // back to the first.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
            // The stack must exist before any overlay is shown, because ShowOverlay and
            // ShowMethodOverlay push onto it and the close handlers pop and peek it.
            _WidgetStack = new Stack();
        }

        /// <summary>
        /// Ctor initializes ParameterizeView with device and logger
        /// </summary>
        /// <param name="device">Device to be parameterized</param>
        /// <param name="logger">Logger</param>
        public ParameterizeView(IClientDevice device, ILogger logger)
            : this()
        {

            this._Log = logger;
            this._Device = device;
            this._Package = this._Device.Package;

            // Overlay requests, language changes, labels and the theme all depend on the resource
            // provider. Without it, the view is created with no device events attached and no
            // theme merged.
            if (this._Device != null && this._Device.ResourceProvider != null)
            {
                // Each of these three subscriptions is removed in Dispose with a matching
                // delegate.
                this._Device.ShowOverlay += new ShowOverlayDelegate(ShowOverlay);
                this._Device.ShowMethodOverlay +=new ShowMethodOverlayDelegate(ShowMethodOverlay);
                this._Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnLanguageChanged);
                ApplyLabels();
                InitializeControlDictionary();
            }
           
        }


        #region Methods

        /// <summary>
        /// To apply the localized labels for the viewmodel text blocks
        /// </summary>
        private void ApplyLabels()
        {
            // Captions are looked up by resource key on every call, so OnLanguageChanged can call
            // this again to relabel the buttons in the new culture. The Cancel button shows the
            // close text.
            this.btnApply.Content = this._Device.ResourceProvider.GetString("res_Apply");
            this.btnApplyAll.Content = this._Device.ResourceProvider.GetString("res_ApplyAll");
            this.btnCancel.Content = this._Device.ResourceProvider.GetString("res_Close");
        }

        /// <summary>
        /// To update the view with latest culture
        /// </summary>
        /// <param name="culture"></param>
        private void OnLanguageChanged(String culture)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Handles the closing of the overlay
        /// </summary>
        /// <param name="sender"></param>
        private void OnOverlayClosed(object sender)
        {
            // Disposes the current overlay, pops the top of _WidgetStack and makes the new top the
            // current method launcher. For example, with two nested overlays the count drops from
            // 2 to 1 and the first overlay becomes SelectedMethodLanucher again. An empty stack
            // clears it and re-enables the parameter grid.
            if (this.ViewModel != null && this.ViewModel.SelectedMethodLanucher != null)
            {
                (this.ViewModel.SelectedMethodLanucher as Overlay).Dispose();
            }
            if (_WidgetStack != null && _WidgetStack.Count > 0)
            {
                _WidgetStack.Pop();
            }
            if (_WidgetStack.Count == 0)
            {
                this.ViewModel.SelectedMethodLanucher = null;
                this.gdParameter.IsEnabled = true;
            }
            else
            {
                this.ViewModel.SelectedMethodLanucher = _WidgetStack.Peek();
            }
            // Without a tab launcher there is no widget to reactivate, so the method stops after
            // restoring the stack state.
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                return;
            }

            // Focus goes back to the controller of whatever is visible. The active widget of an
            // overlay still open takes precedence; otherwise the active widget of the current tab
            // widget is activated.
            if (this.ViewModel != null && this.ViewModel.SelectedMethodLanucher != null && this.ViewModel.SelectedMethodLanucher is Overlay && (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher != null && (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget != null && (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget.Controller != null)
            {
                (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget.Controller.Activate();
            }
            else if (this.ViewModel.SelectedLauncher is TabControlWidget && (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget != null && (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget.Controller != null)
            {
                (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget.Controller.Activate();
            }
        }
        /// <summary>
        /// Initialize the ParameterizeView with the menu to be displayed
        /// </summary>
        /// <param name="menuName">Menu to display</param>
        /// <returns>Returns true if succeeded, false otherwise</returns>
        public Boolean Initialize(String menuName)
        {
            // Returns false and logs when the device, its UI configuration or a menu group for
            // menuName is missing. The view model is created only when all three are present.
            Boolean isSuccess = false;

            if (_Device == null)
            {
                _Log.Error("ParameterizeView::Initialize: Failed to initialize the view. Device Pinter is null");

                return isSuccess;
            }

            if (_Device.UIConfiguration == null)
            {
                _Log.Error("ParameterizeView::Initialize: Failed to initialize the view. UI Configuration Pinter is null");

                return isSuccess;
            }

            MenuGroupDefinition menuGroup = _Device.UIConfiguration.GetMenuGroupDefinition(menuName);
            if (menuGroup == null)
            {
                _Log.Error(String.Format("ParameterizeView::Initialize: Failed to initialize the view. MenuGroupDefinition is not found for the menu {0}",
                    menuName));

                return isSuccess;
            }

            isSuccess = true;

            // Assigning through the ViewModel property sets the DataContext of the view and of the
            // navigator bar, so the navigation tree binds to the menu group. Every handler that
            // reads ViewModel.SelectedLauncher depends on this call having succeeded.
            this.ViewModel = new ParameterizeViewModel(menuGroup, _Device, _Log);

            return isSuccess;
        }

        /// <summary>
        /// Refresh active widget
        /// </summary>
        public void Refresh()
        {
            // Only the active widget of the current tab widget is refreshed. A missing view model,
            // launcher or active widget is logged, and nothing is refreshed.
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null || (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget == null)
            {
                _Log.Error("ParameterizeView::RefreshActiveWidget:Parameterize View Model is null");

                return;
            }

            Widget widget = (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget as Widget;
            if (widget == null || widget.Controller == null)
            {
                _Log.Error("ParameterizeView::RefreshActiveWidget:Parameterize Active Widget is null");

                return;
            }

            // The widget refresh is started asynchronously. The device is then asked to refresh
            // its widgets without waiting for the first refresh to finish.
            widget.Controller.RefreshAsync();
            if (this._Device != null)
            {
                _Device.RefreshWidgets();
            }
        }

        /// <summary>
        /// To display the Dialog box to confirm user to apply the changes
        /// </summary>
        /// <returns>returns false if user poped out</returns>
        public bool PrepareToRelease()
        {
            // retValue is never changed below, so the method returns true whether the user answers
            // Yes or No. The dialog only decides whether pending edits are written.
            bool retValue = true;
            if (IsDirty == false)
            {
                return retValue;
            }
            // The prompt appears only when the current tab widget reports unsaved edits. Answering
            // No leaves the edits unwritten.
            MessageBoxResult result = _Device.ShowUserDialog("res_ApplyMsgbox", "res_ApplicationTitle", MessageButtons.YesNo, MessageType.Question, MessageDefault.Button2, false);
            if (result == MessageBoxResult.Yes)
            {
                if (this.ViewModel != null && this.ViewModel.SelectedLauncher != null)
                {
                    (this.ViewModel.SelectedLauncher as IWidget).Widgets.ForEach(widget =>
                    {
                        // Each dirty widget's hot items are sent to the device at high priority,
                        // in the device's current operation mode. The callback is empty, so the
                        // method returns without waiting for or checking the write results.
                        if (widget != null && widget.IsDirty)
                        {
                            var HotItemCollection = widget.Controller.GetHotItems();
                            OperationContext key = new OperationContext();

                            key.OperationMode = this._Device.OperationMode;

                            key.Priority = Priorities.High;

                            this._Device.WriteAsync(key, HotItemCollection, (writeResponse) =>
                                {

                                });
                        }
                    });
                }

            }
            return retValue;
        }

        /// <summary>
        /// Response method for the Online Dialog box state change request
        /// </summary>
        /// <param name="state">state of the Dialog box</param>
        public void OnOnlineStateChanged(bool state)
        {
            // The flag and state are recorded before the UI update is queued, so a tab widget
            // created afterwards by LaunchWidget receives the same state.
            _IsOnlineStateChangeFired = true;

            _IsEnabled = state;
            // BeginInvoke queues the work on the view's dispatcher and returns at once, so the
            // controls are only touched on the UI thread even when this is called from another
            // thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The new enable state goes first to every cached tab widget, then to every widget
                // controller registered with the device. Null entries are skipped.
                foreach (TabControlWidget setWidgetLauncher in _WidgetSetLauncherMap)
                {
                    if (setWidgetLauncher != null)
                    {
                        setWidgetLauncher.SetControlState(state);
                    }
                }

                if (this._Device != null && this._Device.WidgetCollection != null)
                {
                    foreach (IWidgetController controller in this._Device.WidgetCollection)
                    {
                        if (controller != null && controller.Widget != null)
                        {
                            var widget = controller.Widget;
                            if (widget == null)
                            {
                                _Log.Error("ParameterizeView::OnOnlineStateChanged: Failed to typecast widget as IWidget. Widget is Null");
                            }
                            else
                            {
                                widget.SetEnableState(state);
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Each request creates a new Overlay, launches the named popup, makes it the current
        /// method launcher and pushes it on _WidgetStack. The parameter grid stays disabled until
        /// OnOverlayClosed empties the stack.
        /// </summary>
        void ShowOverlay(String popupName)
        {
            _Overlay = new Overlay(_Device, _Log);
            _Overlay.Launch(popupName);
            _Overlay.CloseOverlayClicked += new CloseOverlayEventHandler(OnOverlayClosed);
            ViewModel.SelectedMethodLanucher = _Overlay;
            _WidgetStack.Push(_Overlay);
            this.gdParameter.IsEnabled = false;
        }

        void ShowMethodOverlay(string methodPopupName)
        {
            // A method overlay needs the resource provider, UI configuration and control factory
            // of the device. If any of them is missing, the request is logged and dropped.
            if (_Device == null || _Device.ResourceProvider == null || _Device.UIConfiguration == null ||
                                _Device.ControlFactory == null)
            {
                _Log.Error(string.Format("ParameteriyeView :: ShowMethodOverlay : Failed to launch method widget for {0}. Device or Configuration is Null", methodPopupName));
                return;
            }
            
            _MethodOverlay = new MethodOverlay(_Device, _Log);
            _MethodOverlay.LaunchMethodWidget( methodPopupName );
            _MethodOverlay.CloseMethodOverlayClicked += new CloseMethodOverlayEventHandler(OnCloseMethodOverlayClicked);
            // The method overlay becomes the popup launcher and is pushed on the same stack as
            // overlays. Both the parameter grid and the popup host are disabled until
            // OnCloseMethodOverlayClicked runs.
            ViewModel.SelectedPopupLanucher = _MethodOverlay;
            _WidgetStack.Push(_MethodOverlay);
            this.gdParameter.IsEnabled = this.ctcPopup.IsEnabled = false;
        }

        /// <summary>
        /// Initialize the program resource control dictionary
        /// </summary>
        private void InitializeControlDictionary()
        {
            // Merges the device theme into this control's resources. The theme file named in the
            // client device definition is read from the package, parsed as a XAML
            // ResourceDictionary and added to MergedDictionaries. A missing definition or package
            // skips the step silently, a missing stream is logged, and a parse failure is caught
            // and logged so construction continues without the theme.
            if (_Device == null || _Device.DeviceDefinition == null || _Device.Package == null ||
                _Device.DeviceDefinition.ClientDeviceDefinition == null)
            {
                return;
            }

            // The using block disposes the stream on every path, including the return inside the
            // catch.
            using (System.IO.Stream resourceStream = this._Device.Package.GetFileStream(_Device.DeviceDefinition.ClientDeviceDefinition.Theme))
            {
                try
                {
                    if (resourceStream != null)
                    {
                        System.Windows.ResourceDictionary resourceDictionary =
                            (System.Windows.ResourceDictionary)System.Windows.Markup.XamlReader.Load(resourceStream);
                        this.Resources.MergedDictionaries.Add(resourceDictionary);
                        resourceStream.Close();
                    }
                    else
                    {
                        _Log.Error("DeviceControlFactory:: InitializeControlDictionary : Failed to load Theme file.");
                    }
                }
                catch (Exception)
                {
                    _Log.Error("DeviceControlFactory:: InitializeControlDictionary : exception caught");
                    return;
                }
            }
        }
        #endregion


        private void LoadHeaderSection()
        {
            // Places a placeholder launcher for the widget named HeaderWidget in the header area.
            // Dispose later disposes whatever launcher is found there.
            IWidgetLauncher widgetLauncher = new WidgetPlaceHolderControl();
            if (widgetLauncher == null)
            {
                _Log.Error("ParameterizeView::LoadHeaderSection: widgetLauncher is NULL.");
                return;
            }
            widgetLauncher.Device = _Device;
            widgetLauncher.Launch("HeaderWidget");
            this.headerSection.Content = widgetLauncher;
        }

        /// <summary>
        /// Handles a menu chosen in the navigator. Parent menus are not launched. For a leaf menu,
        /// the current tab index is remembered first. If the current tab widget has unsaved edits,
        /// the apply prompt is queued on the dispatcher and runs after the selection event has
        /// finished; otherwise the current tabs are removed and the new menu is launched at once.
        /// Any exception is logged as fatal, using the inner message when one exists.
        /// </summary>
        void NavigatorBar_MenuSelected(MenuDefinitionData currentMenu)
        {
            Action action = null;

            //For Chaging the Parent Menu satus
            if(currentMenu!=null && currentMenu.Children !=null && currentMenu.Children.Count>0)
            {
                // A menu with children only moves the launcher mark. When the previous menu was
                // also a parent, the first child of the new menu is marked and the previous menu
                // is unmarked; no widget is launched.
                if (this._SelectedMenu != null && this._SelectedMenu.Children != null && this._SelectedMenu.Children.Count > 0)
                {
                    currentMenu.Children[0].IsLauncher = true;
                    this._SelectedMenu.IsLauncher = false;
                }
                return;
            }

            // The tab index is taken before any tabs are removed, so a Cancel answer can reselect
            // the same tab after relaunching the previous menu.
            SetTabItemIndex();
          
            try
            {
                if (this.ViewModel.SelectedLauncher != null)
                {
                    if ((this.ViewModel.SelectedLauncher as TabControlWidget).IsDirty)
                    {
                        // Dispatcher.CurrentDispatcher is the dispatcher of the calling thread,
                        // here the thread raising the selection.
                        var dispatcher = Dispatcher.CurrentDispatcher;
                        DispatcherPriority priority = DispatcherPriority.Normal;
                        if (action == null)
                        {
                            action = new System.Action(() =>
                                {

                                    _CheckNavigation = true;
                                    // The three answers lead to three outcomes: Cancel stays on
                                    // the previous menu, Yes checks and writes the edits, and No
                                    // discards them. After Yes or No, the tabs are cleared and the
                                    // chosen menu is launched.
                                    MessageBoxResult result = _Device.ShowUserDialog("res_ApplyMsgbox", "res_ApplicationTitle", MessageButtons.YesNoCancel, MessageType.Question, MessageDefault.Button2, false);
                                    if (result == MessageBoxResult.Cancel)
                                    {

                                        // Cancel rolls the navigation back. Launcher marks,
                                        // navigator index and tree selection return to
                                        // _SelectedMenu, whose cached tab widget is relaunched,
                                        // its remembered tab reselected, and focus returned to the
                                        // view host.
                                        currentMenu.IsLauncher = false;
                                        this._SelectedMenu.IsLauncher = true;
                                        this.navigatorBar.SelectedIndex = this._SelectedIndex;
                                        this.ViewModel.TreeSelectedItem = this._SelectedMenu;
                                            (this.ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();
                                       
                                        LaunchWidget(this._SelectedMenu);
                                        SetFocusedTabItem(_TabSelectedIndex);
                                        this.viewHost.Focus();
                                        return;
                                    }
                                    else if (result == MessageBoxResult.Yes)
                                    {


                                        // Empty non-String values are reported and reset first.
                                        // Items flagged invalid are then checked by type, and only
                                        // when none fail that check are the remaining invalid
                                        // items listed in a separate dialog.
                                        if ((this.ViewModel.SelectedLauncher as TabControlWidget).IsDirty)
                                        {

                                            DisplayEmptyItemsMessage();
                                            List<IWidget> widgets = (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets;
                                            if (widgets == null)
                                            {
                                                _Log.Debug("ParameterizeView :: NavigatorBar_MenuSelected : widgets is null");
                                                return;
                                            }
                                           
                                            StringBuilder isExceddedItemMsg = null;
                                            List<IDataItem> emptyItems = null;
                                            // Items whose text fails the type check in
                                            // ValidateExceddedValueItems are listed and set back
                                            // to their device values by ShowInvalidItems.
                                            bool isExceddedItemExist = IsValueExceddedItemsExist(widgets, out isExceddedItemMsg, out emptyItems);
                                            if (isExceddedItemExist)
                                            {
                                                string Title = "res_CharacterDoesNotMatchInputMask";
                                                string strExceddedItemMsg = isExceddedItemMsg.ToString();
                                                this.ShowInvalidItems(Title, strExceddedItemMsg, emptyItems);

                                            }
                                            StringBuilder invalidHotItemMsg = null;

                                            if (!isExceddedItemExist)
                                            {
                                                // ShowInvalidItemsOne shows the same kind of message
                                                // but leaves the listed items unchanged.
                                                bool isInvalidHotItemExist = IsInvalidHotItemsExist(widgets, out invalidHotItemMsg);
                                                if (isInvalidHotItemExist)
                                                {
                                                    string strInvalidHotItemMsg = invalidHotItemMsg.ToString();
                                                    string Title = "res_CharacterDoesNotMatchInputMask";
                                                    this.ShowInvalidItemsOne(Title, strInvalidHotItemMsg, GetInvalidHotItems(widgets));
                                                }
                                            }
                                        }
                                        // Writes every dirty widget without repeating the messages
                                        // already shown above.
                                        WriteAllWidgetItemsOne();


                                    }
                                    else
                                    {
                                        // No discards the edits of all widgets. The tab hot style
                                        // is cleared once the tab widget no longer reports itself
                                        // dirty.
                                        ClearHotItems();
                                        //To Clear the TabControl Hot Style
                                        TabControlWidget tabWidget = this.ViewModel.SelectedLauncher as TabControlWidget;
                                        if (tabWidget != null && tabWidget.IsDirty == false)
                                        {
                                            tabWidget.ClearTabControlHotStyle();
                                        }


                                    }

                                    //Clear the Widgets from tabControl
                                    (this.ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();

                                    // Runs after Yes or No, replacing the tabs of the previous
                                    // menu with those of the chosen one.
                                    LaunchWidget(currentMenu);
                                });
                        }
                        dispatcher.BeginInvoke(priority, action);
                    }
                    else
                    {
                        //Clear the Widgets from tabControl
                        (this.ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();
                        LaunchWidget(currentMenu);
                    }
                }
                else
                {
                    // With no tab widget selected yet, the menu is launched directly without any
                    // prompt.
                    LaunchWidget(currentMenu);
                }
            }
            catch (Exception ex)
            {
                _Log.Fatal("ParameterizeView :: NavigatorBar_MenuSelected : Exception while navigating " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            }
        }

        /// <summary>
        /// Set the current selected tabitem index to the global variable
        /// </summary>
        private void SetTabItemIndex()
        {
            //Setting the selected tabitem indexes to _TabSelectedIndex variable
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                return;
            }
            TabControlWidget tabWidget = this.ViewModel.SelectedLauncher as TabControlWidget;
            // Nothing is stored when there is at most one tab, so _TabSelectedIndex keeps its
            // previous value in that case.
            if (tabWidget == null || tabWidget.Widgets == null || tabWidget.Widgets.Count <= 1)
            {
                return;
            }
            IWidget widget = (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget;
            if (widget == null)
            {
                return;
            }
            // Finds the position of the active widget in Widgets; for example, Widgets [A, B, C]
            // with B active gives 1. First throws when no element matches, so the active widget
            // must be one of the tab widget's widgets.
            int selectedIndex = tabWidget.Widgets.Select((item, index) => new { Item = item, Index = index })
                                   .First(i => i.Item == widget).Index;
            this._TabSelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Sets the state of the tab item with the property IsSelected to True.
        /// </summary>
        /// <param name="tabSelectedIndex">indicates the index of the selected tab.</param>
        private void SetFocusedTabItem(int tabSelectedIndex)
        {
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                return;
            }

            // The launcher is used here as a WPF TabControl. With fewer than two items there is
            // nothing to switch; otherwise the stored index is applied directly.
            TabControl tabControl = this.ViewModel.SelectedLauncher as TabControl;
            if (tabControl == null || tabControl.Items == null || tabControl.Items.Count <= 1)
            {
                return;
            }

            tabControl.SelectedIndex = tabSelectedIndex;
        }

        /// <summary>
        /// To clear the hot items in the all widgets.
        /// </summary>
        private void ClearHotItems()
        {
            // Asks each widget of the current launcher to clear its hot items, discarding edits
            // not yet written. With no launcher, the call is only logged.
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                _Log.Error("ParameterizeView :: LaunchMethodWidget : ViewModel Or ViewModel.SelectedLauncher is Null");
                return;
            }
            UIWidgetCollection widgets = (this.ViewModel.SelectedLauncher as IWidget).Widgets;
            if (widgets != null)
            {
                foreach (IWidget widget in widgets)
                {
                    if (widget != null)
                    {
                        widget.ClearHotItems();
                    }
                }

            }

        }

        /// <summary>
        /// Handles the closing of the method overlay
        /// </summary>
        /// <param name="sender"></param>
        private void OnCloseMethodOverlayClicked(object sender)
        {
            // Disposes the current method overlay and pops the top of _WidgetStack. For example,
            // stack [Overlay, MethodOverlay] becomes [Overlay]: SelectedPopupLanucher is set to
            // null, while SelectedMethodLanucher keeps the Overlay.
            if (this.ViewModel != null && this.ViewModel.SelectedPopupLanucher != null)
            {
                (this.ViewModel.SelectedPopupLanucher as MethodOverlay).Dispose();
            }
            if (_WidgetStack != null && _WidgetStack.Count > 0)
            {
                _WidgetStack.Pop();
            }
            // Count is tested first, so Peek is never called on an empty stack. An empty stack, or
            // an Overlay on top, means no method overlay remains; otherwise the next method
            // overlay below becomes the popup launcher.
            if (_WidgetStack.Count == 0 || (_WidgetStack.Peek() is Overlay))
            {
                this.ViewModel.SelectedPopupLanucher = null;
                this.gdParameter.IsEnabled = true;
            }
            else
            {
                this.ViewModel.SelectedPopupLanucher = _WidgetStack.Peek();
            }
            // The parameter grid is also enabled whenever no overlay is current as method
            // launcher.
            if (this.ViewModel.SelectedMethodLanucher == null)
            {
                this.gdParameter.IsEnabled = true;
            }
            //To Fire Event for Method Overlay Closed Event.
            if (this._Device != null)
            {
                // The device is told that an overlay closed, with the sender passed on unchanged.
                this._Device.OnOverlayClosed(sender);
            }
            // The popup host was disabled in ShowMethodOverlay and is enabled again here, whatever
            // remains on the stack.
            this.ctcPopup.IsEnabled = true;
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                return;
            }

            // As in OnOverlayClosed, an open overlay's active widget is activated first; otherwise
            // the current tab widget's active widget is activated.
            if (this.ViewModel != null && this.ViewModel.SelectedMethodLanucher != null && this.ViewModel.SelectedMethodLanucher is Overlay && (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher != null && (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget != null && (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget.Controller != null)
            {
                (this.ViewModel.SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget.Controller.Activate();
            }
            else if (this.ViewModel.SelectedLauncher is TabControlWidget && (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget != null && (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget.Controller != null)
            {
                (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget.Controller.Activate();
            }
        }

        private void LaunchWidget(MenuDefinitionData selectedMenu)
        {
            // Tab widgets are cached in _WidgetSetLauncherMap by menu name, so each menu's tabs
            // are built once and reused on later visits.
            TabControlWidget tabWidget = null;

            if (this._WidgetSetLauncherMap != null &&
                this._WidgetSetLauncherMap.Contains(selectedMenu.Name))
            {
                tabWidget = _WidgetSetLauncherMap[selectedMenu.Name] as TabControlWidget;
                // A cached tab widget is reinitialised and its tabs refreshed. IsSelectionChanged
                // is cleared first, so if the refresh changes the selection, the active widget
                // update below is skipped.
                tabWidget.IsSelectionChanged = false;
                tabWidget.Initialize();
                
                //to refresh the previously loaded tab items
                tabWidget.RefreshTabItems();
                
                //to Activate the lastwidget of tabitem of menu
                if (!tabWidget.IsSelectionChanged)
                {
                    tabWidget.UpdateActiveWidget();
                }
                
            }
            else
            {
                // A new tab widget builds its tabs from the menu name, reports selection and hot
                // state changes to this view, and is cached. If an online state was already
                // received, it is applied, because this widget did not exist when that
                // notification was handled.
                tabWidget = new TabControlWidget();
                tabWidget.Name = selectedMenu.Name;

                tabWidget.Logger = _Log;
                tabWidget.Device = _Device;
                tabWidget.BuildWidget(selectedMenu.Name);
                tabWidget.SelectionChanged +=
                    new SelectionChangedEventHandler(OnSelectionChanged);
                tabWidget.WidgetHotStateChanged +=
                    new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);
                _WidgetSetLauncherMap.Add(tabWidget);
                if (_IsOnlineStateChangeFired)
                {
                    tabWidget.SetControlState(_IsEnabled);
                }
            }

            // Setting SelectedLauncher makes this tab widget current for every other handler.
            // _SelectedMenu is updated last, so until then it still names the previous menu that a
            // cancelled navigation returns to.
            this.ViewModel.SelectedLauncher = tabWidget;
            SetActionAreaStatus();
            _SelectedMenu = selectedMenu;
        }

        /// <summary>
        /// Actions to be performed when widget hot state changes.
        /// </summary>
        void OnWidgetHotStateChanged()
        {
            // Hot state changes can arrive on any thread. On the UI thread the buttons are updated
            // directly; otherwise the update is queued on the view's dispatcher.
            Action action = null;
            if (this.Dispatcher.CheckAccess())
            {
                SetActionAreaStatus();
            }
            else
            {
                if (action == null)
                {
                    action = new Action(() =>
                    {
                        SetActionAreaStatus();
                    });
                }
                this.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// To Enable or Disable Apply and ApplyAll buttons based on the
        /// widget items user value changed
        /// </summary>
        private void SetActionAreaStatus()
        {
            // Both buttons start disabled and stay so for an observer device, without a launcher,
            // or while _isHotCleared is set. Apply follows the dirty state of the selected tab's
            // widget when it has a name. Apply All is enabled only with at least two tabs, one of
            // them dirty. For example, three tabs with only the third dirty and the first selected
            // give Apply off and Apply All on; a single dirty tab gives Apply on and Apply All
            // off.
            btnApplyAll.IsEnabled = false;
            btnApply.IsEnabled = false;
            if (_Device != null && _Device.IsObserver())
            {
                return;
            }
            if (ViewModel == null || ViewModel.SelectedLauncher == null)
            {
                return;
            }
            if (_isHotCleared) return;
            // The launcher is read as a WPF TabControl here, and the content of the selected tab
            // item is the widget whose state drives Apply.
            TabItem selectedItem = (this.ViewModel.SelectedLauncher as TabControl).SelectedItem as TabItem;
            if (selectedItem != null)
            {
                IWidget widget = selectedItem.Content as IWidget;
                if (widget != null && !string.IsNullOrEmpty(widget.WidgetName))
                {
                    btnApply.IsEnabled = widget.IsDirty;
                }
            }
            // The loop stops at the first dirty tab, which is enough to enable Apply All.
            if ((this.ViewModel.SelectedLauncher as TabControl).Items.Count > 1)
            {
                foreach (TabItem item in (this.ViewModel.SelectedLauncher as TabControl).Items)
                {
                    if (item != null)
                    {
                        IWidget widget = item.Content as IWidget;
                        if (widget != null && widget.IsDirty)
                        {
                            btnApplyAll.IsEnabled = widget.IsDirty;
                            break;
                        }
                    }
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A tab switch recomputes the buttons for the newly selected widget, then stores its
            // index and applies it again.
            SetActionAreaStatus();
            SetTabItemIndex();
            SetFocusedTabItem(_TabSelectedIndex);
        }

        /// <summary>
        /// Event handler for the OutlookBarTreeView_Selected event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event argument.</param>
        void OnTreeViewSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the stack on every tree selection drops any overlay entries still listed,
            // so a later close handler sees an empty stack and re-enables the parameter grid.
            this._WidgetStack.Clear();
            if (this._MenuSelected != null)
            {
                TreeView treeView = sender as TreeView;
                // Selections are acted on only when handlers exist, a view model is set and no
                // apply prompt has been shown since the last mouse-down.
                if (treeView != null && treeView.SelectedItem != null && this.ViewModel != null && this._CheckNavigation == false)
                {
                    MenuDefinitionData menu = treeView.SelectedItem as MenuDefinitionData;

                    if (menu != null)
                    {
                        // A selectable menu item raises MenuSelected. After a mouse click, a
                        // parent menu instead moves the launcher mark to its first child and off
                        // the previously selected menu; _CheckTreeNavigation is reset so this
                        // happens once per click.
                        if (menu.IsMenuItem == true)
                        {
                            if (this._MenuSelected != null)
                            {
                                this._MenuSelected(menu);
                            }
                        }
                        else if (menu.Children.Count > 0 && _CheckTreeNavigation)
                        {
                            _CheckTreeNavigation = false;
                            menu.Children.ForEach(C => C.IsLauncher = false);
                            menu.Children[0].IsLauncher = true;
                            this._SelectedMenu.IsLauncher = false;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Method to handle the Apply event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event argument.</param>
        void OnApply(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both buttons are disabled before writing. The write callback in WriteWidget
            // recomputes them once the device answers.
            btnApply.IsEnabled = btnApplyAll.IsEnabled = false;
            WriteActiveWidgetItems();
        }

        /// <summary>
        /// To Handle Apply All button Click Event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event Argumanet</param>
        void OnApplyAll(object sender, System.Windows.RoutedEventArgs e)
        {
            // Disables both buttons. If the tab widget is dirty, it counts empty values of
            // non-String items in its dirty widgets; any found are listed in one dialog and set
            // back to their device values by DisplayEmptyValueItems. WriteAllWidgetItems then runs
            // the remaining checks and writes.
            btnApply.IsEnabled = btnApplyAll.IsEnabled = false;
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                _Log.Error("ParameterizeView :: OnApplyAll : ViewModel Or ViewModel.SelectedLauncher is Null.");
                return;
            }

            //To Display Message Before Apply All for all the Widgets, if value is empty set the value to Device value from value bar.
            TabControlWidget tabWidget = this.ViewModel.SelectedLauncher as TabControlWidget;
            if (tabWidget != null && tabWidget.IsDirty)
            {
                List<IWidget> Widgets = (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets;
                int isUserValueCounts = 0;
                StringBuilder errorMessage = new StringBuilder();
                foreach (Widget widget in Widgets)
                {
                    if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null && widget.IsDirty)
                    {
                        // An item counts as empty when its user value equals the empty string.
                        // Items of type String, or with no data type, may stay empty. For example,
                        // a dirty widget with one empty Float item and one empty String item adds
                        // one message line and raises the count to 1.
                        IEnumerable<IDataItem> emptyItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).UserValue.Equals(string.Empty)).ToList<IDataItem>();
                        foreach (DataItem EmptyItem in emptyItems)
                        {
                            if (EmptyItem != null && EmptyItem.Definition != null && !string.IsNullOrEmpty(EmptyItem.Definition.DataType) && EmptyItem.Definition.DataType != "String")
                            {
                                isUserValueCounts++;
                                AppendedParameters(errorMessage, EmptyItem);
                            }
                        }

                    }
                }
                if (isUserValueCounts > 0)
                {
                    DisplayEmptyValueItems(errorMessage.ToString());
                }
            }
            WriteAllWidgetItems();
        }

        /// <summary>
        /// indicates the widget items state is hot or not
        /// </summary>
        /// <param name="widget">indicates the widget</param>
        /// <returns></returns>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets, out StringBuilder errorMsg)
        {
            // Scans every widget, dirty or not, for items flagged as invalid data and appends one
            // localized line per item. The result is true when at least one was found. Each
            // element of widgets must be a Widget, because the foreach casts it. A null list gives
            // false and an empty message.
            bool IsInvalidHotItemsExist = false;

            errorMsg = new StringBuilder();
            if (widgets == null)
            {
                return IsInvalidHotItemsExist;
            }
            foreach (Widget widget in widgets)
            {
                if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null)
                {
                    List<IDataItem> isUserValueItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).IsInvalidData == true).ToList<IDataItem>();

                    if (isUserValueItems != null)
                    {
                        foreach (DataItem item in isUserValueItems)
                        {
                            if (item != null)
                            {
                                string parameter = "res_Parameter";
                                // The label from the definition is passed to GetString as a
                                // resource key. Without a definition the item name is used
                                // instead, and without a resource provider both keys are shown as
                                // they are.
                                string InvalidParameterName = item.Definition == null ? item.Name : item.Definition.Label;
                                if (_Device != null && _Device.ResourceProvider != null)
                                {
                                    parameter = _Device.ResourceProvider.GetString(parameter);
                                    InvalidParameterName = _Device.ResourceProvider.GetString(InvalidParameterName);
                                }
                                errorMsg.Append(String.Format("{0} : {1} \n", parameter, InvalidParameterName));

                                if (!IsInvalidHotItemsExist)
                                {
                                    IsInvalidHotItemsExist = true;
                                }
                            }
                        }
                    }
                }
            }

            return IsInvalidHotItemsExist;
        }


        /// <summary>
        /// To write widgets
        /// </summary>
        private void WriteAllWidgetItems()
        {
            // Device validation is asked first. On failure, all hot items are discarded, the tab
            // hot style is cleared once nothing is dirty, and nothing is written.
            bool isValidated = this._Device.ValidateBeforeWrite();

            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null || (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets == null)
            {
                _Log.Error("ParameterizeView :: WriteAllWidgetItems : View Model object is null.");
                return;
            }
            TabControlWidget tabWidget = this.ViewModel.SelectedLauncher as TabControlWidget;
            if (!isValidated)
            {
                _Log.Error("ParameterizeView::WriteAllWidgetItems: Write operation failed. Validation before write is failed. ");
                ClearHotItems();
                
                if (tabWidget != null && tabWidget.IsDirty == false)
                {
                    tabWidget.ClearTabControlHotStyle();
                }
                
                return;
            }
            List<IWidget> Widgets = (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets;

            StringBuilder exceddValueItems = null;
            List<IDataItem> valueExceedItems;
            // Items that fail the type check are shown and reset. Only when none fail are the
            // other invalid items shown and reset, so at most one of these two dialogs appears
            // here.
            bool isValueExceddedItemExist = IsValueExceddedItemsExist(Widgets, out exceddValueItems, out valueExceedItems);
            if (isValueExceddedItemExist)
            {

                string Title = "res_CharacterDoesNotMatchInputMask";
                string strExceddedValueItems = exceddValueItems.ToString();
                this.ShowInvalidItems(Title, strExceddedValueItems, valueExceedItems);
            }
            StringBuilder invalidHotItemMsg = null;
            if (!isValueExceddedItemExist)
            {
                bool isInvalidHotItemExist = IsInvalidHotItemsExist(Widgets, out invalidHotItemMsg);
                if (isInvalidHotItemExist)
                {
                    string Title = "res_CharacterDoesNotMatchInputMask";
                    string strInvalidHotItemMsg = invalidHotItemMsg.ToString();
                    this.ShowInvalidItems(Title, strInvalidHotItemMsg, GetInvalidHotItems(Widgets));
                }
            }

            // Then, per widget, empty non-String values are replaced by the device value and
            // unmarked as hot. The widget's tab loses its hot style when no invalid item remains
            // in any widget, and WriteWidget sends the widget's hot items if it is still dirty.
            foreach (IWidget widget in Widgets)
            {
                if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null)
                {
                    IEnumerable<IDataItem> emptyItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).UserValue.Equals(string.Empty)).ToList<IDataItem>();

                    foreach (DataItem EmptyItem in emptyItems)
                    {
                        if (EmptyItem != null && EmptyItem.Definition != null && string.IsNullOrEmpty(EmptyItem.UserValue.ToString()) && !string.IsNullOrEmpty(EmptyItem.Definition.DataType) && EmptyItem.Definition.DataType != "String")
                        {
                            EmptyItem.SetValue(EmptyItem.DeviceValue);
                            EmptyItem.IsHot = false;
                        }
                    }
                    //Added to clear TabHot Style, If InvalidHot Item not exist after Empty Device Value is added
                    StringBuilder InvalidHotItemMsg = null;
                    bool IsInvalidHotItemExist = IsInvalidHotItemsExist(Widgets, out InvalidHotItemMsg);
                    if (!IsInvalidHotItemExist && tabWidget != null)
                    {
                        tabWidget.ClearTabItemHotStyle(widget);
                    }
                    WriteWidget(widget);
                }

            }

        }

        /// <summary>
        /// To Write widgets without displaying Messagebox
        /// </summary>
        private void WriteAllWidgetItemsOne()
        {
            // Runs the same steps as WriteAllWidgetItems without the type-check and invalid-item
            // dialogs. It serves the apply prompt in NavigatorBar_MenuSelected, which runs those
            // checks itself beforehand.
            bool isValidated = this._Device.ValidateBeforeWrite();

            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null || (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets == null)
            {
                _Log.Error("ParameterizeView :: WriteAllWidgetItems : View Model object is null.");
                return;
            }
            TabControlWidget tabWidget = this.ViewModel.SelectedLauncher as TabControlWidget;

            if (!isValidated)
            {
                _Log.Error("ParameterizeView::WriteAllWidgetItems: Write operation failed. Validation before write is failed. ");
                ClearHotItems();
                if (tabWidget != null && tabWidget.IsDirty == false)
                {
                    tabWidget.ClearTabControlHotStyle();
                }
                return;
            }

            List<IWidget> Widgets = (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets;

            foreach (IWidget widget in Widgets)
            {
                if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null)
                {
                    IEnumerable<IDataItem> emptyItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).UserValue.Equals(string.Empty)).ToList<IDataItem>();

                    foreach (DataItem EmptyItem in emptyItems)
                    {
                        if (EmptyItem != null && EmptyItem.Definition != null && string.IsNullOrEmpty(EmptyItem.UserValue.ToString()) && !string.IsNullOrEmpty(EmptyItem.Definition.DataType) && EmptyItem.Definition.DataType != "String")
                        {
                            EmptyItem.SetValue(EmptyItem.DeviceValue);
                            EmptyItem.IsHot = false;
                        }
                    }
                    //Added to clear TabHot Style, If InvalidHot Item not exist after Empty Device Value is added
                    StringBuilder InvalidHotItemMsg = null;
                    bool IsInvalidHotItemExist = IsInvalidHotItemsExist(Widgets, out InvalidHotItemMsg);
                    if (!IsInvalidHotItemExist && tabWidget != null)
                    {
                        tabWidget.ClearTabItemHotStyle(widget);
                    }
                    WriteWidget(widget);
                }

            }

        }
       

        /// <summary>
        /// To write widget
        /// </summary>
        private void WriteActiveWidgetItems()
        {
            // Apply writes only the active widget of the current tab widget. After device
            // validation, ValidateActiveWidget reports and resets its empty and invalid items,
            // then WriteWidget sends its hot items. If validation fails, the hot items of every
            // widget of the launcher are discarded, not only those of the active widget.
            bool isValidated = this._Device.ValidateBeforeWrite();
           
            if (isValidated)
            {
                if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
                {
                    _Log.Error("ParameterizeView :: WriteActiveWidgetItems : ViewModel Or ViewModel.SelectedLauncher is Null.");
                    return;
                }
                List<IWidget> Widgets = new List<IWidget>();

                IWidget activeWidget = (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget;

                Widgets.Add(activeWidget);

                if (activeWidget != null)
                {
                    ValidateActiveWidget(activeWidget);
                    WriteWidget(activeWidget);
                }
            }
            else
            {
                _Log.Error("ParameterizeView::WriteActiveWidgetItems: Write operation failed. Validation before write is failed. ");
                ClearHotItems();
                TabControlWidget tabWidget = this.ViewModel.SelectedLauncher as TabControlWidget;

                if (tabWidget != null && tabWidget.IsDirty == false)
                {
                    tabWidget.ClearTabControlHotStyle();
                }
                return;
            } 
        }

        /// <summary>
        /// to show the message box for invalid items before write.
        /// </summary>
        /// <param name="invalidItems">string conatining invalid items.</param>
        private void ShowInvalidItems(string invalidItems)
        {
            // The message starts with the localized input mask text, or with the resource key
            // itself when no resource provider is available, followed by the list of items.
            string invalidItemMsg = "res_CharacterDoesNotMatchInputMask";
            if (_Device != null && _Device.ResourceProvider != null)
            {
                invalidItemMsg = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");
            }
            string messageBoxText = string.Format("{0} \n\n{1}", invalidItemMsg, invalidItems);
            _Device.ShowUserDialog(messageBoxText, "res_ApplicationTitle", MessageButtons.OK, MessageType.Information,
                    MessageDefault.Button3, false);
            SetActionAreaStatus();
        }

        /// <summary>
        /// Perform Write operation on the widget
        /// </summary>
        /// <param name="widget"></param>
        private void WriteWidget(IWidget widget)
        {
            // A write is issued only for a Widget that reports unsaved edits and has a controller;
            // anything else returns without a request.
            Widget dtmWidget = widget as Widget;
            if ((dtmWidget == null) || (!dtmWidget.IsDirty))
                return;
            // if widget is valid implement the write call.
            if (dtmWidget.Controller != null)
            {
                if (dtmWidget == null || dtmWidget.Controller == null)
                {
                    _Log.Error("ParameterizeView::WriteWidget: dtmWidget Or dtmWidget.Controller is Null.");
                    return;
                }
                IWidgetController controller = dtmWidget.Controller;
                Priorities priority = Priorities.High;
                // The hot items are written at high priority, and the device's answer arrives in
                // this callback.
                controller.WriteHotItemsAsync(priority, (SOLRELIO.Delegates.DeviceWriteCallback)delegate(WriteResponse writeResponse)
                {
                    // A response arriving after Dispose is ignored, as is one without a result
                    // collection.
                    if (_IsDisposed)
                    {
                        return;
                    }
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        return;
                    }
                    if (dtmWidget.Controller != null)
                    {
                            // Hot marks are cleared for the items listed in the response.
                            // HandleErrorWarningMessages then reports whether the widget's hot
                            // state changed; when it did not, the tab's hot style is removed on
                            // the UI thread.
                            dtmWidget.Controller.ClearHotItems(writeResponse.ResultCollection);
                    }
                    bool isWidgetHotStateChange = dtmWidget.Controller.HandleErrorWarningMessages(writeResponse);
                    if (!isWidgetHotStateChange)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            TabControlWidget tabWidget = ViewModel.SelectedLauncher as TabControlWidget;
                            tabWidget.ClearTabItemHotStyle(widget);
                        }));

                    }
                    // Resetting _isHotCleared before SetActionAreaStatus lets the buttons follow
                    // the dirty state again.
                    _isHotCleared = false;
                    SetActionAreaStatus();
                });
            }
        }

        /// <summary>
        /// To handle Cancel button click event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event Argumanet</param>
        void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing with unsaved edits does not write them. Empty values and invalid items are
            // reported and set back to device values, then the Close event is raised. Here the
            // type check and the invalid-item check both run, so two dialogs can appear in a row.
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                _Log.Error("ParameterizeView :: OnCancel : ViewModel Or ViewModel.SelectedLauncher is Null.");
                return;
            }
            if (this.ViewModel.SelectedLauncher is IWidget && (this.ViewModel.SelectedLauncher as IWidget).IsDirty)
            {

                DisplayEmptyItemsMessage();

                List<IWidget> widgets = (this.ViewModel.SelectedLauncher as IWidget).Widgets;
                StringBuilder errorMessage = null;
                List<IDataItem> valueExceedItems = null;
                bool isExceddedItemExist = IsValueExceddedItemsExist(widgets, out errorMessage, out valueExceedItems);
                if (isExceddedItemExist)
                {

                    // Items that fail the type check are reported here under the
                    // entered-value-exceeds title rather than the input mask title.
                    string Title = "res_Enteredvalueexceeds";
                    string exceddedValueItems = errorMessage.ToString();
                    this.ShowInvalidItems(Title, exceddedValueItems, valueExceedItems);

                }
                StringBuilder invalidHotItemMsg = null;

                bool isInvalidHotItemExist = IsInvalidHotItemsExist(widgets, out invalidHotItemMsg);
                if (isInvalidHotItemExist)
                {
                    string strInvalidHotItemMsg = invalidHotItemMsg.ToString();
                    string Title = "res_CharacterDoesNotMatchInputMask";
                    this.ShowInvalidItems(Title, strInvalidHotItemMsg, GetInvalidHotItems(widgets));


                }
            }
            // Without a subscriber to Close, the request is only logged.
            if (Close != null)
            {
                Close();
            }
            else
            {
                _Log.Error("ParameterizeView::OnCancel: Failed to Invoke Activex close request. _OnClose pointer is null.");
            }
        }

        /// <summary>
        /// Diaplay the empty items message
        /// </summary>
        private void DisplayEmptyItemsMessage()
        {
            // Gathers the dirty widgets of the current tab widget. If any of them contain empty
            // non-String values, they are shown in one dialog through DisplayEmptyValueItems,
            // which also resets them.
            List<IWidget> emptyWidgetList = new List<IWidget>();
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null || (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets == null)
            {
                _Log.Error("ParameterizeView :: ShowEmptyMessage : View Model object is null.");
                return;
            }

            foreach (IWidget widget in (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets)
            {
                if (widget != null)
                {
                    if (widget.IsDirty)
                    {
                        emptyWidgetList.Add(widget);
                    }
                }
            }


            if (emptyWidgetList != null && emptyWidgetList.Count >= 1)
            {
                StringBuilder errorMessage = null;
                bool isEmptyUserValueExist = this.isEmptyUservalueExist(emptyWidgetList, out errorMessage);
                if (isEmptyUserValueExist == true)
                {
                    string StrErrorMessage = errorMessage.ToString();
                    DisplayEmptyValueItems(StrErrorMessage);
                }
            }
        }


        /// <summary>
        /// Invoked when the mouse Left Button Down event is fired on the navigator bar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event argument.</param>
        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs before the navigator handles the click. Focus moves to the view host, the
            // current navigator index is stored for a possible rollback, and _CheckNavigation is
            // cleared so the selection that follows is processed. If the click lands on a tab
            // whose content is a menu, that menu is marked as a menu item.
            this.viewHost.Focus();
            _SelectedIndex = this.navigatorBar.SelectedIndex;
            _CheckNavigation = false;
            TabControl tabControl = e.Source as TabControl;
            if (tabControl != null && tabControl.SelectedContent != null && this.ViewModel != null && this._CheckNavigation == false)
            {
                MenuDefinitionData menu = tabControl.SelectedContent as MenuDefinitionData;

                if (menu != null)
                {
                    menu.IsMenuItem = true;
                }
            }
        }


        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Arms the one-time parent menu handling in OnTreeViewSelected.
            _CheckTreeNavigation = true;
        }

        void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Ctrl+Tab is marked handled in the preview phase, so the key press does not reach the
            // controls inside the navigator.
            if (((ModifierKeys.Control == Keyboard.Modifiers) && (e.Key == Key.Tab)))
            {
                e.Handled = true;
            }
            else if ((((ModifierKeys.Control == Keyboard.Modifiers) && (ModifierKeys.Shift == Keyboard.Modifiers)) && (e.Key == Key.Tab)))
            {
                e.Handled = true;
            }
        }

        private void NavigatorBar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A tab change in the navigator resets IsMenuItem on the newly shown menu, unless an
            // apply prompt has been shown since the last mouse-down. OnPreviewMouseLeftButtonDown
            // sets the flag to true when such a tab is clicked.
            TabControl tabControl = e.Source as TabControl;
            if (tabControl != null && tabControl.SelectedContent != null && this.ViewModel != null && this._CheckNavigation == false)
            {
                MenuDefinitionData menu = tabControl.SelectedContent as MenuDefinitionData;

                if (menu != null)
                {
                    menu.IsMenuItem = false;
                }
            }
        }

        /// <summary>
        /// To show the empty value items
        /// </summary>
        /// <param name="invalidItems">invalidItems</param>
        private void ShowInvalidItems(string title, string exceddedValueItems, List<IDataItem> EmptyItems)
        {
            // Shows the localized title followed by the list of items. It then sets each listed
            // item back to its device value, clears its hot flag and recomputes the buttons. With
            // no device, resource provider or item list, only an error is logged and no dialog
            // appears.
            if (_Device == null || _Device.ResourceProvider == null || EmptyItems == null)
            {
                _Log.Error("ParameterizeView :: ShowEmptyValueItems : _Device or _Device.ResourceProvider is Null.");
                return;
            }

            string emptyValueNotAllowed = _Device.ResourceProvider.GetString(title);


            string messageBoxText = string.Format("{0} \n\n{1}", emptyValueNotAllowed, exceddedValueItems);
            _Device.ShowUserDialog(messageBoxText, "res_ApplicationTitle", MessageButtons.OK, MessageType.Information,
                    MessageDefault.Button3, false);
            // Each entry must be a DataItem, since the foreach casts it.
            foreach (DataItem item in EmptyItems)
            {
                if (item != null)
                {
                    item.SetValue(item.DeviceValue);
                    item.IsHot = false;
                }
            }
            SetActionAreaStatus();
        }




        /// <summary>
        /// Shows the same dialog as ShowInvalidItems, but the listed items keep their values and
        /// hot flags.
        /// </summary>
        private void ShowInvalidItemsOne(string title, string exceddedValueItems, List<IDataItem> EmptyItems)
        {
            if (_Device == null || _Device.ResourceProvider == null || EmptyItems == null)
            {
                _Log.Error("ParameterizeView :: ShowEmptyValueItems : _Device or _Device.ResourceProvider is Null.");
                return;
            }

            string emptyValueNotAllowed = _Device.ResourceProvider.GetString(title);


            string messageBoxText = string.Format("{0} \n\n{1}", emptyValueNotAllowed, exceddedValueItems);
            _Device.ShowUserDialog(messageBoxText, "res_ApplicationTitle", MessageButtons.OK, MessageType.Information,
                    MessageDefault.Button3, false);
            foreach (DataItem item in EmptyItems)
            {
            }
            SetActionAreaStatus();

        }

        /// <summary>
        /// To show the empty value items in the activewidget
        /// </summary>
        /// <param name="invalidItems">invalidItems</param>
        private void ShowEmptyValueItemsofActiveWidget(string invalidItems, IWidget activeWidget)
        {
            // Shows the empty value message for the active widget, then replaces each empty
            // non-String value of that widget with its device value and clears the hot flag. The
            // dialog is shown before the widget is checked, so a widget without controller or
            // items still produces the message.
            if (_Device == null || _Device.ResourceProvider == null)
            {
                _Log.Error("ParameterizeView :: ShowEmptyValueItems : _Device or _Device.ResourceProvider is Null.");
                return;
            }

            string emptyValueNotAllowed = _Device.ResourceProvider.GetString("res_EmptyValueisNotAllowed");


            string messageBoxText = string.Format("{0} \n\n{1}", emptyValueNotAllowed, invalidItems);
            _Device.ShowUserDialog(messageBoxText, "res_ApplicationTitle", MessageButtons.OK, MessageType.Information,
                    MessageDefault.Button3, false);
            if (activeWidget == null || activeWidget.Controller == null || activeWidget.Controller.BindableItemCollection == null)
            {
                _Log.Error("ParameterizeView :: ShowEmptyValueItems : activeWidget Or activeWidget.Controller Or activeWidget.Controller.BindableItemCollection is Null.");
                return;
            }
            IEnumerable<IDataItem> emptyItems = activeWidget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).UserValue.Equals(string.Empty)).ToList<IDataItem>();

            foreach (DataItem EmptyItem in emptyItems)
            {
                if (EmptyItem != null && EmptyItem.Definition != null && !string.IsNullOrEmpty(EmptyItem.Definition.DataType) && !EmptyItem.Definition.DataType.Equals("String"))
                {
                    EmptyItem.SetValue(EmptyItem.DeviceValue);
                    EmptyItem.IsHot = false;
                }
            }
            SetActionAreaStatus();

        }

        /// <summary>
        /// To Show the EmptyValue items
        /// </summary>
        /// <param name="invalidItems">invalidItems</param>
        private void DisplayEmptyValueItems(string invalidItems)
        {
            // Shows the empty value message. Then, for each dirty widget of the current tab
            // widget, it sets empty non-String values back to their device values and clears their
            // hot flags.
            if (_Device == null || _Device.ResourceProvider == null)
            {
                _Log.Error("ParameterizeView :: ShowEmptyValueItems : _Device Or _Device.ResourceProvider is Null.");
                return;
            }

            string emptyValueNotAllowed = _Device.ResourceProvider.GetString("res_EmptyValueisNotAllowed");

            string messageBoxText = string.Format("{0} \n\n{1}", emptyValueNotAllowed, invalidItems);
            _Device.ShowUserDialog(messageBoxText, "res_ApplicationTitle", MessageButtons.OK, MessageType.Information,
                    MessageDefault.Button3, false);
            if (this.ViewModel != null && this.ViewModel.SelectedLauncher != null)
            {
                List<IWidget> Widgets = (this.ViewModel.SelectedLauncher as TabControlWidget).Widgets;
                TabControlWidget tabWidget = this.ViewModel.SelectedLauncher as TabControlWidget;
                if (Widgets == null || tabWidget == null)
                {
                    _Log.Error("ParameterizeView :: ShowEmptyValueItems : widgets Or tabLauncher is Null.");
                    return;
                }
                foreach (IWidget widget in Widgets)
                {
                    if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null && widget.IsDirty)
                    {
                        IEnumerable<IDataItem> emptyItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).UserValue.Equals(string.Empty)).ToList<IDataItem>();
                        foreach (DataItem EmptyItem in emptyItems)
                        {
                            if (EmptyItem != null && EmptyItem.Definition != null && !string.IsNullOrEmpty(EmptyItem.Definition.DataType) && !EmptyItem.Definition.DataType.Equals("String"))
                            {
                                EmptyItem.SetValue(EmptyItem.DeviceValue);
                                EmptyItem.IsHot = false;
                            }
                        }
                        //Added to clear TabHot Style, If InvalidHot Item not exist after Empty Device Value is added
                        StringBuilder InvalidHotItemMsg = null;
                        bool IsInvalidHotItemExist = IsInvalidHotItemsExist(Widgets, out InvalidHotItemMsg);
                        // A widget's tab hot style is cleared only when no invalid item remains in
                        // any widget and the widget had at least one empty item. That count
                        // includes String items, which were not reset. For example, a dirty widget
                        // with one empty Float and nothing invalid loses its tab hot style, while
                        // a dirty widget with no empty items keeps it.
                        if (!IsInvalidHotItemExist && tabWidget != null && emptyItems.Count() > 0)
                        {
                            tabWidget.ClearTabItemHotStyle(widget);
                        }
                    }
                }
                SetActionAreaStatus();
            }
        }

        private List<IDataItem> GetInvalidHotItems(List<IWidget> widgets)
        {
            // Collects, across all widgets whether dirty or not, the items flagged as invalid data
            // in widget order. This is the list that ShowInvalidItems resets.
            List<IDataItem> items = new List<IDataItem>();
            foreach (IWidget widget in widgets)
            {
                if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null)
                {
                    items.AddRange(widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).IsInvalidData == true).ToList<IDataItem>());
                }
            }
            return items;
        }

        private void AppendedParameters(StringBuilder errorMessage, DataItem EmptyItem)
        {
            // Appends one line of the form parameter : name, ending in a newline. Both parts are
            // localized when a resource provider exists, and the definition's label is preferred
            // over the item name.
            var parameter = "res_Parameter";
            var InvalidParameterName = EmptyItem.Definition == null ? EmptyItem.Name : EmptyItem.Definition.Label;
            if (_Device != null && _Device.ResourceProvider != null)
            {
                parameter = _Device.ResourceProvider.GetString(parameter);
                InvalidParameterName = _Device.ResourceProvider.GetString(InvalidParameterName);
            }
            errorMessage.Append(String.Format("{0} : {1} \n", parameter, InvalidParameterName));

        }

        /// <summary>
        /// To check widget items contains User value or not
        /// </summary>
        /// <param name="isUserValueItems">To store the dataitems where User value contains </param>
        /// <returns>ReturnValue</returns>
        private bool IsActiveWidgetInvalidHotItemsExist(List<IDataItem> isUserValueItems, out StringBuilder errorMsg)
        {
            // Builds one message line for each non-null item of the list and returns true when at
            // least one line was added. A null list gives false and an empty message.
            bool IsIsUserValueExist = false;

            errorMsg = new StringBuilder();
            if (isUserValueItems == null)
            {
                return IsIsUserValueExist;
            }

            foreach (DataItem item in isUserValueItems)
            {
                if (item != null)
                {
                    AppendedParameters(errorMsg, item);

                    if (!IsIsUserValueExist)
                    {
                        IsIsUserValueExist = true;
                    }
                }
            }

            return IsIsUserValueExist;
        }

        /// <summary>
        /// To check widgets contains User value or not
        /// </summary>
        /// <param name="widgets">To all the widgets exist in Tabcontainer</param>
        /// <param name="exceddedValueItems">To Retrun the User value exist widgetitem infomation in string format</param>
        /// <param name="items">To return Emptyvalue items found in widget to Datalist format</param>
        /// <returns>Returns the value </returns>
        private bool IsValueExceddedItemsExist(List<IWidget> widgets, out StringBuilder exceddValueItems, out List<IDataItem> itemsList)
        {
            // Looks only at dirty widgets and takes their items flagged as invalid data that have
            // a non-empty user value and a definition. ValidateExceddedValueItems decides by data
            // type which of these go into itemsList. Each collected item adds a message line, the
            // result is true when any were collected, and the list is also kept in
            // _ExceddedValueItemsApplyAll.
            bool IsExceddedValueExist = false;

            exceddValueItems = new StringBuilder();
            itemsList = new List<IDataItem>();
            List<IDataItem> isUserValueItems = new List<IDataItem>();
            if (widgets == null)
            {
                return IsExceddedValueExist;
            }
            foreach (Widget widget in widgets)
            {
                if ((widget.IsDirty) && widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null)
                {
                    isUserValueItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).IsInvalidData == true).ToList<IDataItem>();

                    if (isUserValueItems != null)
                    {
                        foreach (DataItem item in isUserValueItems)
                        {
                            if (item != null && item.UserValue != null && !string.IsNullOrEmpty(item.UserValue.ToString()) && item.Definition != null)
                            {
                                ValidateExceddedValueItems(item, itemsList);
                            }
                        }
                    }
                }

            }

            foreach (DataItem item in itemsList)
            {
                if (item != null)
                {
                    AppendedParameters(exceddValueItems, item); if (!IsExceddedValueExist)
                    {
                        IsExceddedValueExist = true;
                    }
                }
            }
            _ExceddedValueItemsApplyAll = itemsList;
            //For Remove Duplicate items in whole widgets items
            for (int i = 0; i < itemsList.Count; i++)
            {
                for (int j = 0; j < isUserValueItems.Count; j++)
                {
                    if (isUserValueItems[j].Name == itemsList[i].Name)
                    {
                        isUserValueItems.Remove(itemsList[i]);
                    }
                }
            }

            return IsExceddedValueExist;
        }




        /// <summary>
        /// To chcek empty item in all widgets 
        /// </summary>
        /// <param name="widgets">To Consider all the widgets exist in Tabcontroller</param>
        /// <param name="errorMessage">To Return empty item information in string format</param>
        /// <param name="emptyItems">To return Emptyvalue items found in widget to Datalist format</param>
        /// <returns></returns>
        private bool isEmptyUservalueExist(List<IWidget> widgets, out StringBuilder errorMessage)
        {
            // Reports, for dirty widgets only, items whose user value is the empty string and
            // whose data type is set and is not String. Each adds a message line, and the result
            // is true when any did.
            bool IsEmptyUserValueExist = false;

            errorMessage = new StringBuilder();
            if (widgets == null)
            {
                return IsEmptyUserValueExist;
            }
            foreach (Widget widget in widgets)
            {
                if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null && widget.IsDirty)
                {
                    List<IDataItem> emptyItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).UserValue.Equals(string.Empty)).ToList<IDataItem>();

                    if (emptyItems != null)
                    {
                        foreach (DataItem EmptyItem in emptyItems)
                        {
                            if (EmptyItem != null && EmptyItem.Definition != null && !string.IsNullOrEmpty(EmptyItem.Definition.DataType) && !(EmptyItem.Definition.DataType == "String"))
                            {
                                AppendedParameters(errorMessage, EmptyItem);

                                if (!IsEmptyUserValueExist)
                                {
                                    IsEmptyUserValueExist = true;
                                }
                            }
                        }
                    }
                }
            }

            return IsEmptyUserValueExist;
        }



        /// <summary>
        /// To check widget items contains User value or not
        /// </summary>
        /// <param name="isUserValueItems">To store the dataitems where User value contains </param>
        /// <returns>ReturnValue</returns>
        private bool IsActiveWidgetValueExceddedItems(out List<IDataItem> Items, out StringBuilder exceddedItemsMsg)
        {
            // Checks the active widget only. Items flagged invalid with a non-null user value are
            // kept in _ExceddedValueItemsOfApply. Those with a non-empty value are sorted by
            // ValidateExceddedValueItems into Items, and each item in Items adds a message line.
            bool IsIsUserValueExceddedExist = false;
            exceddedItemsMsg = new StringBuilder();
            Items = new List<IDataItem>();
            if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
            {
                return IsIsUserValueExceddedExist;
            }
            IWidget widget = (this.ViewModel.SelectedLauncher as TabControlWidget).ActiveWidget;

            if (widget == null || widget.Controller == null || widget.Controller.BindableItemCollection == null)
            {
                return IsIsUserValueExceddedExist;
            }
            List<IDataItem> isUserValueItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).IsInvalidData == true).ToList<IDataItem>();
            _ExceddedValueItemsOfApply = isUserValueItems;
            if (isUserValueItems == null || isUserValueItems.Count == 0)
            {
                return IsIsUserValueExceddedExist;
            }
            foreach (DataItem item in isUserValueItems)
            {
                if (item != null && item.UserValue != null && !string.IsNullOrEmpty(item.UserValue.ToString()) && item.Definition != null)
                {
                    ValidateExceddedValueItems(item, Items);
                }
            }
            foreach (DataItem item in Items)
            {
                if (item != null)
                {
                    AppendedParameters(exceddedItemsMsg, item);

                    if (!IsIsUserValueExceddedExist)
                    {
                        IsIsUserValueExceddedExist = true;
                    }
                }
            }

            //For Remove Duplicate item in activewidget
            for (int i = 0; i < Items.Count; i++)
            {
                // isUserValueItems is the same list object stored in _ExceddedValueItemsOfApply.
                // Removing the items already reported leaves only the others for the third step of
                // ValidateActiveWidget. For example, invalid items X (Byte, text 12), Y (Float,
                // text -) and Z (UInt16) give Items [Z] and leave [X, Y] in
                // _ExceddedValueItemsOfApply.
                for (int j = 0; j < isUserValueItems.Count; j++)
                {
                    if (isUserValueItems[j].Name == Items[i].Name)
                    {
                        isUserValueItems.Remove(Items[i]);
                    }
                }
            }
            return IsIsUserValueExceddedExist;
        }

        /// <summary>
        /// To handle the type of the Dataitem value
        /// </summary>
        /// <param name="valueExceedItem">valueExceedItem containing Dataitem as object</param>
        private void ValidateExceddedValueItems(DataItem valueExceedItem, List<IDataItem> Items)
        {
            // Decides by data type whether an item flagged invalid is reported as exceeding its
            // type. Byte and UInt32 items are added only when the user text does not parse into
            // that type's range; for example, Byte 300 or abc is added and 12 is not. UInt16,
            // Int24 and String items are added whenever IsInvalidData is set. Float items are
            // added when invalid unless the text is exactly - or a lone dot. Any other type is
            // never added.
            switch (valueExceedItem.Definition.DataType)
            {
                case "Byte":
                    byte isUserValueByte;
                    bool bytetryParse = byte.TryParse(valueExceedItem.UserValue.ToString(), out isUserValueByte);
                    if (bytetryParse == false)
                    {
                        Items.Add(valueExceedItem);
                        return;
                    }
                    break;
                case "UInt32":
                    uint isUserValueUInt32;
                    bool UInt32tryPayse = uint.TryParse(valueExceedItem.UserValue.ToString(), out isUserValueUInt32);
                    if (UInt32tryPayse == false)
                    {
                        Items.Add(valueExceedItem);
                        return;
                    }
                    break;
                case "UInt16":
                    if (valueExceedItem.IsInvalidData == true)
                    {
                        Items.Add(valueExceedItem);
                        return;
                    }
                    break;
                case "Int24":
                    if (valueExceedItem.IsInvalidData == true)
                    {
                        Items.Add(valueExceedItem);
                        return;
                    }
                    break;
                case "Float":
                    string s_value = valueExceedItem.UserValue.ToString();
                    if (s_value.Equals("-") == false && s_value.Equals(".") == false && valueExceedItem.IsInvalidData == true)
                    {
                        Items.Add(valueExceedItem);
                        return;
                    }
                    break;
                case "String":
                    if (valueExceedItem.IsInvalidData == true)
                    {
                        Items.Add(valueExceedItem);
                        return;
                    }
                    break;
                default: break;
            }

        }

        private void ValidateActiveWidget(IWidget activeWidget)
        {
            // Runs three checks on the active widget in order, each with its own dialog. Empty
            // non-String values are reset to device values first. Items failing the type check are
            // listed and reset next. Last, the invalid items still left in
            // _ExceddedValueItemsOfApply by IsActiveWidgetValueExceddedItems are listed and reset.
            StringBuilder errorMessage = null;
            bool isEmptyitmesExist = isActiveWidgetEmptyItems(activeWidget, out errorMessage);

            if (isEmptyitmesExist)
            {
                string strErrorMessage = errorMessage.ToString();
                ShowEmptyValueItemsofActiveWidget(strErrorMessage, activeWidget);
            }
            StringBuilder exceddedValues = null;
            List<IDataItem> exceddedItems = null;
            bool isUserValueExceddedExist = IsActiveWidgetValueExceddedItems(out exceddedItems, out exceddedValues);
            if (isUserValueExceddedExist)
            {
                string Title = "res_CharacterDoesNotMatchInputMask";
                String _exceddedValueItems = exceddedValues.ToString();
                ShowInvalidItems(Title, _exceddedValueItems, exceddedItems);
            }
            StringBuilder invalidDataitemsrr = null;
            bool isInvalidHotItemsExist = IsActiveWidgetInvalidHotItemsExist(_ExceddedValueItemsOfApply, out invalidDataitemsrr);
            if (isInvalidHotItemsExist)
            {
                string Title = "res_CharacterDoesNotMatchInputMask";
                string strInvalidDataitemsrr = invalidDataitemsrr.ToString();
                this.ShowInvalidItems(Title, strInvalidDataitemsrr, _ExceddedValueItemsOfApply);
            }
        }



        /// <summary>
        /// To chcek empty item in Activewidget
        /// </summary>
        /// <param name="isUserValueException">To store the dataitems where User value contains empty </param>
        /// <returns>ReturnValue</returns>
        private bool isActiveWidgetEmptyItems(IWidget activeWidget, out StringBuilder emptyItemsMap)
        {
            // Reports the active widget's items whose user value is the empty string and whose
            // data type is set and not String. A null widget, controller or item collection gives
            // false with an empty message.
            bool isEmptyitemsExist = false;
            emptyItemsMap = new StringBuilder();
            if (activeWidget == null)
            {
                return isEmptyitemsExist;
            }
            if (activeWidget == null || activeWidget.Controller == null || activeWidget.Controller.BindableItemCollection == null)
            {
                return isEmptyitemsExist;
            }
            List<IDataItem> emptyItems = activeWidget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).UserValue != null && (D as DataItem).UserValue.Equals(string.Empty)).ToList<IDataItem>();
            if (emptyItems == null)
            {
                return isEmptyitemsExist;
            }
            foreach (DataItem EmptyItem in emptyItems)
            {
                if (EmptyItem != null && EmptyItem.Definition != null && !string.IsNullOrEmpty(EmptyItem.Definition.DataType) && !EmptyItem.Definition.DataType.Equals("String"))
                {
                    AppendedParameters(emptyItemsMap, EmptyItem);
                    if (!isEmptyitemsExist)
                    {
                        isEmptyitemsExist = true;
                    }

                }
            }
            return isEmptyitemsExist;
        }


        #endregion end23


        /// <summary>
        /// View model of the view
        /// </summary>
        public ParameterizeViewModel ViewModel
        {
            get { return _ViewModel; }
            // Null is ignored, so the property keeps its last view model. Each non-null value
            // becomes the DataContext of both the view and the navigator bar.
            set
            {
                if (value != null)
                {
                    _ViewModel = value;
                    this.DataContext = value;

                    this.navigatorBar.DataContext = value;
                }
            }
        }

        /// <summary>
        /// Indicates the bindable items in widgets are dirty
        /// </summary>
        private bool IsDirty
        {
            // The view counts as dirty when the current launcher, read as IWidget, reports unsaved
            // edits. With no view model or launcher it counts as clean.
            get
            {
                if (this.ViewModel == null || this.ViewModel.SelectedLauncher == null)
                {
                    return false;
                }
                return (this.ViewModel.SelectedLauncher as IWidget).IsDirty;

            }
        }
        #region Properties

        /// <summary>
        /// Indicates the widgetStack,it has latest Widgetlauncher
        /// </summary>
        public Stack WidgetStack
        {
            // Exposes the same stack the overlay handlers push onto and pop from. Replacing it
            // also replaces the stack those handlers use.
            get { return _WidgetStack; }
            set { _WidgetStack = value; }
        }


        #endregion Properties
        /// <summary>
        /// Outlook Bar TreeView_Selected Delegate Decleration
        /// </summary>
        /// <param name="menuSelected">MenuData Selected</param>
        public delegate void OutlookBarTreeView_Selected(MenuDefinitionData menuSelected);

        /// <summary>
        /// To update the view model
        /// </summary>
        private ParameterizeViewModel _ViewModel;
        /// <summary>
        /// WidgetStack to have Widgets Inorder of Launch-> List,Panel,SubPanel.
        /// </summary>
        protected Stack _WidgetStack;

        /// <summary>
        /// Dispose the ParameterizeView
        /// </summary>
        public void Dispose()
        {
            // Runs the full cleanup with disposable set to true, which unhooks handlers and
            // releases the objects held by the view.
            Dispose(true);
        }

        /// <summary>
        /// To dispose the ParameterizeView
        /// </summary>
        /// <param name="disposable">bool</param>
        private void Dispose(bool disposable)
        {
            // _IsDisposed is set before anything else, so write callbacks still pending in
            // WriteWidget return without touching the view.
            _IsDisposed = true;
            if (disposable)
            {

                if (this.navigatorBar != null)
                {
                    // The navigation tree lives in the navigator's template and is looked up by
                    // name. Only the container of the tree's current item has its Selected handler
                    // removed.
                    TreeView treeView = this.navigatorBar.Template.FindName("tvNavigation", this.navigatorBar) as TreeView;
                    if (treeView != null)
                    {
                        //UnSuscribe the evnt
                        TreeViewItem item = treeView.ItemContainerGenerator.ContainerFromItem(treeView.Items.CurrentItem) as TreeViewItem;
                        if (item != null)
                        {
                            item.Selected -= new System.Windows.RoutedEventHandler(OnTreeViewSelected);
                        }

                    }
                    this.MenuSelected -= new OutlookBarTreeView_Selected(NavigatorBar_MenuSelected);
                    this.navigatorBar.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
                    this.navigatorBar.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
                }
                // Selection and hot state handlers are removed from the current tab widget, which
                // is then detached from the view model.
                if (ViewModel != null && ViewModel.SelectedLauncher != null)
                {
                    (this.ViewModel.SelectedLauncher as TabControlWidget).SelectionChanged -=
                    new SelectionChangedEventHandler(OnSelectionChanged);
                    (this.ViewModel.SelectedLauncher as TabControlWidget).WidgetHotStateChanged -=
                        new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);
                    this.ViewModel.SelectedLauncher = null;
                }
                // Device events subscribed in the constructor are removed with matching delegates.
                if (this._Device != null)
                {
                    this._Device.ShowOverlay -= new ShowOverlayDelegate(ShowOverlay);
                    this._Device.ShowMethodOverlay -= new ShowMethodOverlayDelegate(ShowMethodOverlay);
                    if (this._Device.ResourceProvider != null)
                    {
                        this._Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnLanguageChanged);
                    }
                }
                if (this._Overlay != null)
                {
                    _Overlay.CloseOverlayClicked -= new CloseOverlayEventHandler(OnOverlayClosed);
                    _Overlay = null;
                }

                if(this._MethodOverlay != null)
                {
                    _MethodOverlay.CloseMethodOverlayClicked -= new CloseMethodOverlayEventHandler(OnCloseMethodOverlayClicked);
                    _MethodOverlay = null;
                }

                // The view model, last selected menu, tab widget cache, header launcher and
                // overlay stack are disposed or cleared, and the device and package references are
                // dropped.
                if (this.ViewModel != null)
                {
                    this.ViewModel.Dispose();
                    this.ViewModel = null;
                }
                if (this._SelectedMenu != null)
                {
                    this._SelectedMenu.Dispose();
                    this._SelectedMenu = null;
                }
                if (this._WidgetSetLauncherMap != null)
                {
                    this._WidgetSetLauncherMap.Dispose();
                    this._WidgetSetLauncherMap = null;
                }
                

                IWidgetLauncher widgetLauncher = this.headerSection.Content as IWidgetLauncher;
                if (widgetLauncher != null)
                {                    
                    widgetLauncher.Dispose();
                    widgetLauncher = null;
                    headerSection.Content = null;
                }
                if (this._WidgetStack != null)
                {
                    _WidgetStack.Clear();
                    _WidgetStack = null;
                }

                this._Device = null;
                this._Package = null;
            }
        }
       
    }
}
