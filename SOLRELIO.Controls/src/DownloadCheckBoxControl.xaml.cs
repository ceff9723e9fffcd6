/*
 * Drives a WPF check box with a clickable label and a status image, bound to a DataItem that
 * Initialize obtains from the Controller and sets as DataContext; Initialize must run before the
 * other members do anything useful. Every public setter repeats itself on the Dispatcher when
 * called off the UI thread, because WPF elements may only be touched from their owning thread. A
 * check or uncheck ends in OnDataChanged, which takes one of two paths. When the definition is
 * neither AutoWrite nor IsDefault, it compares the user value with DeviceValue and marks a
 * difference with a yellow label and a status. Otherwise it writes the value to the device
 * asynchronously and clears the mark on success. Dispose removes the handlers added in the
 * constructor and in Initialize.
 */
namespace SOLRELIO.Controls
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using SOLRELIO.Client;
	using SOLRELIO.Common;
	using SOLRELIO.Configuration;
	using SOLRELIO.Core;
	using SOLRELIO.Data;
	using SOLRELIO.Device;
	using SOLRELIO.Util;
	using Delegates = SOLRELIO.Delegates;

	/// <summary>
	/// DownloadCheckBox.
	/// </summary>
	public partial class DownloadCheckBox : DataControl
	{
		#region Private Members

		/// <summary>
		/// Image source
		/// </summary>
		private ImageSource _Source;

		#endregion Private Members

		#region Properties

		/// <summary>
		/// gets or sets a value indicating whether the control enabled
		/// </summary>
		public override bool Enabled
		{
			// Enabled reports and sets the state of the whole grid, not only the check box, so the
			// label and the image follow it too.
			get
			{
				return this.DownloadCheckBoxGrid.IsEnabled;
			}
			set
			{
				// Dispatcher.Invoke is synchronous, so a caller on another thread waits until the
				// grid has been updated.
				if (!this.Dispatcher.CheckAccess())
				{
					this.Dispatcher.Invoke(() => this.DownloadCheckBoxGrid.IsEnabled = value);
				}
				else
				{
					this.DownloadCheckBoxGrid.IsEnabled = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets image source
		/// </summary>
		public ImageSource Source
		{
			get
			{
				return this._Source;
			}

			set
			{
				this._Source = value;
				// The notification is raised on every set, even when the new image equals the old
				// one, so bindings on Source always refresh.
				this.OnPropertyChanged("Source");
			}
		}

		#endregion Properties

		#region Constructor And Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadCheckBox"/> class.
		/// </summary>
		public DownloadCheckBox()
		{
			// InitializeComponent creates the named elements, so it must run before the handlers
			// below are attached to them.
			this.InitializeComponent();
			this.DownloadCheckBoxText.Checked += new RoutedEventHandler(this.OnChecked);
			this.DownloadCheckBoxText.Unchecked += new RoutedEventHandler(this.OnUnChecked);
			// Clicks on the label text toggle the box, so the label acts as part of the check box.
			this.Downloadtxtblock.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.TextblockPreviewMouseLeftButtonDown);
		}
		
		///<summary>
		///Event handler method for Textblock.PreviewMouseLeftButtonDown 
		///</summary>
		///<param name="sender">Object which raised the event</param>
		///<param name="e">Contains the event data</param>
		private void TextblockPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			// A disabled box ignores label clicks as well. An indeterminate (null) IsChecked is
			// not equal to true, so such a click sets the box to checked.
			if (this.DownloadCheckBoxText.IsEnabled)
			{
				if (this.DownloadCheckBoxText.IsChecked == true)
				{
					// Changing IsChecked raises Checked or Unchecked, which both end in
					// OnDataChanged, so a label click follows the same path as a click on the box.
					this.DownloadCheckBoxText.IsChecked = false;
				}
				else
				{
					this.DownloadCheckBoxText.IsChecked = true;
				}
			}         
        }
        #endregion Constructor And Destructor

        #region Methods

        /// <summary>
        /// Checks the checkbox.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void CheckBoxChecked(bool value)
        {
			// Both Definition and DataItem are written below, so neither may be null.
			if (Definition == null || this.DataItem == null)
			{
                _Log.Error("DownloadCheckBox:: CheckBoxChecked : Check Box Checked event failed. Definition or DataItem is Null", LogType.FileOnly);
				return;
			}

			// Off the UI thread the method calls itself again through the dispatcher, and the
			// second call then takes this branch.
			if (this.Dispatcher.CheckAccess())
			{
				if (value)
				{
					this.Definition.IsDefault = true;
					this.DownloadCheckBoxText.IsChecked = true;
				}
				else
				{
					this.Definition.IsDefault = false;
					this.DownloadCheckBoxText.IsChecked = false;
				}

				this.DataItem.Checked = value;
				this.DataItem.Value = value;
			}
			else
			{
				this.Dispatcher.Invoke(() => this.CheckBoxChecked(value));
			}
        }

        /// <summary>
        /// Determines whether [is checked].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if value is checked; otherwise, <c>false</c>.
        /// </returns>
        public bool IsChecked()
        {
			if (this.Dispatcher.CheckAccess())
			{
				// The box must hold true or false, because Nullable.Value throws when IsChecked is
				// null.
				return this.DownloadCheckBoxText.IsChecked.Value;
			}
			else
			{
				// This Invoke overload returns the delegate's result, so the caller still receives
				// the checked state synchronously.
				return this.Dispatcher.Invoke(() => this.IsChecked());
			}
        }
        
		/// <summary>
		/// Sets the data item checked.
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public void SetDataItemChecked(bool value)
		{
			// Value and DeviceValue must already be non-null, even though the method overwrites
			// both.
			if (this.DataItem == null || this.DataItem.Value == null || this.DataItem.DeviceValue == null)
			{
                _Log.Error("DownloadCheckBox:: SetDataItemChecked : Failed to set DataItem checked. DataItem is Null", LogType.FileOnly);
				return;
			}

			if (this.Dispatcher.CheckAccess())
			{
				this.DownloadCheckBoxText.IsChecked = value;

				this.DataItem.Checked = value;
				this.DataItem.Value = value;
				// Value and DeviceValue get the same value, so a later comparison in OnDataChanged
				// or OnUserValueChanged finds them equal and clears the highlight.
				this.DataItem.DeviceValue = value;
			}
			else
			{
				this.Dispatcher.Invoke(() => this.SetDataItemChecked(value));
			}
		}

		/// <summary>
		/// Sets the data item enabled.
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public void SetDataItemEnabled(bool value)
		{
			if (this.DataItem == null)
			{
                _Log.Error("DownloadCheckBox:: SetDataItemChecked : Failed to set DataItem. DataItem is Null", LogType.FileOnly);
				return;
			}

			if (this.Dispatcher.CheckAccess())
			{
				// Only the check box is disabled here. Label clicks still stop working because the
				// label handler checks the box's IsEnabled.
				this.DownloadCheckBoxText.IsEnabled = value;
				this.DataItem.Enabled = value;
			}
			else
			{
				this.Dispatcher.Invoke(() => this.SetDataItemEnabled(value));
			}
		}

		/// <summary>
		/// Sets the tool tip.
		/// </summary>
		public void SetToolTip()
		{
			if (Definition == null || this.Controller == null || this.Controller.ResourceProvider == null)
			{
                _Log.Error("DownloadCheckBox:: SetToolTip : Failed to set tooltip. Definition or Controller is Null", LogType.FileOnly);
				return;
			}

			if (this.Dispatcher.CheckAccess())
			{
				// Description is a resource key that the Controller's resource provider resolves.
				// The label, by contrast, is resolved through the Device's provider.
				if (!string.IsNullOrEmpty(this.Definition.Description))
				{
					this.DownloadCheckBoxText.ToolTip = this.Controller.ResourceProvider.GetString(this.Definition.Description);
				}
				else
				{
					// With no description, a collapsed ToolTip is assigned, so hovering shows
					// nothing instead of an empty popup.
					ToolTip toolTip = new ToolTip();
					toolTip.Visibility = Visibility.Collapsed;
					this.DownloadCheckBoxText.ToolTip = toolTip;
				}
			}
			else
			{
				this.Dispatcher.Invoke(() => this.SetToolTip());
			}
		}
		
		/// <summary>
		/// Sets the backgroundempty.
		/// </summary>
		public void SetBackgroundempty()
		{
			if (this.Dispatcher.CheckAccess())
			{
				// DataItem is used without a null check, so this may only be called after
				// Initialize has set it.
				this.Downloadtxtblock.Background = null;
				DataItem.Status = IOStatus.Good;
			}
			else
			{
				this.Dispatcher.Invoke(() => this.SetBackgroundempty());
			}
		}
        #endregion Methods

        #region Event Handler

        /// <summary>
        /// Called when [un checked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnChecked(object sender, RoutedEventArgs e)
		{
			// Both handlers call one method that reads the current IsChecked, so check and uncheck
			// need no separate logic.
			this.OnDataChanged();
		}

		/// <summary>
		/// Called when [checked].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void OnChecked(object sender, RoutedEventArgs e)
		{
			this.OnDataChanged();
		}

		/// <summary>
		/// Changes the culture of the control based on the resource information obtained from the resource provider.
		/// </summary>
		/// <param name="culture">
		/// The parameter contains the culture language ('en-US'|'fr-FR'|...).
		/// </param>
		public override void OnCultureChanged(string culture)
		{
			// The base class updates first, and then the label text is fetched again for the new
			// culture.
			base.OnCultureChanged(culture);

			if (this.Device == null || this.Device.ResourceProvider == null || Definition == null)
			{
                _Log.Error(string.Format("DownloadCheckBox:: OnCultureChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture), LogType.FileOnly);
				return;
			}

			// Label is a resource key, so the text follows whichever language the Device's
			// provider currently serves.
			this.Downloadtxtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
		}

		/// <summary>
		/// Initializes control with its initial values.
		/// </summary>
		public override void Initialize()
		{
			// Device, its Package and its ResourceProvider are required. If any is missing, the
			// control stays unbound and no handlers are attached.
			if (this.Device == null || this.Device.Package == null || this.Device.ResourceProvider == null)
			{
                _Log.Error("DownloadCheckBox:: Initialize : Failed to intialize. Device is Null", LogType.FileOnly);
				return;
			}

			if (this.Controller == null || this.Controller.ResourceProvider == null || Definition == null || Definition.DataItem == null)
			{
                _Log.Error("DownloadCheckBox:: Initialize : Failed to intialize. Controller or Definition is Null", LogType.FileOnly);
				return;
			}

			// The same item becomes both the field and the DataContext. OnDataChanged later reads
			// it back through DataContext, so the two must stay in sync.
			this.DataItem = this.Controller.GetOrCreateBindableDataItem(this.Definition.DataItem) as DataItem;
			this.DataContext = this.DataItem;
			this.DataItem.Status = IOStatus.Good;
            Source = DataItem.Source;
            this.Downloadtxtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
			this.DownloadCheckBoxText.IsEnabled = Definition.Enabled;
			// IsDefault forces the box to checked, and otherwise the current state is kept.
			// Because the constructor has already attached the Checked handler, a change from
			// unchecked here runs OnDataChanged. With IsDefault set, OnDataChanged takes the
			// device-write path.
			this.DownloadCheckBoxText.IsChecked = this.Definition.IsDefault ? true : this.DownloadCheckBoxText.IsChecked;

			// A Width of -1 means no width is configured, and the control keeps its layout width.
			// For example, a Width of 200 sets both the control and the label to 200.
			if (this.Definition.Width != -1)
            {
                this.Width = Definition.Width;
				this.Downloadtxtblock.Width = this.Definition.Width;
            }

			// Margins are applied only when the definition is a CheckBoxDefinition, and other
			// definition types skip SetMargin.
			var checkboxDefinition = this.Definition as CheckBoxDefinition;

			if (!string.IsNullOrEmpty(this.Definition.Description))
			{
				this.DownloadCheckBoxText.ToolTip = this.Controller.ResourceProvider.GetString(this.Definition.Description);
			}
			else
			{
				ToolTip toolTip = new ToolTip();
				toolTip.Visibility = Visibility.Collapsed;
				this.DownloadCheckBoxText.ToolTip = toolTip;
			}

			if (checkboxDefinition != null)
			{
				this.SetMargin(checkboxDefinition);
			}

			// The PropertyChanged subscription is added after the item is configured, and Dispose
			// removes it.
			this.DataItem.PropertyChanged += new PropertyChangedEventHandler(this.DataItemPropertyChanged);

			// Visible collapses the box, the label and the status image together.
			this.DownloadCheckBoxText.Visibility = Definition.Visible? Visibility.Visible : Visibility.Collapsed;
			this.Downloadtxtblock.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
			this.DownloadStatusImage.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;

			// When an EnableIf expression is present and the device's feature set does not match
			// it, the control, the box and the label are disabled. This overrides the
			// Definition.Enabled value applied above.
			if (!string.IsNullOrEmpty(this.Definition.EnableIf) && !this.Device.IsFeatureSetMatch(this.Definition.EnableIf))
			{
				this.IsEnabled = false;
				this.DownloadCheckBoxText.IsEnabled = false;
				Downloadtxtblock.IsEnabled = false;
			}

			// This assignment replaces the one made from Visible, so Enabled decides whether the
			// status image is shown. For example, Visible false with Enabled true leaves the image
			// visible while the box and the label are collapsed.
			this.DownloadStatusImage.Visibility = Definition.Enabled ? Visibility.Visible : Visibility.Collapsed;

			// The control follows later language switches from the Device's provider, and Dispose
			// detaches this handler.
			this.Device.ResourceProvider.LanguageChanged += new SOLRELIO.Localization.LanguageChangedDelegate(this.ResourceProviderLanguageChanged);
		}
		
		/// <summary>
		/// Resources the provider language changed.
		/// </summary>
		/// <param name="culture">The culture.</param>
		private void ResourceProviderLanguageChanged(string culture)
		{
			// The guard and the refresh are the same as in OnCultureChanged, so a language switch
			// and a culture change give the same label text.
			if (this.Device == null || this.Device.ResourceProvider == null || Definition == null)
			{
                _Log.Error(string.Format("DownloadCheckBox:: ResourceProviderLanguageChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture), LogType.FileOnly);
				return;
			}

			this.Downloadtxtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
		}
        
		/// <summary>
		/// Data item Property changed event handler to invoke ProcessPropertyChanged method
		/// </summary>
		/// <param name="sender">
		/// The parameter contain sender of this event.
		/// </param>
		/// <param name="e">
		/// The parameter contains the property changed event arguments.
		/// </param>
		protected override void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// PropertyChanged may be raised on any thread, and Invoke blocks that thread until the
			// UI has processed the change.
			if (this.Dispatcher.CheckAccess())
			{
				this.ProcessPropertyChanged(sender, e);
			}
			else
			{
				this.Dispatcher.Invoke(new PropertyChangedEventHandler(this.ProcessPropertyChanged), new object[] { sender, e });
			}
		}

		/// <summary>
		/// Method to process property changed events
		/// </summary>
		/// <param name="sender">
		/// The parameter contain sender of this event.
		/// </param>
		/// <param name="e">
		/// The parameter contains the property changed event arguments.
		/// </param>
		private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes raised by a DataItem are processed, and any other sender is logged and
			// ignored.
			DataItem dataItem = sender as DataItem;
            

			if (dataItem == null)
			{
                _Log.Error("DownloadCheckBox:: ProcessPropertyChanged : Failed to typecast sender as DataItem. DataItem is Null", LogType.FileOnly);
				return;
			}

			if (e.PropertyName == "Value")
			{
				// The check reads the control's DataItem field, not the sender.
				if (this.DataItem.Value == null)
				{
                    _Log.Error("DownloadCheckBox:: ProcessPropertyChanged : Process Property changed failed. DataItem value is Null", LogType.FileOnly);
					return;
				}
				bool dataItemValue = true;
                string itemvalue = string.Empty;
                // Numeric strings are mapped to boolean text first. For example, "1" becomes
                // "true" and "0" becomes "false", while "True" or "false" pass through and are
                // parsed case-insensitively.
                if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                {
                    itemvalue = (this.DataItem.Value.ToString() == "1") ? "true" : "false";
                }
                else
                {
                    itemvalue = this.DataItem.Value.ToString();
                }
                // If parsing fails, for example on "2", TryParse sets dataItemValue to false, so
                // the box becomes unchecked despite the initial true.
                if (!bool.TryParse(itemvalue, out dataItemValue))
				{
					_Log.Debug(string.Format("DownloadCheckBox:: ProcessPropertyChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value), LogType.FileOnly);
				}

				// Setting IsChecked to a new state also raises Checked or Unchecked, which runs
				// OnDataChanged.
				this.DownloadCheckBoxText.IsChecked = dataItemValue;

                // An uncheck therefore runs both OnDataChanged, through the event, and
                // OnUserValueChanged.
                if (this.DownloadCheckBoxText.IsChecked == false)
				{
					this.OnUserValueChanged();
				}
			}

			if (e.PropertyName == "IsHot")
			{
                // Visibility is copied from the sender, while IsHot is read from the control's own
                // DataItem.
                Visible = dataItem.Visible;
                if (!DataItem.IsHot)
				{
                    // This already runs on the UI thread, so SetBackgroundempty acts directly. It
                    // also resets the status to Good.
                    SetBackgroundempty();
				}
				else
				{
					this.Downloadtxtblock.Background = new SolidColorBrush(Colors.Yellow);
				}
			}
		}
		
		/// <summary>
		/// Handles Event Changed Event
		/// </summary>
		private void OnDataChanged()
		{
			// The item is taken from DataContext, as set in Initialize, so a control that was
			// never initialized logs an error and stops here.
			DataItem bindableDataItem = this.DataContext as DataItem;

			if (bindableDataItem == null || Definition == null)
			{
                _Log.Error("DownloadCheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem.DataItem Or Definition is Null.", LogType.FileOnly);
				return;
			}

            // The user value is recorded before any comparison or write, and IsChecked must not be
            // null here.
            bindableDataItem.SetUserValue(DownloadCheckBoxText.IsChecked.Value);
			bindableDataItem.Checked = this.DownloadCheckBoxText.IsChecked.Value;
			var definition = this.Definition as CheckBoxDefinition;

			if (definition == null)
			{
                _Log.Error(string.Format("DownloadCheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", this.Definition), LogType.FileOnly);
				return;
			}

			// This path compares and marks only, without writing to the device. AutoWrite or
			// IsDefault leads instead to the write further below.
			if (!definition.AutoWrite && !Definition.IsDefault)
			{
				bool deviceItemValue;
				bool itemValue = true;
                // When DeviceValue is null, deviceValue stays "true". For example, a null
                // DeviceValue with the box unchecked counts as a mismatch.
                string deviceValue = "true";
				string dataItemValue = string.Empty;
				
				if (this.DataItem.DeviceValue != null)
				{
					if (this.DataItem == null || this.DataItem.DeviceValue == null)
					{
                        _Log.Debug(string.Format("DownloadCheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. DataItem is Null", this.Definition), LogType.FileOnly);
						return;
					}
                    if (this.DataItem.DeviceValue.ToString() == "1" || this.DataItem.DeviceValue.ToString() == "0")
                    {
                        deviceValue = (this.DataItem.DeviceValue.ToString() == "1") ? "true" : "false";
                    }
                    else
                    {
                        deviceValue = this.DataItem.DeviceValue.ToString();
                    }
				}

				// DataItem.Value must be non-null here, because ToString is called on it directly.
				if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                {
                    dataItemValue = (this.DataItem.Value.ToString() == "1") ? "true" : "false";
                }
                else
                {
                    dataItemValue = this.DataItem.Value.ToString();
                }

				// The variable definition is looked up by item name, and without it the method
				// returns before any highlight or status changes.
				VariableDefinition variableDefinition = this.Device.GetVariableDefinition(this.DataItem.Name);

				if (variableDefinition == null)
				{
                    _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Failed to get variable definition for {1}", this.Definition, this.DataItem.Name), LogType.FileOnly);
					return;
				}

				// A DeviceValue that cannot be parsed becomes false through TryParse. It is logged
				// at debug level only, and the comparison goes on.
				if (!bool.TryParse(deviceValue, out deviceItemValue))
				{
					_Log.Debug(string.Format("DownloadCheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.DeviceValue), LogType.FileOnly);
				}

				if (!bool.TryParse(dataItemValue, out itemValue))
				{
					_Log.Debug(string.Format("DownloadCheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value), LogType.FileOnly);
				}

				// For example, DeviceValue "1" with Value false compares "true" against "false",
				// so the label turns yellow with status Modified. The second ToolTip assignment
				// replaces the first, leaving the text "Value Changed".
				if (deviceItemValue != itemValue)
				{
					bindableDataItem.IsHot = true; //Is For Download Tool
					this.DataItem.IsHot = true; //Is For Download Tool
					
					this.Downloadtxtblock.Background = new SolidColorBrush(Colors.Yellow);
                    this.DataItem.Status = IOStatus.Modified;
                    DownloadStatusImage.ToolTip = Visibility.Visible;
                    DownloadStatusImage.ToolTip = "Value Changed";
				}
				else
				{
					// Equal values clear the highlight. The status becomes DynamicVariable when
					// the variable's storage is "Dynamic" and the definition is dynamic; otherwise
					// it becomes Good.
					if (variableDefinition.StorageType == "Dynamic" && Definition.IsDynamic)
					{
						bindableDataItem.IsHot = false; //Is For Download Tool
						this.DataItem.IsHot = false; //Is For Download Tool
						this.Downloadtxtblock.Background = null;
						this.DataItem.Status = IOStatus.DynamicVariable;
					}
					else
					{
						bindableDataItem.IsHot = false; //Is For Download Tool
						this.DataItem.IsHot = false; //Is For Download Tool
						this.Downloadtxtblock.Background = null;
						
						if (variableDefinition.StorageType == "Dynamic" && Definition.IsDynamic)
						{
							this.DataItem.Status = IOStatus.DynamicVariable;
						}
						else
						{
							this.DataItem.Status = IOStatus.Good;
						}
					}
				}
				// The return keeps this path from reaching the device write below.
				return;
			}
			
			// This is the write path, used when AutoWrite or IsDefault is set. It sends the item's
			// current Value, so Value must already hold the user's choice.
			if (this.Device == null || this.DataItem == null || this.DataItem.Definition == null)
			{
                _Log.Error("DownloadCheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem or DataItem.Definition is Null", LogType.FileOnly);
				
				return;
			}

			// The collection holds one entry, keyed by the data item definition's name.
			ItemValueCollection itemValues = new ItemValueCollection();
			itemValues.Add(new ItemValue(this.DataItem.Definition.Name, this.DataItem.Value));
			// The callback may come from another thread. The label background is set through the
			// dispatcher.
			this.Device.WriteAsync(new OperationContext() { OperationMode = OperationMode.Online }, itemValues, delegate(WriteResponse writeResponse)	
			{
				// The callback may run on another thread. Only the background is marshalled there,
				// while IsHot and Status are set on the callback's thread. A failed write only
				// logs, so the highlight and the status stay as they were.
				if (StatusCode.IsGood(writeResponse.Status))
				{
					bindableDataItem.IsHot = false; //Is For Download Tool
					this.DataItem.IsHot = false; //Is For Download Tool
					this.Dispatcher.Invoke(() => this.Downloadtxtblock.Background = null);
					this.DataItem.Status = IOStatus.Good;
				}
				else
				{
                    _Log.Error(string.Format("DownloadCheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", this.DataItem.Name), LogType.FileOnly);
				}
			});
		}

		/// <summary>
		/// Dispose Method
		/// </summary>
		/// <param name="disposable">
		/// The parameter contains true or false to dispose.
		/// </param>
		protected override void Dispose(bool disposable)
		{
			// The handlers are removed with new delegate instances. This works because delegates
			// with the same target and method compare as equal.
			if (disposable)
			{
				this.DownloadCheckBoxText.Checked -= new RoutedEventHandler(this.OnChecked);
				this.DownloadCheckBoxText.Unchecked -= new RoutedEventHandler(this.OnUnChecked);
			    this.Downloadtxtblock.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.TextblockPreviewMouseLeftButtonDown);
				if (this.Device != null && this.Device.ResourceProvider != null)
				{
					this.Device.ResourceProvider.LanguageChanged -= new SOLRELIO.Localization.LanguageChangedDelegate(this.ResourceProviderLanguageChanged);
				}

				if (this.DataItem != null)
				{
					this.DataItem.PropertyChanged -= new PropertyChangedEventHandler(this.DataItemPropertyChanged);
				}

                // After Definition and Controller are cleared, later calls hit the null guards and
                // log instead of acting.
                Definition = null;
                Controller = null;
			}

			// Base cleanup runs after this control's own detaching.
			base.Dispose(disposable);
		}

        /// <summary>
        /// Handles event on user value changed
        /// </summary>
        private void OnUserValueChanged()
        {
			// This mirrors OnDataChanged but does not call SetUserValue. It returns when
			// DeviceValue is null, reports a mismatch as Changed, and shows "Dynamic Value" for
			// matching dynamic variables.
			DataItem bindableDataItem = this.DataContext as DataItem;
			if (bindableDataItem == null || Definition == null)
			{
                _Log.Error("DownloadCheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem. DataItem Or Definition Null", LogType.FileOnly);
				return;
			}

			// The cast to bool throws if IsChecked is null, so the box must not be indeterminate
			// here.
			bindableDataItem.Checked = (bool)DownloadCheckBoxText.IsChecked;
			var definition = this.Definition as CheckBoxDefinition;

			if (definition == null)
			{
                _Log.Error(string.Format("DownloadCheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", this.Definition), LogType.FileOnly);
				return;
			}

			if (!definition.AutoWrite && !Definition.IsDefault)
			{
				bool deviceItemValue;
				bool itemValue = true;
				string deviceValue = string.Empty;
				string dataItemValue = string.Empty;
				
				// Unlike OnDataChanged, a null DeviceValue stops the method here instead of
				// comparing as "true".
				if (this.DataItem == null || this.DataItem.DeviceValue == null)
				{
                    _Log.Error(string.Format("DownloadCheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. DataItem is Null", this.Definition), LogType.FileOnly);
					return;
				}

				if (this.DataItem.DeviceValue.ToString() == "1" || this.DataItem.DeviceValue.ToString() == "0")
                {
                    deviceValue = (this.DataItem.DeviceValue.ToString() == "1") ? "true" : "false";
                }
                else
                {
                    deviceValue = this.DataItem.DeviceValue.ToString();
                }

                // The same "1" and "0" mapping as for DeviceValue lets a numeric Value match a
                // boolean device value.
                if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                {
                    dataItemValue = (this.DataItem.Value.ToString() == "1") ? "true" : "false";
                }
                else
                {
                    dataItemValue = this.DataItem.Value.ToString();
                }

				VariableDefinition variableDefinition = this.Device.GetVariableDefinition(this.DataItem.Name);

				if (variableDefinition == null)
				{
                    _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Failed to get variable definition for {1}", this.Definition, this.DataItem.Name), LogType.FileOnly);
					return;
				}

				if (!bool.TryParse(deviceValue, out deviceItemValue))
				{
					_Log.Debug(string.Format("DownloadCheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.DeviceValue), LogType.FileOnly);
				}
				if (!bool.TryParse(dataItemValue, out itemValue))
				{
					_Log.Debug(string.Format("DownloadCheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value), LogType.FileOnly);
				}

				// A mismatch here sets status Changed and the yellow label, with the final tooltip
				// text "Value Changed".
				if (deviceItemValue != itemValue)
				{
					bindableDataItem.IsHot = true; //Is For Download Tool
					this.DataItem.IsHot = true; //Is For Download Tool
					this.Downloadtxtblock.Background = new SolidColorBrush(Colors.Yellow);
					this.DataItem.Status = IOStatus.Changed;
                    DownloadStatusImage.ToolTip = Visibility.Visible;
                    DownloadStatusImage.ToolTip = "Value Changed";
				}
				else
				{
					// Equal values on a dynamic variable also set the status image tooltip to
					// "Dynamic Value".
					if (variableDefinition.StorageType == "Dynamic" && Definition.IsDynamic)
					{
						bindableDataItem.IsHot = false; //Is For Download Tool
						this.DataItem.IsHot = false; //Is For Download Tool
						this.Downloadtxtblock.Background = null;
						this.DataItem.Status = IOStatus.DynamicVariable;
                        DownloadStatusImage.ToolTip = Visibility.Visible;
                        DownloadStatusImage.ToolTip = "Dynamic Value";
					}
					else
					{
						bindableDataItem.IsHot = false; //Is For Download Tool
						this.DataItem.IsHot = false; //Is For Download Tool
						this.Downloadtxtblock.Background = null;
						
						if (variableDefinition.StorageType == "Dynamic" && Definition.IsDynamic)
						{
							this.DataItem.Status = IOStatus.DynamicVariable;
						}
						else
						{
							this.DataItem.Status = IOStatus.Good;
						}
					}
				}
				return;
			}
			
			// This write path runs when AutoWrite or IsDefault is set, and it needs Device and the
			// item's definition.
			if (this.Device == null || this.DataItem == null || this.DataItem.Definition == null)
			{
                _Log.Error("DownloadCheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem or DataItem.Definition is Null", LogType.FileOnly);
				return;
			}

			var values = new ItemValueCollection();
			values.Add(new ItemValue(this.DataItem.Definition.Name, this.DataItem.Value));
			this.Device.WriteAsync(new OperationContext() { OperationMode = OperationMode.Online }, values, delegate(WriteResponse writeResponse)
			{
                // A null response is ignored, so the highlight and the status stay unchanged.
                if (writeResponse == null)
                {
                    return;
                }
				// On a good status, hot flags are cleared and the label background is reset
				// through the dispatcher. A bad status is only logged.
				if (StatusCode.IsGood(writeResponse.Status))
				{
					bindableDataItem.IsHot = false; //Is For Download Tool
					this.DataItem.IsHot = false; //Is For Download Tool
					this.Dispatcher.Invoke(() => this.Downloadtxtblock.Background = null);
					this.DataItem.Status = IOStatus.Good;
				}
				else
				{
                    _Log.Error(string.Format("DownloadCheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", this.DataItem.Name), LogType.FileOnly);
				}
			});
		}

		#endregion Event Handler
	}
}
