/*
 * An editable table text cell that marks its bound DataItem as changed (IsHot) when editing keys
 * are pressed. Initialize runs the base initialization, then applies the enabled state, alignment,
 * width and margin from the Definition, calls ApplyControlState, and sets the control itself as
 * DataContext. The key handlers run on both key down and key up, so a single Backspace or Delete
 * can set IsHot twice, which has the same effect as setting it once. The keypad plus and minus
 * keys are inserted at the caret by hand.
 */
using SOLRELIO.Common;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLRELIO.Controls
{
    public partial class TableText : DataControl
    {
        #region Member functions

        /// <summary>
        /// Ctrl is pressed on textbox for Copy/Paste operation 
        /// </summary>
        public bool IsControlKeyDown
        {
            get;
            set;
        }
        #endregion

        public TableText()
        {
            InitializeComponent();
        }
        #region UserMethods

        public override void Initialize()
        {
            base.Initialize();
            if (this.Definition == null)
            {
                Logger.Error("TableText:: Initialize : Failed to initialize. Definition is Null", SOLRELIO.Util.LogType.USER);
                return;
            }
            // Definition must be non-null from here on; the null case is logged above and the
            // method returns.
            this.Enabled = Definition.Enabled;
            SetTextAlignment();
            // A Width of -1 means unset and keeps the width from the markup.
            this.Text.Width = (Definition.Width != -1 ? Definition.Width : this.Text.Width);
            SetMargin(Definition);
            ApplyControlState();


            // With DataContext set to the control itself, bindings in its markup that name no
            // source resolve against its own properties.
            this.DataContext = this;
        }
        /// <summary>
        /// Only "Left" and "Right" are recognised, and the match is case-sensitive; any other
        /// value, including "Center" or null, gives Left.
        /// </summary>
        private void SetTextAlignment()
        {
            switch (Definition.TextAlignment)
            {
                case "Left":
                    Text.TextAlignment = System.Windows.TextAlignment.Left;
                    break;
                case "Right":
                    Text.TextAlignment = System.Windows.TextAlignment.Right;
                    break;
                default:
                    Text.TextAlignment = System.Windows.TextAlignment.Left;
                    break;
            }
        }
        /// <summary>
        /// Setting IsHot is the only effect, and nothing happens when there is no DataItem.
        /// </summary>
        private void OnDataChanged()
        {
            if (this.DataItem != null)
            {
                this.DataItem.IsHot = true;
            }
        }

        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            // IsControlKeyDown only records whether the most recent key-down was a Ctrl key, and
            // any other key resets it. The Ctrl+X checks read Keyboard.Modifiers instead.
            if (Key.LeftCtrl == e.Key || Key.RightCtrl == e.Key)
                this.IsControlKeyDown = true;
            else
            {
                this.IsControlKeyDown = false;
            }
            //CTRL+V
            if (this.IsControlKeyDown && Key.V == e.Key)
            {
                OnDataChanged();
            }
            //CTRL+X
            if (Key.X == e.Key && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                OnDataChanged();
            }
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                OnDataChanged();
            }



            // The sender is cast directly to TextBox, so the handler expects to be attached only
            // to a TextBox.
            TextBox textValue = (TextBox)sender;

            if (textValue != null)
            {
                // Marking the event handled in a read-only or disabled box stops any further
                // handling of the key.
                if (textValue.IsReadOnly || (!textValue.IsEnabled))
                {
                    e.Handled = true;
                    return;
                }
                // Keypad plus and minus are inserted at the caret by hand, and the event is marked
                // handled. With text "12" and the caret at 0, minus gives "-12" and moves the
                // caret to 1.
                if (e.Key == Key.Add || e.Key == Key.Subtract)
                {
                    string symbol = (e.Key == Key.Add ? "+" : "-");

                    int caretIndex = textValue.CaretIndex;
                    textValue.Text = textValue.Text.Insert(caretIndex, symbol);
                    textValue.CaretIndex = caretIndex + 1;
                    OnDataChanged();
                    e.Handled = true;



                }
            }
        }

        private void Text_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Only editable boxes flag changes on key up, and Space is checked only in this
            // handler.
            if (!textBox.IsReadOnly)
            {
                if (Key.Space == e.Key)
                {
                    OnDataChanged();
                }

                //CTRL+V
                if (Key.V == e.Key && this.IsControlKeyDown)
                {
                    OnDataChanged();
                }
                //CTRL+X
                if (Key.X == e.Key && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                {
                    OnDataChanged();
                }
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    OnDataChanged();
                }
            }
        }
        #endregion
    }
}
