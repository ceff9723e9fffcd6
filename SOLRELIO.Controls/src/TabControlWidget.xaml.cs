/*
 * Hosts child widgets as tabs and tracks which one is active. BuildWidget reads the tab's element
 * from the device's "widgetSection" configuration and registers a new WidgetController with the
 * device. It then creates each child through the device's control factory and hands it to
 * AddWidget, which wraps it in a TabItem and appends it to both Items and _WidgetStack. Tabs are
 * found again later by matching TabItem.Content against a widget. A tab change deactivates the
 * previous widget, colours its tab by dirtiness and activates the new one, while child hot-state
 * notifications are forwarded through this control's WidgetHotStateChanged event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
  /// <summary>
  /// Interaction logic for TabControlWidget.xaml
  /// </summary>
  public partial class TabControlWidget : TabControl, IWidget
  {
    #region Public Members
    public string WidgetName { get; set; }
    public ControlDefinition Definition { get; set; }
    public IWidgetController Controller { get; set; }
    public IClientDevice Device { get; set; }
    public ILogger Logger { get; set; }
    #endregion

    #region Private Members
    /// <summary>
    /// Shared converter that turns the hex colour string into the plain tab background brush.
    /// </summary>
    BrushConverter _BrushConverter;
    /// <summary>
    /// Backing delegate for WidgetHotStateChanged; OnWidgetHotStateChanged invokes it whenever a
    /// child reports a hot-state change.
    /// </summary>
    WidgetHotStateChangeDelegate _WidgetHotStateChanged;
    
    /// <summary>
    /// Widget in the currently selected tab, replaced on each tab change by UpdateActiveWidget;
    /// null until a tab has been selected.
    /// </summary>
    private IWidget _ActiveWidget;
    public bool _Enabled;
    public bool _Visible;
    /// <summary>
    /// Child widgets in the order they were added, kept parallel to Items; set to null by Dispose.
    /// </summary>
    private UIWidgetCollection _WidgetStack;
    /// <summary>
    /// Set to true on every selection change and reset only through the IsSelectionChanged setter.
    /// </summary>
    public bool _IsSelectionChanged = false;

    #endregion

    #region IControl Interface
    public bool Enabled
    {
      get
      {
        return _Enabled;
      }

      set
      {
        // Stores the flag first and then mirrors it into IsEnabled, marshalled synchronously to
        // the UI thread when needed.
        _Enabled = value;

        if (!Dispatcher.CheckAccess())
        {
          Dispatcher.Invoke(() => { IsEnabled = _Enabled; });
        }
        else
        {
          IsEnabled = _Enabled;
        }
      }
    }

    public bool Visible
    {
      get
      {
        return _Visible;
      }

      set
      {
        // The field is updated before the dispatch; false maps to Collapsed, so a hidden tab
        // control releases its layout space.
        _Visible = value;

        if (!Dispatcher.CheckAccess())
        {
          Dispatcher.Invoke(() => { Visibility = value ? Visibility.Visible : Visibility.Collapsed; });
        }
        else
        {
          Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
      }
    }

    #endregion

    #region IWidget Interface

    public event WidgetHotStateChangeDelegate WidgetHotStateChanged
    {
      add { _WidgetHotStateChanged += value; }
      remove { _WidgetHotStateChanged -= value; }
    }

    /// <summary>
    /// Explicit IWidget implementation that forwards subscriptions to the TabControl's own routed
    /// SelectionChanged event.
    /// </summary>
    event SelectionChangedEventHandler IWidget.SelectionChanged
    {
      add { SelectionChanged += value; }
      remove { SelectionChanged -= value; }
    }

    public WidgetDefinition WidgetDefinition
    {
      // Returns null when Definition holds a ControlDefinition that is not a WidgetDefinition.
      get { return Definition as WidgetDefinition; }
      set { Definition = value; }
    }

    public UIWidgetCollection Widgets
    {
      get { return _WidgetStack; }
    }

    public bool IsDirty
    {
      get
      {
        // Dirty when at least one child widget is dirty; an empty or disposed collection counts as
        // clean.
        if(_WidgetStack != null)
        {
          if(_WidgetStack.Where(W=>W.IsDirty == true).FirstOrDefault() == null) return false;
          return true;
        }
        return false;
      }
    }

    public bool IsSelectionChanged
    {
      get
      {
        return _IsSelectionChanged;
      }

      set
      {
        _IsSelectionChanged = value;
      }
    }

    public IWidget ActiveWidget
    {
      get { return _ActiveWidget; }
    }

    #endregion

    #region Private properties

    private Window ParentWindow
    {
      get;
      set;
    }

    public virtual bool EnableCloseWidget
    {
      get;
      set;
    }

    #endregion

    #region Constructor and Event Handlers

    public TabControlWidget()
    {
      InitializeComponent();
      // The collection and converter exist from construction, so AddWidget and the hot-style
      // methods work even before BuildWidget.
      _WidgetStack = new UIWidgetCollection();
      _BrushConverter = new BrushConverter();
    }

    /// <summary>
    /// Called when a new tab is selected
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTabWidgetSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged is a routed event that also bubbles up from list or combo boxes inside
      // tab content. Only events sourced by a TabControl switch the active widget, though the flag
      // is set for every event.
      _IsSelectionChanged = true;
      if (e.Source is TabControl)
      {
        UpdateActiveWidget();
      }
    }

    #endregion

    #region IControl Publics

    public void Initialize()
    {
    }

    /// <summary>
    /// Builds the widget.
    /// </summary>
    /// <param name="tabName">Name of the tab.</param>
    public void BuildWidget(string tabName)
    {
      if(Device == null || Device.UIConfiguration == null)
      {
        Logger.Error("TabControlWidget :: BuildWidget : Device is Null.", LogType.FileOnly);
        return;
      }

      // Looks up the element named tabName in the configuration's widgetSection; its children
      // define the tabs to create.
      var section = Device.UIConfiguration.GetSection("widgetSection");

      if(section == null)
      {
        Logger.Error("TabControlWidget :: BuildWidget : Section is Null.", LogType.FileOnly);
        return;
      }

      var element = section.GetElement(tabName);

      if(element == null)
      {
        Logger.Info("TabControlWidget :: BuildWidget : TabWidgetDefination is Null.", LogType.FileOnly);
        return;
      }

      // The controller gets its Device and is initialized before it receives Definition and
      // Widget. It is then registered with the device even if the control factory check below ends
      // the build.
      Controller = (Device != null) ? new WidgetController(Device, Device.Logger) : null;

      if(Controller != null)
      {
        Controller.Device = Device;
        Controller.Initialize();
        Controller.Definition = element as WidgetDefinition;
        Controller.Widget = this;
      }

      Device.AddWidget(Controller);

      if(Device.ControlFactory == null)
      {
        Logger.Info("TabControlWidget :: BuildWidget : Device.ControlFactory is Null.", LogType.FileOnly);
        return;
      }

      // Children are all added before the selection handler is attached after the loop, so
      // selection events raised while items are inserted do not run UpdateActiveWidget.
      foreach(var cElem in element.Children)
      {
        // This is a hard cast: a null child reaches the check below, but a child of any other type
        // throws InvalidCastException and stops the loop.
        var widgetDefination = (WidgetDefinition)cElem;

        if(widgetDefination == null)
        {
          Logger.Info("TabControlWidget :: BuildWidget : WidgetDefinition is Null.", LogType.FileOnly);
          continue;
        }

        //create Generic widgets
        var widget = Device.ControlFactory.CreateWidget(Device, widgetDefination);

        // A failed child is skipped; later tabs are still added.
        if(widget == null)
        {
          this.Logger.Error("TabControlWidget :: BuildWidget : widget is not loading.", LogType.FileOnly);
          continue;
        }

        // Continue mode lets Tab move out past the child's last element to the next control
        // instead of cycling inside it.
        KeyboardNavigation.SetTabNavigation((widget as UIElement),KeyboardNavigationMode.Continue);

        // Every child is given the parent tab's name rather than its own, and is marked as
        // closable.
        widget.WidgetName = tabName;
        widget.EnableCloseWidget = true;

        //add widgets to tabcontrol
        AddWidget(widget);
      }
      //Raised when Tab Selection is changed
      SelectionChanged += OnTabWidgetSelectionChanged;
    }

    /// <summary>
    /// Adds the widget.
    /// </summary>
    /// <param name="widget">The widget.</param>
    public void AddWidget(IWidget widget)
    {
      if(widget == null)
      {
        Logger.Error("TabControlWidget :: AddWidget : Widget is Null.", LogType.FileOnly);
        return;        
      }

      var widgetControl = widget as IControl;

      // The widget must also be an IControl with a Definition, and a Device is needed for feature
      // and label lookups; otherwise nothing is added.
      if(widgetControl == null || widgetControl.Definition == null || Device == null)
      {
        this.Logger.Error("TabControlWidget :: AddWidget : widgetControl loading failed.", LogType.FileOnly);
        return;
      }

      // A tab is shown when IncludeIf is empty or the device's feature set matches it; otherwise
      // it is added collapsed, so it still takes an index in Items.
      bool isVisible = (String.IsNullOrEmpty(widget.Definition.IncludeIf) || Device.IsFeatureSetMatch(widget.Definition.IncludeIf));
      widget.WidgetHotStateChanged += OnWidgetHotStateChanged;

      // The header is the localized label when a resource provider exists, else the raw label key.
      TabItem cTabItem = new TabItem
                             {
                               Header = ((Device.ResourceProvider != null)?Device.ResourceProvider.GetString(widgetControl.Definition.Label) : widgetControl.Definition.Label),
                               Content = widget,
                               Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed
                             };
        KeyboardNavigation.SetTabNavigation(cTabItem, KeyboardNavigationMode.Continue);

      // Adding to _WidgetStack and Items together keeps both in the same order. Each widget must
      // go in only once, since tab lookups use SingleOrDefault and throw on two matches.
      _WidgetStack.Add(widget);
      Items.Add(cTabItem);

    }

    /// <summary>
    /// called when hot state changed for any of the widget
    /// </summary>
    private void OnWidgetHotStateChanged()
    {
      if(_WidgetHotStateChanged != null)
      {
        _WidgetHotStateChanged();
      }
    }

    /// <summary>
    /// Changes the enabled state of the control
    /// </summary>
    /// <param name="state">if set to <c>true</c> [state].</param>
    public void SetControlState(bool state)
    {
      // Off the UI thread the call re-posts itself with BeginInvoke and returns at once, so the
      // caller does not wait and the enable state changes later.
      if (Dispatcher.CheckAccess())
      {
        foreach (var widget in _WidgetStack)
        {
          if (widget == null)
          {
            Logger.Error("TabControlWidget :: SetControlState :Failed to get widget from UI Widget Collection. Widget is Null", LogType.FileOnly);
            continue;
          }

          widget.SetEnableState(state);
        }
      }
      else
      {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { SetControlState(state); }));
      }
    }


#endregion

    #region Private Helpers

    /// <summary>
    /// Get the brush from the brushconvertor 
    /// </summary>
    /// <returns></returns>
    private Brush GetBrush()
    {
      // Frozen so the brush is immutable and can be shared across threads.
      Brush brush = (Brush)_BrushConverter.ConvertFrom("#d4d0c8");
      brush.Freeze();
      return brush;
    }

    /// <summary>
    /// Clear Hot style from TabItem
    /// </summary>
    /// <param name="widget"></param>
    public void ClearTabItemHotStyle(IWidget widget)
    {
      if (widget == null)
      {
        Logger.Error("TabControlWidget :: ClearTabItemHotStyle :Failed to Clear Tab HotItem. widget is Null",LogType.FileOnly);
        return;
      }

      // Only a clean widget gets its tab reset to the plain background, the same colour GetBrush
      // builds; a dirty widget keeps its highlight.
      if (!widget.IsDirty)
      {
        TabItem tab = Items.Cast<TabItem>().Where(t => t.Content == widget).SingleOrDefault();

        if (tab != null)
        {
          Brush brush = (Brush)_BrushConverter.ConvertFrom("#d4d0c8");
          tab.Background = brush;
        }
      }
    }

#endregion

    /// <summary>
    /// Deactivates and closes the active widget.
    /// </summary>
    /// <param name="widgetName">Name of the widget.</param>
    public void Remove(string widgetName)
    {
      // Acts on the active widget whatever name is passed, so a tab must have been selected first;
      // the tab itself stays in Items.
      _ActiveWidget.DeactivateWidget();
      _ActiveWidget.Close();
    }

    /// <summary>
    /// Removes all.
    /// </summary>
    public void RemoveAll()
    {
      if (_WidgetStack != null)
      {
        // Each entry is cast to WidgetControl, so every child in the collection must be of that
        // type; widgets are deactivated and closed, but their tabs are not removed.
        foreach (WidgetControl widget in _WidgetStack)
        {
          if (widget != null)
          {
            widget.DeactivateWidget();
            widget.Close();
          }
        }
      }
    }

    /// <summary>
    /// Refreshes the tab items.
    /// </summary>
    public void RefreshTabItems()
    {
      if (_WidgetStack == null)
      {
        Logger.Error("TabControlWidget :: RefreshTabItems: Failed to Refresh Tab Items. WidgetStack is Null", LogType.FileOnly);
        return;
      }

      foreach (var widget in _WidgetStack)
      {
        if (widget == null)
        {
          Logger.Error("TabControlWidget :: RefreshTabItems: Failed to get Widget from UI Widget Collection. Widget is Null", LogType.FileOnly);
          continue;
        }

        var widgetDefinition = widget.Definition as WidgetDefinition;

        if (widgetDefinition == null)
        {
          Logger.Error(string.Format("TabControlWidget :: RefreshTabItems: Failed to typecast Widget {0} as Widget Definition. Widget Definition is Null", widget.Definition), LogType.FileOnly);
          continue;
        }

        // Re-evaluates IncludeIf against the device's current feature set, so tabs appear or
        // collapse as features change.
        bool isVisible = (string.IsNullOrEmpty(widgetDefinition.IncludeIf) || Device.IsFeatureSetMatch(widgetDefinition.IncludeIf));

        RefreshTabItem(widget, isVisible);

        ClearTabItemHotStyle(widget);
      }

      
      // Regenerates the items view once, after all visibility and background changes are made.
      Items.Refresh();
    }

    /// <summary>
    /// Refreshes the tab item.
    /// </summary>
    /// <param name="widget">The widget.</param>
    /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
    private void RefreshTabItem(IWidget widget, bool isVisible)
    {
      TabItem tabItem = Items.Cast<TabItem>().Where(t => t.Content == widget).SingleOrDefault();
      if (tabItem == null)
      { return; }

      // The visibility write is marshalled synchronously to the UI thread when this is called from
      // another thread.
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.Invoke(() => { tabItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed; });
      }
      else
      {
        tabItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Clears the tab control hot style.
    /// </summary>
    public void ClearTabControlHotStyle()
    {
      if (_WidgetStack == null)
      {
        Logger.Error("TabControlWidget :: ClearTabControlHotStyle : Failed to Clear TabControl HotStyle. WidgetStack is Null", LogType.FileOnly);
        return;
      }

      foreach (var widget in _WidgetStack)
      {
        if (widget == null)
        {
          Logger.Error("TabControlWidget :: ClearTabControlHotStyle: Failed to get Widget from UI Widget Collection. Widget is Null", LogType.FileOnly);
          continue;
        }

        ClearTabItemHotStyle(widget);
      }
    }

    /// <summary>
    /// Updates the active widget.
    /// </summary>
    public void UpdateActiveWidget()
    {
      // Worked case: moving from dirty tab A to tab B colours A's tab yellow (or the plain brush
      // if A is clean), deactivates A, then activates B.
      if (_ActiveWidget != null)
      {
        TabItem activeTab = Items.Cast<TabItem>().Where(T => T.Content == _ActiveWidget).SingleOrDefault();

        if (activeTab != null)
        {
            activeTab.Background = _ActiveWidget.IsDirty ? Brushes.Yellow : GetBrush();
        }

        _ActiveWidget.DeactivateWidget();
      }

      // With no selection the previous widget stays in _ActiveWidget, already deactivated.
      if (SelectedItem == null)
      {
        return;
      }

      var selectedTab = SelectedItem as TabItem;

      if (selectedTab == null)
      {
        Logger.Info("TabControlWidget :: UpdateActiveWidget : Selected TabItem is null.", LogType.FileOnly);
        return;
      }

      _ActiveWidget = selectedTab.Content as IWidget;

      if (_ActiveWidget == null)
      {
        Logger.Info("TabControlWidget :: UpdateActiveWidget : ActiveWidget is null.", LogType.FileOnly);
        return;
      }

      _ActiveWidget.ActivateWidget();

      if (Device == null)
      {
        Logger.Debug("TabControlWidget :: UpdateActiveWidget : Device is null", LogType.FileOnly);
        return;
      }

      // Once the new widget is active the device refreshes its widgets, and in an observer session
      // the new widget is then disabled.
      Device.RefreshWidgets();

      bool isObserver = Device.IsObserver();
      if (isObserver)
      {
        _ActiveWidget.SetEnableState(false);
      }
    }

#region Members: Not using
    public void SetHeaderLabel(string str)
    {
    }

    public void CancelChanges()
    {
    }

    public void ActivateWidget()
    {
    }

    public void DeactivateWidget()
    {
    }

    public void SetParentWindow(Window window)
    {
      // Stores the window only; nothing in this class reads it.
      ParentWindow = window;
    }


    public void ClearHotItems()
    {
    }

    public void SetEnableState(bool state)
    {
    }

    public void Close()
    {
    }

    public void OnCultureChanged(string culture)
    {
    }
#endregion

#region IDisposable Members

    /// <summary>
    /// It Releases all resources.
    /// </summary>
    public void Dispose()
    {
      // Detaches the selection handler first, so clearing Items below does not run
      // UpdateActiveWidget.
      SelectionChanged -= OnTabWidgetSelectionChanged;

      if (_WidgetStack != null)
      {
        foreach (var widget in _WidgetStack)
        {
          // Hot-state handlers are removed before the collection is disposed. Afterwards
          // _WidgetStack is null, so IsDirty returns false and RefreshTabItems only logs.
          widget.WidgetHotStateChanged -= OnWidgetHotStateChanged;
        }
        _WidgetStack.Dispose();
        _WidgetStack = null;
      }
      if (_ActiveWidget != null)
      {
        _ActiveWidget = null;
      }

      // Removes all tabs; the child widgets themselves are not closed here.
      Items.Clear();
    }
#endregion
  }
}
