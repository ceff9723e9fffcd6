/*
 * Shows a progress bar driven by a data item taken from its definition. Initialize sets that data
 * item, then sizes the bar and sets its range from a ProgressBarDefinition. It then resets the
 * value to zero and makes the control its own DataContext. UpdateValue afterwards writes new
 * values to the data item rather than to the bar.
 */
using System;
using System.Windows;

namespace SOLRELIO.Controls
{
    public partial class ProgressBar : DataControl
    {
        public ProgressBar()
        {
            InitializeComponent();
        }

        public override void Initialize()
        {
            base.Initialize();
           
            if (Definition == null)
            {
                _Log.Error("ProgressBar:: Initialize : Failed to initialize. Definition is Null");
                return;
            }
            this.SetDataItem(Definition.DataItem);
            this.UpdateText(); 
                                   
            // Get the progress bar properties from control definition
            ProgressBarDefinition ctrl = Definition as ProgressBarDefinition;
            // If the cast fails, the data item is already set, but the width, range, zero reset
            // and DataContext are all skipped.
            if (ctrl == null)
            {
                Logger.Error(String.Format("ProgressBar::Initialize: Failed to typecast Control definition {0} as progress bar definition. Progress bar definition is Null", Definition));
                return;
            }

            // Only a positive width replaces the markup width; 0 or -1 keeps it.
            Progress.Width = ctrl.Width > 0 ? ctrl.Width : Progress.Width;
            Progress.Minimum = ctrl.Minimum;
            Progress.Maximum = ctrl.Maximum;

            this.DataItem.SetValue(0);
           
            this.DataContext = this;
        }

        public void UpdateValue(int value)
        {
            // The value is passed on unchanged, with no check here against Minimum or Maximum.
            this.DataItem.SetValue(value);
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// CultureChanged method will be invoked whenever the culture is changed for the user
        /// </summary>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
        }
    }
}
