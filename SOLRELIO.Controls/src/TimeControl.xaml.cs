/*
 * Hosts a time spinner, dtTime, that shows a DataItem's value and feeds user edits back to it.
 * Initialize subscribes to the DataItem's PropertyChanged event, and each change is marshalled
 * onto the UI thread. There an IsHot change recolours the spinner, and a Value change is parsed
 * into TimeData, which the control exposes to bindings on itself. Keyboard, text-input,
 * spin-button and value-change handlers mark the item hot through OnDataChanged and push the
 * spinner's Value with SetUserValue, while OnTextChanged sets the item's Status. Dispose detaches
 * the handlers that the constructor and Initialize attached.
 */
namespace SOLRELIO.Controls
{
    using SOLRELIO.Device;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    

    public partial class TimeControl : DataControl
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeControl()
        {
            //Default ctor
            InitializeComponent();
            // Both handlers stay attached for the control's lifetime and are detached again in
            // Dispose.
            dtTime.PreviewTextInput += OnPreviewTextInput;
            dtTime.ValueChanged += this.OnTimeValueChanged;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets whether a Ctrl key was the last key pressed.
        /// </summary>
        public bool IsControlKeyDown { get; set; }

        /// <summary>
        /// Holds the time of construction until the first parsable DataItem Value replaces it.
        /// </summary>
        private DateTime _TimeData = DateTime.Now;
        /// <summary>
        /// Time value shown by the control.
        /// </summary>
        public DateTime TimeData
        {
            get
            {
                return _TimeData;
            }
            set
            {
                _TimeData = value;
                // The notification lets bindings against this control, which is its own
                // DataContext after Initialize, refresh the displayed time.
                OnPropertyChanged("TimeData");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initialize function
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // A definition width of -1 leaves the control's own width unchanged.
            if (Definition.Width != -1)
            {
                this.Width = Definition.Width;
            }
            if (null != this.DataItem)
            {
                // The item starts as Disabled; OnTextChanged later sets it to NotGood, Good or
                // GoodDynamic.
                this.DataItem.Status = SOLRELIO.Core.IOStatus.Disabled;
            }
            if (string.IsNullOrEmpty(Definition.Margin))
            {
                // When the definition has no margin, a left margin of 1 is used.
                this.Margin = new Thickness(1, 0, 0, 0);
            }
            else
            {
                this.SetMargin(this.Definition);
            }
            if (!string.IsNullOrEmpty(Definition.Description))
            {
                // The description is a resource key, resolved to display text through the
                // controller's resource provider.
                dtTime.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }
            // Only a disabled definition is copied; an enabled one leaves Enabled at its current
            // value.
            if (false == Definition.Enabled)
            {
                Enabled = Definition.Enabled;
            }

            // The control binds to itself so XAML bindings can reach TimeData.
            this.DataContext = this;
            if (null != this.DataItem)
            {
                // Dispose removes this handler again.
                this.DataItem.PropertyChanged += this.OnDataItemPropertyChanged;
            }

        }

        private void OnDataChanged()
        {
            if (this.DataItem != null)
            {
                // OnTextChanged and OnLostFocus check IsHot before writing the user's value, and
                // ProcessPropertyChanged paints the spinner yellow when it receives an IsHot
                // change.
                this.DataItem.IsHot = true;
            }
        }
       
        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposable"></param>
        protected override void Dispose(bool disposable)
        {
            // The handlers are removed only on an explicit dispose, but base.Dispose runs in both
            // cases.
            if (disposable)
            {

                if (null != this.DataItem)
                {
                    this.DataItem.PropertyChanged -= this.OnDataItemPropertyChanged;
                }
                dtTime.PreviewTextInput -= OnPreviewTextInput;
                dtTime.ValueChanged -= this.OnTimeValueChanged;
            }

            base.Dispose(disposable);
        }



        /// <summary>
        /// OnDataItemPropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Invoke runs ProcessPropertyChanged synchronously on the dispatcher's thread,
                // whichever thread raised the event, and the caller waits until it finishes.
                this.Dispatcher.Invoke(new System.ComponentModel.PropertyChangedEventHandler(this.ProcessPropertyChanged), sender, e);
            }
            catch (Exception ex)
            {
                // Exceptions from the dispatch or from processing are logged and not passed back
                // to the code that raised the event.
                Logger.Exception("Exception Captured", ex);
            }
        }

        /// <summary>
        /// Process the property change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.DataItem == null)
            {
                this._Log.Info("DTMTimeControl :: ProcessPropertyChanged : DataItem is null.");
                return;
            }

            // A hot item shows a yellow background; in any other state it shows white.
            if (e.PropertyName == "IsHot")
            {
                if (this.DataItem.IsHot == true)
                {
                    dtTime.Background = System.Windows.Media.Brushes.Yellow;
                }
                else
                {
                    dtTime.Background = System.Windows.Media.Brushes.White;
                }
            }

            if (e.PropertyName == "Value" && this.DataItem.Value != null)
            {
                DateTime dateTimeValue;
                // The value is parsed from its string form, so "10:30:00" gives today's date at
                // 10:30. If parsing fails, TimeData keeps its previous value.
                if (DateTime.TryParse(this.DataItem.Value.ToString(), out dateTimeValue) == false)
                {
                    this._Log.Error(string.Format("DTMTimeControl :: ProcessPropertyChanged:Unable to Convert DataItem to Date Time Format for value {0}", this.DataItem.Value));
                    return;
                }

               
                TimeData = dateTimeValue;
                
            }
        }
        
        /// <summary>
        /// OnKeyUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            DateTimeUpDown dateTimeText = sender as DateTimeUpDown;
            // Keystrokes count as edits only when the spinner is editable.
            if (dateTimeText.IsEditable)
            {
              
                // OnKeyDown sets IsControlKeyDown, which is true only when the last key pressed
                // was a Ctrl key itself.
                if (Key.V == e.Key && IsControlKeyDown)
                {
                    this.OnDataChanged();
                }

                // This check reads the live modifier state and needs Ctrl to be the only modifier
                // held, so Ctrl+Shift+X does not match.
                if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.OnDataChanged();
                }

                // Backspace and Delete change the text, so they also mark the item hot.
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    this.OnDataChanged();
                }
            }
        }



        /// <summary>
        /// OnKeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Any key other than Left or Right Ctrl clears the flag, so it lasts only until the
            // next key-down.
            if (Key.LeftCtrl == e.Key || Key.RightCtrl == e.Key)
            {
                IsControlKeyDown = true;
            }
            else
            {
                IsControlKeyDown = false;
            }

            if (IsControlKeyDown && Key.V == e.Key)
            {
                this.OnDataChanged();
            }

            if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.OnDataChanged();
            }

            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                this.OnDataChanged();
            }

            DateTimeUpDown dateTimeText = (DateTimeUpDown)sender;
            if (dateTimeText != null)
            {
                // Setting Handled swallows the key, so a read-only or disabled spinner cannot be
                // edited from the keyboard.
                if (!dateTimeText.IsEditable || !dateTimeText.IsEnabled)
                {
                    e.Handled = true;
                }
            }
        }
       
        /// <summary>
        /// OnTextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag is cleared on every text change, before the other checks, even when the
            // method returns early.
            this.DataItem.IsInvalidData = false;
            if (this.Device == null)
            {
                this._Log.Error(string.Format("TimeControl :: OnTextChanged : OnText Changed event failed for DataItem {0}. Device is Null", this.DataItem));
                return;
            }

            SOLRELIO.Common.VariableDefinition variableDefinition = ((IDeviceBase)this.Device).GetVariableDefinition(this.DataItem.Name);
            if (variableDefinition == null)
            {
                this._Log.Error(string.Format("TimeControl:: OnTextChanged : OnText Changed event failed for DataItem {0}. Failed to get variable definition for {1}", this.DataItem, this.DataItem.Name));
                return;
            }


            // For a hot item the status becomes NotGood, its pending user-changed value is
            // cleared, and the Good and GoodDynamic logic below is skipped.
            if (this.DataItem.IsHot == true)
            {
                this.DataItem.ValidationError = string.Empty;
                this.DataItem.Status = SOLRELIO.Core.IOStatus.NotGood;
                this.DataItem.SetUserChangedValue(null);

                // After a spin-button click the new Value is pushed at once. The flag is then
                // reset, so only that one text change is treated as a spin.
                if(_IsIncreseDecreaseValue)
                {
                    DateTimeUpDown TimeText = sender as DateTimeUpDown;
                    if (null != this.DataItem)
                    {
                        this.DataItem.SetUserValue(TimeText.Value);
                    }
                    _IsIncreseDecreaseValue = false;
                }

                return;
            }

            // When the item is not hot and has no value, it shows as Disabled.
            if (this.DataItem.Value == null)
            {
                this.DataItem.Status = SOLRELIO.Core.IOStatus.Disabled;
                return;
            }

            // GoodDynamic needs both the variable's storage type "Dynamic" and a definition marked
            // dynamic; either one alone gives Good.
            if (variableDefinition.StorageType == "Dynamic" && this.Definition.IsDynamic == true)
            {
                this.DataItem.Status = SOLRELIO.Core.IOStatus.GoodDynamic;
                this.DataItem.IsDynamicData = true;
            }
            else
            {
                this.DataItem.Status = SOLRELIO.Core.IOStatus.Good;
            }

        }

        /// <summary>
        /// The increase and decrease buttons set this flag, and the next text change on a hot item
        /// consumes it.
        /// </summary>
        private bool _IsIncreseDecreaseValue = false;
        private void OnIncreaseButtonClick(object sender, RoutedEventArgs e)
        {
           // The flag is set before the item is marked hot, so the text change that follows the
           // spin takes the spin branch in OnTextChanged.
           _IsIncreseDecreaseValue=true;
            this.OnDataChanged();
            
        }
        private void OnDecreaseButtonClick(object sender, RoutedEventArgs e)
        {
            _IsIncreseDecreaseValue = true;
            this.OnDataChanged();
            
        }

        /// <summary>
        /// OnLostFocus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            DateTimeUpDown dateTime = sender as DateTimeUpDown;
            
            if (this.DataItem == null || this.Device==null)
            {
                Logger.Error("TextControl :: OnLostFocus : OnLostFocus event failed. DataItem or Device is Null");
                return;
            }
            // Leaving the field clears any invalid marker and validation message before the value
            // is committed.
            this.DataItem.IsInvalidData = false; 
            this.DataItem.ValidationError = string.Empty;

            // The spinner's Value is committed on focus loss only for a hot item, so untouched
            // values are not written back.
            if (this.DataItem.IsHot)
            {
                this.DataItem.SetUserValue((dateTime).Value);
            }

        }

        private void OnTimeValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DateTimeUpDown dateTime = sender as DateTimeUpDown;
            // New spinner values reach the item only once it holds a device value; until then they
            // are not written.
            if (this.DataItem != null && this.DataItem.DeviceValue != null)
            {
                this.DataItem.SetUserValue((dateTime).Value);
            }
        
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            DateTimeUpDown dateTime = sender as DateTimeUpDown;
            // Any character typed into an editable spinner marks the item hot.
            if (dateTime.IsEditable)
            {
                
                OnDataChanged();
            }

        }

        #endregion
    }
}
