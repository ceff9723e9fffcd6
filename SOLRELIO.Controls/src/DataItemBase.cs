#region Using Directives

using System;
using System.IO;
using System.Windows.Media;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Client;
using SOLRELIO.Localization;
using SOLRELIO.Util;
using System.Windows.Media.Imaging;

#endregion

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Abstract Implementation of Data Item
    /// </summary>
    public abstract class DataItemBase : SOLRELIO.Core.SOLRELIOBase
    {
        #region Private and Protected Fields

        private IOStatus _Status = IOStatus.OK;
        private string _StatusToolTip = string.Empty;
        protected IClientDevice _Device;
        protected bool _TextChangeNotify;

        protected IResourceProvider ResourceProvider
        {
            get { return _ResourceProvider; }
        }

        protected IResourceProvider _ResourceProvider;
        protected VariableDefinition _Definition;
        protected object _DeviceValue;
        protected object _UserValue;
        protected bool _IsVisible = true;
        protected bool _IsEnabled = true;
        protected bool _IsChecked;
        protected bool _IsHot;
        protected bool _IsInvalidData;
        protected bool _IsDynamicData;

        private string _Label = string.Empty;
        private ImageSource _Source;

        #endregion

        #region Constructors

        public DataItemBase(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger)
            :base(logger)
        {
            _Log = logger;
            _Definition = dataItemDefinition;
            _Device = device;
            _ResourceProvider = stringProvider;
            _ResourceProvider.LanguageChanged += OnCultureChanged;
        }

        #endregion

        #region Events

        /// <summary>
        /// Event is raised when the DataItem value changes
        /// EventArgs will carry <see cref="DataItem"/> for ready access
        /// </summary>
        private DataItemEventArgs.DataItemValueChangedEventDelegate _UserChangedDataItem;
        public event DataItemEventArgs.DataItemValueChangedEventDelegate UserChangedDataItem
        {
            add { _UserChangedDataItem += value; }
            remove { _UserChangedDataItem -= value; }
        }

        /// <summary>
        /// Event is raised when the movement/acquisition change Device value of the DataItem
        /// EventArgs will carry <see cref="DataItem"/> for ready access
        /// </summary>
        private DataItemEventArgs.DataItemValueChangedEventDelegate _DeviceValueChanged;
        public event DataItemEventArgs.DataItemValueChangedEventDelegate DeviceValueChanged
        {
            add { _DeviceValueChanged += value; }
            remove { _DeviceValueChanged -= value; }
        }

        /// <summary>
        /// Event is raised when the Movement/Acquisition has read up DataItem   
        /// EventArgs will carry <see cref="DataItem"/> for ready access
        /// </summary>
        private DataItemEventArgs.DataItemReadEventDelegate _ReadCompleted;
        public event DataItemEventArgs.DataItemReadEventDelegate ReadCompleted
        {
            add { _ReadCompleted += value; }
            remove { _ReadCompleted -= value; }
        }
        #endregion

        #region Event Triggers
        /// <summary>
        /// Invokes DataItemValueChangedEvent
        /// </summary>
        /// <param name="sender">Should carry sending object for reference</param>
        /// <param name="e">Should carry Event Data</param>
        protected void OnDeviceValueChanged(object sender, DataItemEventArgs e)
        {
            if (_DeviceValueChanged != null)
                _DeviceValueChanged(this, e);
        }

        /// <summary>
        /// Invokes DataItemReadEvent
        /// </summary>
        /// <param name="sender">Should carry sending object for reference</param>
        /// <param name="e">Should carry Event Data</param>
        protected void OnReadCompleted(object sender, DataItemEventArgs e)
        {
            if (_ReadCompleted != null)
                _ReadCompleted(this, e);
        }

        /// <summary>
        /// Invokes DataItemValueChangedEvent
        /// </summary>
        /// <param name="sender">Should carry sending object for reference</param>
        /// <param name="e">Should carry Event Data</param>
        protected void OnUserValueChanged(object sender, DataItemEventArgs e)
        {
            if (_UserChangedDataItem != null)
                _UserChangedDataItem(this, e);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the definition of the DataItem
        /// </summary>
        public VariableDefinition Definition
        {
            get { return _Definition; }
        }

        /// <summary>
        /// Returns if the type of DataItem is of Device
        /// </summary>
        public bool IsDeviceItem
        {
            get{
                // With a definition present this is true for any Source other than "Application",
                // including an empty or unrecognised one; null definition also counts as a device
                // item.
                if(_Definition ==null || _Definition.Source =="Device" || _Definition.Source != "Application")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns if the type of DataItem is Static
        /// </summary>
        public bool IsStaticItem
        {
            get
            {
                // Reads _Definition without a null check, so this throws once Dispose has cleared
                // the definition.
                if (_Definition.StorageType == "Static")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Get or Set the value read from Device
        /// </summary>
        public object DeviceValue
        {
            get
            {
                return _DeviceValue;
            }
            set
            {
                _DeviceValue = value;
                OnPropertyChanged("DeviceValue");
            }
        }

        /// <summary>
        /// Get or Set the value of item set by the user, actual value will be checked when <see cref="DataItem.SetUserValue"/> is
        /// called to set this DataItem
        /// </summary>
        public object Value
        {
            get { return _UserValue; }
            // Routes through the virtual SetValue, so derived classes decide whether nulls are
            // stored and which change notifications are raised.
            set { SetValue(value); }
        }

        /// <summary>
        /// Returns whether DataItem is Active and 
        /// has data loaded (not default).
        /// </summary>
        public bool Checked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                OnPropertyChanged("Checked");
            }
        }

        /// <summary>
        /// Gets the indicator for the status of the data item
        /// </summary>
        public IOStatus Status
        {
            get { return _Status; }
            set
            {
                // The field is assigned and announced before SetStatus runs, so SetStatus and any
                // listener see the new status; the tooltip and icon follow afterwards.
                _Status = value;
                OnPropertyChanged("Status");
                SetStatus(_Status);
            }
        }

        /// <summary>
        /// Gets the ToolTip for the data item
        /// </summary>
        public string StatusToolTip
        {
            get { return _StatusToolTip; }
            set
            {
                _StatusToolTip = value;
                OnPropertyChanged("StatusToolTip");
            }
        }

        /// <summary>
        /// Gets or sets whether this data item has Hot or not. Hot indicates that the item
        /// was changed by the operator and it is in transaction.
        /// </summary>
        public bool IsHot
        {
            get { return _IsHot; }
            set
            {
                _IsHot = value;
                OnPropertyChanged("IsHot");
                // Setting hot keeps an invalid marker visible: hot and invalid gives INVALID.
                // Clearing hot falls back to DYNAMIC if live data is flagged, else OK.
                if (value)
                    Status = ((!_IsInvalidData) ? IOStatus.HOT : IOStatus.INVALID);
                else
                    Status = ((_IsDynamicData) ? IOStatus.DYNAMIC : IOStatus.OK);
            }
        }

        /// <summary>
        /// Indicates if Data Item has invalid value.
        /// </summary>
        public bool IsInvalidData
        {
            get { return _IsInvalidData; }
            set
            {
                _IsInvalidData = value;
                OnPropertyChanged("IsInvalidData");
                // Clearing the invalid flag restores HOT if the item is still hot, but not
                // DYNAMIC; a live item returns to OK here.
                if (value)
                    Status = IOStatus.INVALID;
                else
                    Status = ((_IsHot) ? IOStatus.HOT : IOStatus.OK);
            }
        }

        /// <summary>
        /// Indicates if Data Item has dynamic value.
        /// </summary>
        public bool IsDynamicData
        {
            get { return _IsDynamicData; }
            set
            {
                _IsDynamicData = value;
                OnPropertyChanged("IsDynamicData");
                // Live data that is also invalid shows ERROR rather than INVALID. Clearing the
                // flag always gives OK, even if the item is hot or invalid.
                if (value)
                    Status = ((!_IsInvalidData) ? IOStatus.DYNAMIC : IOStatus.ERROR);
                else
                    Status = IOStatus.OK;
            }
        }

        /// <summary>
        /// Gets or Sets a value specifying if the client(user) can see the DataItem on the Screen
        /// </summary>
        public bool Visible
        {
            get { return _IsVisible; }
            set
            {
                _IsVisible = value;
                OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Gets or Sets a value specifying if the client(user) is able to use the Control it belongs to
        /// </summary>
        public bool Enabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Gets the name of DataItem
        /// </summary>

        public string Name
        {
            get { return _Definition.Name; }
        }

        /// <summary>
        /// Gets or Sets the Label of DataItem
        /// </summary>
        public string Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }
        
        /// <summary>
        /// Gets or Sets the ImageSource of DataItem
        /// </summary>
        public ImageSource Source
        {
            get { return _Source; }
            set
            {
                // Set on the calling thread, like Status; the image is frozen, so bindings on the
                // UI thread can use it.
                _Source = value;
                OnPropertyChanged("Source");
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Subscribed in the constructor to LanguageChanged; derived items override it to
        /// retranslate text. Unsubscribed in Dispose.
        /// </summary>
        public virtual void OnCultureChanged(string culture)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Invoked when the DataItem value need to be changed
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetValue(object value)
        {
            _UserValue = value;
        }

        /// <summary>
        /// Sets the Status of the Data Item according the input parameters
        /// </summary>
        /// <param name="status"></param>
        private void SetStatus(IOStatus status)
        {
            // Without a provider no tooltip can be translated, so neither icon nor tooltip changes
            // for this status.
            if (ResourceProvider == null)
                return;

            string statusIconUri = string.Empty;
            string statusToolTip = string.Empty;

            switch (status)
            {
                case IOStatus.ERROR:
                    statusIconUri = "Error.ico";
                    statusToolTip = ResourceProvider.GetString("res_Error");
                    break;
                case IOStatus.HOT:
                    statusIconUri = "Edit.ico";
                    statusToolTip = ResourceProvider.GetString("res_Value_Changed");
                    break;
                case IOStatus.INSECURE:
                    statusIconUri = "onload.ico";
                    statusToolTip = ResourceProvider.GetString("res_Insecure_Value");
                    break;
                case IOStatus.DYNAMIC:
                    statusIconUri = "onread.ico";
                    statusToolTip = ResourceProvider.GetString("res_Dynamic_Value");
                    break;
                case IOStatus.INVALID:
                    statusIconUri = "Warning.ico";
                    // Uses the first validator with an ErrorDescription as a resource key for the
                    // tooltip and stops there. Validators without one and non-validator children
                    // leave the generic warning, which a later described validator can still
                    // replace.
                    if (_Definition != null && _Definition.Children != null)
                    {
                        foreach (IConfigurationElement element in _Definition.Children)
                        {
                            if (element != null)
                            {
                                if (element is ValidatorDefinition)
                                {
                                    ValidatorDefinition validator = element as ValidatorDefinition;
                                    if (validator != null && !string.IsNullOrEmpty(validator.ErrorDescription))
                                    {
                                        statusToolTip = ResourceProvider.GetString(validator.ErrorDescription);
                                        break;
                                    }
                                    else
                                    {
                                        statusToolTip = ResourceProvider.GetString("res_Warning");
                                        continue;
                                    }
                                }
                                else
                                {
                                    statusToolTip = ResourceProvider.GetString("res_Warning");
                                }
                            }
                        }
                    }
                    else
                    {
                        statusToolTip = ResourceProvider.GetString("res_Warning");
                    }
                    break;
                default:
                    // OK and any other status get no icon; with the empty uri the check below
                    // clears the image and returns before the tooltip is set, so the previous
                    // tooltip stays.
                    statusIconUri = string.Empty;
                    break;
            }
            BitmapImage src = null;
            // Load the Image.
            if (_Device == null || _Device.Package == null || string.IsNullOrEmpty(statusIconUri))
            {
                Source = null;
                return;
            }

            using (Stream stream = _Device.Package.GetFileStream(statusIconUri))
            {
                if (stream != null)
                {
                    src = new BitmapImage();
                    // The stream is read during EndInit; Freeze makes the image usable from other
                    // threads, which matters because Source may be set from a device thread.
                    src.BeginInit();
                    src.CacheOption = BitmapCacheOption.OnLoad;
                    src.StreamSource = stream;
                    src.EndInit();
                    src.Freeze();
                    stream.Close();
                }
                else
                {
                    // A missing icon file is only logged; Source becomes null below, while the
                    // tooltip is still updated.
                    _Log.Error(string.Format("DataControl::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", statusIconUri), LogType.FILE);
                }
            }
            Source = src;
            StatusToolTip = statusToolTip;
        }

        /// <summary>
        /// Returns the related items collection for a DataItem, if the data item does not
        /// have any related items, an empty collection is returned
        /// </summary>
        /// <returns></returns>
        public virtual ItemCollection GetRelatedDataItems()
        {
            ItemCollection relatedItems = new ItemCollection();
            // Reads Definition without a null check, so this throws after Dispose has cleared it.
            if (Definition.ContainsElement("RelatedItems"))
            {
                GroupDefinition group = Definition.GetElement("RelatedItems") as GroupDefinition;
                if (group != null && group.Children != null)
                {
                    foreach (IConfigurationElement element in group.Children)
                    {
                        // The direct cast throws InvalidCastException if a child of the
                        // RelatedItems group is not a GroupItemDefinition.
                        GroupItemDefinition item = (GroupItemDefinition)element;
                        Item currentItem = new Item();
                        currentItem.Name = item.Name;
                        relatedItems.Add(currentItem);
                        
                    }
                }
            }
            return relatedItems;
        }

        public virtual void UpdateRelatedItem(ItemValueResult valueResult)
        {
            
        }

        #endregion
        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing releases the provider's reference to this item so the provider
                // does not keep it alive or call into it after disposal.
                if (_ResourceProvider != null)
                {
                    _ResourceProvider.LanguageChanged -= OnCultureChanged;
                    _ResourceProvider = null;
                }

                if (_Source != null)
                {
                    _Source = null;
                }

                _Device = null;
                _Definition = null;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
