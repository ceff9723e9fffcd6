/*
 * Shows a status image that follows a numeric quality value for whichever variable a bound
 * enumeration item currently selects. Initialize subscribes to the data item named in the
 * definition. When that item changes and its selected entry name differs from the last one seen,
 * the variable's status name is looked up and a second data item is bound to it. Changes to that
 * second item's Value are parsed to an integer and mapped to an image loaded from the device
 * package. Both handlers re-run themselves through the dispatcher when raised off the UI thread,
 * and Dispose detaches both subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.IO;
using SOLRELIO.Device;
using SOLRELIO.Common;
using SOLRELIO.Util;
using System.Windows.Threading;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for PVPDQControl.xaml
    /// </summary>
    public partial class PVPDQControl : DataControl
    {
        /// <summary>
        /// Last parsed status, read on every Value change. A null Value leaves it unchanged, while
        /// a non-integer Value makes TryParse set it to 0, which shows Bad.gif.
        /// </summary>
        private int _Status;
        private DataItem _DataItem;
        
        private DataItem _PVPDQStatus;
		public DataItem PVPDQStatus {
            get { return _PVPDQStatus; }
            protected set
            {
                _PVPDQStatus = value;
                OnPropertyChanged("PVPDQStatus");
            }
         }
        /// <summary>
        /// Name of the enum entry last acted on, so updates that keep the same entry do not rebind
        /// the status item.
        /// </summary>
        private string _CurrentPvName = string.Empty;
        private string _PVStatus = string.Empty;
        
        public PVPDQControl()
        {
            InitializeComponent();
         }


        public override void Initialize()
        {
            base.Initialize();
            if(Definition == null)
            {
               Logger.Error("PVPDQControl :: Initialize : Failed to initialize PVPDQControl. Definition is null");
               return;
            }
            var pdqControlDefinition = Definition as PDQControlDefinition;
            if (pdqControlDefinition != null && !String.IsNullOrEmpty(pdqControlDefinition.Margin))
            {
                // Reads exactly four comma-separated numbers in Thickness order (left, top, right,
                // bottom), so "2,0,2,0" gives side margins of 2.
                string[] strArr = Definition.Margin.Split(',');
                this.Margin = new Thickness(
                Convert.ToDouble(strArr[0]),
                Convert.ToDouble(strArr[1]),
                Convert.ToDouble(strArr[2]),
                Convert.ToDouble(strArr[3]));
               
            }
            // The default image is set before the Controller check, so it is shown even when
            // binding is skipped.
            SetImageSource("Good.gif");
            this.DataContext = this;
            if(this.Controller == null)
            {
               Logger.Error("PVPDQControl :: Initialize : Failed to initialize PVPDQControl. Controller is null");
               return;
            }
            
            // The as-cast yields null for an item that is not a DataItem, and then nothing is
            // subscribed.
            _DataItem = Controller.GetOrCreateBindableDataItem(Definition.Name) as DataItem;
            if (_DataItem != null)
            {
                _DataItem.PropertyChanged += DataItem_PropertyChanged;                             
            }           
           
        }

        private void LoadDeviceImage(string value)
        {
            // The parsed status maps as follows: "0" is bad, "1" or "64" is degraded, "2" or "128"
            // is simulated, and "3" or any other value, such as "5", is good.
            switch (value)
            {
                   case "0":
                      SetImageSource("Bad.gif");
                      break;
                   case "1":
                   case "64":
                      SetImageSource("Degraded.gif");
                      break;
                   case "2":
                   case "128":
                      SetImageSource("Simulated.gif");
                      break;
                   case "3":
                      SetImageSource("Good.gif");
                       break;
                   default:
                      SetImageSource("Good.gif");
                      break;
            }
          
        }

        private void SetImageSource(string imageSource)
        {
            
            if (this.Device == null || this.Device.Package == null)
            {
                this._Log.Error("PVPDQControl :: SetImageSource : Device Or Device.Package is Null.");
                return;
            }
            using (Stream sourceStream = this.Device.Package.GetFileStream(imageSource))
            {
                if (sourceStream != null)
                {
                    // BitmapCacheOption.OnLoad decodes the whole image during Create, so the
                    // stream can be closed and disposed here without the image losing its pixels.
                    EnabledStatusSufixImage.Source = BitmapFrame.Create(sourceStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    sourceStream.Close();
                }
                else
                {
                    this._Log.Error(string.Format("PVPDQControl::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", imageSource));
                    return;
                }
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            // Each handler is removed before its item is disposed, so no callback reaches a
            // disposed item.
            if (isDisposable )
            {
                if (PVPDQStatus != null)
                {
                    PVPDQStatus.PropertyChanged -= PVPDQStatusChanged;
                    PVPDQStatus.Dispose();
                    PVPDQStatus = null;
                }
                if (EnabledStatusSufixImage != null)
                {
                    EnabledStatusSufixImage.Source = null;

                }
                if (_DataItem != null)
                {
                    _DataItem.PropertyChanged -= DataItem_PropertyChanged;
                    _DataItem.Dispose();
                    _DataItem = null;
                }
            }
            base.Dispose(isDisposable);
        }

        private void DataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke blocks the raising thread until the handler has run on the UI thread, unlike
            // the BeginInvoke used for Value changes.
            if (PVGrid.Dispatcher.CheckAccess())
            {
                var enumDataItem = sender as EnumDataItem;
                if (enumDataItem != null && enumDataItem.CurrentEnumDataValue != null && enumDataItem.CurrentEnumDataValue.Text != null)
                {
                    // Any property change is accepted, but rebinding happens only when the
                    // selected entry's name differs from the stored one.
                    if (_CurrentPvName != enumDataItem.CurrentEnumDataValue.Name)
                    {
                        if (Device != null)
                        {
                            _CurrentPvName = enumDataItem.CurrentEnumDataValue.Name;
                            var defn = Device.GetVariableDefinition(enumDataItem.CurrentEnumDataValue.Name);

                            // The variable definition's Status is used as the name of the data
                            // item that carries its quality value.
                            SetPvGaugeStatus(defn.Status);
                        }
                    }
                }
                
            }
            else
            {
                this.PVGrid.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    DataItem_PropertyChanged(sender, e);
                }));
            }
        }

        private void SetPvGaugeStatus(string status)
        {
            if (PVPDQStatus != null)
            {
               // The old status item is detached before being replaced, so the previously selected
               // variable stops driving the image. If Controller is null, it stays assigned but
               // unsubscribed.
               PVPDQStatus.PropertyChanged -= PVPDQStatusChanged;
            }
            if (this.Controller == null)
            {
                this._Log.Error("PVPDQControl :: SetPvGaugeStatus : Controller is Null.");
                return;
            }
            PVPDQStatus = this.Controller.GetOrCreateBindableDataItem(status) as DataItem;
            if (PVPDQStatus != null)
            {
               PVPDQStatus.PropertyChanged += PVPDQStatusChanged;
            }
        }

        private void PVPDQStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes affect the image, and other property notifications are ignored.
            if (e.PropertyName == "Value")
            {
				if (this.Dispatcher.CheckAccess())
				{
                    var dataItem = sender as DataItem;
					if (dataItem != null && dataItem.Value != null)
                    {
                        int.TryParse(dataItem.Value.ToString(),out _Status);
                        
                    }
                    // This runs even when Value is null, which redraws the image from the previous
                    // status.
                    LoadDeviceImage(_Status.ToString());
                 }
				else
				{
					// BeginInvoke queues the call and returns without waiting for it to run.
					this.Dispatcher.BeginInvoke(new Action(() => { PVPDQStatusChanged(sender, e); }));
				}
            }
        }

    }
}
