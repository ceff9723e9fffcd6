using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Base of the controls that show a data item. Initialize binds the data item the definition
    /// names (through the controller, so the widget reads and subscribes it); every read of that
    /// item calls OnDataItemRead. Text, LabelText and UnitText are the bindable texts of the
    /// control's XAML. Optional lower and upper limit items report their changes through
    /// LowerLimitDataItemPropertyChanged and UpperLimitDataItemPropertyChanged.
    /// </summary>
    public class DataControl : Control
    {
        private DataItem _DataItem;
        private DataItem _ReadDataItem;
        private DataItem _LowerLimitDataItem;
        private DataItem _UpperLimitDataItem;
        private string _Text = string.Empty;
        private string _LabelText = string.Empty;
        private string _UnitText = string.Empty;

        /// <summary>The data item that names the label, when it is not the control's own data item.</summary>
        protected DataItem _LabelDataItem;

        public DataControl()
        {
        }

        /// <summary>The bound data item.</summary>
        public DataItem DataItem
        {
            get { return _DataItem; }
            set
            {
                _DataItem = value;
                OnPropertyChanged("DataItem");
            }
        }

        /// <summary>The value text shown by the control.</summary>
        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>The label shown before the value.</summary>
        public string LabelText
        {
            get { return _LabelText; }
            set
            {
                _LabelText = value;
                OnPropertyChanged("LabelText");
            }
        }

        /// <summary>The unit shown after the value.</summary>
        public string UnitText
        {
            get { return _UnitText; }
            set
            {
                _UnitText = value;
                OnPropertyChanged("UnitText");
            }
        }

        /// <summary>The last value of the lower limit item.</summary>
        public object LowerLimitDataItemValue { get; set; }

        /// <summary>The last value of the upper limit item.</summary>
        public object UpperLimitDataItemValue { get; set; }

        /// <summary>
        /// Binds the data item of the definition, when it names one, and applies the labels.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (Definition != null && !string.IsNullOrEmpty(Definition.DataItem))
            {
                SetDataItem(Definition.DataItem);
                ApplyLabels();
            }
        }

        /// <summary>
        /// Binds the named data item through the controller and follows its reads. A data item
        /// bound before is let go.
        /// </summary>
        public void SetDataItem(string dataItemName)
        {
            if (Controller == null || string.IsNullOrEmpty(dataItemName))
            {
                _Log.Error(string.Format("DataControl::SetDataItem: Failed to bind data item {0}. Controller or name is Null", dataItemName), LogType.FileOnly);
                return;
            }

            DataItem dataItem = Controller.GetOrCreateBindableDataItem(dataItemName) as DataItem;
            if (dataItem == null)
            {
                _Log.Error(string.Format("DataControl::SetDataItem: Failed to get bindable data item {0}", dataItemName), LogType.FileOnly);
                return;
            }

            FollowReads(dataItem);
            DataItem = dataItem;
        }

        /// <summary>
        /// Takes the label from the named data item (e.g. the variable an enumeration points at).
        /// </summary>
        public void SetLabelDataItem(string dataItemName)
        {
            if (Controller == null || string.IsNullOrEmpty(dataItemName))
            {
                _Log.Error(string.Format("DataControl::SetLabelDataItem: Failed to bind label data item {0}. Controller or name is Null", dataItemName), LogType.FileOnly);
                return;
            }
            _LabelDataItem = Controller.GetOrCreateBindableDataItem(dataItemName) as DataItem;
            ApplyLabels();
        }

        /// <summary>Follows the value of the lower limit item.</summary>
        public void SetLowerLimitItem(string dataItemName)
        {
            DataItem limitItem = GetLimitItem(dataItemName);
            if (_LowerLimitDataItem != null)
                _LowerLimitDataItem.PropertyChanged -= LowerLimitDataItemPropertyChanged;
            _LowerLimitDataItem = limitItem;
            if (_LowerLimitDataItem != null)
            {
                LowerLimitDataItemValue = _LowerLimitDataItem.Value;
                _LowerLimitDataItem.PropertyChanged += LowerLimitDataItemPropertyChanged;
            }
        }

        /// <summary>Follows the value of the upper limit item.</summary>
        public void SetUpperLimitItem(string dataItemName)
        {
            DataItem limitItem = GetLimitItem(dataItemName);
            if (_UpperLimitDataItem != null)
                _UpperLimitDataItem.PropertyChanged -= UpperLimitDataItemPropertyChanged;
            _UpperLimitDataItem = limitItem;
            if (_UpperLimitDataItem != null)
            {
                UpperLimitDataItemValue = _UpperLimitDataItem.Value;
                _UpperLimitDataItem.PropertyChanged += UpperLimitDataItemPropertyChanged;
            }
        }

        private DataItem GetLimitItem(string dataItemName)
        {
            if (Controller == null || string.IsNullOrEmpty(dataItemName))
            {
                _Log.Error(string.Format("DataControl::GetLimitItem: Failed to bind limit item {0}. Controller or name is Null", dataItemName), LogType.FileOnly);
                return null;
            }
            return Controller.GetOrCreateBindableDataItem(dataItemName) as DataItem;
        }

        /// <summary>Shows the data item's current text.</summary>
        public void UpdateText()
        {
            Text = DataItem == null ? string.Empty : DataItem.Text;
        }

        public void SetLabelText(string text)
        {
            LabelText = text;
        }

        public void SetUnitLabel(string text)
        {
            UnitText = text;
        }

        /// <summary>
        /// The label is that of the label data item when one was set; else the definition's label,
        /// else the label of the data item's variable. Keys are looked up in the language file.
        /// </summary>
        protected virtual void ApplyLabels()
        {
            if (Device == null || Device.ResourceProvider == null)
            {
                return;
            }

            string key = null;
            if (_LabelDataItem != null && _LabelDataItem.Definition != null)
                key = _LabelDataItem.Definition.Label;
            else if (Definition != null && !string.IsNullOrEmpty(Definition.Label))
                key = Definition.Label;
            else if (DataItem != null && DataItem.Definition != null)
                key = DataItem.Definition.Label;

            LabelText = string.IsNullOrEmpty(key) ? string.Empty : Device.ResourceProvider.GetString(key);
        }

        /// <summary>The tool tip is the definition's tool tip text; without one the control has none.</summary>
        public void SetToolTip()
        {
            if (Definition == null || string.IsNullOrEmpty(Definition.ToolTip) || Device == null || Device.ResourceProvider == null)
            {
                return;
            }
            ToolTip = Device.ResourceProvider.GetString(Definition.ToolTip);
        }

        /// <summary>Sets the margin from the definition's "left,top,right,bottom" (or one value for all four).</summary>
        public void SetMargin(ControlDefinition definition)
        {
            if (definition == null || string.IsNullOrEmpty(definition.Margin))
            {
                return;
            }
            try
            {
                Margin = (Thickness)new ThicknessConverter().ConvertFromString(null, CultureInfo.InvariantCulture, definition.Margin);
            }
            catch (FormatException ex)
            {
                _Log.Exception(string.Format("DataControl::SetMargin: Margin {0} of {1} is invalid", definition.Margin, definition.Name), ex, LogType.FileOnly);
            }
        }

        /// <summary>Left, Center, Right or Stretch; anything else leaves the alignment as it is.</summary>
        public void SetHorizontalAlignment(string alignment)
        {
            HorizontalAlignment value;
            if (!string.IsNullOrEmpty(alignment) && Enum.TryParse(alignment, true, out value))
            {
                HorizontalAlignment = value;
            }
        }

        /// <summary>Top, Center, Bottom or Stretch; anything else leaves the alignment as it is.</summary>
        public void SetVerticalAlignment(string alignment)
        {
            VerticalAlignment value;
            if (!string.IsNullOrEmpty(alignment) && Enum.TryParse(alignment, true, out value))
            {
                VerticalAlignment = value;
            }
        }

        /// <summary>Loads an image of the device package, or null when it is missing.</summary>
        public ImageSource GetImageSource(string resource)
        {
            if (string.IsNullOrEmpty(resource) || Device == null || Device.Package == null)
            {
                _Log.Error(string.Format("DataControl::GetImageSource: Failed to get Image Source {0}. Device is Null", resource), LogType.FileOnly);
                return null;
            }
            using (Stream stream = Device.Package.GetFileStream(resource))
            {
                if (stream == null)
                {
                    _Log.Error(string.Format("DataControl::GetImageSource: Failed to load Image Source. Unable to get stream object for the resource {0}", resource), LogType.FileOnly);
                    return null;
                }
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        /// <summary>Called on a property change of the data item, for the controls that subscribe it.</summary>
        protected virtual void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>Called on the UI thread after each read of the data item.</summary>
        protected virtual void OnDataItemRead()
        {
        }

        /// <summary>Keeps the lower limit item's value.</summary>
        protected virtual void LowerLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataItem limitItem = sender as DataItem;
            if (limitItem != null)
                LowerLimitDataItemValue = limitItem.Value;
        }

        /// <summary>Keeps the upper limit item's value.</summary>
        protected virtual void UpperLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataItem limitItem = sender as DataItem;
            if (limitItem != null)
                UpperLimitDataItemValue = limitItem.Value;
        }

        private void FollowReads(DataItem dataItem)
        {
            if (_ReadDataItem != null)
                _ReadDataItem.ReadCompleted -= DataItemReadCompleted;
            _ReadDataItem = dataItem;
            if (_ReadDataItem != null)
                _ReadDataItem.ReadCompleted += DataItemReadCompleted;
        }

        private void DataItemReadCompleted(object sender, DataItemEventArgs e)
        {
            // Reads complete on the device's thread; the controls' read hooks touch WPF elements.
            if (Dispatcher.CheckAccess())
                OnDataItemRead();
            else
                Dispatcher.BeginInvoke(new Action(OnDataItemRead));
        }

        /// <summary>Stops following the data item and the limit items.</summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                FollowReads(null);
                if (_LowerLimitDataItem != null)
                    _LowerLimitDataItem.PropertyChanged -= LowerLimitDataItemPropertyChanged;
                if (_UpperLimitDataItem != null)
                    _UpperLimitDataItem.PropertyChanged -= UpperLimitDataItemPropertyChanged;
                _LowerLimitDataItem = null;
                _UpperLimitDataItem = null;
                _LabelDataItem = null;
            }
            base.Dispose(disposable);
        }
    }
}
