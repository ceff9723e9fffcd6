/*
 * Keeps a template text box in step with the Value dependency property. A change of Value, whether
 * from code, a binding or the text box, rewrites the text and raises the bubbling ValueChanged
 * routed event with the old and new values. Typed text is committed only when the text box loses
 * focus and parses as a date/time; otherwise the text is reset from Value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A date/time field with spin buttons (its template). The text box PART_TextBox of the
    /// template shows Value and sets it when the user types a valid date/time; a change of Value
    /// raises ValueChanged.
    /// </summary>
    public class DateTimeUpDown : System.Windows.Controls.Control
    {
        /// <summary>
        /// Value is typed object and binds two-way by default, so a bound source receives the
        /// DateTime parsed from typed text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DateTimeUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(DateTimeUpDown),
            new FrameworkPropertyMetadata(true));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimeUpDown));

        private TextBox _TextBox;

        /// <summary>The date/time shown.</summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>False makes the text read-only.</summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Unhooks the text box of an earlier template, so that applying the template again
            // leaves no handler on the old box.
            if (_TextBox != null)
                _TextBox.LostFocus -= OnTextBoxLostFocus;
            _TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (_TextBox != null)
            {
                _TextBox.LostFocus += OnTextBoxLostFocus;
                ShowValue();
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimeUpDown upDown = (DateTimeUpDown)d;
            upDown.ShowValue();
            // Raised after ShowValue, so handlers see the text already updated; WPF calls this
            // callback only when the value actually changes.
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            if (_TextBox == null)
                return;
            // IsEditable has no change callback, so toggling it takes effect only at the next
            // ShowValue.
            _TextBox.IsReadOnly = !IsEditable;
            _TextBox.Text = Value == null ? string.Empty : Convert.ToString(Value, CultureInfo.CurrentCulture);
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            DateTime value;
            // Parses with the current culture, the same culture ShowValue formats with; a failed
            // parse or a read-only field puts back the text of Value.
            if (IsEditable && DateTime.TryParse(_TextBox.Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                Value = value;
            else
                ShowValue();
        }
    }
}
