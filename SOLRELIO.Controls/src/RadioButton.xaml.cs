/*
 * Radio button control bound to a data item, built from an inner radio button, a text label, an
 * image and a status image. Initialize gets the bindable item from the controller, applies the
 * definition's label, width, group, margin, enabled state, tooltip and feature set filter, and
 * shows the item's current value. User changes, from the radio or a click on the label, go through
 * OnChecked or OnUnchecked to OnDataChanged. OnDataChanged writes the user value to the item. When
 * AutoWrite is off and the new checked state is not the default, it marks the item hot with a
 * yellow label and a warning status. Values coming from the item are shown under the _ShowingValue
 * flag, so they are not counted as user changes. Public setters re-run themselves on the
 * dispatcher thread when called from another thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using SOLRELIO.Core;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// <see cref="RadioButton"/> object. Handles Click event and other attributes.
    /// </summary>
    public partial class RadioButton : DataControl
    {
        #region Fields (Private)
        /// <summary>
        /// Property for imagesource.
        /// </summary>
        private ImageSource _Source;

        /// <summary>
        /// Gets or sets the ImageSource for the Radio Button.
        /// </summary>
        public ImageSource Source
        {
            get { return _Source; }
            // Raising PropertyChanged lets bindings on Source refresh; Initialize fills it from
            // the data item's Source.
            set { _Source = value; OnPropertyChanged("Source"); }
        }

        /// <summary>
        /// Property for Control enabled or disabled.
        /// </summary>
        private bool _IsControlEnabled = true;

        /// <summary>
        /// True while the radio shows its item's value, which is not a user change.
        /// </summary>
        private bool _ShowingValue;

        #endregion
        /// <summary>
        /// The handlers are attached after InitializeComponent, because radiobutton and txtblock
        /// exist only once it has run; Dispose detaches the same three.
        /// </summary>
        public RadioButton()
            :base()
        {
            this.InitializeComponent();
            radiobutton.Checked += OnChecked;
            radiobutton.Unchecked += OnUnchecked;
            txtblock.PreviewMouseLeftButtonDown += TxtBlockPreviewMouseLeftButtonDown;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the Enabled property or not.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return _IsControlEnabled;
            }
            set
            {
                // Invoke runs the lambda synchronously on the UI thread and does the same work as
                // the else branch; disabling also applies the tooltip through SetToolTip.
                if (!Dispatcher.CheckAccess())//If the caller thread is different to 
                    Dispatcher.Invoke(()=> { _IsControlEnabled = value; IsEnabled = value; if (!Enabled) { SetToolTip(); } return; });//Invoke the Setter on the correct Dispatcher (thread)
                else
                {
                    _IsControlEnabled = value;
                    IsEnabled = value;
                    if (!Enabled)
                    {
                        SetToolTip();
                    }
                }
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// Method to initialize the Combobox instance.
        /// </summary>
        public override void Initialize()
        {
            if (Controller != null && Definition != null)
            {
                // The result is cast with as, so an item that is not a DataItem leaves DataItem
                // null and Initialize logs and stops below.
                DataItem = Controller.GetOrCreateBindableDataItem(Definition.DataItem) as DataItem;
            }
            if (DataItem == null)
            {
                _Log.Error(string.Format("RadioButton:: Initialize : Failed to get Bindable dataItem for Definition {0}. DataItem is Null", Definition));
                return;
            }
            // Bindings in the XAML resolve against the data item itself.
            DataContext = DataItem;

            if (Definition == null || Device.ResourceProvider == null)
            {
                _Log.Error(string.Format("RadioButton:: Initialize : Failed to initialize for Definition {0}. Definition is Null", Definition));
                return;
            }
            // The status stays Initializing until the end of setup; any early return below leaves
            // it at Initializing.
            DataItem.Status = SOLRELIO.Core.IOStatus.Initializing;

            this.Source = this.DataItem.Source;

            // SetProperties runs first because it fills the label text and may set
            // Definition.Visible from IncludeIf, which is read further down.
            RadioButtonDefinition radioButtonDefinition = SetProperties();
            radiobutton.Name = Definition.Name;
            radiobutton.Content = string.IsNullOrEmpty(Definition.Label) ? radiobutton.Content : Device.ResourceProvider.GetString(Definition.Label);
            // With IsDefault true the radio is checked; because _ShowingValue is false here, this
            // fires OnChecked and OnDataChanged, which takes the non-hot path since the checked
            // state is the default.
            radiobutton.IsChecked = Definition.IsDefault == true ? true : radiobutton.IsChecked;
            // Width -1 keeps the width from the XAML.
            Width = Definition.Width != -1 ? Definition.Width : Width;
            radiobutton.GroupName = radioButtonDefinition.GroupName;
            if (!string.IsNullOrEmpty(radioButtonDefinition.Margin))
            {
                // SetMargin returns the current Margin unchanged when the text has fewer than four
                // parts.
                Margin = SetMargin(radioButtonDefinition);
            }
            if (this.Device == null)
            {
                _Log.Error(string.Format("RadioButton :: Initialize : Failed to Initialize for definition {0}. Device is Null", Definition));
                return;
            }
            if (Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error(string.Format("RadioButton :: Initialize : Failed to Initialize for definition {0}. Controller or ResourceProvider is Null", Definition));
                return;
            }

            VariableDefinition variableDefinition = Device.GetVariableDefinition(Definition.Name);
            // Help and label come from the control definition when it has both a description and a
            // label; otherwise they come from the device variable of the same name, and when
            // neither has both, nothing is shown.
            if (Definition != null && !string.IsNullOrEmpty(Definition.Description) && !string.IsNullOrEmpty(Definition.Label))
            {
                Controller.ShowControlHelp(Controller.ResourceProvider.GetString(Definition.Description));
                Controller.ShowControlLabel(Controller.ResourceProvider.GetString(Definition.Label));
            }
            else
            {
                if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Description) && !string.IsNullOrEmpty(variableDefinition.Label))
                {
                    Controller.ShowControlHelp(Controller.ResourceProvider.GetString(variableDefinition.Description));
                    Controller.ShowControlLabel(Controller.ResourceProvider.GetString(variableDefinition.Label));
                }
            }

            // The data item handler is attached only after every early return above, so a failed
            // Initialize leaves no subscription behind.
            DataItem.PropertyChanged += DataItemPropertyChanged;
            // Only a true Visible changes anything here; otherwise the radio and status image keep
            // their XAML visibility.
            if (Definition.Visible == true)
            {
                radiobutton.Visibility = Definition.Visible == true ? Visibility.Visible : Visibility.Collapsed;
                StatusImage.Visibility = Definition.Visible == true ? Visibility.Visible : Visibility.Collapsed;
            }

            // A collapsed tooltip serves as the placeholder when no tooltip text is defined, so
            // hovering shows nothing.
            System.Windows.Controls.ToolTip toolTip = new ToolTip();
            toolTip.Visibility = System.Windows.Visibility.Collapsed;

            // Enabled controls show the status image; disabled ones grey the label with #525252
            // and show the translated tooltip, if one is defined.
            if (Definition.Enabled)
            {
                IsEnabled = Definition.Enabled;
                radiobutton.IsEnabled = Definition.Enabled;
                txtblock.IsEnabled = Definition.Enabled;
                IsEnabled = Definition.Enabled;
                StatusImage.Visibility = Definition.Enabled == true ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                txtblock.IsEnabled = false;
                txtblock.Foreground = new BrushConverter().ConvertFromString("#525252") as SolidColorBrush;
                if (radioButtonDefinition != null)
                {
                    if (radioButtonDefinition.ToolTip != null && !string.IsNullOrEmpty(radioButtonDefinition.ToolTip))
                    {
                        ToolTip = Device.ResourceProvider.GetString(radioButtonDefinition.ToolTip);
                    }
                    else
                    {
                        ToolTip = toolTip;
                    }
                }
                else
                {
                    ToolTip = toolTip;
                }
            }

            // IncludeIf names a feature set; when the device does not match, the control is
            // disabled whatever Definition.Enabled says, while the status image still follows
            // Definition.Enabled.
            if (!string.IsNullOrEmpty(Definition.IncludeIf))
            {
                if (!Device.IsFeatureSetMatch(Definition.IncludeIf))
                {
                    this.IsEnabled = false;
                    radiobutton.IsEnabled = false;
                    txtblock.IsEnabled = false;

                    StatusImage.Visibility = Definition.Enabled == true ? Visibility.Visible : Visibility.Hidden;

                    if (radioButtonDefinition != null)
                    {
                        if (radioButtonDefinition.ToolTip != null && !string.IsNullOrEmpty(radioButtonDefinition.ToolTip))
                        {
                            ToolTip = Device.ResourceProvider.GetString(radioButtonDefinition.ToolTip);
                        }
                        else
                        {
                            ToolTip = toolTip;
                        }
                    }
                    else
                    {
                        ToolTip = toolTip;
                    }
                }
            }
            // The item's current value is shown without being counted as a user change, and only
            // then is the status set to Normal.
            ShowValue();
            DataItem.Status = SOLRELIO.Core.IOStatus.Normal;
            // Language changes re-translate the texts through OnCultureChanged.
            Device.ResourceProvider.LanguageChanged += OnCultureChanged;//To handle Culture

        }

        #region private

        /// <summary>
        ///  Sets default properties for the Control.
        /// </summary>
        /// <returns>Radio Button definition</returns>
        private RadioButtonDefinition SetProperties()
        {
            // The cast yields null when the definition is not a RadioButtonDefinition; the image
            // branch checks for that before it reads ImageSource.
            RadioButtonDefinition radioButtonDefinition = Definition as RadioButtonDefinition;

            // Image radio buttons change Definition.Visible itself from IncludeIf, so later
            // readers of the definition see the filtered visibility.
            if (Definition != null && Definition.IsImageRadioButton)
            {
                //To set Visibility for RadioButtonDefinition
                if (!string.IsNullOrEmpty(Definition.IncludeIf))
                {
                    // With no device the condition is false, so the else branch runs and an image
                    // radio with IncludeIf counts as visible.
                    if (this.Device != null && !Device.IsFeatureSetMatch(Definition.IncludeIf))
                    {
                        Definition.Visible = false;
                    }
                    else 
                    {
                        Definition.Visible = true;
                    }
                }

                // An empty label collapses the text block, so only the image shows.
                if (string.IsNullOrEmpty(Definition.Label))
                {
                    txtblock.Visibility = Visibility.Collapsed;
                }
                else if (this.Device != null && Device.ResourceProvider != null)
                {
                    txtblock.Text = Device.ResourceProvider.GetString(Definition.Label);
                    txtblock.Visibility = Definition.Visible == true ? Visibility.Visible : Visibility.Collapsed;
                }
                if (radioButtonDefinition != null && !string.IsNullOrEmpty(radioButtonDefinition.ImageSource))
                {
                    image.Visibility = Visibility.Visible;
                    image.Source = GetImageSource(radioButtonDefinition.ImageSource);
                }
                else
                {
                    image.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (this.Device != null && Definition != null)
                {
                    txtblock.Text = Device.ResourceProvider.GetString(Definition.Label);
                }

                txtblock.Visibility = Definition.Visible == true ? Visibility.Visible : Visibility.Collapsed;
            }

            return radioButtonDefinition;
        }

        /// <summary>
        /// Expects "left,top,right,bottom" separated by commas. Empty entries are dropped, so
        /// "1,,2,3" has three parts and the current Margin is kept. Parts after the fourth are
        /// ignored. A part that fails to parse becomes 0 because TryParse writes 0 on failure; for
        /// example "5,abc,5,5" gives Thickness(5,0,5,5).
        /// </summary>
        private Thickness SetMargin(ControlDefinition ctrlDefinition)
        {
            double marginLeft, marginTop, marginRight,marginButtom=0;

            string[] data = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (data.Count() < 4)
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", ctrlDefinition.Name));
                return Margin;
            }

            if (!double.TryParse(data[0].ToString(), out marginLeft))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data {1} is invalid", ctrlDefinition.Name, data[0]));
            }
            if (!double.TryParse(data[1].ToString(), out marginTop))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data {1} is invalid", ctrlDefinition.Name, data[1]));
            }
            if (!double.TryParse(data[2].ToString(), out marginRight))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data {1} is invalid", ctrlDefinition.Name, data[2]));
            }
            if (!double.TryParse(data[3].ToString(), out marginButtom))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data {1} is invalid", ctrlDefinition.Name, data[3]));
            }

            return new Thickness(marginLeft, marginTop, marginRight, marginButtom);
        }

        #endregion //private

        /// <summary>
        /// Method to set the displayed text for the Radio Button control
        /// </summary>
        /// <param name="value">string type input value that is to be displayed/</param>
        public void SetText(string value)
        {
            // When called from another thread, the method calls itself again through the
            // dispatcher, so the text is always set on the UI thread.
            if (Dispatcher.CheckAccess())
            {
                txtblock.Text = value;
            }
            else
            {
                Dispatcher.Invoke(() => { SetText(value); });
            }
        }

        /// <summary>
        /// Method to set the value [checked or unchecked] for the Radio Button.
        /// </summary>
        /// <param name="value"> Indicates whether the RadioButton is Checked or Unchecked.</param>
        public void SetRadioButtonChecked(bool value)
        {
            // Changing IsChecked here fires OnChecked or OnUnchecked, and so OnDataChanged,
            // whenever the state actually changes. When value is true, OnDataChanged is then
            // called once more, after the item's Checked and Value have been set.
            if (Dispatcher.CheckAccess())
            {
                radiobutton.IsChecked = value;

                DataItem.Checked = value;
                DataItem.Value = value;
                if (value == true)
                {
                    OnDataChanged();
                }
            }
            else
            {
                Dispatcher.Invoke(() => { SetRadioButtonChecked(value); });
            }
        }

        /// <summary>
        /// Sets the checked state and makes it the definition's default.
        /// </summary>
        public void SetDataItemChecked(bool value)
        {
            if (Dispatcher.CheckAccess())
            {
                // IsDefault is set before OnDataChanged, so a checked value is written as the
                // default, without the hot marking. This OnDataChanged runs before IsChecked
                // changes below, so it reads the radio's previous state; the change at the next
                // assignment runs OnDataChanged again with the new state.
                if (value == true)
                {
                    Definition.IsDefault = true;
                    OnDataChanged();
                }
                else
                {
                    Definition.IsDefault = false;
                }
                radiobutton.IsChecked = value;

                DataItem.Checked = value;
                DataItem.Value = value;
               
            }
            else
            {
                Dispatcher.Invoke(() => { SetDataItemChecked(value); });
            }
        }
        /// <summary>
        ///  Method to set the value [checked or unchecked] for the Radio Button.
        /// </summary>
        /// <param name="value">Indicates whether Radio button is checked or unchecked</param>
        public void RadioButtonChecked(bool value)
        {
            // Like SetDataItemChecked, but without the extra OnDataChanged call. IsDefault is
            // updated before IsChecked, so the OnDataChanged fired by the change sees the new
            // default. For example, true sets IsDefault, checks the radio and writes the value as
            // not hot.
            if (Dispatcher.CheckAccess())
            {
                if (value == true)
                {
                    Definition.IsDefault = true;
                    radiobutton.IsChecked = true;
                }
                else
                {
                    Definition.IsDefault = false;
                    radiobutton.IsChecked = false;
                }
                DataItem.Checked = value;
                DataItem.Value = value;
            }
            else
            {
                Dispatcher.Invoke(() => { RadioButtonChecked(value); });
            }

        }

        /// <summary>
        /// Gets a Value indicating if the radio button is checked.
        /// </summary>
        /// <returns>True if the radio button is checked, false otherwise</returns>
        public bool IsChecked()
        {
            // Nullable.Value throws when IsChecked is null, so this expects the radio to be
            // checked or unchecked, never indeterminate.
            if (Dispatcher.CheckAccess())
            {
                return radiobutton.IsChecked.Value;
            }
            else
            {
                return Dispatcher.Invoke(() => IsChecked());
            }
        }
        /// <summary>
        ///  Method to set the Enabled attribute for the Radiobutton.
        /// </summary>
        /// <param name="value">Indicates the enabled status for the radio button.</param>
        public void SetDataItemEnabled(bool value)
        {
            // A disabled label turns #525252 and an enabled one black. Hidden, unlike Collapsed,
            // keeps the status image's space in the layout, so the layout does not shift.
            if (Dispatcher.CheckAccess())
            {
                radiobutton.IsEnabled = value;
                DataItem.Enabled = value;
                txtblock.IsEnabled = value;
                if (value == false)
                {
                    txtblock.Foreground = new BrushConverter().ConvertFromString("#525252") as SolidColorBrush;
                }
                else
                {
                    txtblock.Foreground = new BrushConverter().ConvertFromString("#000000") as SolidColorBrush;
                }
                StatusImage.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                Dispatcher.Invoke(() => { SetDataItemEnabled(value); });
            }
        }

        /// <summary>
        ///  Method to unset the background color of the textBlock.
        /// </summary>
        public void SetBackgroundempty()
        {
            // Clears the yellow label background that OnDataChanged sets for a hot value, and sets
            // the status back to Normal.
            if (Dispatcher.CheckAccess())
            {
                txtblock.Background = null;
                DataItem.Status = IOStatus.Normal;
            }
            else
            {
                Dispatcher.Invoke(() => { SetBackgroundempty(); });
            }
        }

        /// <summary>
        /// Method to Set tool tip for the radiobutton control.
        /// </summary>
        public void SetToolTip()
        {
            // The tooltip is applied only when the definition has non-empty ToolTip text; the text
            // looked up and shown is the translated Description.
            if (Dispatcher.CheckAccess())
            {
                if (Definition != null)
                {
                    RadioButtonDefinition radioButtonDefinition = Definition as RadioButtonDefinition;
                    if (radioButtonDefinition != null)
                    {
                        if (radioButtonDefinition.ToolTip != null && !string.IsNullOrEmpty(radioButtonDefinition.ToolTip.ToString()))
                        {
                            radiobutton.ToolTip = Device.ResourceProvider.GetString(radioButtonDefinition.Description);
                        }
                    }
                }
            }
            else
            {
                Dispatcher.Invoke(() => { SetToolTip(); });
            }
        }

        /// <summary>
        /// To Set Culture
        /// </summary>
        /// <param name="culture">Culture Type.</param>
        public override void OnCultureChanged(string culture)
        {
            // Re-translates the radio content, label text and tooltip for the new language; an
            // empty Label leaves the radio's content as it was.
            base.OnCultureChanged(culture);

            if (this.Device != null && Device.ResourceProvider != null && Definition != null)
            {
                radiobutton.Content = string.IsNullOrEmpty(Definition.Label) ? radiobutton.Content : Device.ResourceProvider.GetString(Definition.Label);
                txtblock.Text = Device.ResourceProvider.GetString(Definition.Label);

                this.ToolTip = Device.ResourceProvider.GetString( Definition.ToolTip);
            }
        }//End-OnCultureChanged(...)

        #region Event Handlers

        /// <summary>
        /// DataItemProperty_Changed event handler.
        /// </summary>
        /// <param name="sender">Sender Object.</param>
        /// <param name="e">Event Data.</param>
        protected override void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value are handled. When the event arrives off the UI thread, the
            // whole handler runs again through the dispatcher.
            if (e.PropertyName == "Value" && DataItem != null && DataItem.Value != null)
            {
                if (Dispatcher.CheckAccess())
                {
                    ShowValue();
                }
                else
                {
                    Dispatcher.Invoke(() => { DataItemPropertyChanged(sender, e); });
                }
            }
        }

        /// <summary>
        /// The radio shows its item's value, without counting it as a user change.
        /// </summary>
        private void ShowValue()
        {
            // Convert.ToBoolean turns the stored value into the checked state; for example 1 gives
            // true, 0 gives false and "True" gives true.
            if (DataItem == null || DataItem.Value == null)
                return;
            DataItem.Checked = Convert.ToBoolean(DataItem.Value);
            // The flag is raised only around the IsChecked assignment, so the Checked or Unchecked
            // event that it fires does not call OnDataChanged.
            _ShowingValue = true;
            radiobutton.IsChecked = DataItem.Checked;
            _ShowingValue = false;
        }

        /// <summary>
        /// Event handler for Data changed event fired by radioButton.
        /// Update the DTM with the changed values.
        /// </summary>
        private void OnDataChanged()
        {
            // Writes the radio's state to the item. When AutoWrite is off and the radio is checked
            // but not the default, the item is marked hot, the label turns yellow, the status
            // becomes Warning when the definition is enabled, and the method returns. Every other
            // case, such as AutoWrite on, unchecked, or checked as default, writes the same value
            // but clears the hot mark, the background and the status.
            if (DataItem != null)
            {
                RadioButtonDefinition radioButtonDefinition = Definition as RadioButtonDefinition;
                bool isRadioButtonChecked = radiobutton.IsChecked == true;
                if (radioButtonDefinition != null)
                {
                    if (!radioButtonDefinition.AutoWrite)
                    {
                        if ((isRadioButtonChecked) && (!Definition.IsDefault))
                        {
                            DataItem.IsHot = true;
                            txtblock.Background = new SolidColorBrush(Colors.Yellow);

                            if (Definition.Enabled)
                            {
                                DataItem.Status = IOStatus.Warning;
                                StatusImage.ToolTip = Visibility.Visible;
                                StatusImage.ToolTip = "Value Changed";
                            }
                            else
                            {
                                StatusImage.Visibility = Visibility.Hidden;
                            }
                            DataItem.SetUserValue(radiobutton.IsChecked.Value);
                            DataItem.Checked = (bool)radiobutton.IsChecked.Value;
                            return;
                        }


                    }
                }
                DataItem.SetUserValue(radiobutton.IsChecked.Value);
                DataItem.Checked = (bool)radiobutton.IsChecked.Value;
                DataItem.IsHot = false;
                txtblock.Background = null;
                DataItem.Status = IOStatus.Normal;
            }
        }

        /// <summary>
        /// Clicking the image checks the radio in the same way as calling
        /// SetRadioButtonChecked(true).
        /// </summary>
        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            SetRadioButtonChecked(true);
        }

        #endregion //Event Handlers

        #region IDisposable Members

        /// <summary>
        /// Detaches the three handlers attached in the constructor before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                //UnSubscribing Events and Releasing Handles
                radiobutton.Checked -= OnChecked;
                radiobutton.Unchecked -= OnUnchecked;
                txtblock.PreviewMouseLeftButtonDown -= TxtBlockPreviewMouseLeftButtonDown;
            }
            base.Dispose(disposable);
        }
        #endregion //IDisposable Members

        /// <summary>
        /// Event handler for TxtBlock Preview(Left) Mouse event.
        /// </summary>
        /// <param name="sender">object reference</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void TxtBlockPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the label checks the radio only while it is enabled, and never unchecks
            // it; the change fires OnChecked as a user click would.
            if (radiobutton.IsEnabled)
            {
                radiobutton.IsChecked = true;
            }
        }

        /// <summary>
        /// Event handler for RadioButton unchecked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecks made by ShowValue are skipped, so only user changes reach OnDataChanged.
            if (!_ShowingValue)
                OnDataChanged();
        }

        /// <summary>
        /// Event handler for RadioButton checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            // Checks made by ShowValue are skipped, so values coming from the data item are not
            // written back as user values.
            if (!_ShowingValue)
                OnDataChanged();
        }

        #endregion
    }
}
