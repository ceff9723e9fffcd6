using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel; 
using System.Runtime.CompilerServices;

using SOLRELIO.Client;
using SOLRELIO.Configuration;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for AlertWidget.xaml
    /// </summary>
    public partial class AlertWidget : WidgetControl
    {
        #region INotifyPropertyChanged Members

        protected PropertyChangedEventHandler _PropertyChanged;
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

        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        private AlertWidgetController _AlertWidgetController;
        private Button _LinkButton;
        private AlertWidgetViewModel _ViewModel;

        public AlertWidgetViewModel ViewModel
        {
            get { return _ViewModel; }
        }

        /// <summary>
        /// The widget definition.
        /// </summary>
        public AlertWidgetDefinition AlertWidgetDefinition
        {
            get { return this.Definition as AlertWidgetDefinition; }
            set { this.Definition = value; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlertWidget()
        {
            this.InitializeComponent();
            // The wheel is handled at preview level and re-raised on the scroll viewer, so nested
            // alert content cannot swallow wheel input meant for scrolling the alert list.
            this.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);
        }

        /// <summary>
        /// This implementation the handling of the MouseWheel function on the Alert Scroll Viewer.
        /// PreviewMouseWheel event code in the constructor will set the Handled property to True for the 
        /// MouseWheel action by the user. This implementation will then deliver the MouseWheel to
        /// the Scroll Viewer explicitly.
        /// </summary>
        /// <param name="sender">The Current Object which raised the event</param>
        /// <param name="e">The arguments concerning the MouseWheel event</param>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //If the event handler sets this flag to true, then the event considered completely handled, and the event will 
            //not be sent to element event handlers that are on the event route.
            e.Handled = true;

            //Create a new MouseWheelEventArgs from the received event data.
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs
            (e.MouseDevice, e.Timestamp, e.Delta);

            //Specifies the routed event associated with this routed event data, as known by the event system.
            //This event is explicitly set to MouseWheelEvent overriding the actual event is being handled.
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;

            //Raises a routed event along its route by using the specified event data.
            //Hence after this call the actucal implementation of Scrolling must be handled.
            scrollAlerts.RaiseEvent(eventArg);
        }

        /// <summary>
        /// Implements the OnCultureChanged
        /// </summary>
        /// <param name="culture">The culture string</param>
        public void OnCultureChanged(String culture)
        {

        }

        /// This function is called on the Hyperlink button is pressed to link
        private void OnLinkWidget(object sender,RoutedEventArgs e)
        {
            _LinkButton = sender as Button;
            if (_LinkButton != null)
            {
                // Links are ignored until Initialize has assigned the controller and the
                // controller has a device.
                if (_AlertWidgetController == null || _AlertWidgetController.Device == null)
                {
                    Logger.Error("AlertWidget :: OnLinkWidget : OnLinkWidget event failed. Alert Widget Controller is Null");
                    return;
                }

                AlertLink alertLink = _LinkButton.Tag as AlertLink;
                if (alertLink == null)
                {
                    Logger.Error("AlertWidget :: OnLinkWidget : Failed to typecast link button tag as Alert link. Alert link is Null");
                    return;

                }
                // Embedded alert content and this widget are deactivated before the linked method
                // is launched, so they are no longer active once the other panel opens.
                DeactivateWidget();
                this.Device.LaunchMethod(alertLink.WidgetLink);
            }
        }

        /// <summary>
        /// This method is used to Create the Device Widget.
        /// </summary>
        /// <returns>An instance of <see cref="IWidgetController"/> which is the result of the created Widget.</returns>
        protected override SOLRELIO.UI.IWidgetController CreateDeviceWidget()
        {
            // The view model is created together with the controller and becomes the binding
            // source for GroupCollection in the alert stack.
            _ViewModel = new AlertWidgetViewModel(this.Device.Logger);
            this.stkAlerts.DataContext = ViewModel;
            return new AlertWidgetController(this.Device, this.Device.Logger);
        }

        /// <summary>
        /// Initializes the widget: loads the no alerts image and the progress text, builds the layout and creates the alerts.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            this.Logger = this.Device.Logger;;

            System.Windows.Media.ImageSource imgSource = GetImageSource("266C0101_No_Active_Alerts.gif");
            if (imgSource != null)
            {
                imgNoAlerts.Source = imgSource;
            }
            else
            {
                Logger.Error("AlertWidget::Initialize: Failed to load NoActiveAlerts image. Image source is Null");
            }

            if (this.Device != null && this.Device.ResourceProvider != null)
            {
                // This text stays visible until the first subscription event is handled in
                // UpdateAlerts.
                txtInProgress.Text = this.Device.ResourceProvider.GetString("res_AlertsReadingInProgress");
            }

            //Initialise the widget Controller.
            if (Controller != null)
            {
                // The controller is created by CreateDeviceWidget and given a back reference here.
                // SetEnableState relies on this reference through _AlertWidgetController.Widget.
                this._AlertWidgetController = Controller as AlertWidgetController;
                this._AlertWidgetController.Widget = this; 
                BuildLayout();
            }

            // Groups are built after the layout, so the acknowledge control and the controller
            // subscription are already in place when alert data items are registered.
            InitializeAlerts();
        }

        /// <summary>
        /// The Alert layout is built based on the configuration here.
        /// </summary>
        private void BuildLayout()
        {
            if (this.AlertWidgetDefinition == null || this.AlertWidgetDefinition.View == null)
            {
                Logger.Error("AlertWidget::BuildLayout: Failed to build Widget. Widget Definition is null");
                return;
            }

            ViewDefinition widgetViewDef = this.AlertWidgetDefinition.View;

            // Checking for null 
            if (widgetViewDef?.Children == null)
            {
                Logger.Error("AlertWidget::BuildLayout: Failed to build Widget. Widget View Definition is null");
                return;
            }

            // Only the first child of the view can supply the acknowledge layout. When that child
            // is not a layout, the controller is still initialized and subscribed, just without an
            // acknowledge control.
            SOLRELIO.Common.LayoutDefinition layout = widgetViewDef.Children.FirstOrDefault() as SOLRELIO.Common.LayoutDefinition;
            if (layout != null)
            {
                if (Device == null || Device.ControlFactory == null || Controller == null)
                {
                    Logger.Error("AlertWidget::BuildLayout: Failed to build Widget control for the definition " + layout.Name + ". Device or ControlFactory or Controller object is null");
                    return;
                }
                SOLRELIO.UI.IControl widgetControl = this.Device.ControlFactory.CreateControl(Controller, layout);
                if (widgetControl == null)
                {
                    Logger.Error("AlertWidget::BuildLayout: Failed to build Widget control for the definition " + layout.Name + " ");
                    return;
                }
                this.Acknowledge.Content = widgetControl;
                // Initialize and Subscribe run only after the acknowledge control has been placed.
                // Any earlier return in this method leaves the controller unsubscribed.
                Controller.Initialize();
                Controller.Subscribe();
            }
            else
            {
                Controller.Initialize();
                Controller.Subscribe();
            }

        }

        /// <summary>
        /// Creates the Alert group for the alert widget 
        /// </summary>
        private void InitializeAlerts()
        {
            if (this.Device == null || this.Device.UIConfiguration == null)
            {
                Logger.Error("AlertWidget::InitializeAlerts: Failed to initialize alerts. Device is Null");
                return;
            }

            ViewDefinition widgetViewDef = this.AlertWidgetDefinition.View;

            // Checking for null 
            if (widgetViewDef?.Children == null)
            {
                Logger.Error("AlertWidget::InitializeAlerts: Failed to initialize alerts. Alert Widget View Definition is null");
                return;
            }

            AlertGroup alertGroup;

            // Load all Alert Group contained in the Alert Definition
            foreach (var childElement in widgetViewDef.Children)
            {
                if (childElement != null)
                {
                    AlertGroupDefinition groupdef = childElement as AlertGroupDefinition;

                    if (groupdef != null)
                    {
                        alertGroup = CreateAlertGroup(groupdef);
                        _ViewModel.GroupCollection.Add(alertGroup);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to Create an Alert Group. An Alert group consist of individual alerts that are grouped together
        /// based on the Group item in the alert metadata.
        /// </summary>
        /// <param name="alertGroupDefinition"></param>
        /// <returns></returns>
        private AlertGroup CreateAlertGroup(AlertGroupDefinition alertGroupDefinition)
        {
            AlertGroup alertGroup = new AlertGroup(alertGroupDefinition.Name, this.Logger);
            // The group name doubles as the resource key for the heading. When it is empty or no
            // resource provider is available, DisplayText keeps the AlertGroup default.
            if (this.Device != null && this.Device.ResourceProvider != null && !string.IsNullOrEmpty(alertGroup.GroupName))
            {
                alertGroup.DisplayText = this.Device.ResourceProvider.GetString(alertGroup.GroupName);
            }

            foreach (IConfigurationElement alert in alertGroupDefinition.Children)
            {
                AlertDefinition alertDef = (AlertDefinition)alert;
                if (alertDef == null)
                {
                    Logger.Error("AlertWidget::CreateAlertGroup: Failed to get Alert group item from Alert Group Definition. Alert group item is Null");
                    continue;
                }
                
                AlertDefinition alertDefinition = alertDef;
                
                Alert item = CreateAlert(alertDefinition);
                // Alerts whose Initialize returns false are left out of the group. Their data item
                // is still registered with the controller below.
                bool result = item.Initialize();
                if (result)
                {
                    alertGroup.Alerts.Add(item);
                }

                if (this.Controller != null)
                {
                    // Each alert name is registered as a bindable data item, so its value is part
                    // of the data the controller subscribes to and of the items ClearHotItems
                    // resets.
                    Controller.GetOrCreateBindableDataItem(alertDefinition.Name);
                }
            }
            return alertGroup;
        }

        /// <summary>
        /// This method is used to initializes an Alert Instance.
        /// </summary>
        /// <param name="alertDef"></param>
        /// <returns></returns>
        private Alert CreateAlert(AlertDefinition alertDef)
        {
            // Returns null when the definition or the device is missing.
            Alert alert = null;

            if (alertDef != null && this.Device != null)
            {
                alert = new Alert(alertDef, this.Device, this.Device.Logger);
            }
            return alert;
        }

        /// <summary>
        /// This method is used to Deactivate the Widgets 
        /// </summary>
        public override void DeactivateWidget()
        {
            // Each alert's embedded content is deactivated before the base widget, so child
            // widgets stop before their parent does.
            if (_ViewModel != null && _ViewModel.GroupCollection != null)
            {
                foreach (AlertGroup alertGroup in _ViewModel.GroupCollection)
                {
                    if (alertGroup != null && alertGroup.Alerts != null && alertGroup.Alerts.Count > 0)
                    {
                        foreach (Alert alert in alertGroup.Alerts)
                        {
                            if (alert != null && alert.AlertContent != null)
                            {
                                alert.AlertContent.DeactivateWidget();
                            }
                        }
                    }
                }
            }
            base.DeactivateWidget();
        }

        /// <summary>
        /// This method is used to show the Alert in the UI DataGrid.
        /// </summary>
        /// <param name="eventArgs"></param>
        public void ShowAlert(SubscriptionEvent eventArgs)
        {
            // Subscription events can arrive off the UI thread. Invoke blocks the caller until the
            // UI update has run, and the recursive call then takes the CheckAccess branch.
            if (this.Dispatcher.CheckAccess())
                this.UpdateAlerts(eventArgs);
            else
                this.Dispatcher.Invoke(new Action(() => this.ShowAlert(eventArgs)));
        }

        /// <summary>
        /// This method is used to Update the Alert Evaluator to the client
        /// </summary>
        /// <param name="eventArgs"></param>
        private void UpdateAlerts(SOLRELIO.Client.SubscriptionEvent eventArgs)
        {
            if (eventArgs == null || eventArgs.Response == null || eventArgs.Response.ResultCollection == null && this.Device != null && this.Device.ResourceProvider != null)
            {
                // Failure leaves the progress text visible but changes it to the read-failed
                // message, so the user sees why no alerts or image appeared.
                txtInProgress.Text = this.Device.ResourceProvider.GetString("res_AlertsReadFailed");
                return;
            }

            SOLRELIO.Data.ItemValueResultCollection iv = eventArgs.Response.ResultCollection;
            AlertGroup alertGroup = null;
            if (_ViewModel != null && _ViewModel.GroupCollection != null && iv != null)
            {
                foreach (AlertGroup ag in _ViewModel.GroupCollection)
                {
                    if (ag == null)
                    {
                        Logger.Error("AlertWidget::UpdateAlerts: Failed to get Alert group from Alert Group Collection. Alert group is Null");
                        continue; 
                    }
                    // Every group receives the same result collection and works out its own
                    // visibility from it. This must finish before the visible-group check below
                    // reads Visible.
                    ag.UpdateAlerts(iv);
                }
                // The first group whose Visible is Visible decides the layout. If no group is
                // visible after the update, the no-alerts image is shown instead of the list.
                alertGroup = _ViewModel.GroupCollection.ToList().Where(AG => AG.Visible == Visibility.Visible).FirstOrDefault<AlertGroup>();

            }

            if (alertGroup != null && this.Device != null)
            {
                // Exactly one of the three overlapping Grid children is shown at a time. The
                // progress text is collapsed in both branches once a result has been handled.
                this.stkAlerts.Visibility = Visibility.Visible;
                this.stkNoAlerts.Visibility = Visibility.Collapsed;
                this.txtInProgress.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.stkNoAlerts.Visibility = Visibility.Visible;
                this.stkAlerts.Visibility = Visibility.Collapsed;
                this.txtInProgress.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Returns the ImageSource for a given image resource.
        /// </summary>
        /// <param name="resource">
        /// The image resource. The import part are name and extension.
        /// The string will be cleaned so that a full path could be provided also.
        /// </param>
        /// <returns>
        /// On success: The image as ImageSource.
        /// </returns>
        private ImageSource GetImageSource(string resource)
        {
           ImageSource imageSource = null;

            // Images are read from the device package. Without a device or a package the method
            // logs the problem and returns null, and Initialize then logs the missing image.
            if (this.Device == null || this.Device.Package == null)
            {
                Logger.Error(string.Format(
                    "AlertWidget::GetImageSource:Failed to get Image Source {0}. Device is Null",
                    resource));
                return null;
            }

            // Create stream object from the resource file
            using (var stream = this.Device.Package.GetFileStream(resource))
            {
                // Proceed loading image resource only if the stream object is not null
                if (stream != null)
                {
                    var imageSourceBitmap = new BitmapImage();
                    imageSourceBitmap.BeginInit();

                    // Load the whole image now, as the stream is closed below.
                    imageSourceBitmap.CacheOption = BitmapCacheOption.OnLoad;
                    
                    // Set the stream source to the image bitmap data
                    imageSourceBitmap.StreamSource = stream;

                    // End bitmap source initialisation
                    imageSourceBitmap.EndInit();
                    
                    // Since all the elements are immutable in the image bitmap, hence we freeze it to enhance performance
                    imageSourceBitmap.Freeze();
                    stream.Close();
                    imageSource = imageSourceBitmap as ImageSource;
                }
                else
                {
                    Logger.Error(string.Format(
                        "AlertWidget::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}",
                        resource));
                }
            }

            return imageSource;
        }

        /// <summary>
        /// Turns the hot items back to the device value
        /// </summary>
        public void ClearHotItems()
        {
            // Nothing is reset unless the controller reports pending edits. Only items marked hot
            // are touched.
            if (Controller != null && Controller.IsDirty)
            {
                //Set the item value back to the device value
                foreach (DataItem di in Controller.BindableItemCollection)
                {
                    if (di == null)
                    {
                        Logger.Error("AlertWidget :: ClearHotItems: Failed to get DataItem from Bindable Item Collection. DataItem is Null.");
                        continue; 
                    }

                    if (di.IsHot)
                    {
                        // The value is copied back only when both sides are non-null. In every
                        // case the hot flag and the validation error are cleared, so the item
                        // stops counting as edited.
                        if (di.DeviceValue != null && di.Value != null)
                            di.Value = di.DeviceValue;
                        di.IsHot = false;
                        di.ValidationError = null;
                    }
                }
            }
        }

        public void SetEnableState(bool state)
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (_AlertWidgetController != null)
                    _AlertWidgetController.Widget.Enabled = state;
            }
            else
            {
                // Unlike ShowAlert, this queues the call with BeginInvoke and returns at once, so
                // a caller off the UI thread does not wait for the enable state to be applied.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => SetEnableState(state)));
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            // Cleanup depends on _ViewModel, so a widget whose CreateDeviceWidget never ran skips
            // this block and only calls the base Dispose.
            if (isDisposable && _ViewModel != null)
            {
                this.PreviewMouseWheel -= new MouseWheelEventHandler(OnPreviewMouseWheel);

                // Only the button that was clicked last is tracked, so this detaches the handler
                // from that single button.
                if(_LinkButton != null)
                    _LinkButton.Click -= new RoutedEventHandler(OnLinkWidget);

                _ViewModel.Dispose();

                _ViewModel = null;
                // Clearing the controller reference makes OnLinkWidget and SetEnableState do
                // nothing after disposal.
                _AlertWidgetController = null;
            }

            base.Dispose(isDisposable);
        }
    }
}
