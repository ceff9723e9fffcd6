/*
 * A widget that hosts a single tab control built from the first child of its view definition.
 * Initialize runs the base initialization, then checks Controller, initializes it, builds the
 * layout and subscribes the controller, in that order, so the control factory receives a
 * controller that has already been initialized. The device controller comes from
 * CreateDeviceWidget, which returns null when no Device is set; Initialize then logs and stops.
 * Dispose disposes the created control held in Content before the base disposal runs.
 */
using System;
using System.Linq;
using System.Windows.Controls;


namespace SOLRELIO.Controls
{
    public partial class TabWidget : WidgetControl
    {

        /// <summary>
        /// A typed view of Definition: the getter yields null when Definition is not a
        /// TabWidgetDefinition, and the setter writes straight to Definition.
        /// </summary>
        public TabWidgetDefinition WidgetDefinition
        {
            get
            {
                return Definition as TabWidgetDefinition;
            }
            set
            {
                Definition = value;
            }
        }
        public TabWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Supplies the controller for this widget; without a Device it returns null, and
        /// Initialize then logs and does no layout.
        /// </summary>
        protected override SOLRELIO.UI.IWidgetController CreateDeviceWidget()
        {
            if (this.Device != null)
            {
                return new WidgetController(this.Device, Logger);
            }


            return null;
        }
        public override void Initialize()
        {
            base.Initialize();
            if (Controller == null)
            {
                Logger.Error("TabWidget :: Initialize :  Failed to initialize. Controller is Null", SOLRELIO.Util.LogType.USER);
                return;
            }
            // Controller.Initialize runs before BuildLayout, and Subscribe runs after it, so the
            // tab control is created before any subscription is made.
            Controller.Initialize();
            BuildLayout();

            Controller.Subscribe();

        }

        private void BuildLayout()
        {
            if (this.WidgetDefinition != null && this.WidgetDefinition.View != null)
            {
                // Only the first child of the view is used, and any further children are ignored.
                // An empty Children list gives null here, which is logged below.
                TabControlDefinition tabControlDefinition = this.WidgetDefinition.View.Children.FirstOrDefault() as TabControlDefinition;
                if (tabControlDefinition == null)
                {
                    Logger.Error(string.Format("TabWidget:: BuildLayout : Failed to typecast Widget definition children {0} as TabControl Definition. TabControl Definition is Null", this.WidgetDefinition.View.Children.FirstOrDefault()), SOLRELIO.Util.LogType.USER);
                    return;
                }

                if (this.Device == null || this.Device.ControlFactory == null || Controller == null)
                {
                    Logger.Error(string.Format("TabWidget:: BuildLayout : Failed to Build Layout for {0}. Device or Controller is Null", tabControlDefinition), SOLRELIO.Util.LogType.USER);
                    return;
                }
                // The factory builds the whole tab control from its definition with this widget's
                // controller.
                SOLRELIO.UI.IControl control = this.Device.ControlFactory.CreateControl(Controller, tabControlDefinition);
                if (control != null)
                {
                    // Content is replaced only when the factory returns a control; otherwise the
                    // previous Content stays.
                    this.Content = control;
                }
            }
        }



        protected override void Dispose(bool isDisposable)
        {

            if (isDisposable)
            {
                if (this.Content != null)
                {
                    // Only Content that implements IControl is disposed; other content is left to
                    // the base disposal.
                    SOLRELIO.UI.IControl control = this.Content as SOLRELIO.UI.IControl;
                    if (control != null)
                    {
                        control.Dispose();
                        control = null;
                    }
                }
            }
            base.Dispose(isDisposable);
        }
        /// <summary>
        /// On Local Culture changed event
        /// </summary>
        public void OnCultureChanged(string culture)
        {
        }
    }
}
