/*
 * A WPF text-entry control that links one device data item to a TextBox, filters keystrokes by the
 * variable's data type and validator definitions, and tracks whether the user has edited the
 * value. Initialize must run after construction: it subscribes to the data item, sets tooltips,
 * alignment and width, picks a layout style from the definition type and applies it. The key and
 * text-input handlers mark the data item hot through OnDataChanged. The hot flag then decides
 * whether OnTextChanged and OnLostFocus run the validators from GetValidators or only set a
 * display status. Per-character filtering goes through ValidateControlInput, and a true result
 * from it blocks the character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.Util;
using System.ComponentModel;
using SOLRELIO.Configuration;
using SOLRELIO.Validators;
using System.Text.RegularExpressions;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for TextControl.xaml
    /// </summary>
    public partial class TextControl : DataControl
    {
        #region Private Member
        /// <summary>
        /// An empty tooltip created in Initialize with Visibility set to Collapsed, assigned to the
        /// TextBox or the status image when no description text is available for them.
        /// </summary>
        private ToolTip _ToolTip;
        #endregion Private Member

        #region Properties
        /// <summary>
        /// Set by OnPreviewKeyDown on each key press: true only when Shift is the sole modifier
        /// held, so Shift+Ctrl counts as false.
        /// </summary>
        private bool IsShiftKey { get; set; }

        /// <summary>
        /// Reads and writes the enabled state of TextGrid. A write from a non-UI thread is
        /// marshalled synchronously through the dispatcher, because WPF elements may only be
        /// touched on the thread that owns them.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return TextGrid.IsEnabled;
            }
            set
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => { TextGrid.IsEnabled = value; }));
                    return;
                }
                TextGrid.IsEnabled = value;
            }
        }

        /// <summary>
        /// Set to true by OnKeyDown when the key just pressed is left or right Ctrl, and reset to
        /// false by any other key that reaches that handler; OnKeyUp reads it to recognise Ctrl+V.
        /// </summary>
        public bool IsControlKeyDown { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public TextControl()
            : base()
        {
            // InitializeComponent must run first so the XAML-defined Text box exists before
            // handlers are attached to it.
            InitializeComponent();

            // Each handler attached here is detached again in Dispose, which removes them by
            // delegate equality (same target and same method) rather than by instance.
            this.Text.KeyUp += new KeyEventHandler(OnKeyUp);
            this.Text.KeyDown += new KeyEventHandler(OnKeyDown);
            this.Text.PreviewTextInput += new TextCompositionEventHandler(OnPreviewTextInput);
            this.Text.PreviewMouseDown += new MouseButtonEventHandler(OnPreviewMouseDown);
            this.Text.TextChanged += new TextChangedEventHandler(OnTextChanged);
            this.Text.LostFocus += new RoutedEventHandler(OnLostFocus);
            this.Text.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// Changes culture of UI controls
        /// </summary>
        /// <param name="culture"></param>
        public override void OnCultureChanged(string culture)
        {
            // The base class handles the culture switch before ApplyLabels runs.
            base.OnCultureChanged(culture);
            ApplyLabels();
        }
        #endregion Public Members

        #region Private Members

        /// <summary>
        /// Check key if its a insertion or deletion key then dataItem is marked as hot
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">KeyEventArgs</param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Only an editable box marks the item hot. Paste is detected through IsControlKeyDown,
            // cut through the live modifier state, and Backspace or Delete directly; each path
            // calls OnDataChanged, which only sets IsHot.
            TextBox textbox = sender as TextBox;
            if (!textbox.IsReadOnly)
            {
                if ((Key.V == e.Key) && IsControlKeyDown)
                {
                    OnDataChanged();
                }

                // Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+X does not count
                // here.
                if ((Key.X == e.Key) && (Keyboard.Modifiers == ModifierKeys.Control))
                {
                    OnDataChanged();
                }

                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    OnDataChanged();
                }
            }
        }
        /// <summary>
        /// Applicable for key down event handle or set control key equal to false.
        /// </summary>
        /// <param name="sender">Text control</param>
        /// <param name="e">Key arguments</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The flag reflects only the key of this event: pressing Ctrl sets it, and pressing
            // any other key, V included, clears it.
            if ((Key.LeftCtrl == e.Key) || (Key.RightCtrl == e.Key))
            {
                IsControlKeyDown = true;
            }
            else
            {
                IsControlKeyDown = false;
            }

            if (IsControlKeyDown && (Key.V == e.Key))
            {
                OnDataChanged();
            }

            if ((Key.X == e.Key) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                OnDataChanged();
            }

            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                OnDataChanged();
            }

            // A read-only or disabled box marks the key handled, so elements further up the
            // bubbling route see it as already handled.
            TextBox textbox = (TextBox)sender;
            if (textbox != null)
            {
                if ((textbox.IsReadOnly) || (!textbox.IsEnabled))
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Validate the text and if it is valid set the data as hot data otherwise reject data value.
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">TextCompositionEventArgs</param>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // This is a preview event, so setting e.Handled here stops the character before the
            // TextBox inserts it.
            TextBox txtbox = sender as TextBox;
            if (!txtbox.IsReadOnly)
            {
                // ValidateControlInput returns true for text that must be rejected, so its result
                // becomes e.Handled directly. When the current selection contains a minus sign,
                // this handler lets the character through regardless of the check.
                bool isValid = ValidateControlInput(e.Text);
                e.Handled = txtbox.SelectedText.Contains("-") ? false : isValid;

                if (e.Handled)
                {
                    return;
                }

                // When the stored text already has MaxLength characters, the item turns hot only
                // if the whole text is selected. Example: MaxLength 4, text "1234", all four
                // characters selected, typing "9" marks it hot; with only two selected it does
                // not.
                if (txtbox.MaxLength == this.DataItem.Text.Length)
                {
                    if (txtbox.SelectionLength == txtbox.MaxLength)
                    {
                        OnDataChanged();
                    }
                    return;
                }
                OnDataChanged();
            }
        }

        /// <summary>
        /// Check the count of mouse click if its greater than 2 then perform select text.
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount above 2 means a third quick click or more, which selects the whole text
            // and keeps focus in the box.
            if (e.ClickCount > 2)
            {
                this.Text.SelectAll();
                this.Text.Focus();
            }
        }

        /// <summary>
        /// If dataItem is hot data item or not check and mark dataItem as hot or not.
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">TextChangedEventsArgs</param>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            #region checks

            // Runs for every change of the text, programmatic ones such as the upper-casing below
            // included. Nothing happens unless both DataItem and Device are set.
            if ((null == this.DataItem) || (null == this.Device))
            {
                Logger.Error("TextControl :: OnTextChanged : OnText Changed event failed. DataItem or Device is Null");
                return;
            }

            // The invalid flag is cleared on every change before validation decides it again.
            this.DataItem.IsInvalidData = false;

            if (null == this.Device)
            {
                _Log.Error(String.Format("TextControl :: OnTextChanged : OnText Changed event failed for definition {0}. Device is Null", Definition));
                return;
            }

            // The variable definition is looked up by the data item name. Only the status branch
            // below uses it, but a missing one still ends the whole handler.
            VariableDefinition varDef = this.Device.GetVariableDefinition(this.DataItem.Name);
            if (null == varDef)
            {
                _Log.Error(String.Format("TextControl:: OnTextChanged : OnText Changed event failed for definition {0}. Failed to get variable definition for {1}", Definition, this.DataItem.Name));
                return;
            }

            #endregion checks
            
            // Only a hot item, one the user has edited through the key or text-input handlers, is
            // validated; an untouched item only gets a display status.
            if (this.DataItem.IsHot)
            {
                bool isValid = true;
                TextBox textBox = sender as TextBox;

                #region checks

                if (null == textBox)
                {
                    Logger.Error(String.Format("TextControl :: OnTextChanged : Failed to typecast sender as TextBox for dataItem {0}. TextBox is Null", this.DataItem.Name));
                    return;
                }

                #endregion checks

                // Each run starts from a clean error and ConfigurationPending status, then stores
                // the raw box text as the user-changed value before validating it, so the value is
                // recorded even when it fails.
                this.DataItem.ValidationError = String.Empty;
                this.DataItem.Status = IOStatus.ConfigurationPending;
                List<ValidatorDefinition> validators = this.GetValidators();

                this.DataItem.SetUserChangedValue(textBox.Text);

                if (validators != null && validators.Count > 0)
                {
                    // Validators run in configuration order. The first failure sets the error
                    // text, the invalid flag and, if the definition names an error description, a
                    // localized tooltip on the status image, then leaves the loop.
                    foreach (ValidatorDefinition validatorDefinition in validators)
                    {
                        #region checks
                        if (null == validatorDefinition)
                        {
                            Logger.Error(String.Format("TextControl :: OnTextChanged : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", this.DataItem.Name));
                            continue;
                        }
                        #endregion checks

                        IValidator validator = Device.GetValidator(validatorDefinition.Type);
                        if (validator != null)
                        {
                            validator.Definition = validatorDefinition;

                            isValid = validator.isValid(textBox.Text);
                            // A text longer than a positive Definition.MaxLength fails the same
                            // way even when the validator accepts it; a MaxLength of 0 or less
                            // turns that check off.
                            if (!isValid || (Definition.MaxLength > 0 && this.Text.Text.Length > Definition.MaxLength))
                            {
                                this.DataItem.ValidationError = "Character does not match input mask.";
                                this.DataItem.IsInvalidData = true;
                                if (!String.IsNullOrEmpty(validatorDefinition.ErrorDescription))
                                    this.StatusImage.ToolTip = this.Device.ResourceProvider.GetString(validatorDefinition.ErrorDescription);

                                break;
                            }
                            else if ((validatorDefinition as FormatValidatorDefinition != null) && !string.IsNullOrEmpty((validatorDefinition as FormatValidatorDefinition).format)
                                && ((validatorDefinition as FormatValidatorDefinition).format == "packedascii"))
                            {
                                // For the packedascii format the text is upper-cased in place and
                                // the caret is moved to the end, since assigning Text puts the
                                // caret back at the start. When the case actually changes, this
                                // assignment raises TextChanged again and re-enters this handler
                                // with the upper-cased text.
                                this.Text.Text = this.Text.Text.ToUpper();
                                this.Text.CaretIndex = this.Text.Text.Length;
                            }
                            // Reached after each validator that accepts the text; a failure leaves
                            // the loop before this line.
                            this.DataItem.IsInvalidData = false;
                        }
                    }
                }
                // TextChanged is a routed event, so marking it handled on failure keeps it from
                // reaching handlers further up the tree; it does not undo the edit.
                e.Handled = !isValid;
            }
            else
            {
                // Status for an untouched item: no value gives NoConfigurationPending. A value of
                // a variable stored as Dynamic, shown by a dynamic definition, is display-only and
                // flagged dynamic. Anything else is DisableWritable.
                if (this.DataItem.Value == null)
                {
                    this.DataItem.Status = IOStatus.NoConfigurationPending;
                }
                else if ((varDef.StorageType == "Dynamic") && (this.Definition.IsDynamic))
                {
                    this.DataItem.Status = IOStatus.DisableDisplayOnly;
                    this.DataItem.IsDynamicData = true;
                }
                else
                {
                    this.DataItem.Status = IOStatus.DisableWritable;
                }
            }
        }

        private List<ValidatorDefinition> GetValidators()
        {
            // Collects the ValidatorDefinition children of the variable named by the control
            // definition, in child order. It returns an empty list, after logging, when the
            // definition, the device or the variable is missing, so callers can iterate without a
            // null check. It resolves the variable by Definition.Name, while the event handlers
            // use DataItem.Name.
            List<ValidatorDefinition> validators = new List<ValidatorDefinition>();
            
            #region checks
            if (null == this.Definition)
            {
                _Log.Error(String.Format("TextControl :: GetValidators : Failed to get Validators. Control definition is Null"));
                return validators;
            }

            if (null == this.Device)
            {
                _Log.Error(String.Format("TextControl :: GetValidators : Failed to get Validators. Device is Null"));
                return validators;
            }

            VariableDefinition varDef = this.Device.GetVariableDefinition(this.Definition.Name);
            if (null == varDef)
            {
                _Log.Error(String.Format("TextControl :: GetValidators : Failed to get Validators for definition {0}. variable definition is Null", Definition));
                return validators;
            }
            #endregion checks
            
            foreach (IConfigurationElement child in varDef.Children)
            {
                // The is test also rejects null, and children of other element types are skipped.
                if (child != null && child is ValidatorDefinition)
                {
                    ValidatorDefinition validatorDef = child as ValidatorDefinition;
                    validators.Add(validatorDef);
                }
            }
            return validators;
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            #region checks

            // Runs when the box loses focus. It re-validates a hot item's whole text or commits an
            // empty text; for an untouched item it sets the display status.
            if ((null == this.DataItem) || (null == this.Device))
            {
                Logger.Error("TextControl :: OnLostFocus : OnLostFocus event failed. DataItem or Device is Null");
                return;
            }

            // Error state is reset up front, so an item that was invalid while typing becomes
            // valid again unless a validator below fails.
            this.DataItem.IsInvalidData = false;
            this.DataItem.ValidationError = String.Empty;

            bool isValid = true;

            if (null == this.Device)
            {
                _Log.Error(String.Format("TextControl :: OnLostFocus : OnLostFocus event failed for definition {0}. Device is Null", Definition));
                return;
            }

            VariableDefinition varDef = this.Device.GetVariableDefinition(this.DataItem.Name);
            if (null == varDef)
            {
                _Log.Error(String.Format("TextControl:: OnLostFocus : OnLostFocus event failed for definition {0}. Failed to get variable definition for {1}", Definition, this.DataItem.Name));
                return;
            }
            
            #endregion checks
            
            if (this.DataItem.IsHot)
            {
                List<ValidatorDefinition> validators = GetValidators();

                if (validators != null && validators.Count > 0)
                {
                    foreach (ValidatorDefinition validatorDefinition in validators)
                    {
                        #region checks
                        if (null == validatorDefinition)
                        {
                            Logger.Error(String.Format("TextControl :: OnLostFocus : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", this.DataItem.Name));
                            continue;
                        }
                        #endregion checks

                        // Non-empty text is checked against every validator that has a Type until
                        // one fails. Unlike OnTextChanged, there is no MaxLength check and no
                        // tooltip change here.
                        if (!string.IsNullOrEmpty(this.Text.Text) && validatorDefinition != null && validatorDefinition.Type != null)
                        {
                            IValidator validator = Device.GetValidator(validatorDefinition.Type);
                            if (validator != null)
                            {
                                validator.Definition = validatorDefinition;
                                isValid = validator.isValid(this.Text.Text);
                                if (!isValid)
                                {
                                    this.DataItem.ValidationError = "Character does not match input mask.";
                                    this.DataItem.IsInvalidData = true;
                                    break;
                                }
                            }
                        }
                        else if (string.IsNullOrEmpty(this.Text.Text) && this.DataItem.Definition.DataType == "String")
                        {
                            // Empty text is committed on each validator pass: string variables
                            // take it as a user value through SetUserValue, other types through
                            // SetValue.
                            this.DataItem.SetUserValue(this.Text.Text);
                        }
                        else if (string.IsNullOrEmpty(this.Text.Text))
                        {
                            this.DataItem.SetValue(this.Text.Text);
                        }
                    }
                }
                else
                {
                    // Without validators only empty text is acted on, with the same split between
                    // string and other types; non-empty text is left as it is.
                    if (string.IsNullOrEmpty(this.Text.Text) && this.DataItem.Definition.DataType == "String")
                    {
                        this.DataItem.SetUserValue(this.Text.Text);
                        return;
                    }
                    else if (string.IsNullOrEmpty(this.Text.Text))
                    {
                        this.DataItem.SetValue(this.Text.Text);
                        return;
                    }
                }
            }
            else
            {
                // For untouched items, a null value, or an empty value of a non-string type,
                // counts as unset. Example: an Int item whose value prints as "" gets
                // NoConfigurationPending, while a String item with "" falls through to the Dynamic
                // and writable checks.
                if (this.DataItem.Value == null || (string.IsNullOrEmpty(this.DataItem.Value.ToString()) && this.DataItem.Definition.DataType != "String"))
                {
                    this.DataItem.Status = IOStatus.NoConfigurationPending;
                }
                else if (varDef.StorageType == "Dynamic" && this.Definition.IsDynamic)
                {
                    this.DataItem.Status = IOStatus.DisableDisplayOnly;
                    this.DataItem.IsDynamicData = true;
                }
                else
                {
                    this.DataItem.Status = IOStatus.DisableWritable;
                }
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shift state is captured before the null checks, so it is current even when the
            // handler returns early. This is a tunnelling event, so a key marked handled here
            // never reaches the TextBox.
            this.IsShiftKey = Keyboard.Modifiers == ModifierKeys.Shift;

            #region checks

            if ((null == this.DataItem) || (null == this.Device))
            {
                Logger.Error("TextControl :: OnPreviewKeyDown : OnPreviewKeyDown event failed. DataItem or Device is Null");
                return;
            }

            VariableDefinition varDef = this.Device.GetVariableDefinition(this.DataItem.Name);
            if (varDef == null)
            {
                Logger.Error(String.Format("TextControl :: OnPreviewKeyDown : Failed to get variable definition for DataItem {0}. DataItem Definition is Null", this.DataItem.Name));
                return;
            }
            #endregion checks

            // Space in a string field, or Backspace or Delete in any field, marks the item hot and
            // clears the user-changed value to null before the key's edit takes place. Space in a
            // non-string field is swallowed, so numbers cannot contain blanks.
            if (((varDef.DataType == "String") && (e.Key == System.Windows.Input.Key.Space)) || (e.Key == Key.Back || e.Key == Key.Delete))
            {
                OnDataChanged();
                this.DataItem.SetUserChangedValue(null);
            }
            else if ((varDef.DataType != "String") && (e.Key == System.Windows.Input.Key.Space))
            {
                e.Handled = true;
            }
            
            // Each validator is consulted for key-level restrictions; a null entry is logged and
            // skipped.
            List<SOLRELIO.Common.ValidatorDefinition> validators = this.GetValidators();
            if (validators != null && validators.Count > 0)
            {
                foreach (ValidatorDefinition validatorDefinition in validators)
                {
                    #region checks
                    if (null == validatorDefinition)
                    {
                        Logger.Error(String.Format("TextControl :: OnPreviewKeyDown : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", this.DataItem.Name));
                        continue;
                    }
                    #endregion checks

                    // Oem3 on its own, and Oem4, Oem5 or Oem6 pressed with Shift as the only
                    // modifier, are blocked when a packedascii format validator is reached in the
                    // loop; the handler returns at the first such match.
                    if ((Key.Oem3 == e.Key) || ((this.IsShiftKey && Key.Oem4 == e.Key) || (this.IsShiftKey && Key.Oem6 == e.Key) || (this.IsShiftKey && Key.Oem5 == e.Key)))
                    {
                        if ((validatorDefinition as FormatValidatorDefinition != null) && ((validatorDefinition as FormatValidatorDefinition).format == "packedascii"))
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    // Applies the non-string Space rule again and stops at the first validator.
                    if ((varDef != null) && (varDef.DataType != null))
                    {
                        if ((e.Key == System.Windows.Input.Key.Space) && (varDef.DataType != "String"))
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }

        private void OnTextPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Marks the item hot when a paste carries non-empty string data; other formats, or an
            // empty string, leave the hot flag as it was.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string clipboardData = e.DataObject.GetData(typeof(string)) as string;
                if (!String.IsNullOrEmpty(clipboardData))
                {
                    OnDataChanged();
                }
            }
        }

        protected override void ApplyControlState()
        {
            // Arranges Label, StatusImage, Text and UnitLabel in the grid for the style chosen by
            // SetDefinitionType; any other ControlType value leaves the layout unchanged.
            switch (ControlType)
            {
                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;
                case ControlStyle.Line:
                    SetLineStyle();
                    break;
                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;
                case ControlStyle.TextUnit:
                    SetTextUnitStyle();
                    break;
            }
        }

        private void SetWaveStyle()
        {
            // Multi-row layout: the label spans three columns on row 0, the status image and the
            // text share row 2, and the unit sits on row 3. A positive MaxLength or MaxWidth from
            // the definition overrides the box length or the label width; zero or a negative value
            // keeps the current value.
            Label.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(Label, 1);
            Grid.SetRow(Label, 0);
            Grid.SetColumnSpan(Label, 3);

            Grid.SetColumn(StatusImage, 0);
            Grid.SetRow(StatusImage, 2);

            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 2);

            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 3);

            Text.MaxLength = Definition.MaxLength > 0 ? Definition.MaxLength : Text.MaxLength;
            Label.Width = Definition.MaxWidth > 0 ? Definition.MaxWidth : Label.Width;
        }

        private void SetLineStyle()
        {
            // Single-row layout with label, status, text and unit in columns 0 to 3, and a fixed
            // label width of 230, so every line-style control has the same label column width.
            Label.Width = 230;
                       
            Grid.SetColumn(Label, 0);
            Grid.SetRow(Label, 0);

            Grid.SetColumn(StatusImage, 1);
            Grid.SetRow(StatusImage, 0);

            Grid.SetColumn(Text, 2);
            Grid.SetRow(Text, 0);

            Grid.SetColumn(UnitLabel, 3);
            Grid.SetRow(UnitLabel, 0);

        }

        private void SetTextUnitStyle()
        {
            // Shows only the text and its unit: the label and the status image are collapsed, so
            // they take no layout space.
            Label.Visibility = Visibility.Collapsed;
            StatusImage.Visibility = Visibility.Collapsed;

            Grid.SetColumn(Text, 0);
            Grid.SetRow(Text, 0);

            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 0);
        }

        private void SetPlainStyle()
        {
            // Hides only the label; the status image stays in column 0 next to the text, with a
            // small left margin.
            Label.Visibility = Visibility.Collapsed;
            StatusImage.Margin = new Thickness(4, 0, 0, 0);

            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 0);

            Grid.SetColumn(StatusImage, 0);
            Grid.SetRow(StatusImage, 0);

            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 0);
        }

        public override void Initialize()
        {
            // Must be called after Device, Definition and DataItem are assigned; otherwise it logs
            // and returns. SetDefinitionType must run before ApplyControlState, which switches on
            // ControlType. A DataItem without a definition stops setup before width, margin and
            // layout are applied.
            base.Initialize();

            #region Null checks

            if ((null == this.Device) || (null == this.Device.Package) || (null == this.Definition))
            {
                Logger.Error("TextControl :: Initialize : Failed to initialize. Device or Definition is Null");
                return;
            }

            if (null == this.DataItem)
            {
                Logger.Error("TextControl :: Initialize : DataItem is Null");
                return;
            }

            if (null != this.DataItem)
            {
                // Every initialized item starts as NoConfigurationPending, and its PropertyChanged
                // is followed so that UserValue changes can update the status.
                this.DataItem.Status = IOStatus.NoConfigurationPending;

                this.DataItem.PropertyChanged += new PropertyChangedEventHandler(OnDataItemPropertyChanged);
            }
            #endregion Null checks

            // The grid and the box are both enabled or disabled from the definition.
            this.Enabled = this.Definition.Enabled;
            this.Text.IsEnabled = this.Definition.Enabled;

            this._ToolTip = new ToolTip();
            _ToolTip.Visibility = Visibility.Collapsed;

            VariableDefinition varDef = this.Device.GetVariableDefinition(this.Definition.Name);
            // Tooltip source in priority order: the control's own description through the
            // controller's resource provider, then the variable's description, then the empty
            // collapsed tooltip. The last branch is reached only when the control has a
            // description but no controller or resource provider is available and the variable has
            // none. It puts the empty tooltip on the status image only if no error description is
            // set.
            if (null != this.Controller && null != this.Controller.ResourceProvider && !String.IsNullOrEmpty(Definition.Description))
            {
                Text.ToolTip = this.Controller.ResourceProvider.GetString(this.Definition.Description);
            }
            else if (varDef != null && !String.IsNullOrEmpty(varDef.Description))
            {
                Text.ToolTip = this.Controller.ResourceProvider.GetString(varDef.Description);
            }
            else if (String.IsNullOrEmpty(this.Definition.Description))
            {
                Text.ToolTip = _ToolTip;
            }
            else if (String.IsNullOrEmpty(this.Definition.ErrorDescription))
            {
                StatusImage.ToolTip = _ToolTip;
            }
            
            SetTextAlignment();
            SetHorizontalAlignment();

            if (!this.Definition.ShowUnit)
            {
                // The unit label is collapsed when the definition turns units off.
                UnitLabel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // SetDefinitionType only records ControlType; the grid is rearranged later by
            // ApplyControlState at the end of Initialize.
            this.SetDefinitionType();

            this.SetBackGround();

            if (this.DataItem.Definition == null)
            {
                Logger.Error("TextControl :: Initialize : DataItem.Definition is Null");
                return;
            }

            // A width of -1 means unset: the box then gets 135 when the data item has a unit
            // string, otherwise 235.
            if (this.Definition.Width != -1)
            {
                this.Text.Width = this.Definition.Width;
            }
            else
            {
                this.Text.Width = !String.IsNullOrEmpty(this.DataItem.Definition.Unit) ? 135 : 235;
            }

            SetMargin(this.Definition);

            this.ApplyControlState();

            // Setting the DataContext to the control itself lets bindings in its XAML resolve
            // against its own properties.
            this.DataContext = this;
            this.Text.IsTabStop = true;


        }



        private void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events raised on the UI thread are handled directly. Others are marshalled with
            // Invoke, which blocks the raising thread until ProcessPropertyChanged has run.
            if (this.Dispatcher.CheckAccess())
            {
                ProcessPropertyChanged(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new System.ComponentModel.PropertyChangedEventHandler(ProcessPropertyChanged), new object[] { sender, e });
            }
        }

        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a UserValue change matters: a string item whose user value becomes the empty
            // string is set to DisableWritable. Other properties, senders that are not a DataItem,
            // and null user values are ignored.
            DataItem dataItem = sender as DataItem;
            if (dataItem == null)
            {
                return;
            }

            if (e.PropertyName == "UserValue")
            {
                if (dataItem.UserValue != null && dataItem.Definition.DataType == "String" && dataItem.UserValue.ToString() == string.Empty)
                {
                    this.DataItem.Status = IOStatus.DisableWritable;
                }
            }
        }

        private void SetTextAlignment()
        {
            // Without an explicit setting, strings align left and every other type aligns right.
            // An explicit value is compared case-sensitively with "Left", so any other value, such
            // as "Center" or "left", aligns right.
            if (string.IsNullOrEmpty(this.Definition.TextAlignment))
            {
                if (this.DataItem.Definition.DataType == "String")
                {
                    this.Text.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    this.Text.TextAlignment = TextAlignment.Right;
                }
                
            }
            else
            {
                if (this.Definition.TextAlignment == "Left")
                {
                    this.Text.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    this.Text.TextAlignment = TextAlignment.Right;
                }
            }
        }

        private void SetHorizontalAlignment()
        {
            // Only the lowercase values "left" and "right" are recognised. Any other value,
            // including "Right" or null, falls to the default and aligns left.
            switch (this.Definition.HorizontalAlignment)
            {
                case "left":
                    this.Text.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "right":
                    this.Text.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                default:
                    this.Text.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
            }
        }
        /// <summary>
        /// Set styles for control based on type of defintion. Wave defines Wave Style and like others.
        /// </summary>
        private void SetDefinitionType()
        {
            // The type tests run in this order and the first match wins; a definition that matches
            // none of the three falls back to TextUnit.
            if (this.Definition is WaveTextDefinition)
            {
                this.ControlType = ControlStyle.Wave;
            }
            else if (this.Definition is LineTextDefinition)
            {
                this.ControlType = ControlStyle.Line;
            }
            else if (this.Definition is TextDefinition)
            {
                this.ControlType = ControlStyle.Plain;
            }
            else
            {
                this.ControlType = ControlStyle.TextUnit;
            }
        }

        /// <summary>
        /// Check the null for definition and if not null set background of the defintion to text.
        /// </summary>
        private void SetBackGround()
        {
            // The background string is parsed by WPF's BrushConverter, which accepts colour names
            // or hex values such as "#FF336699". An empty or missing value keeps the existing
            // background.
            if ((this.Definition != null) && (!String.IsNullOrEmpty(this.Definition.Background)))
            {
                BrushConverter converter = new BrushConverter();
                Brush brush = (Brush)converter.ConvertFrom(this.Definition.Background);
                this.Text.Background = brush;
            }
        }

        /// <summary>
        /// if variable is changed it marks dataItem as hot
        /// </summary>
        private void OnDataChanged()
        {
            // The hot flag is what makes OnTextChanged and OnLostFocus validate instead of only
            // setting a status; nothing in this control sets it back to false.
            if (this.DataItem != null)
            {
                this.DataItem.IsHot = true;
            }
        }

        public override void Close()
        {
            base.Close();
        }

        private delegate void SetStatusVisibilityDelegate(Visibility visibility);
        public void SetStatusVisibility(Visibility visibility)
        {
            // Off the UI thread, the method calls itself again through the dispatcher, so the else
            // branch always makes the actual change on the owning thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => { this.SetStatusVisibility(visibility); }));
            }
            else
            {
                this.StatusImage.Visibility = visibility;
            }
        }

        private bool ValidateControlInput(string text)
        {
            // Returns true when the typed text must be rejected and false when it may be inserted,
            // matching how OnPreviewTextInput uses it as e.Handled. With no data item, device or
            // variable definition it returns false, so input is not filtered.
            bool isValid = false;

            #region checks
            if ((null == this.DataItem) || (null == this.Device))
            {
                Logger.Error("TextControl :: ValidateControlInput : Failed to validate control input. DataItem or Device is Null");
                return isValid;
            }
            #endregion checks

            VariableDefinition varDef = this.Device.GetVariableDefinition(this.DataItem.Name);
            if (varDef != null && varDef.DataType != null)
            {
                // The integer types named here, and any unlisted type name such as Int16 or Int64,
                // use the digits-only rule; Float and Double use the decimal rule, and String uses
                // the character rule.
                switch (varDef.DataType)
                {
                    case "Int":
                    case "Byte":
                    case "UInt16":
                    case "UInt32":
                        isValid = ValidateIntegerType(text);
                        break;
                    case "Float":
                    case "Double":
                        isValid = ValidateFloatType(text);
                        break;
                    case "String":
                        isValid = ValidateStringType(text);
                        break;
                    default:
                        isValid = ValidateIntegerType(text);
                        break;
                }
            }

            return isValid;
        }

        private bool ValidateStringType(string text)
        {
            // Starts by rejecting, and allows the text when it is made up only of ASCII letters
            // and digits. Example: "A7" is allowed, while "-" is rejected unless a format
            // validator below allows it.
            bool isValid = true;
            Regex regex = new Regex(@"^[A-Za-z0-9]+$");
            if (regex.IsMatch(text))
            {
                isValid = false;
            }

            List<ValidatorDefinition> validators = GetValidators();
            if (validators != null && validators.Count > 0)
            {
                foreach (ValidatorDefinition validatorDefinition in validators)
                {
                    #region checks
                    if (null == validatorDefinition)
                    {
                        Logger.Error(String.Format("TextControl :: ValidateStringType : Failed to get Validator definition from validators for text {0}. TextBox is Null", text));
                        continue;
                    }
                    #endregion checks

                    if (validatorDefinition as FormatValidatorDefinition != null)
                    {
                        // An ascii or packedascii format validator widens the allowed set. Because
                        // \W matches every non-word character, punctuation, symbols and whitespace
                        // all pass, while non-ASCII letters match neither part of the class and
                        // stay rejected.
                        if ((validatorDefinition as FormatValidatorDefinition).format == "packedascii" || (validatorDefinition as FormatValidatorDefinition).format == "ascii")
                        {
                            //Allow a-z A-Z 0-9 _ , . " ' space
                            Regex packedAsciiRegex = new Regex(@"^[a-zA-Z0-9_\s\.\W+]*$");
                            if (packedAsciiRegex.IsMatch(text))
                            {
                                isValid = false;
                            }
                        }
                    }
                }
            }
            return isValid;
        }

        private bool ValidateFloatType(string text)
        {
            // Checks the text the box would hold with the new character appended or, for a typed
            // minus, put in front, using the current culture's decimal separator. Returns false to
            // allow and true to reject.
            bool isValid = true;
            NumberFormatInfo currentNumberFormat = CultureInfo.CurrentCulture.NumberFormat; 
            string numberDecimalSeparator = currentNumberFormat.NumberDecimalSeparator;
            // A leading minus on either the typed text or the existing text selects the signed
            // pattern. Example with separator ".": existing "-3" and typed "4" give "-34", which
            // matches, so the digit is allowed.
            if (text.StartsWith("-") || this.Text.Text.StartsWith("-"))
            {                
                // The separator is escaped with a backslash, so a "." separator is matched
                // literally rather than as any character.
                Regex regex = new Regex(@"^-[0-9]*(?:\" + numberDecimalSeparator + @"[0-9]*)?$");
                // A typed minus is tried in front of the existing text: existing "5" and typed "-"
                // give "-5", which matches, so the minus is allowed.
                isValid = (text.StartsWith("-") && regex.IsMatch(text + this.Text.Text)) ? false : isValid;
                isValid = (regex.IsMatch(this.Text.Text + text)) ? false : isValid;
            }
            else
            {
                // Unsigned case. Example: existing "12" and typed "." give "12.", which is
                // allowed. Typed "a" gives "12a", and "a" alone also fails, so it is rejected.
                Regex regex = new Regex(@"^[0-9]*(?:\" + numberDecimalSeparator + @"[0-9]*)?$");
                isValid = (regex.IsMatch(this.Text.Text + text) || regex.IsMatch(text)) ? false : isValid;
            }
            return isValid;
        }

        private bool ValidateIntegerType(string text)
        {
            // Only digits are allowed; a minus sign, a decimal separator or a letter is rejected.
            // Example: "7" returns false (allow), and "-" returns true (reject).
            bool isValid = true;
            Regex regex = new Regex("^[0-9]*$");
            isValid = (regex.IsMatch(text)) ? false : isValid;
            return isValid;
        }

        private bool ConvertValueToNativeType(string dataType, object sourceData, out object value)
        {
            // Parses sourceData into the CLR type named by dataType and reports success. value
            // starts as sourceData, so a failed parse, Date, or an unlisted type name leaves the
            // original object in value; only a failed parse returns false.
            bool isValid = true;
            value = sourceData;
            // Every branch except Date calls sourceData.ToString(), so sourceData must be non-null
            // for those types.
            switch (dataType)
            {
                case "Bool":
                    {
                        // Bool accepts "0" and "1" as well as anything Boolean.TryParse accepts,
                        // such as "True" or "false"; "yes" fails and returns false.
                        if (sourceData.ToString() == "0" || sourceData.ToString() == "1")
                        {
                            value = (sourceData.ToString() == "0") ? false : true;
                        }
                        else
                        {
                            bool boolValue = false;
                            isValid = Boolean.TryParse(sourceData.ToString(), out boolValue);
                            if (isValid)
                                value = boolValue;
                        }
                        break;
                    }
                case "Byte":
                    {
                        byte val;
                        // Byte parsing is range-checked, so "300" fails and value keeps the
                        // original "300".
                        isValid = Byte.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        break;
                    }
                case "Double":
                    {
                        double val;
                        // TryParse without a culture argument uses the current culture's
                        // separators, the same culture that ValidateFloatType uses.
                        isValid = Double.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to double formate.");
                        }
                        break;
                    }
                case "Float":
                    {
                        float val;
                        isValid = float.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to float formate.");
                        }

                        break;
                    }
                case "Int16":
                    {
                        short val;
                        isValid = Int16.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.");
                        }
                        break;
                    }
                case "Int":
                // Int24 shares the Int32 parse, so it accepts the full 32-bit range.
                case "Int24":
                case "Int32":
                    {
                        Int32 val;
                        isValid = Int32.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.");
                        }

                        break;
                    }
                case "Int64":
                    {
                        Int64 val;
                        isValid = Int64.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.");
                        }

                        break;
                    }
                case "UInt16":
                    {
                        UInt16 val;
                        isValid = UInt16.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.");
                        }
                        break;
                    }
                case "UInt24":
                case "UInt32":
                    {
                        UInt32 val;
                        isValid = UInt32.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        break;
                    }
                case "UInt64":
                    {
                        UInt64 val;
                        isValid = UInt64.TryParse(sourceData.ToString(), out val);
                        if (isValid)
                        {
                            value = val;
                        }
                        break;
                    }
                case "String":
                    {
                        // String takes the ToString form of whatever object was passed in.
                        value = sourceData.ToString();
                        break;
                    }
                case "Date":
                    {
                        value = (sourceData);
                        break;
                    }
            }
            return isValid;
        }
        #endregion Private Member

        #region Dispose

        protected override void Dispose(bool disposable)
        {
            // Managed cleanup runs only when disposable is true. The seven TextBox handlers and
            // the data item subscription are removed and the Text binding is cleared; base.Dispose
            // runs last in either case.
            if (disposable)
            {
                this.Text.LostFocus -= new RoutedEventHandler(OnLostFocus);
                this.Text.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
                this.Text.KeyUp -= new KeyEventHandler(OnKeyUp);
                this.Text.KeyDown -= new KeyEventHandler(OnKeyDown);
                this.Text.PreviewTextInput -= new TextCompositionEventHandler(OnPreviewTextInput);
                this.Text.PreviewMouseDown -= new MouseButtonEventHandler(OnPreviewMouseDown);
                this.Text.TextChanged -= new TextChangedEventHandler(OnTextChanged);
                BindingOperations.ClearBinding(this.Text, TextBox.TextProperty);
                if (this.DataItem != null)
                {
                    this.DataItem.PropertyChanged -= new PropertyChangedEventHandler(OnDataItemPropertyChanged);
                }
            }
            base.Dispose(disposable);
        }

        #endregion Dispose
    }
}
