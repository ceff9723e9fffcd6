/*
 * A WPF text box that edits one device variable (the DataItem) and keeps its status and error
 * state current as the user types, pastes and leaves the field. Key, text-input and paste handlers
 * first decide whether a keystroke may reach the box, using a per-data-type check in which true
 * means "reject". They then mark the item hot through OnDataChanged. OnTextChanged and OnLostFocus
 * run the validators from the variable's definition only while the item is hot, and set
 * IsInvalidData, ValidationError and Status. Initialize must run before use: it subscribes to the
 * DataItem, picks a layout style from the definition type and applies alignment, width, background
 * and tooltips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.Validators;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for SelectTextControl.xaml
    /// </summary>
    public partial class SelectTextControl : DataControl
    {
        #region Private Variables

        /// <summary>
        /// Empty tooltip kept hidden; Initialize assigns it to the text box or the status image
        /// when the definition gives no description text to show.
        /// </summary>
        private ToolTip _ToolTip = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// To find whether LEFT Or RIGHT SHIFT key is pressed or not.
        /// </summary>
        private bool IsShiftKey { get; set; }

        /// <summary>
        /// Gets and sets if the control is enabled.
        /// </summary>
        public override bool Enabled
        {
            get { return TextGrid.IsEnabled; }
            // Writes to TextGrid are marshalled to the dispatcher thread, so this setter may be
            // called from a worker thread; the getter reads TextGrid directly.
            set 
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(() => { TextGrid.IsEnabled = value; });
                }
                else
                {
                    TextGrid.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// To find if LEFT Or RIGHT control key is pressed or not.
        /// </summary>
        public bool IsControlKeyDown { get; set; }

        #endregion

        #region ctor

        /// <summary>
        /// Wires every keyboard, mouse, text and focus handler to the inner TextBox; Dispose
        /// removes the same set, so any handler added here must also be removed there.
        /// </summary>
        public SelectTextControl()
        {
            InitializeComponent();

            // Registering by new delegate instances still lets Dispose unsubscribe later, because
            // delegate equality compares target and method, not instance.
            Text.KeyUp += new KeyEventHandler(OnKeyUp);
            Text.KeyDown += new KeyEventHandler(OnKeyDown);
            Text.PreviewTextInput += new TextCompositionEventHandler(OnPreviewTextInput);
            Text.PreviewMouseDown += new MouseButtonEventHandler(OnPreviewMouseDown);
            Text.TextChanged += new TextChangedEventHandler(OnTextChanged);  
            Text.LostFocus += new RoutedEventHandler(OnLostFocus);
            Text.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The base class handles the culture change first, then the labels are applied again.
        /// </summary>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);

            ApplyLabels();
        }

        /// <summary>
        /// Fired when the key is released (KeyUp). This function checks the key that was pressed and the current modifier state
        /// so when CTRL-V is released the data is marked as changed.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Only an editable box can mark the item changed; a read-only box ignores cut, paste
            // and deletions for this purpose.
            TextBox t = sender as TextBox;
            if (!t.IsReadOnly)
            {
                if (Key.V == e.Key && IsControlKeyDown)
                {
                    OnDataChanged();
                }

                // Modifiers must equal Control exactly, so Ctrl+Shift+X does not count as a cut
                // here.
                if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    OnDataChanged();
                }

                // Backspace and Delete mark the item hot even when the caret is at an edge and
                // nothing is removed.
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Specifies the key that was pressed on the keyboard.
        /// Other modifier keys, such as CTRL, ALT, and SHIFT, are 
        /// explicitly specified in the Modifiers property.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // IsControlKeyDown is true only when this key is Ctrl itself; any other key, V
            // included, sets it back to false.
            if ((Key.LeftCtrl == e.Key) || (Key.RightCtrl == e.Key))
            {
                IsControlKeyDown = true;
            }
            else
            {
                IsControlKeyDown = false;
            }

            if (IsControlKeyDown && Key.V == e.Key)
            {
                OnDataChanged();
            }

            if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
            {
                OnDataChanged();
            }

            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                OnDataChanged();
            }

            // Key events are marked handled on a read-only or disabled box so that later key
            // handlers do not act on them.
            TextBox senderTxtBox = (TextBox)sender;
            if (senderTxtBox != null)
            {
                if (senderTxtBox.IsReadOnly || senderTxtBox.IsEnabled == false)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        ///   Occurs when the control receives text input on any input device.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // ValidateControlInput returns true for input to reject, so that result goes straight
            // into Handled and blocks the character.
            TextBox t = sender as TextBox;

            if (!t.IsReadOnly)
            {
                bool inputValid = ValidateControlInput(e.Text);
                // When the selection contains a minus sign the input is always let through, so
                // typing over a selected "-5" is allowed whatever the per-type check says.
                e.Handled = t.SelectedText.Contains("-") ? false : inputValid;

                // Only an accepted character marks the item hot; a blocked one leaves IsHot
                // unchanged.
                if (e.Handled) return;
                OnDataChanged();
            }
        }

        /// <summary>
        ///  Fired when a Mouse Button is pressed.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount above 2 means a triple click; it selects the whole text and keeps focus
            // in the box.
            if (e.ClickCount > 2)
            {
                Text.SelectAll();
                Text.Focus();
            }
        }

        /// <summary>
        /// Fired when the Text was changed. This method validates the textbox contents using validators as applicable.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Without a DataItem or Device there is nothing to validate against, so the handler
            // logs and leaves the state as it was.
            if (DataItem == null || Device == null)
            {
                Logger.Error("SelectTextControl :: OnTextChanged : OnText Changed event failed. DataItem or Device is Null");
                return;
            }

            // The invalid flag is cleared before each pass, so a failure only stays set if this
            // pass finds it again.
            DataItem.IsInvalidData = false;
            if (Device == null)
            {
                _Log.Error(string.Format("TextControl :: OnTextChanged : OnText Changed event failed for definition {0}. Device is Null", Definition));
                return;
            }

            // The variable definition is fetched by DataItem.Name; it is used below only in the
            // non-hot branch for its StorageType.
            VariableDefinition definition = this.Device.GetVariableDefinition(DataItem.Name);
            if (definition == null)
            {
                _Log.Error(string.Format("TextControl:: OnTextChanged : OnText Changed event failed for definition {0}. Failed to get variable definition for {1}",
                    Definition, DataItem.Name));
                return;
            }

            // A hot item holds an unsaved user edit and is validated; an item that is not hot only
            // has its status derived from the value it holds.
            if (DataItem.IsHot)
            {
                bool status = true;
                TextBox currentTextBox = sender as TextBox;
                if (currentTextBox == null)
                {
                    Logger.Error(string.Format("SelectTextControl :: OnTextChanged : Failed to typecast sender as TextBox for dataItem {0}. TextBox is Null",
                       DataItem.Name));
                    return;
                }

                // The error text is cleared and the status set to Hot before validation, so a
                // passing edit shows Hot with no error.
                DataItem.ValidationError = string.Empty;
                DataItem.Status = IOStatus.Hot;
                List<ValidatorDefinition> validators = GetValidators();

                // The raw text is stored as the user-changed value before validation, so even a
                // failing edit is kept on the item.
                DataItem.SetUserChangedValue(currentTextBox.Text);

                // Each validator is looked up by type on the Device and handed its definition; the
                // loop stops at the first failure and skips entries whose type has no registered
                // validator.
                if (validators != null && validators.Count > 0)
                {
                    foreach (ValidatorDefinition vr in validators)
                    {
                        if (vr == null)
                        {
                            Logger.Error(string.Format("SelectTextControl :: OnTextChanged : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null",
                                DataItem.Name));

                            continue;
                        }

                        IValidator validator = Device.GetValidator(vr.Type);
                        if (validator != null)
                        {
                            validator.Definition = vr;
                            
                            //CR 1346 : Validation for float type should be done  for all key press (not only for digit or period) and display validation error message
                            status = validator.isValid(currentTextBox.Text);

                            // A text longer than the definition's MaxLength fails even when the
                            // validator accepts it; for example, with MaxLength 4 the text "12345"
                            // is flagged.
                            if (!status || (Definition.MaxLength > 0 && Text.Text.Length > Definition.MaxLength))
                            {
                                // The same fixed message is used for every failure; the
                                // validator's own ErrorDescription, when present, goes to the
                                // status image tooltip as a resource lookup.
                                DataItem.ValidationError = "Character does not match input mask.";
                                DataItem.IsInvalidData = true;

                                if (!string.IsNullOrEmpty(vr.ErrorDescription))
                                {
                                    StatusImage.ToolTip = Device.ResourceProvider.GetString(vr.ErrorDescription);
                                }

                                break;
                            }

                            // For a packedascii format the text is turned to upper case and the
                            // caret is moved to the end, because replacing Text.Text would
                            // otherwise leave the caret at its old position.
                            if (vr is FormatValidatorDefinition 
                                && !string.IsNullOrEmpty((vr as FormatValidatorDefinition).format) 
                                && ((vr as FormatValidatorDefinition).format == "packedascii"))
                            {
                                Text.Text = Text.Text.ToUpper();
                                Text.CaretIndex = Text.Text.Length; 
                            }

                            DataItem.IsInvalidData = false;
                        }
                    }
                }

                // status holds the result of the last validator run, or true when none ran.
                e.Handled = !status;
            }
            else
            {
                // Not hot: no value means MisFormatted, a dynamic variable shown by a dynamic
                // definition is queued for a dynamic read, and anything else is OK.
                if (DataItem.Value == null) DataItem.Status = IOStatus.MisFormatted;
                else if (definition.StorageType == "Dynamic" && Definition.IsDynamic)
                {
                    DataItem.Status = IOStatus.MarkedForDynamicRead;
                    DataItem.IsDynamicData = true;
                }
                else DataItem.Status = IOStatus.OK;
            }

        }

        /// <summary>
        /// Returns all the validators from the definitions.
        /// </summary>
        private List<ValidatorDefinition> GetValidators()
        {
            // An empty list is returned rather than null on every failure, so callers can iterate
            // without a null check.
            List<ValidatorDefinition> vdList = new List<ValidatorDefinition>();
            if (Definition == null || Definition.Children == null)
            {
                _Log.Error(string.Format("TextControl :: GetValidators : Failed to get Validators. Control definition is Null"));
                return vdList;
            }

            if (Device == null)
            {
                _Log.Error(string.Format("TextControl :: GetValidators : Failed to get Validators. Device is Null"));
                return vdList;
            }

            // Validators come from the variable definition found under the control definition's
            // Name, not under DataItem.Name as in the event handlers.
            VariableDefinition definition = this.Device.GetVariableDefinition(Definition.Name);
            if (definition == null)
            {
                _Log.Error(string.Format("TextControl :: GetValidators : Failed to get Validators for definition {0}. variable definition is Null",
                    Definition));
                return vdList;
            }

            // Only children that are ValidatorDefinition are kept, in the order they appear in the
            // definition; other configuration elements are skipped.
            foreach (IConfigurationElement ice in definition.Children)
            {
                if (ice != null && ice is ValidatorDefinition)
                {
                    ValidatorDefinition vd = ice as ValidatorDefinition;
                    vdList.Add(vd);
                }
            }

            return vdList;
        }

        /// <summary>
        /// Fired when the control goes out of focus ensuring validation.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the field is where the final value is settled; without a DataItem or Device
            // nothing is changed.
            if (DataItem == null || Device == null)
            {
                Logger.Error("SelectTextControl :: OnLostFocus : OnLostFocus event failed. DataItem or Device is Null");
                return;
            }

            // Error state is reset at the start, so a value that passed becomes valid again on
            // leaving the field.
            DataItem.IsInvalidData = false;
            DataItem.ValidationError = string.Empty;
            bool status = true;

            if (Device == null)
            {
                _Log.Error(string.Format("TextControl :: OnLostFocus : OnLostFocus event failed for definition {0}. Device is Null", Definition));
                return;
            }

            VariableDefinition definition = this.Device.GetVariableDefinition(DataItem.Name);
            if (definition == null)
            {
                _Log.Error(string.Format("TextControl:: OnLostFocus : OnLostFocus event failed for definition {0}. Failed to get variable definition for {1}",
                    Definition, DataItem.Name));
                return;
            }

            // Only a hot item is validated and committed; otherwise the status is derived as in
            // OnTextChanged, with an extra rule for empty values.
            if (DataItem.IsHot)
            {
                List<ValidatorDefinition> validators = GetValidators();

                if (validators != null && validators.Count > 0)
                {
                    foreach (ValidatorDefinition vr in validators)
                    {
                        if (vr == null)
                        {
                            Logger.Error(string.Format("SelectTextControl :: OnLostFocus : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null",
                                DataItem.Name));

                            continue;
                        }

                        // Only validate if the text is not empty
                        if (!string.IsNullOrEmpty(Text.Text) && vr != null && vr.Type != null)
                        {
                            // A validator type with no registered implementation is skipped rather
                            // than treated as a failure.
                            IValidator validator = Device.GetValidator(vr.Type);
                            if (validator == null) continue;

                            validator.Definition = vr;
                            // A passing validator moves on to the next one; the first failing one
                            // sets the error and ends the loop.
                            status = validator.isValid(Text.Text);

                            if(status) continue;

                            DataItem.ValidationError = "Character does not match input mask.";
                            DataItem.IsInvalidData = true;

                            break;
                        }
                        else if (string.IsNullOrEmpty(Text.Text) && DataItem.DeviceValue != null && DataItem.Definition.DataType != "String")
                        {
                            // Empty text on a non-string variable that has a device value reverts
                            // to that value, clears IsHot and sets OK, and returns before the
                            // conversion step below.
                            DataItem.SetUserValue(DataItem.DeviceValue);
                            DataItem.IsHot = false;
                            DataItem.Status = IOStatus.OK;
                            return;
                        }
                        else if (string.IsNullOrEmpty(Text.Text) && DataItem.Definition.DataType == "String")
                        {
                            // An emptied string variable stores the empty text as its user value;
                            // that step runs once for each validator in the list.
                            DataItem.SetUserValue(Text.Text);
                        }
                    }
                }

                // Non-empty text is committed only if it parses as the variable's data type; for
                // example "300" for a Byte fails and marks the data invalid.
                if (!string.IsNullOrEmpty(Text.Text) && DataItem.DeviceValue != null)
                {
                    object value = null;
                    // Only the success flag is used here; the converted value itself is not
                    // stored.
                    status = ConvertValueToNativeType(DataItem.Definition.DataType, Text.Text, out value);
                    if (status)
                    {
                        DataItem.SetUserValue(Text.Text);
                    }
                    else
                    {
                        DataItem.ValidationError = "Character does not match input mask.";
                        DataItem.IsInvalidData = true;
                    }
                }

                // Empty text is written with SetValue rather than SetUserValue.
                if (string.IsNullOrEmpty(Text.Text))
                {
                    DataItem.SetValue(Text.Text);
                }
            }
            else
            {
                // A null value, or an empty one on a non-string type, counts as MisFormatted; an
                // empty string variable can still be OK.
                if (DataItem.Value == null || (string.IsNullOrEmpty(DataItem.Value.ToString()) && DataItem.Definition.DataType != "String"))
                    DataItem.Status = IOStatus.MisFormatted;
                else if (definition.StorageType == "Dynamic" && Definition.IsDynamic)
                {
                    DataItem.Status = IOStatus.MarkedForDynamicRead;
                    DataItem.IsDynamicData = true;
                }
                else DataItem.Status = IOStatus.OK;
            }
        }

        // Fired when a key has been pressed. The textbox may not contain the characters that were sent
        // so effect any changes to the DataItem here.
        /// <summary>
        /// Occurs when the key down event occurs.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // IsShiftKey is true only when Shift is the sole modifier, so Ctrl+Shift leaves it
            // false.
            IsShiftKey = Keyboard.Modifiers == ModifierKeys.Shift ? true : false;

            if (DataItem == null || Device == null)
            {
                Logger.Error("SelectTextControl :: OnPreviewKeyDown : OnPreviewKeyDown event failed. DataItem or Device is Null");
                return;
            }

            VariableDefinition definition = this.Device.GetVariableDefinition(DataItem.Name);
            if (definition == null)
            {
                Logger.Error(string.Format("SelectTextControl :: OnPreviewKeyDown : Failed to get variable definition for DataItem {0}. DataItem Definition is Null",
                   DataItem.Name));
                return;
            }

            // Space in a string variable and Backspace or Delete in any variable mark the item hot
            // and clear its user-changed value, since the new text is not known until TextChanged.
            if (((definition.DataType == "String") && (Key.Space == e.Key)) || (Key.Back == e.Key || Key.Delete == e.Key))
            {
                OnDataChanged();
                DataItem.SetUserChangedValue(null);
            }
            else if (definition.DataType != "String" && Key.Space == e.Key)
            {
                // Space is suppressed for every non-string type, so it never reaches the numeric
                // checks.
                e.Handled = true;
            }

            // The key rules below run once for each validator, and the first one that blocks a key
            // returns at once.
            List<ValidatorDefinition> validators = GetValidators();
            if (validators != null && validators.Count > 0)
            {
                foreach (ValidatorDefinition vr in validators)
                {
                    if (vr == null)
                    {
                        Logger.Error(string.Format("SelectTextControl :: OnPreviewKeyDown : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null",
                            DataItem.Name));

                        continue;
                    }

                    // With a packedascii format the Oem3 key is refused outright.
                    if (Key.Oem3 == e.Key)
                    {
                        if (((vr is FormatValidatorDefinition) && ((vr as FormatValidatorDefinition).format == "packedascii")))
                        {
                            e.Handled = true;
                            return;
                        }
                    }

                    // With a packedascii format, Shift with Oem4, Oem5 or Oem6 is refused; the
                    // same keys without Shift are allowed.
                    if (IsShiftKey && (Key.Oem4 == e.Key || Key.Oem6 == e.Key || Key.Oem5 == e.Key))
                    {
                        if (((vr is FormatValidatorDefinition) && ((vr as FormatValidatorDefinition).format == "packedascii")))
                        {
                            e.Handled = true;
                            return;
                        }
                    }

                    // This repeats the non-string Space rule and also returns early, ending the
                    // validator loop.
                    if (definition != null && definition.DataType != null)
                    {
                        if (Key.Space == e.Key && definition.DataType != "String")
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Occurs when the OnPasting event occurs.
        /// </summary>
        private void OnTextPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only string data that is not empty marks the item hot; other clipboard formats are
            // ignored.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var textString = ((e.DataObject.GetData(typeof(string))) as string);
                if (!string.IsNullOrEmpty(textString))
                {
                    OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Applies the states and settings that have been applied in the user config file.
        /// </summary>
        protected override void ApplyControlState()
        {
            // ControlType must already be set, which Initialize does through SetDefinitionType;
            // any other value leaves the layout unchanged.
            switch (ControlType)
            {
                case ControlStyle.Line:
                    SetLineStyle();
                    break;
                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;
                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;
                case ControlStyle.TextUnit:
                    SetTextUnitStyle();
                    break;
            }
        }

        /// <summary>
        /// Arranges the control parts in the wave style.
        /// </summary>
        private void SetWaveStyle()
        {

            // Wave style: label across three columns in row 0, status image and text in row 2, and
            // the unit label one row lower in row 3.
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

            // A MaxLength or MaxWidth of 0 or less keeps the existing value, so only positive
            // limits from the definition apply.
            Text.MaxLength = Definition.MaxLength > 0 ? Definition.MaxLength : Text.MaxLength;
            Label.Width = Definition.MaxWidth > 0 ? Definition.MaxWidth : Label.Width;
        }

        private void SetLineStyle()
        {
            // Line style puts label, status image, text and unit side by side in row 0, with a
            // fixed label width of 230.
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
            // Hidden rather than Collapsed, so the label and image still take up their grid space.
            Label.Visibility = Visibility.Hidden;
            StatusImage.Visibility = Visibility.Hidden;

            Grid.SetColumn(Text, 0);
            Grid.SetRow(Text, 0);

            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 0);
        }

        private void SetPlainStyle()
        {
            // Plain style hides the label and puts the status image in column 0, left of the text,
            // with a 10-unit left margin.
            Label.Visibility = Visibility.Hidden; ;
            StatusImage.Margin = new Thickness(10, 0, 0, 0);

            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 0);

            Grid.SetColumn(StatusImage, 0);
            Grid.SetRow(StatusImage, 0);
        }

        /// <summary>
        /// Initializes the control.
        /// </summary>
        public override void Initialize()
        {
            // The base initialization runs first; Device, its Package and Definition are checked
            // only afterwards.
            base.Initialize();

            // A missing device, package or definition leaves the control unconfigured, with no
            // handlers bound to the data item.
            if (Device == null || Device.Package == null || Definition == null)
            {
                Logger.Error("SelectTextControl :: Initialize : Failed to initialize. Device or Definition is Null");
                return;
            }

            // The item starts as MisFormatted until an edit or value change sets another status,
            // and value changes are observed from here on.
            if (DataItem != null)
            {
                DataItem.Status = IOStatus.MisFormatted;
                DataItem.PropertyChanged += new PropertyChangedEventHandler(OnDataItemPropertyChanged);
            }

            // Both the outer grid and the text box follow the definition's Enabled flag.
            Enabled = Definition.Enabled;
            Text.IsEnabled = Definition.Enabled;
            _ToolTip = new ToolTip();
            _ToolTip.Visibility = Visibility.Hidden;
            VariableDefinition v = this.Device.GetVariableDefinition(Definition.Name);

            // The first matching branch wins: the definition's description text, then the
            // variable's description, then the hidden empty tooltip; a status-image tooltip is set
            // only when none of the earlier branches matches.
            if (Controller != null && Controller.ResourceProvider != null && !string.IsNullOrEmpty(Definition.Description))
            {
                Text.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }
            else if (v != null && !string.IsNullOrEmpty(v.Description))
            {
                Text.ToolTip = Controller.ResourceProvider.GetString(v.Description);
            }
            else if (string.IsNullOrEmpty(Definition.Description))
            {
                Text.ToolTip = _ToolTip;
            }
            else if (string.IsNullOrEmpty(Definition.ErrorDescription))
            {
                StatusImage.ToolTip = _ToolTip;
            }

            // Alignment values come as text from the definition, so they are mapped to enums
            // before layout.
            SetTextAlignment();
            SetHorizontalAlignment();

            // Only an explicit ShowUnit of false collapses the unit label; otherwise its current
            // visibility stays.
            UnitLabel.Visibility = Definition.ShowUnit == false ? Visibility.Collapsed : UnitLabel.Visibility;
            // The style must be known before ApplyControlState runs further down, which switches
            // on ControlType.
            SetDefinitionType();
            SetBackGround();
            
            // A width of -1 means none was set; the default is 235, or 135 when the variable has a
            // unit, leaving room for the unit label.
            if (Definition.Width != -1)
            {
                Text.Width = Definition.Width;
            }
            else
            {
                Text.Width = (DataItem == null || string.IsNullOrEmpty(DataItem.Definition.Unit)) ? 235 : 135;
            }
            

            SetMargin(Definition);
            // Grid placement comes after width and margin so that each style can still override
            // label sizes.
            ApplyControlState();
           
            // The control itself becomes the data context, so bindings under it resolve against
            // its own properties.
            DataContext = this;
            Text.IsTabStop = true;
        }

        /// <summary>
        ///     Fired when the Data item value is changed. Processes the change on the UI thread.
        /// </summary>
        private void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged can be raised from any thread; the UI is only touched through the
            // dispatcher.
            if (this.Dispatcher.CheckAccess() == true)
            {
                ProcessPropertyChanged(sender, e);
            }
            else
            {
                // Invoke is synchronous, so the raising thread waits until the status has been
                // updated.
                this.Dispatcher.Invoke(new PropertyChangedEventHandler(ProcessPropertyChanged), new object[] { sender, e });
            }
        }

        /// <summary>
        ///     Fired when the Data item value is changed. Updates the data item status for an emptied string value.
        /// </summary>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataItem item = sender as DataItem;
            if (item == null)
            {
                return;
            }

            // Only UserValue changes matter: a string variable whose user value becomes the empty
            // string is set to OK, since empty is a valid string.
            if (e.PropertyName == "UserValue")
            {
                if (item.UserValue != null && item.Definition.DataType == "String" && item.UserValue.ToString() == string.Empty)
                {
                    //Resetting the item status to OK
                    this.DataItem.Status = IOStatus.OK;
                }
            }
        }

        /// <summary>
        /// Sets the text alignment.
        /// </summary>
        private void SetTextAlignment()
        {
            // The match is case sensitive on "Left" and "Right"; any other value, including null,
            // gives left alignment.
            switch (Definition.TextAlignment)
            {
                case "Left":
                    Text.TextAlignment = TextAlignment.Left;
                    break;
                case "Right":
                    Text.TextAlignment = TextAlignment.Right;
                    break;
                default:
                    Text.TextAlignment = TextAlignment.Left;
                    break;
            }
        }

        private void SetHorizontalAlignment()
        {
            // Unlike text alignment, this mapping expects lower-case "left" and "right"; anything
            // else gives Left.
            switch (Definition.HorizontalAlignment)
            {
                case "left":
                    Text.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "right":
                    Text.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                default:
                    Text.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
            }
        }

        private void SetDefinitionType()
        {
            // The definition types are tested in this order and the first match decides; a
            // definition of none of these types gets the TextUnit style.
            if (Definition is WaveTextDefinition)
            {
                ControlType = ControlStyle.Wave;
            }
            else if (Definition is LineTextDefinition)
            {
                ControlType = ControlStyle.Line;
            }
            else if (Definition is TextDefinition)
            {
                ControlType = ControlStyle.Plain;
            }
            else
            {
                ControlType = ControlStyle.TextUnit;
            }
        }

        /// <summary>
        /// Sets the Control BackGround color.
        /// </summary>
        private void SetBackGround()
        {           
            // The background string is read by the WPF BrushConverter, which accepts named colors
            // and hex forms such as "#FF0000"; an empty value keeps the default background.
            if ((Definition != null) && (!string.IsNullOrEmpty(Definition.Background)))
            {
                BrushConverter converter = new BrushConverter();
                Brush brush = (Brush)converter.ConvertFrom(Definition.Background);
                Text.Background = brush;               
            }
        }

        /// <summary>
        /// Fired when the user has changed the value in the control.
        /// Sets the object status to Dirty (Hot).
        ///</summary>
        private void OnDataChanged()
        {
            // IsHot is the flag OnTextChanged and OnLostFocus check before running validation, so
            // every edit path goes through here.
            if (DataItem != null)
            {
                DataItem.IsHot = true;
            }
        }

        /// <summary>
        /// Closes the control.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

        #endregion

        #region Public Methods
        private delegate void SetStatusVisibilityDelegate(Visibility visibility);
        /// <summary>
        /// Sets visibility of the status image.
        /// </summary>
        /// <param name="visibility"></param>
        public void SetStatusVisibility(Visibility visibility)
        {
            // When called off the UI thread, the method calls itself again through the dispatcher
            // and then takes this branch.
            if (this.Dispatcher.CheckAccess())
            {
                StatusImage.Visibility = visibility;
            }
            else
            {
                this.Dispatcher.Invoke(() => { SetStatusVisibility(visibility); });
            }
        }

        /// <summary>
        /// Method to validate user text input for the given data type
        /// </summary>
        /// <param name="text">input data</param>
        private bool ValidateControlInput(string text)
        {
            // Returns true when the input should be rejected, which callers put into Handled or
            // use to cancel a paste; false means allowed, and a missing item, device or definition
            // also gives false.
            bool status = false;

            // same data control can use in multiple applications which contain different definitions.
            // so when check the definition DataItem is null
            if (DataItem == null || Device == null)
            {
                Logger.Error("TextControl :: ValidateControlInput : Failed to validate control input. DataItem or Device is Null");
                return status;
            }

            // The type name picks the check; an unknown type, such as "Int64", falls back to the
            // hexadecimal digit rule.
            VariableDefinition definition = this.Device.GetVariableDefinition(DataItem.Name);
            if (definition != null && definition.DataType != null)
            {
                // "Int", "Byte", "UInt16" and "UInt32" accept only hex digits, so "A" passes and
                // "g" is blocked.
                switch (definition.DataType)
                {
                    case "Int":
                    case "Byte":
                    case "UInt16":
                    case "UInt32":
                        status = ValidateIntegerType(text);
                        break;
                    case "Float":
                    case "Double":
                        status = ValidateFloatType(text);
                        break;
                    case "String":
                        status = ValidateStringType(text);
                        break;
                    default:
                        status = ValidateIntegerType(text);
                        break;
                }
            }

            return status;
        }

        private bool ValidateStringType(string text)
        {
            // Starts as "reject" and is cleared by a match, so a character is let through when it
            // matches any of the patterns.
            bool status = true;
            // Letters and digits are always allowed; for example "b" and "7" pass here.
            Regex CheckAlphaNumeric = new Regex("^[A-Za-z0-9]+$");
            if (CheckAlphaNumeric.IsMatch(text))
            {
                status = false;
            }

            // A FormatValidatorDefinition with format packedascii or ascii also lets through
            // characters matching a wider pattern of word characters, whitespace, dots and
            // non-word characters.
            List<ValidatorDefinition> validators = GetValidators();
            if (validators != null && validators.Count > 0)
            {
                foreach (ValidatorDefinition vr in validators)
                {
                    if (vr == null)
                    {
                        Logger.Error(string.Format("TextControl :: ValidateStringType : Failed to get Validator definition from validators for text {0}. TextBox is Null",
                         text));

                        continue;
                    }

                    if (vr is FormatValidatorDefinition )
                    {
                        if ((vr as FormatValidatorDefinition).format == "packedascii" || (vr as FormatValidatorDefinition).format == "ascii")
                        {
                            Regex _Regex = new Regex("^[a-zA-Z0-9_\\s\\.\\W+]*$");
                            if (_Regex.IsMatch(text))
                            {
                                status = false;
                            }
                        }
                    }
                }
            }

            return status;
        }

        // Fires when a key is pressed and the user has changed the text in the control.
        // validation for float value - includes '.'
        private bool ValidateFloatType(string text)
        {
            // Returns true to reject; the typed text is joined to the end of the whole current
            // text, not at the caret, and the result is tested.
            bool status = true;

            // The decimal separator comes from the current culture, so it is "." in some cultures
            // and "," in others.
            string seperator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // The minus branch applies when the new text or the existing text starts with a minus
            // sign.
            if (text.StartsWith("-") || Text.Text.StartsWith("-"))
            {
                // The separator is escaped in the pattern; with "." it becomes
                // ^-[0-9]*(?:\.[0-9]*)?$, so with "-5" in the box, typing "3" gives "-53", which
                // matches and is allowed.
                Regex CheckNumeric = new Regex(String.Format(@"^-[0-9]*(?:\{0}[0-9]*)?$", seperator));
                status = (text.StartsWith("-") && CheckNumeric.IsMatch(text + Text.Text)) ? false : status;
                status = CheckNumeric.IsMatch(Text.Text + text) ? false : status;
            }
            else
            {
                // Without a minus sign, the joined text or the typed text alone must match; for
                // example "12" then "a" matches neither and is blocked.
                Regex CheckNumeric = new Regex(String.Format(@"^[0-9]*(?:\{0}[0-9]*)?$", seperator));
                status = (CheckNumeric.IsMatch(Text.Text + text) || CheckNumeric.IsMatch(text)) ? false : status;
            }
            
            return status;
        }

        // validation for integers - hex numeric [0-9, A-F, a-f]  
        private bool ValidateIntegerType(string text)
        {
            bool status = true;
            // One or more hex digits means allowed; typed text such as "z" or "." is rejected.
            Regex regex = new Regex("^[A-Fa-f0-9]+$");
            status = regex.IsMatch(text) ? false : status;;
            return status;
        }

        private bool ConvertValueToNativeType(string dataType, object sourceData, out object value)
        {
            // Starts true and keeps the source when the type is not listed, so an unknown type
            // name counts as a successful conversion.
            bool isPrimitiveDataType = true;
            value = sourceData;
            switch (dataType)
            {
                // "0" and "1" are taken as false and true before the normal parse, which accepts
                // "True" and "False" in any case.
                case "Bool":
                    if (sourceData.ToString() == "0" || sourceData.ToString() == "1")
                    {
                        value = (sourceData.ToString() == "0" ? false : true);
                        break;
                    }
                    bool tempBool = false;
                    // A failed parse sets the flag to false and leaves value as the original
                    // source.
                    if (!(isPrimitiveDataType = Boolean.TryParse(sourceData.ToString(), out tempBool)))
                        break;
                    value = tempBool;
                    break;
                case "String":
                    value = sourceData.ToString();
                    break;
                case "Byte":
                    byte tempByteInt = 0;
                    isPrimitiveDataType = byte.TryParse(sourceData.ToString(), out tempByteInt);
                    if (!isPrimitiveDataType)
                        break;

                    value = tempByteInt;
                    break;
                case "Double":
                    double tempDblInt = 0;
                    isPrimitiveDataType = double.TryParse(sourceData.ToString(), out tempDblInt);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempDblInt;
                    break;
                case "Float":
                    float tempFltInt = 0;
                    isPrimitiveDataType = float.TryParse(sourceData.ToString(), out tempFltInt);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempFltInt;
                    break;
                case "Int16":
                    short tempshrtInt = 0;
                    isPrimitiveDataType = short.TryParse(sourceData.ToString(), out tempshrtInt);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempshrtInt;
                    break;
                case "Int":
                case "Int32":
                    int tempInt = 0;
                    isPrimitiveDataType = int.TryParse(sourceData.ToString(), out tempInt);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempInt;
                    break;
                case "Int64":
                    long tempLong = 0;
                    isPrimitiveDataType = long.TryParse(sourceData.ToString(), out tempLong);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempLong;
                    break;
                case "UInt16":
                    ushort tempUShrt = 0;
                    isPrimitiveDataType = ushort.TryParse(sourceData.ToString(), out tempUShrt);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempUShrt;
                    break;
                case "UInt24":
                case "UInt32":
                    uint tempUInt = 0;
                    isPrimitiveDataType = uint.TryParse(sourceData.ToString(), out tempUInt);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempUInt;
                    break;
                case "UInt64":
                    ulong tempULng = 0;
                    isPrimitiveDataType = ulong.TryParse(sourceData.ToString(), out tempULng);
                    if (!isPrimitiveDataType)
                        break;
                    
                    value = tempULng;
                    break;
                // A date is passed through unchanged and always counts as converted.
                case "Date":
                    value = sourceData;
                    break;                
            }            
            // Numeric parsing uses the current culture, so "1,5" parses as a Double only where the
            // comma is the decimal separator.
            return isPrimitiveDataType;
        }

        #endregion

        /// <summary>
        /// Cancels pasting of text that is not valid input
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is cancelled when ValidateControlInput rejects the whole pasted string,
            // using the same per-type rules as single keystrokes.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedText = e.DataObject.GetData(typeof(string)) as string;
                bool valid = ValidateControlInput(pastedText);
                if (valid) e.CancelCommand();
            }
        }

        /// <summary>
        /// Dispose the control
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            // Only an explicit dispose detaches handlers and bindings; in either case the base
            // class is called last.
            if (disposable)
            {
                // Each handler is removed by a new delegate of the same method, which matches the
                // one added in the constructor.
                Text.LostFocus -= new RoutedEventHandler(OnLostFocus);
                Text.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);

                Text.KeyUp -= new KeyEventHandler(OnKeyUp);
                Text.KeyDown -= new KeyEventHandler(OnKeyDown);
                Text.PreviewTextInput -= new TextCompositionEventHandler(OnPreviewTextInput);
                Text.PreviewMouseDown -= new MouseButtonEventHandler(OnPreviewMouseDown);
                Text.TextChanged -= new TextChangedEventHandler(OnTextChanged);                
                
                // Clearing the Text binding detaches the box from its source before the control is
                // torn down.
                BindingOperations.ClearBinding(Text, TextBox.TextProperty);

                if (DataItem != null)
                {
                    DataItem.PropertyChanged -= new PropertyChangedEventHandler(OnDataItemPropertyChanged);
                }
            }

            // The base dispose runs after the handlers are removed, so none of them fire while the
            // base class cleans up.
            base.Dispose(disposable);
        }
    }
}
