/*
 * A WPF Border that hosts one child control built from a BorderLayoutDefinition. Device,
 * Controller and Logger must be set before Initialize. Initialize checks the definition type,
 * styles the border, has the device's control factory build the first child definition, then
 * applies size and margin. Enabled and Visible keep their own backing fields, push the state onto
 * the WPF element on the dispatcher thread and raise PropertyChanged. Disposal disposes the hosted
 * child when it is an IControl and drops the device reference.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// BorderLayout holds a single child control created from its layout definition.
    /// </summary>
    public class BorderLayout:Border,IControl,IDisposable
    {
        /// <summary>
        /// Backing fields for Enabled and Visible. Writing them directly skips both the UI update
        /// and the change notification.
        /// </summary>
        public bool _Enabled;
        public bool _Visible;
        /// <summary>
        /// Handlers are kept in a protected field so derived classes can raise the event through
        /// OnPropertyChanged.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        #region IControl Microsoft .Net Implementation
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _PropertyChanged += value;
            }

            remove
            {
                _PropertyChanged -= value;
            }
        }

        /// <summary>
        /// Raises PropertyChanged synchronously on the calling thread with the given property name,
        /// and does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged( string info )
        {
            if ( _PropertyChanged != null )
            {
                _PropertyChanged( this, new PropertyChangedEventArgs( info ) );
            }
        }
       #endregion

        #region IControl Implementations

        public ControlDefinition Definition
        {
            get;
            set;
        }

        public IClientDevice Device
        {
            get;
            set;
        }

        public ILogger Logger
        {
            get;
            set;
        }

        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                // A call from a background thread goes through Dispatcher.Invoke, which blocks
                // until the UI thread has applied IsEnabled. The notification is then raised on
                // the caller's thread.
                _Enabled = value;
                if ( ! Dispatcher.CheckAccess() )
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        IsEnabled = _Enabled;

                    }));
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }

                OnPropertyChanged( "Enabled" );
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
                // False collapses the element, so it takes no layout space instead of only being
                // hidden. Cross-thread calls are marshalled the same way as Enabled.
                _Visible = value;
                if ( ! Dispatcher.CheckAccess() )
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }));

                }
                else
                {
                    Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged( "Visible" );
            }
        }

        public IWidgetController Controller
        {
            get;
            set;
        }
        #endregion



        /// <summary>
        /// Logger must already be set, because every failure path logs through it. Any failure
        /// leaves the border empty, and size and margin are not applied.
        /// </summary>
        public void Initialize()
        {
            if ( Definition == null )
            {
                Logger.Error( "BorderLayout::Initialize: Failed to Initialize Border Layout. Definition is null", LogType.FileOnly );
                return;
            }

            BorderLayoutDefinition layoutDefinition = Definition as BorderLayoutDefinition;
            if ( layoutDefinition == null )
            {
                Logger.Error( "BorderLayout::Initialize: Failed to Initialize Border Layout. Unable to typecast Definition to BorderLayoutDefinition", LogType.FileOnly );
                return;
            }

            // Transparent fill with a thin black outline on all four sides.
            Background = new SolidColorBrush( Colors.Transparent );
            BorderBrush = new SolidColorBrush( Colors.Black );
            BorderThickness = new Thickness( 0.5, 0.5, 0.5, 0.5 );

            //Build the Border Layout
            BuildLayout( layoutDefinition );

            //Set Margin
            Width = ( Definition.Width != -1 ) ? Definition.Width : Width;
            // A value of -1 in the definition keeps the current size; any other value, for example
            // 200, is applied as it is.
            Height = ( Definition.Height != -1 ) ? Definition.Height : Height;

            SetMargin( layoutDefinition );

            // Tab navigation is switched off inside this container.
            KeyboardNavigation.SetTabNavigation( this, KeyboardNavigationMode.None ); 
        }

        /// <summary>
        /// Expects "left,top,right,bottom"; for example, "5,0,5,10" gives Thickness(5,0,5,10).
        /// Empty segments are dropped before counting, so "5,,5,10" has only three parts and is
        /// rejected. Parts beyond the fourth are ignored, and any part that does not parse leaves
        /// the margin unchanged.
        /// </summary>
        private void SetMargin( ControlDefinition ctrlDefinition )
        {
            if ( string.IsNullOrEmpty( ctrlDefinition.Margin ) )
            {
                Logger.Debug( "BorderLayout::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly );
                return;
            }

            double left, top, right, bottom = 0;

            string[] margins = ctrlDefinition.Margin.Split( new[] { "," }, StringSplitOptions.RemoveEmptyEntries );

            if ( margins.Count() < 4 )
            {
                Logger.Debug( "BorderLayout::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[0].ToString(), out  left ) )
            {
                Logger.Debug( String.Format( "BorderLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0] ), LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[1].ToString(), out  top ) )
            {
                Logger.Debug( String.Format( "BorderLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1] ), LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[2].ToString(), out  right ) )
            {
                Logger.Debug( String.Format( "BorderLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2] ), LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[3].ToString(), out  bottom ) )
            {
                Logger.Debug( String.Format( "DockLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3] ), LogType.FileOnly );
                return;
            }

            Margin = new Thickness( left, top, right, bottom );
        }

        private void BuildLayout( BorderLayoutDefinition layout )
        {
            if ( layout == null )
            {
                Logger.Error( "BorderLayout::BuildLayout: Failed to build Border Layout. Layout Definition is null", LogType.FileOnly );
                return;
            }

            if ( layout.Children == null )
            {
                Logger.Error( "BorderLayout::BuildLayout: Failed to build Border Layout. Children control definition is null ", LogType.FileOnly );
                return;
            }

            IControl childControl = null;
            // Only the first child definition is used; any further children in the definition are
            // ignored.
            ControlDefinition childControlDefinition = layout.Children.FirstOrDefault() as ControlDefinition;

            if ( childControlDefinition == null )
            {
                //Non-Bind-able controls
                Logger.Error( "BorderLayout::BuildLayout: Failed to build Border Layout. Children control definition is null ", LogType.FileOnly );
                return;
            }

            if ( ( Device == null ) || ( Device.ControlFactory == null ) || ( Controller == null ) )
            {
                Logger.Error( "BorderLayout::BuildLayout: Failed to build Border Layout. Device or ControlFactory or Controller object is null", LogType.FileOnly );
                return;
            }

            // The factory receives this layout's controller together with the child definition.
            childControl = Device.ControlFactory.CreateControl( Controller, childControlDefinition );

            if ( childControl == null )
            {
                Logger.Error( String.Format( "BorderLayout::BuildLayout: Failed to build Border Layout. Failed to create control for the definition {0} ", childControlDefinition.Name ), LogType.FileOnly );
                return;
            }

            // A created control that is not a UIElement becomes a null child.
            Child = childControl as UIElement;
        }

        /// <summary>
        /// Only logs when no device is set; no teardown happens here.
        /// </summary>
        public void Close()
        {
            if ( Device == null )
            {
                Logger.Error( "BorderLayout::Close: Failed to Remove Control. Device object is null", LogType.FileOnly );
            }
        }

        public void OnCultureChanged( string culture )
        {
            //do nothing if the culture is changed
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The hosted child is disposed only when it implements IControl. Device is then cleared so
        /// this layout no longer holds a reference to it.
        /// </summary>
        public virtual void Dispose( bool disposable )
        {
            if ( disposable )
            {
                IControl childControl = Child as IControl;
                if ( childControl != null )
                {
                    childControl.Dispose();
                    childControl = null;
                }

                if ( this.Device != null )
                {
                    Device = null;
                }
            }
        }
    }
}
