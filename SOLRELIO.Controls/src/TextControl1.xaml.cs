/*
 * Edits one device variable through a DataItem in a WPF TextBox named Text, blocking keystrokes by
 * data type and checking finished text against the variable's validator rules. The constructor
 * hooks the TextBox events. Key, paste and accepted input go through OnDataChanged to mark the
 * item hot, and only a hot item has its text validated in OnTextChanged and OnLostFocus. Otherwise
 * DataItem.Status is derived from the stored value. Initialize must succeed before any of this
 * works, because it subscribes to DataItem changes, sets the tooltip, size and grid placement, and
 * Dispose undoes the subscriptions.
 */
#pragma warning disable 1591
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLRELIO.Util;
using SOLRELIO.Common;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Validation = SOLRELIO.Common.ValidatorDefinition;
using System.Windows.Media;
using System.Globalization;
using SOLRELIO.Device;
using SOLRELIO.Validators;
using SOLRELIO.Core;
#endregion

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for TextControl1.xaml
    /// </summary>
    public partial class TextControl1 : DataControl
    {
        #region Constants and Fields

        /// <summary>
        /// Empty tooltip created collapsed in Initialize. It is assigned to the TextBox only when
        /// neither the control nor the variable supplies a description, so no visible tooltip
        /// appears.
        /// </summary>
        private ToolTip _ToolTip;

        private delegate void SetStatusVisibilityDelegate(Visibility visibility);

        #endregion
        
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextControl1"/> class.
        /// </summary>
        public TextControl1()
        {
            // Must run before the event wiring below, because Text is the TextBox created from the
            // XAML during InitializeComponent and is not available until then.
            InitializeComponent();

            // Keyboard and input handlers only flag the item as hot through OnDataChanged.
            // TextChanged and LostFocus then decide, based on that flag, whether the text is
            // validated or the status is taken from the stored value.
            Text.KeyUp += OnKeyUp;
            Text.KeyDown += OnKeyDown;
            Text.PreviewTextInput += OnPreviewTextInput;
            Text.PreviewMouseDown += OnPreviewMouseDown;
            Text.TextChanged += OnTextChanged;
            Text.LostFocus += OnLostFocus;
            Text.PreviewKeyDown += OnPreviewKeyDown;
        }

        #endregion

        #region Delegates

        #endregion

        #region Public Events

        #endregion

        #region Public Properties

        /// <summary>
        /// Enabled reads and writes the IsEnabled of the surrounding TextGrid, not the TextBox
        /// itself. Initialize sets Text.IsEnabled separately, so both layers start from
        /// Definition.Enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return TextGrid.IsEnabled;
            }

            set
            {
                // Calls from other threads are run on the dispatcher, because WPF elements may
                // only be changed on their owning thread.
                if (!this.Dispatcher.CheckAccess()) //called from different thread
                {
                    // Dispatcher.Invoke is synchronous, so a caller on another thread returns only
                    // after the UI thread has applied the new value.
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            TextGrid.IsEnabled = value;
                            return;
                        }));
                    return;
                }

                TextGrid.IsEnabled = value;
            }
        }

        /// <summary>
        /// Written by OnKeyDown on every key press and read by OnKeyDown and OnKeyUp when checking
        /// for V. Being public, it can also be set from outside the control.
        /// </summary>
        public bool IsControlKeyDown { get; set; }

        #endregion

        #region Public Methods
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
            ApplyLabels();
        }

        #endregion
        #region Private Properties

        /// <summary>
        /// True only when Shift is the sole modifier held. For example Ctrl+Shift gives Modifiers
        /// equal to Control|Shift, which does not equal Shift, so the flag is false.
        /// </summary>
        private bool IsShiftKey { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Mirrors the checks in OnKeyDown on key release, so a paste, cut or deletion marks the
        /// item hot whichever event sees the key first. Read-only boxes are ignored. The sender is
        /// always Text, since this handler is attached only there.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (!textBox.IsReadOnly)
            {
                if (Key.V == e.Key && IsControlKeyDown)
                {
                    OnDataChanged();
                }
                // Modifiers must equal Control exactly, so Ctrl+X matches but Ctrl+Shift+X does
                // not.
                if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    OnDataChanged();
                }
                // Back and Delete mark the item hot even when they remove nothing, such as in an
                // empty box.
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Runs the same hot-marking checks as OnKeyUp, then swallows keys for boxes that are
        /// read-only or disabled. The checks run first, so OnDataChanged is called even for a
        /// read-only box here.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // This flag stays set only while the last key pressed was Ctrl itself. Any other key
            // clears it, so the V check further down normally sees the flag as false.
            if (Key.LeftCtrl == e.Key || Key.RightCtrl == e.Key)
            {
                IsControlKeyDown = true;
            }
            else
            {
                IsControlKeyDown = false;
            }

            if (IsControlKeyDown && Key.V == e.Key) //check V
            {
                OnDataChanged();
            }
            if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control) //check X
            {
                OnDataChanged();
            }
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                OnDataChanged();
            }

            // A direct cast gives null for a null sender, which the check below handles, and
            // throws for a sender of another type.
            TextBox textbox = (TextBox)sender;

            if (textbox != null)
            {
                if (textbox.IsReadOnly || !textbox.IsEnabled)
                {
                    // Marking the key handled stops further KeyDown processing for a box the user
                    // may not edit.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Fires before the characters reach the TextBox, so setting Handled keeps them out of the
        /// text. Read-only boxes skip the check entirely and leave the event unhandled.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (!textBox.IsReadOnly)
            {
                bool result = ValidateControlInput(e.Text);
                // A true result from ValidateControlInput means the typed text is rejected. When
                // the selection holds a minus sign the input is always let through, so a selected
                // sign can be typed over.
                e.Handled = textBox.SelectedText.Contains("-") ? false : result;

                if (e.Handled)
                {
                    return;
                }

                // Only input that passed the check marks the item hot; rejected input returns
                // above.
                OnDataChanged();
            }
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 3 on a triple click and higher on further rapid clicks. Each of those
            // selects the whole text, and Focus keeps the caret in this box.
            if (e.ClickCount > 2) //TripleClick implemnentation on TextBox
            {
                Text.SelectAll();
                Text.Focus();
            }
        }

        /// <summary>
        /// Fires for every change to the text, whether typed or set from code. A hot item is
        /// validated and its text handed to SetUserChangedValue. Any other item has its status
        /// derived from DataItem.Value, with the same Dynamic rule as OnLostFocus.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataItem == null || Device == null)
            {
                Logger.Error("TextControl :: OnTextChanged : OnText Changed event failed. DataItem or Device is Null", LogType.FileOnly);
                return;
            }
            
            // Cleared first so a failure from an earlier change does not persist. It is set again
            // below only when a rule fails.
            DataItem.IsInvalidData = false;

            if (Device == null)
            {
                _Log.Error(string.Format("TextControl :: OnTextChanged : OnText Changed event failed for definition {0}. Device is Null", Definition), LogType.FileOnly);
                return;
            }

            // The variable is looked up by the DataItem's name. If it is missing, the handler
            // stops before any status or value is changed.
            VariableDefinition varDefinition = Device.GetVariableDefinition(DataItem.Name);
            if (varDefinition == null)
            {
                _Log.Error(string.Format("TextControl:: OnTextChanged : OnText Changed event failed for definition {0}. Failed to get variable definition for {1}", Definition, DataItem.Name), LogType.FileOnly);
                return;
            }

            // A hot item has been edited by the user, so its text is checked against the rules. An
            // item that is not hot only gets its status set from the stored value.
            if (DataItem.IsHot)
            {
                // Holds the result of the last rule checked. It starts true, so with no rules, or
                // only rules whose validator cannot be found, the text counts as valid.
                bool isValid = true;

                TextBox textBox = sender as TextBox;
                if (textBox == null)
                {
                    Logger.Error(string.Format("TextControl :: OnTextChanged : Failed to typecast sender as TextBox for dataItem {0}. TextBox is Null", DataItem.Name), LogType.FileOnly);
                    return;
                }

                DataItem.ValidationError = string.Empty;
                // The status is reset to Reference before the validators run, so a failing
                // validator leaves the item marked invalid rather than OK.
                DataItem.Status = IOStatus.Reference;
                var validators = GetValidators();
                // The raw text is handed over before any rule runs. The value is therefore passed
                // on whether or not a rule then marks it invalid.
                DataItem.SetUserChangedValue(textBox.Text);
       
                if (validators != null && validators.Count > 0)
                {

                    foreach (var validator in validators)
                    {
                        if (validator == null)
                        {
                            Logger.Error(string.Format("TextControl :: OnTextChanged : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", DataItem.Name), LogType.FileOnly);
                            continue;
                        }

                        // Device.GetValidator maps the rule's Type to an object that performs the
                        // check. That object is given the current rule before isValid is called,
                        // so each rule is checked with its own settings. Rules whose type yields
                        // null are skipped.
                        var definition = Device.GetValidator(validator.Type);
                        if (definition != null)
                        {
                            definition.Definition = validator;
                            isValid = definition.isValid(textBox.Text);

                            // The text is also rejected when a positive MaxLength is exceeded. A
                            // MaxLength of zero or less means no length limit.
                            if (!isValid || (Definition.MaxLength > 0 && Text.Text.Length > Definition.MaxLength))
                            {
                                // The first failing rule sets the message and ends the loop, so
                                // later rules are not checked for this change.
                                DataItem.ValidationError = "Character does not match input mask.";
                                DataItem.IsInvalidData = true;
                                break;
                            }

                            // For the "packedascii" format the text is uppercased and the caret
                            // put after the last character, so typing continues at the end. For
                            // example "ab" becomes "AB" with the caret at index 2.
                            if (validator is SOLRELIO.Common.FormatValidatorDefinition && !String.IsNullOrEmpty((validator as SOLRELIO.Common.FormatValidatorDefinition).format))
                            {
                                if((validator as SOLRELIO.Common.FormatValidatorDefinition).format == "packedascii")
                                {
                                    //Convert to uppercase
                                    Text.Text = Text.Text.ToUpper();
                                    Text.CaretIndex = Text.Text.Length;
                                }
                            }

                            // A passing rule clears the flag, which a later rule in the list can
                            // set again.
                            DataItem.IsInvalidData = false;
                        }
                    }
                }

                // Handled on TextChangedEventArgs only stops the routed event from travelling
                // further. The text itself has already changed and stays as typed.
                e.Handled = !isValid;

                return;
            }


            // For an item the user has not edited, a null Value marks the item Failed.
            if (DataItem.Value == null)
            {
                DataItem.Status = IOStatus.Failed;
            }
            else
            {
                // Dynamic status applies only when both the variable's storage type and the
                // control definition say the value is dynamic.
                if ((varDefinition.StorageType == "Dynamic") && Definition.IsDynamic == true)
                {
                    DataItem.Status = IOStatus.DynamicDefault;
                    DataItem.IsDynamicData = true;
                }
                else
                {
                    DataItem.Status = IOStatus.OK;

                }
            }
        }

        /// <summary>
        /// Collects every ValidatorDefinition among the children of the variable named by
        /// Definition.Name, keeping their order. If the definition, device or variable is missing
        /// it logs and returns an empty list, never null, so callers can loop without extra checks.
        /// </summary>
        private List<Validation> GetValidators()
        {
            List<Validation> validations = new List<Validation>();

            if (Definition == null)
            {
                _Log.Error(string.Format("TextControl :: GetValidators : Failed to get Validators. Control definition is Null"), LogType.FileOnly);
                return validations;
            }

            if (Device == null)
            {
                _Log.Error(string.Format("TextControl :: GetValidators : Failed to get Validators. Device is Null"), LogType.FileOnly);
                return validations;
            }

            var varDefinition = Device.GetVariableDefinition(Definition.Name);
            if (varDefinition == null)
            {
                _Log.Error(string.Format("TextControl :: GetValidators : Failed to get Validators for definition {0}. variable definition is Null", Definition), LogType.FileOnly);
                return validations;
            }

            // Children can hold other configuration elements. Only validator definitions are kept;
            // null entries and all other types are skipped.
            foreach (SOLRELIO.Configuration.IConfigurationElement element in varDefinition.Children)
            {
                if (element == null)
                {
                    continue;
                }

                if (element is SOLRELIO.Common.ValidatorDefinition)
                {
                    Validation rule = element as ValidatorDefinition;
                    validations.Add(rule);
                }
            }

            return validations;
        }

        /// <summary>
        /// Runs when the box loses focus. For a hot item, non-empty text is checked against each
        /// rule, and empty text is written straight to the DataItem. Unlike OnTextChanged, no
        /// MaxLength check or uppercasing happens here. An item that is not hot has its status
        /// derived from the stored value.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataItem == null || Device == null)
            {
                Logger.Error("TextControl :: OnLostFocus : OnLostFocus event failed. DataItem or Device is Null", LogType.FileOnly);
                return;
            }

            // Both error fields start clear on every focus loss, so only a rule failing below can
            // set them again.
            DataItem.IsInvalidData = false;
            DataItem.ValidationError = string.Empty;

            bool isValid = true;

            if (Device == null)
            {
                _Log.Error(string.Format("TextControl :: OnLostFocus : OnLostFocus event failed for definition {0}. Device is Null", Definition), LogType.FileOnly);
                return;
            }

            VariableDefinition varDefinition = Device.GetVariableDefinition(DataItem.Name);
            if (varDefinition == null)
            {
                _Log.Error(string.Format("TextControl:: OnLostFocus : OnLostFocus event failed for definition {0}. Failed to get variable definition for {1}", Definition, DataItem.Name), LogType.FileOnly);
                return;
            }

            if (DataItem.IsHot)
            {
                var validators = GetValidators();

                if (validators != null && validators.Count > 0)
                {
                    foreach (var validator in validators)
                    {
                        if (validator == null)
                        {
                            Logger.Error(string.Format("TextControl :: OnLostFocus : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", DataItem.Name), LogType.FileOnly);
                            continue;
                        }

                        // A rule is only run for non-empty text and a known Type. With non-empty
                        // text and a null Type, neither branch below applies and the rule is
                        // skipped.
                        if (!string.IsNullOrEmpty(Text.Text) && validator != null && validator.Type != null)
                        {
                            var definition = Device.GetValidator(validator.Type);
                            if (definition == null)
                                continue;

                            definition.Definition = validator;
                            isValid = definition.isValid(Text.Text);
                            if (!isValid)
                            {
                                DataItem.ValidationError = "Character does not match input mask.";
                                DataItem.IsInvalidData = true;
                                break;
                            }
                        }
                        else if(string.IsNullOrEmpty(Text.Text) && DataItem.Definition.DataType == "String")
                        {
                            // Empty text for a String variable is stored as a user value. This
                            // runs once for each rule in the list.
                            DataItem.SetUserValue(Text.Text);
                        }
                        else if(string.IsNullOrEmpty(Text.Text))
                        {
                            // Empty text for any other type is passed to SetValue rather than
                            // SetUserValue.
                            DataItem.SetValue(Text.Text);
                        }
                    }

                }
                else
                {
                    // With no rules, only empty text is written back. Non-empty text is left for
                    // other code to pick up.
                    if(string.IsNullOrEmpty(Text.Text))
                    {
                        DataItem.SetValue(Text.Text);
                        return;
                    }
                }
            }
            else
            {
                // An empty value counts as failed for every type except String, where empty text
                // is a legal value.
                if (DataItem.Value == null || (string.IsNullOrEmpty(DataItem.Value.ToString()) && (DataItem.Definition.DataType != "String")))
                {
                    DataItem.Status = IOStatus.Failed;
                }
                else
                {
                    // Same rule as in OnTextChanged: DynamicDefault needs both the variable's
                    // storage type "Dynamic" and a dynamic control definition.
                    if ((varDefinition.StorageType == "Dynamic") && Definition.IsDynamic == true)
                    {
                        DataItem.Status = IOStatus.DynamicDefault;
                        DataItem.IsDynamicData = true;
                    }
                    else
                    {
                        DataItem.Status = IOStatus.OK;

                    }
                }
            }
        }

        /// <summary>
        /// Runs before KeyDown and before text input. It filters keys that never produce accepted
        /// text, such as Space for numeric types and certain keys under the "packedascii" format.
        /// It also marks deletions as edits before they happen.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The Shift state is saved before the null checks, so OnPreviewKeyDown always records
            // it, even when it returns early.
            IsShiftKey = (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift);

            if (DataItem == null || Device == null)
            {
                Logger.Error("TextControl :: OnPreviewKeyDown : OnPreviewKeyDown event failed. DataItem or Device is Null", LogType.FileOnly);
                return;
            }

            var varDefinition = Device.GetVariableDefinition(DataItem.Name);

            if (varDefinition == null)
            {
                Logger.Error(string.Format("TextControl :: OnPreviewKeyDown : Failed to get variable definition for DataItem {0}. DataItem Definition is Null", DataItem.Name), LogType.FileOnly);
                return;
            }

            if ((varDefinition.DataType == "String" && Key.Space == e.Key) || Key.Back == e.Key || Key.Delete == e.Key)
            {
                OnDataChanged();
                // Space in a string field, and Back or Delete in any field, mark the item edited
                // and clear the pending user value.
                DataItem.SetUserChangedValue(null);
            }
            else if (varDefinition.DataType != "String" && Key.Space == e.Key)
            {
                // Space is swallowed for every non-String type even when there are no rules, so
                // numeric fields never receive a space.
                e.Handled = true;
            }
            

            // The key checks below are repeated once per rule, but any match returns at once, so a
            // key is swallowed at most once.
            var validators = GetValidators();

            if (validators != null && validators.Count > 0)
            {
                foreach (var validator in validators)
                {
                    if (validator == null)
                    {
                        Logger.Error(string.Format("TextControl :: OnPreviewKeyDown : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", DataItem.Name), LogType.FileOnly);
                        continue;
                    }

                    // For the "packedascii" format, the Oem3 key and the Shift forms of Oem4, Oem5
                    // and Oem6 are swallowed before they are typed.
                    if (Key.Oem3 == e.Key || (IsShiftKey && Key.Oem4 == e.Key) || (IsShiftKey && Key.Oem6 == e.Key) || (IsShiftKey && Key.Oem5 == e.Key))
                    {
                        if (validator is SOLRELIO.Common.FormatValidatorDefinition
                            && (validator as SOLRELIO.Common.FormatValidatorDefinition).format == "packedascii")
                        {
                            e.Handled = true;
                            return;
                        }
                    } 
                    
                    if(varDefinition != null && varDefinition.DataType != null && Key.Space == e.Key && varDefinition.DataType != "String")
                    {
                        e.Handled = true;
                        return;
                    }

                }

            }

            return;
        }

        /// <summary>
        /// Marks the item hot only when the paste carries non-empty string data. Pastes with no
        /// text format, or with empty text, leave IsHot unchanged.
        /// </summary>
        private void OnTextPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = e.DataObject.GetData(typeof(string)) as string;
                if (!string.IsNullOrEmpty(text))
                {
                    OnDataChanged();
                }
            }
        }
        #endregion

        #region Methods

        #region Override methods

        /// <summary>
        /// Only moves the TextBox to a grid cell chosen by ControlType, which SetDefinitionType
        /// sets. A ControlType not listed here leaves the box in its current cell.
        /// </summary>
        protected override void ApplyControlState()
        {
            switch (ControlType)
            {
                case ControlStyle.Line:
                    SetLineStyle();
                    break;
                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;
                case ControlStyle.TextUnit:
                    SetTextUnitStyle();
                    break;
                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;
            }
        }

        /// <summary>
        /// Wave is the only style that moves the box off row 0, placing it in row 2 of column 1.
        /// </summary>
        private void SetWaveStyle()
        {
            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 2);
        }

        private void SetLineStyle()
        {
            Grid.SetColumn(Text, 2);
            Grid.SetRow(Text, 0);
        }

        private void SetTextUnitStyle()
        {
            Grid.SetColumn(Text, 0);
            Grid.SetRow(Text, 0);
        }

        private void SetPlainStyle()
        {
            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 0);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the control
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // On failure nothing below runs: no DataItem subscription, tooltip, alignment, width
            // or grid placement is applied.
            if (Device == null || Device.Package == null || Definition == null)
            {
                Logger.Error("TextControl :: Initialize : Failed to initialize. Device or Definition is Null", LogType.FileOnly);
                return;
            }

            if (DataItem != null)
            {
                // The status starts as Failed until OnTextChanged, OnLostFocus or
                // ProcessPropertyChanged sets it from the value.
                DataItem.Status = IOStatus.Failed;
                // Subscribed here and removed again in Dispose.
                DataItem.PropertyChanged += new PropertyChangedEventHandler(OnDataItemPropertyChanged);
            }

            Enabled = Definition.Enabled;
            Text.IsEnabled = Definition.Enabled;

            _ToolTip = new ToolTip();
            _ToolTip.Visibility = Visibility.Collapsed;

            VariableDefinition varDefinition = Device.GetVariableDefinition(Definition.Name);

            // Tooltip text is chosen in order: the control's description, then the variable's
            // description, then an empty hidden tooltip.
            if (Controller != null && Controller.ResourceProvider != null && !string.IsNullOrEmpty(Definition.Description))
            {
                // Descriptions are resource keys resolved through the controller's
                // ResourceProvider. If the control has a description but the controller or
                // provider is missing, and the variable has no description, none of the branches
                // applies and no tooltip is assigned.
                Text.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }
            else if (varDefinition != null && !string.IsNullOrEmpty(varDefinition.Description))
            {
                Text.ToolTip = Controller.ResourceProvider.GetString(varDefinition.Description);
            }
            else if (string.IsNullOrEmpty(Definition.Description))
            {
                Text.ToolTip = _ToolTip;
            }

            // SetDefinitionType must run before ApplyControlState, because ApplyControlState
            // places the box in the grid according to ControlType.
            SetTextAlignment();
            SetHorizontalAlignment();
            SetDefinitionType();
            SetBackGround();

            // Any width other than -1, including 0, is applied as given.
            if (Definition.Width != -1)
            {
                Text.Width = Definition.Width;
            }
            else
            {
                // When no width is configured (-1), the field is made narrower if a unit is
                // defined, leaving room for it.
                Text.Width = (DataItem != null && DataItem.Definition != null && !string.IsNullOrEmpty(DataItem.Definition.Unit)) ? 135 : 235;
            }
            // SetMargin receives the whole definition, so margins are set before ApplyControlState
            // picks the grid cell.
            SetMargin(Definition);

            ApplyControlState();

            // Bindings in the control's XAML that name no source resolve against this control's
            // own properties.
            DataContext = this;
            Text.IsTabStop = true;
        }

        private void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke blocks the calling thread until ProcessPropertyChanged has finished on the UI
            // thread, and passes sender and e through unchanged.
            if (this.Dispatcher.CheckAccess())
            {
                ProcessPropertyChanged(sender, e);
            }
            else
            {
                // Property changes can arrive on other threads. They are marshalled to the UI
                // thread before any UI state is touched.
                this.Dispatcher.Invoke(new PropertyChangedEventHandler(ProcessPropertyChanged), new object[] { sender, e });
            }
        }

        /// <summary>
        /// Ignores senders that are not a DataItem and every property other than UserValue.
        /// </summary>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataItem dataItem = sender as DataItem;
            if (dataItem == null)
                return;

            // Clearing a string parameter to empty text counts as a valid value, so the status is
            // set to OK.
            if ((e.PropertyName == "UserValue") && (dataItem.UserValue != null) && (dataItem.Definition.DataType == "String")
                && (dataItem.UserValue.ToString() == string.Empty))
            {
                DataItem.Status = IOStatus.OK;
            }
            
        }

        /// <summary>
        /// Matching is case-sensitive against "Left" and "Right". Anything else, including null,
        /// gives Left; for example "right" in lower case also gives Left.
        /// </summary>
        private void SetTextAlignment()
        {
            switch (Definition.TextAlignment)
            {
                case "Left":
                    {
                        Text.TextAlignment = TextAlignment.Left;
                        break;
                    }
                case "Right":
                    {
                        Text.TextAlignment = TextAlignment.Right;
                        break;
                    }
                default:
                    {
                        Text.TextAlignment = TextAlignment.Left;
                        break;
                    }
            }
        }

        /// <summary>
        /// Unlike SetTextAlignment, this matches lower-case "left" and "right". A value of "Right"
        /// therefore falls to the default and gives Left.
        /// </summary>
        private void SetHorizontalAlignment()
        {
            switch (Definition.HorizontalAlignment)
            {
                case "left":
                    {
                        Text.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    }
                case "right":
                    {
                        Text.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                    }
                default:
                    {
                        Text.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    }
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins, so Wave and Line are tested before the
        /// general TextDefinition. A definition matching none of them becomes TextUnit.
        /// </summary>
        private void SetDefinitionType()
        {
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
        /// BrushConverter parses the string as a color, accepting named colors and hex forms such
        /// as "#FFFFFF". A null or empty Background leaves the box's existing background.
        /// </summary>
        private void SetBackGround()
        {
            if (Definition != null && !string.IsNullOrEmpty(Definition.Background))
            {
                var brushConverter = new BrushConverter();
                var brush = (Brush)brushConverter.ConvertFrom(Definition.Background);
                Text.Background = brush;
            }

        }

        /// <summary>
        /// This is the only place in the class that sets IsHot; nothing here sets it back to false.
        /// A null DataItem is ignored.
        /// </summary>
        private void OnDataChanged()
        {
            if (DataItem != null)
            {
                DataItem.IsHot = true;
            }
        }

        public override void Close()
        {
            base.Close();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true when the typed text should be blocked. Data types not listed here fall back
        /// to the integer rule. If DataItem or Device is null, or there is no data type, the result
        /// is false and the input is allowed.
        /// </summary>
        private bool ValidateControlInput(string text)
        {
            // The default false means "allow", so a missing device, DataItem, variable or data
            // type lets every input through.
            bool isValid = false;

            if (DataItem == null || Device == null)
            {
                Logger.Error("TextControl :: ValidateControlInput : Failed to validate control input. DataItem or Device is Null", LogType.FileOnly);
                return isValid;
            }

            var varDefinition = Device.GetVariableDefinition(DataItem.Name);
            if (varDefinition != null && varDefinition.DataType != null)
            {
                switch (varDefinition.DataType)
                {
                    case "Int":
                    case "Byte":
                    case "UInt16":
                    case "UInt32":
                        isValid = ValidateIntegerType(text);
                        break;

                    case "Float":
                    case "Double":
                        // Float and Double share the check that depends on the culture's decimal
                        // separator.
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

        /// <summary>
        /// Returns true to block, like the other checks. Input starts blocked, and plain letters
        /// and digits are allowed. Rules with the "ascii" or "packedascii" format can allow more,
        /// but nothing here blocks again once input is allowed. Without such a rule, "-" or an
        /// empty string stays blocked, because the first pattern needs at least one letter or
        /// digit.
        /// </summary>
        private bool ValidateStringType(string text)
        {
            bool isValid = true;

            // A match here means accepted. Plain letters and digits always pass, whatever the
            // format rules say.
            Regex regex = new Regex(@"^[A-Za-z0-9]+$");

            if(regex.IsMatch(text))
            {
                isValid = false;
            }


            // The rules are fetched again for every typed input.
            var validators = GetValidators();

            if (validators != null && validators.Count > 0)
            {
                foreach (var validator in validators)
                {
                    if (validator == null)
                    {
                        Logger.Error(string.Format("TextControl :: ValidateStringType : Failed to get Validator definition from validators for text {0}. TextBox is Null", text), LogType.FileOnly);
                        continue;
                    }

                    var validatorDefinition = validator as SOLRELIO.Common.FormatValidatorDefinition;
                    if (validatorDefinition != null)
                    {
                        if ((validatorDefinition.format == "packedascii" || (validatorDefinition as SOLRELIO.Common.FormatValidatorDefinition).format == "ascii") || 
                            (validator as SOLRELIO.Common.FormatValidatorDefinition).format == "ascii")
                        {
                            // For "ascii" and "packedascii" formats, a wider character set is
                            // accepted: word characters, whitespace and non-word characters.
                            Regex regex1 = new Regex(@"^[a-zA-Z0-9_\s\.\W+]*$");

                            if (regex1.IsMatch(text))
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
            bool isValid = true;
            // The separator follows the current culture. Under de-DE it is ",", so typing ","
            // after "1" gives "1," and is accepted, while "." is blocked.
            var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // The rule is inverted: false means the text is accepted. The pattern is checked
            // against the new text appended to the current text, e.g. "-1" + "." gives "-1.",
            // which matches and is accepted.
            if (text.StartsWith("-") || Text.Text.StartsWith("-"))
            {
                // The culture's decimal separator is escaped with a backslash inside the pattern,
                // so "." or "," is read literally rather than as a regex symbol.
                Regex regex1 = new Regex(string.Format(@"^-[0-9]*(?:\{0}[0-9]*)?$", decimalSeparator));
                // A typed minus is tested in front of the current text, so "-" with "12" gives
                // "-12", which matches and is accepted. Neither check uses the caret or selection.
                isValid = (text.StartsWith("-") && regex1.IsMatch(text + Text.Text)) ? false : isValid;
                // Also tests the input added after the current text. For example "-5" + "." gives
                // "-5.", which matches, while "-5" + "-" gives "-5-", which does not.
                isValid = (regex1.IsMatch(Text.Text + text)) ? false : isValid;
            }
            else
            {
                // Digits with at most one separator match, and so does the empty string. A "1.2" +
                // "." gives "1.2.", which fails, and "." alone matches, so that input is still
                // accepted.
                Regex regex2 = new Regex(string.Format(@"^[0-9]*(?:\{0}[0-9]*)?$", decimalSeparator));
                // An input is accepted if it forms a plain number when appended to the current
                // text, or if it is a number by itself. For example "1.2" + "5" gives "1.25",
                // which is accepted.
                isValid = (regex2.IsMatch((Text.Text + text)) || regex2.IsMatch(text)) ? false : isValid;
            }

            return isValid;
        }

        /// <summary>
        /// Only the typed characters are checked, not the resulting text, so there is no length or
        /// range limit here. A "-" is rejected, so no sign can be typed into any type routed here.
        /// </summary>
        private bool ValidateIntegerType(string text)
        {
            bool isValid = true;
            Regex regex = new Regex("^[0-9]*$");
            // A match means the input is accepted. A string of digits, or an empty string, is let
            // through; anything else is rejected.
            isValid = regex.IsMatch(text) ? false : isValid;

            return isValid;
        }

        /// <summary>
        /// Returns whether parsing succeeded. The out value starts as sourceData, so on failure it
        /// keeps the original object. String, Date and unlisted types always report success. Every
        /// case except Date and the default calls ToString on sourceData, so those need a non-null
        /// source. Numeric parsing uses the current culture.
        /// </summary>
        private bool ConvertValueToNativeType(string dataType, object sourceData, out object value)
        {
            bool isConversionSucceeded = true;

            value = sourceData;

            switch (dataType)
            {
                // A Bool value can be given as "0" or "1" as well as any text that bool.TryParse
                // accepts. If parsing fails, the value stays as the original source data.
                case "Bool":
                    {
                        if (sourceData.ToString() == "0" || sourceData.ToString() == "1")
                        {
                            // After the check above only "0" or "1" reach here: "0" becomes false
                            // and "1" becomes true.
                            value = sourceData.ToString() == "0" ? false : true;
                        }
                        else
                        {
                            bool bValue = false;
                            // bool.TryParse accepts "True" or "False" in any letter case. Text
                            // such as "yes" fails, and the value stays the original object.
                            isConversionSucceeded = bool.TryParse(sourceData.ToString(), out bValue);
                            if (isConversionSucceeded)
                            {
                                value = bValue;
                            }
                        }
                        break;
                    }

                case "String":
                    {
                        value = sourceData.ToString();
                        break;
                    }

                case "Byte":
                    {
                        byte bValue = 0;
                        // The byte range is 0 to 255, so "256" or "-1" fails and the value stays
                        // the source string.
                        isConversionSucceeded = byte.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        break;
                    }

                case "Double":
                    {
                        double bValue = 0;
                        isConversionSucceeded = double.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to double formate.", LogType.FileOnly);
                        }

                        break;
                    }

                case "Float":
                    {
                        float bValue = 0;
                        isConversionSucceeded = float.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to float formate.", LogType.FileOnly);
                        }

                        break;
                    }

                case "Int16":
                    {
                        Int16 bValue = 0;
                        isConversionSucceeded = Int16.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                        }

                        break;
                    }

                case "Int24":
                // Int24 is parsed as a full 32-bit int, so any value in Int32 range succeeds,
                // including values beyond 24 bits such as 20000000.
                case "Int":
                case "Int32":
                    {
                        int bValue = 0;
                        isConversionSucceeded = int.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                        }

                        break;
                    }

                case "Int64":
                    {
                        Int64 bValue = 0;
                        isConversionSucceeded = Int64.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                        }

                        break;
                    }

                case "UInt16":
                    {
                        UInt16 bValue = 0;
                        isConversionSucceeded = UInt16.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        else
                        {
                            _Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                        }

                        break;
                    }

                case "UInt24":
                // UInt24 shares the full uint parse. A "-1" fails here, while any value up to
                // 4294967295 succeeds.
                case "UInt32":
                    {
                        uint bValue = 0;
                        isConversionSucceeded = uint.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }

                        break;
                    }

                case "UInt64":
                    {
                        ulong bValue = 0;
                        isConversionSucceeded = ulong.TryParse(sourceData.ToString(), out bValue);
                        if (isConversionSucceeded)
                        {
                            value = bValue;
                        }
                        break;
                    }
                // Dates are passed through unchanged and always count as converted.
                case "Date":
                    {

                        value = sourceData;
                        break;
                    }

                // Unknown type names leave the value as the source and report success.
                default:
                    {
                        break;
                    }
            }

            return isConversionSucceeded;
        }

        #endregion
        #endregion
        #region Cleanup Functions

        /// <summary>
        /// Invokes this function. when caller call this function to dispsable the resources of this instance
        /// This function is called by Dispose() function
        /// </summary>
        /// <param name="disposable">Indicate the state of the requested cleanup operation</param>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Every handler attached in the constructor is removed here, so the TextBox no
                // longer calls back into this control after it is disposed.
                Text.LostFocus -= new RoutedEventHandler(OnLostFocus);
                Text.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
                Text.KeyUp -= OnKeyUp;
                Text.KeyDown -= OnKeyDown;
                Text.PreviewTextInput -= OnPreviewTextInput;
                Text.PreviewMouseDown -= OnPreviewMouseDown;
                Text.TextChanged -= OnTextChanged;
                // Removes the binding on the TextBox text, so it no longer reads from or writes to
                // the bound source.
                BindingOperations.ClearBinding(Text, TextBox.TextProperty);

                if (DataItem != null)
                {
                    // Removing a newly created delegate works because delegates are compared by
                    // target and method, so this matches the handler added in Initialize.
                    DataItem.PropertyChanged -= new PropertyChangedEventHandler(OnDataItemPropertyChanged);
                }
            }

            // Object cleanup
            base.Dispose(disposable);
        }

        #endregion
    }
}
