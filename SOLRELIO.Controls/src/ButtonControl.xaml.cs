/*
 * Code-behind for a button bound to a ButtonDefinition. Initialize checks the definition and
 * controller, then sets tooltip, margin, size, alignment, enabled and visible state and the
 * caption, and hooks the click and language-change events. A click runs the definition's Action
 * through the controller's ExecuteEvent. Caption and tooltip are looked up in the device's
 * variable definition for the control's name and localized through the controller's resource
 * provider. The variable's label is preferred for the caption, while the control's own description
 * is preferred for the tooltip.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Delegates;
using SOLRELIO.Util;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for ButtonControl.xaml
    /// </summary>
    public partial class ButtonControl : DataControl
    {
        #region Construction

        public ButtonControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods

        public override void Initialize()
        {
            // The resource provider is checked here because SetTooltip uses it without a check of
            // its own.
            if ( ( Definition == null ) || ( Controller == null ) || ( Controller.ResourceProvider == null ) )
            {
                _Log.Error( "ButtonControl:: Initialize : Failed to Initialize. Definition OR Controller is Null", LogType.FileOnly );
                return;
            }
            var btnDefinition = Definition as ButtonDefinition;
            if ( btnDefinition == null )
            {
                _Log.Error( string.Format( "ButtonControl:: Initialize : Failed to typecast Control definition {0} to Button definition. Button Definition is Null", Definition ), LogType.FileOnly );
                return;
            }

            SetTooltip();

            SetMargin( btnDefinition );

            // Non-positive sizes fall back to 40 high and 235 wide, while non-positive minimum
            // sizes keep the button's existing values.
            btn.Height = btnDefinition.Height > 0 ? btnDefinition.Height : Convert.ToDouble( 40 );
            btn.Width = btnDefinition.Width > 0 ? btnDefinition.Width : Convert.ToDouble( 235 );

            btn.MinWidth = btnDefinition.MinWidth > 0 ? btnDefinition.MinWidth : btn.MinWidth;
            btn.MinHeight = btnDefinition.MinHeight > 0 ? btnDefinition.MinHeight : btn.MinHeight;

            SetHorizontalAlignment( btnDefinition.HorizontalAlignment );

            SetVerticalAlignment( btnDefinition.VerticalAlignment );

            // Enabled state goes to IsEnabled directly, while visibility goes through the base
            // Visible property.
            IsEnabled = Definition.Enabled;
            Visible = Definition.Visible;

            // The definition becomes the button's DataContext so XAML bindings can read its
            // properties.
            btn.DataContext = Definition;

            btn.IsDefault = btnDefinition.IsDefault;

            ApplyLabels();

            // The click handler is attached only after the caption and the other settings are in
            // place.
            btn.Click += OnClick;

            if ( ( Device != null ) && (Device.ResourceProvider != null ) )
            {
                // Subscribed only when both the device and its resource provider exist; a language
                // switch then re-runs ApplyLabels through OnCultureChanged.
                Device.ResourceProvider.LanguageChanged += OnCultureChanged;
            }
        }

        /// <summary>
        /// The control's own description wins over the variable's. When neither exists, a collapsed
        /// ToolTip is assigned so hovering shows nothing instead of an empty popup.
        /// </summary>
        private void SetTooltip()
        {
            if ( Device == null )
            {
                _Log.Error( string.Format( "ButtonControl :: SetTooltip : Failed to set tooltip for definition {0}. Device is Null", Definition ), LogType.FileOnly );
                return;
            }

            VariableDefinition variableDefinition = Device.GetVariableDefinition( Definition.Name );

            if ( !( string.IsNullOrEmpty( Definition.Description ) ) )
            {
                btn.ToolTip = Controller.ResourceProvider.GetString( Definition.Description );
            }
            else if ( ( variableDefinition != null ) && !string.IsNullOrEmpty( variableDefinition.Description ) )
            {
                btn.ToolTip = Controller.ResourceProvider.GetString( variableDefinition.Description );
            }
            else
            {
                ToolTip onToolTip = new ToolTip();
                onToolTip.Visibility = System.Windows.Visibility.Collapsed;
                btn.ToolTip = onToolTip;
            }
        }

        /// <summary>
        /// Same "left,top,right,bottom" format as other layouts: fewer than four non-empty parts,
        /// or any part that does not parse, leaves the button margin unchanged.
        /// </summary>
        private void SetMargin( ControlDefinition ctrlDefinition )
        {
            if ( string.IsNullOrEmpty( ctrlDefinition.Margin ) )
            {
                _Log.Debug( "ButtonControl::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly );
                return;
            }

            double left, top, right, bottom = 0;

            var margins = ctrlDefinition.Margin.Split( new[] { "," }, StringSplitOptions.RemoveEmptyEntries );

            if ( margins.Count() < 4 )
            {
                _Log.Debug( "ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[0].ToString(), out  left ) )
            {
                _Log.Debug( String.Format( "ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data is invalid", margins[0] ), LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[1].ToString(), out  top ) )
            {
                _Log.Debug( String.Format( "ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data is invalid", margins[1] ), LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[2].ToString(), out  right ) )
            {
                _Log.Debug( String.Format( "ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data is invalid", margins[2] ), LogType.FileOnly );
                return;
            }

            if ( !double.TryParse( margins[3].ToString(), out  bottom ) )
            {
                _Log.Debug( String.Format( "ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data is invalid", margins[3] ), LogType.FileOnly );
                return;
            }

            btn.Margin = new System.Windows.Thickness( left, top, right, bottom );
        }

        #endregion

        #region Delegate Methods
        private void OnClick( object sender, System.Windows.RoutedEventArgs e )
        {
            // IsEnabled goes false before any check and returns to true only once ExecuteEvent has
            // returned.
            IsEnabled = false;

            if ( Definition == null )
            {
                _Log.Error( "ButtonControl:: OnClick : Button click event failed. Definition is Null", LogType.FileOnly );
                return;
            }

            if ( ( Device == null ) || ( Controller == null ) )
            {
                _Log.Error( "ButtonControl:: OnClick : Button click event failed. Device or Controller is Null", LogType.FileOnly );
                return;
            }

            var btnDefinition = Definition as ButtonDefinition;
            if ( btnDefinition == null )
            {
                _Log.Error( string.Format( "ButtonControl:: OnClick : Failed to typecast Control definition {0} to Button definition. Button Definition is Null", Definition ), LogType.FileOnly );
                return;
            }

            btn.Focus();

            // A button without an Action logs an error, and no event runs.
            if ( string.IsNullOrEmpty( btnDefinition.Action ) )
            {
                _Log.Error( String.Format( "ButtonControl:: OnClick : Button click event failed for definition {0}. Button action is null or empty", Definition.Name ), LogType.FileOnly );
                return;
            }

            Controller.ExecuteEvent( btnDefinition.Action );

            IsEnabled = true;
        }

        private void ResourceProviderLanguageChanged( string culture )
        {
            ApplyLabels();

            SetToolTip();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The caption comes from the variable definition's label when one is present, otherwise
        /// from the control definition's label; both are localized.
        /// </summary>
        private void ApplyLabels()
        {
            if ( ( Controller == null ) || ( Controller.ResourceProvider == null ) || ( Definition == null ) )
            {
                _Log.Error( "ButtonControl:: ApplyLabels : Failed to apply label. Controller or Definition is Null", LogType.FileOnly );
                return;
            }

            if ( Device == null )
            {
                _Log.Error( string.Format( "ButtonControl :: SetLabel : Failed to set label for definition {0}. Device is Null", Definition ), LogType.FileOnly );
                return;
            }

            VariableDefinition variableDefinition = Device.GetVariableDefinition( Definition.Name );

            if ( ( variableDefinition != null ) && !string.IsNullOrEmpty( variableDefinition.Label ) )
            {
                btn.Content = Controller.ResourceProvider.GetString( variableDefinition.Label );
            }
            else
            {
                btn.Content = Controller.ResourceProvider.GetString( Definition.Label );
            }

        }
        #endregion

        #region IControl Members

        /// <summary>
        /// Nothing is released on close; cleanup happens in Dispose.
        /// </summary>
        public override void Close()
        {
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Detaches the click handler and drops the controller and definition references before
        /// base disposal.
        /// </summary>
        protected override void Dispose( bool disposable )
        {
            if ( disposable )
            {
                btn.Click -= OnClick;

                if ( Controller != null )
                {
                    Controller = null;
                }

                if ( Definition != null )
                {
                    Definition = null;
                }

            }

            base.Dispose( disposable );
        }

        #endregion

        #region ICultureObserver Members
        /// <summary>
        /// Only the caption is refreshed on a culture change; the tooltip keeps its earlier text.
        /// </summary>
        public override void OnCultureChanged( string culture )
        {
            ApplyLabels();
        }
        #endregion
    }
}
