/*
 * Shows one text value, with an optional caption, laid out from a control definition. Initialize
 * styles the text block from the definition (background, alignment, width, margins) and then calls
 * ApplyControlState, which lets the definition's Type override that layout. It finishes by making
 * the control its own DataContext. A culture change only re-applies labels through the inherited
 * ApplyLabels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Label control that shows a text value next to an optional caption
    /// </summary>
    public partial class EnumLabel : DataControl
    {
        public EnumLabel()
        {
            InitializeComponent();
        }

        #region IControl Interface methods

        /// <summary>
        /// Initialize the EnumLabel
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Without a definition nothing is styled and DataContext is not set to this control,
            // so bindings in the markup don't resolve against it.
            if (Definition == null)
            {
                _Log.Error("EnumLabel:: Initialize : Failed to initialize. Definition is Null");
                return;
            }

            LabelDefinition ctrl = Definition as LabelDefinition;
            if (ctrl != null)
            {
                SetMargin(ctrl);
            }
            SetBackGround();
            SetTextAlignment();
            // A width of -1 keeps the width from the markup; any other value replaces it, so a
            // definition width of 150 gives a 150-wide text block.
            EnumLabelText.Width = Definition.Width != -1 ? Definition.Width : EnumLabelText.Width;
            SetMargin(Definition);

            // This runs after the alignment and width steps so that the type layout wins. A
            // 'LineLabel' with TextAlignment 'Right' and Width 300 ends up left-aligned and 200
            // wide.
            this.ApplyControlState();

            this.DataContext = this;
        }

        private void SetBackGround()
        {
            if (Definition != null && !string.IsNullOrEmpty(Definition.Background))
            {
                System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                // BrushConverter takes colour strings such as named colours; a string it can't
                // parse throws out of Initialize.
                Brush brush = (Brush)converter.ConvertFrom(Definition.Background);
                EnumLabelText.Background = brush;
            }
        }

        private void SetTextAlignment()
        {
            if (Definition != null && !string.IsNullOrEmpty(Definition.TextAlignment))
            {
                // Matching ignores case through ToLower, and any other value leaves the alignment
                // from the markup as it is.
                switch (Definition.TextAlignment.ToLower())
                {
                    case "center":
                        EnumLabelText.TextAlignment = TextAlignment.Center;
                        break;
                    case "left":
                        EnumLabelText.TextAlignment = TextAlignment.Left;
                        break;
                    case "right":
                        EnumLabelText.TextAlignment = TextAlignment.Right;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the layout that belongs to the label type
        /// </summary>
        protected override void ApplyControlState()
        {
            if (Definition == null)
            {
                _Log.Error(String.Format("EnumLabel:: ApplyControlState : Failed to apply control state. Definition is Null"));
                return;
            }

            LabelDefinition label = Definition as LabelDefinition;
            // A definition of another type only logs, so Type has an effect only on a
            // LabelDefinition.
            if (label == null)
            {
                _Log.Error(String.Format("EnumLabel:: ApplyControlState : Failed to typecast Control definition {0} to Label definition. Label Definition is Null", Definition));
                return;
            }

            if (!string.IsNullOrEmpty(base.Definition.Type))
            {
                // Type is lowercased, so 'EnumLabel' matches too. 'enumlabel' collapses Label and
                // gives column zero width. 'linelabel' shows Label, sets column and the text to
                // 200 wide and aligns the text left. Unknown types keep the current layout.
                switch (base.Definition.Type.ToLower())
                {
                    case "enumlabel":
                        Label.Visibility = Visibility.Collapsed;
                        column.Width = new GridLength(0);
                        break;
                    case "linelabel":
                        Label.Visibility = Visibility.Visible;
                        EnumLabelText.TextAlignment = TextAlignment.Left;
                        column.Width = new GridLength(200);
                        EnumLabelText.Width = 200;
                        EnumLabelText.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// CultureChanged method will be invoked whenever the culture is changed for the user
        /// </summary>
        public override void OnCultureChanged(string culture)
        {
            // Only labels are re-applied; background, alignment and the Type layout are not
            // recomputed.
            ApplyLabels();
        }
        #endregion
    }
}
