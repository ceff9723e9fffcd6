namespace SOLRELIO.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    using SOLRELIO.Common;
    using SOLRELIO.Device;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// Base Widget Control
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WidgetControl : UserControl, IWidget
    {
        // Fields ///////////////////////////////////////////////////////
        private bool                        _Closed = false;
        /// <summary>
        /// The handler is stored in this field because PropertyChanged uses explicit add and remove
        /// accessors.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        public bool _Enabled        = false;
        public bool _Visible        = false;
        
        /// <summary>
        /// The hot-state event is raised through this field by OnWidgetHotStateChanged.
        /// </summary>
        private WidgetHotStateChangeDelegate  _WidgetHotStateChanged;
        
        public event SelectionChangedEventHandler       SelectionChanged;

        // Constructors /////////////////////////////////////////////////
        public WidgetControl()
        {
        }

        // Annunciators
        public bool IsDirty                                                                     { get { return this.Controller != null && this.Controller.IsDirty; }}

        public UIWidgetCollection   Widgets                                 { get; set; }

        public ILogger Logger                                               { get; set; }

        // Events ///////////////////////////////////////////////////////
        /// <summary>
        /// WidgetHotStateChanged event is raised when widget content is hot state changed
        /// </summary>
        public event WidgetHotStateChangeDelegate WidgetHotStateChanged     { add { this._WidgetHotStateChanged += value; } remove { this._WidgetHotStateChanged -= value; } }

        public event PropertyChangedEventHandler PropertyChanged            { add { this._PropertyChanged += value; } remove { this._PropertyChanged -= value; } }

        protected void OnPropertyChanged( string info )
        {
            if( this._PropertyChanged != null )
            {
                this._PropertyChanged( this, new PropertyChangedEventArgs( info ) );
            }
        }

        // Properties ///////////////////////////////////////////////////
        /// <summary>
        /// Gets or sets a value indicating whether Close Widget Button will be shown
        /// </summary>
        public virtual bool EnableCloseWidget                               { get; set; }        

        /// <summary>
        /// Gets or Sets the Widget Definition
        /// </summary>
        public ControlDefinition Definition                                 { get; set; }

        /// <summary>
        /// Gets or Sets the Widget Controller
        /// </summary>
        public IWidgetController Controller                                 { get; set; }
        
        /// <summary>
        /// Gets or Sets the Client Device
        /// </summary>
        public IClientDevice Device                                         { get; set; }

        // --Enabled
        public bool Enabled                                                 
        { 
            get { return this._Enabled; } 
            
            set
            {
                this._Enabled = value;
                // IsEnabled can only be set on the control's UI thread, so calls from other
                // threads are marshalled there with Dispatcher.Invoke, which blocks until it is
                // done.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke((System.Action)(() => 
                    {
                        this.IsEnabled = this._Enabled;
                    }));
                }
                else
                {
                    this.IsEnabled = this._Enabled;
                }
            }
        }

        // --Visible
        public bool Visible                                                 
        { 
            get { return this._Visible; } 
            
            set
            {
                this._Visible = value;
                // Visibility is set on the UI thread, and the call blocks the caller until that
                // has happened.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke((System.Action)(() =>
                    {
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }));
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        public string WidgetName                                            { get; set; }
       
        // Methods //////////////////////////////////////////////////////

        /// <summary>
        /// CreateDeviceWidget
        /// </summary>
        /// <returns>IWidgetController</returns>
        protected virtual IWidgetController CreateDeviceWidget()
        {
            if (this.Device == null)
            {
                return null;
            }

            // Subclasses override this to supply their own controller; without a device no
            // controller is created.
            return new WidgetController(this.Device, this.Device.Logger);
        }

        /// <summary>
        /// Initializes the Widget Controller. <see cref="IWidget"/>
        /// </summary>
        public virtual void Initialize() 
        {
            this.Controller = this.CreateDeviceWidget();
            if (this.Controller != null)
            {
                // The handler is added here and removed in Dispose, so a widget that is disposed
                // does not keep receiving controller events.
                this.Controller.WidgetHotStateChanged += this.OnWidgetHotStateChanged;
            }
            
            if (this.Controller != null && this.Device != null)
            {
                this.Controller.Definition      = this.Definition as WidgetDefinition;
                // Assumes Definition is a WidgetDefinition; any other definition type throws here.
                this.Controller.IsSubscribable  = (this.Definition as WidgetDefinition).CanSubscribe;
                this.Controller.Device          = this.Device;
                // The controller is given this widget so it can refer back to it.
                this.Controller.Widget          = this;
            }
        }
       
        /// <summary>
        /// OnWidgetHotStateChanged
        /// </summary>
        /// <param name="source">Event Source</param>
        /// <param name="ev">Event</param>
        private void OnWidgetHotStateChanged(object source, EventArgs ev)
        {
            this.OnWidgetHotStateChanged();
        }

        /// <summary>
        /// Activates the Widget timer based on controller definition. <see cref="IWidget"/>
        /// </summary>
        public virtual void ActivateWidget()
        {
            if (this.Controller == null)
            {
                return;
            }  

            this.Controller.Activate();
        }

        /// <summary>
        /// Deactivates the Widget timer based on controller definition. <see cref="IWidget"/>
        /// </summary>
        public virtual void DeactivateWidget()
        {
            if (this.Controller == null)
            {
                return;
            }

            this.Controller.Deactivate();
        }

        /// <summary>
        /// Cancels Changes
        /// </summary>
        public void CancelChanges()
        {
            if (this.Controller == null)
            {
                return;
            }

            this.Controller.CancelChanges();
        }

        /// <summary>
        /// Performs culture specific function. <see cref="IControl" />
        /// </summary>
        /// <param name="culture">culture</param>
        public void OnCultureChanged(string culture)
        {
        }

        /// <summary>
        /// Performs widget hot state changed activity.
        /// </summary>
        public void OnWidgetHotStateChanged()
        {
            if (this._WidgetHotStateChanged != null)
            {
                this._WidgetHotStateChanged();
            }
        }

        /// <summary>
        /// Close the Widget.
        /// </summary>
        public virtual void Close()
        {
            // Close runs only once; later calls do nothing.
            if (this._Closed)
            {
                return;
            }

            if (this.Device != null)
            {
                // The controller is removed from the device before it is closed; a null controller
                // is still passed to RemoveWidget.
                this.Device.RemoveWidget(this.Controller);
            }

            if (this.Controller != null)
            {
                this.Controller.Close();
            }

            this._Closed = true;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>Name of Widget</returns>
        public override string ToString()
        {
            string name = string.Empty;

            if (this.Definition != null && this.Definition.Name != null)
            {
                name += this.Definition.Name;
            }

            return name;
        }

        /// <summary>
        /// Performs any widget header label specific activity.
        /// </summary>
        /// <param name="str">header label</param>
        public void SetHeaderLabel(string str)
        {
        }

        /// <summary>
        /// Performs any set enable/disable specific activity.
        /// </summary>
        /// <param name="state">enable/disable state</param>
        public virtual void SetEnableState(bool state)
        {
        }

        /// <summary>
        /// Performs a ClearHotWidget
        /// </summary>
        public void ClearHotItems()
        {
        }

        /// <summary>
        /// Remove a specified Widget. <see cref="IControl"/>
        /// </summary>
        /// <param name="widgetName">Widget Name</param>
        public void Remove(string widgetName)
        {
        }

        /// <summary>
        /// Remove all Widgets. <see cref="IControl"/>
        /// </summary>
        public void RemoveAll()
        {
        }

        /// <summary>
        /// Dispose of widget control
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Methods //////////////////////////////////////////////////////
        /// <summary>
        /// Dispose of widget control
        /// </summary>
        /// <param name="isDisposable">flag to identify if it is disposable</param>
        protected virtual void Dispose(bool isDisposable)
        {
            // Device
            if (this.Device != null)
            {
                this.Device = null;
            }

            // Widget Controller
            if (this.Controller != null)
            {
                // The handler is removed before the controller is disposed, so this widget no
                // longer receives its hot-state events.
                this.Controller.WidgetHotStateChanged -= this.OnWidgetHotStateChanged;
                this.Controller.Dispose();
                this.Controller = null;
            }

            // Definition
            this.Definition = null;
        }
    }
}
