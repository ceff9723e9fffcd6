/*
 * After a subscription response arrives, this widget mediator reads two device values,
 * wireless_mode and standardized_status_3, parses both as integers and picks one of five
 * communication images from them. DisplayCommunicationImage then finds the CommunicationsImageOne
 * control and sets that image on the control's dispatcher thread. A missing, null or non-integer
 * value, or a response whose status is not good, logs an error and leaves the current image
 * unchanged. Base subscription handling runs first on every call. IWidgetMediator.Name and
 * IDisposable.Dispose forward to the base class members.
 */
using System;
using System.Linq;
using System.Resources;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Util;
using System.Windows.Threading;
using System.Windows.Controls;
using SOLRELIO.UI;
using SOLRELIO.Controls;


namespace DTMWPGBL
{
    internal class DeviceCommunicationStatus : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor
        public DeviceCommunicationStatus(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {

        }
        #endregion

        #region Methods
        /// <summary>
        /// AfterSubscribe for DeviceCommunicationStatus widget
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            // The base handler runs before any null check, so it sees every event, including one
            // with null arguments.
            base.AfterSubscribe(sender, eventArgs);
            if (eventArgs == null || eventArgs.Response == null)
            {
                _Log.Error("DeviceCommunicationStatus :: AfterSubscribe : eventArgs or eventArgs.Response is Null.", LogType.ANY);
                return;
            }
            if (eventArgs.Response.ResultCollection == null)
            {
                _Log.Error("DeviceCommunicationStatus :: AfterSubscribe : eventArgs.Response.ResultCollection is Null.", LogType.ANY);
                return;
            }

            // Only a good response status leads to image selection; any other status goes to the
            // else branch, which logs and returns.
            if (StatusCode.IsGood(eventArgs.Response.Status))
            {
                if (!eventArgs.Response.ResultCollection.Contains("wireless_mode"))
                {
                    _Log.Error("DeviceCommunicationStatus :: AfterSubscribe : wireless_mode Item doesn't contain in ResultCollection.", LogType.ANY);
                    return;
                }
                if (eventArgs.Response.ResultCollection["wireless_mode"].Value == null)
                {
                    _Log.Error("DeviceCommunicationStatus :: AfterSubscribe : wireless_mode Item ResultCollection collection value is Null.", LogType.ANY);
                    return;
                }

                 // Both integers are assigned by TryParse before any comparison, because a failed
                 // parse returns first.
                 int iSensorStatus = -1;
                int iWirelessModeStatus = -1;
                // The value is turned into text and then parsed, so either a boxed number or a
                // numeric string works as long as its text is an integer.
                string strWirelessVal = eventArgs.Response.ResultCollection["wireless_mode"].Value.ToString();
                if (!int.TryParse(strWirelessVal,out iWirelessModeStatus))
                {
                    _Log.Error(string.Format("DeviceCommunicationStatus :: AfterSubscribe : Failed to convert  Wireless mode value {0} ", strWirelessVal), LogType.ANY);
                    return;
                }

               

                if (!eventArgs.Response.ResultCollection.Contains("standardized_status_3"))
                {
                    _Log.Error("DeviceCommunicationStatus :: AfterSubscribe : standardized_status_3 Item doesn't contain in ResultCollection.", LogType.ANY);
                    return;
                }
                if (eventArgs.Response.ResultCollection["standardized_status_3"].Value == null)
                {
                    _Log.Error("DeviceCommunicationStatus :: AfterSubscribe : standardized_status_3 Item ResultCollection collection value is Null.", LogType.ANY);
                    return;
                }
                string strStandardizedStausVal = eventArgs.Response.ResultCollection["standardized_status_3"].Value.ToString();
                if (!int.TryParse(strStandardizedStausVal,out iSensorStatus))
                {
                    _Log.Error(string.Format("DeviceCommunicationStatus :: AfterSubscribe : Failed to convert Standardized Status 3 Value {0} ", strStandardizedStausVal), LogType.ANY);
                    return;
                }

                // The parsed status is masked with DeviceStatus.ONE, so only bits set in that
                // constant count. The masked result is then compared with
                // WirelessModes.OPERATIONAL.
                int iLM2904Status = iSensorStatus & DeviceStatus.ONE;
                
                // Branch order matters. The first branch needs both the mode and the masked status
                // to equal OPERATIONAL. If the mode is OPERATIONAL but the masked status differs,
                // the remaining branches are tested in order, and a mode that matches none of them
                // ends at the comm_4 image.
                if (iWirelessModeStatus == WirelessModes.OPERATIONAL && iLM2904Status == WirelessModes.OPERATIONAL)
                {
                    DisplayCommunicationImage("266C0101_comm_3_top.gif");
                                                            
                }
                else if (iWirelessModeStatus == WirelessModes.QUARANTINED || iWirelessModeStatus == WirelessModes.NEGOTIATING)
                {
                    DisplayCommunicationImage("266C0101_comm_2_top.gif");
                    
                }
                else if (iWirelessModeStatus == WirelessModes.ACTIVESEARCH || iWirelessModeStatus == WirelessModes.DEEPSLEEP)
                {
                    DisplayCommunicationImage("266C0101_comm_1_top.gif");

                }
                else if (iWirelessModeStatus == WirelessModes.SUSPENDED || iWirelessModeStatus == WirelessModes.IDLE)
                {
                    DisplayCommunicationImage("266C0101_comm_0_top.gif");
                   
                }
                else
                {
                    // Any mode value not matched above, including one outside the known
                    // WirelessModes constants, shows this image.
                    DisplayCommunicationImage("266C0101_comm_4_top.gif");
                    

                }
              
               
                    

            }
            else
            {
                _Log.Error("DeviceCommunicationStatus :: AfterSubscribe : Read result is failed.", LogType.ANY);
                return;
            }
        }
        /// <summary>
        /// Method to Display Communication image by its name
        /// </summary>
        /// <param name="imageName"></param>
        private void DisplayCommunicationImage(string imageName)
        {
            // Each lookup step below logs and returns on failure, so the image stays as it was.
            if (_WidgetController == null)
            {
                _Log.Error("DeviceCommunicationStatus :: DisplayCommunicationImage : WidgetController is Null", LogType.ANY);
                return;
            }
            IControl control = _WidgetController.GetControl("CommunicationsImageOne");
            if (control == null)
            {
                _Log.Error("DeviceCommunicationStatus : DisplayCommunicationImage : control is Null", LogType.ANY);
                return;
            }
            // The as cast yields null for a control that is not an ImageState, and the next check
            // catches that case.
            ImageState imageControl = control as ImageState;

            // Besides the image control, display also needs a non-null _Device with a non-null
            // Package.
            if (imageControl == null || _Device == null || _Device.Package == null)
            {
                _Log.Error("DeviceCommunicationStatus : DisplayCommunicationImage :: imageControl is Null", LogType.ANY);
                return;
            }
            if (imageControl.Definition == null)
            {
                _Log.Error("DeviceCommunicationStatus : DisplayCommunicationImage :: imageControl.Definition is Null", LogType.ANY);
                return;
            }
            // The control's definition must be an ImageStateDefinition, or the method stops here.
            ImageStateDefinition imageStateDefinition = imageControl.Definition as ImageStateDefinition;
            if (imageStateDefinition == null)
            {
                _Log.Error("DeviceCommunicationStatus : DisplayCommunicationImage :: imageStateDefinition is Null", LogType.ANY);
                return;
            }

            // WPF controls may only be changed on their dispatcher thread. CheckAccess tells
            // whether the current thread is that thread, so the image is set directly there.
            // Otherwise the call is marshalled with Invoke, which blocks until the UI thread has
            // run it.
            if (imageControl.Dispatcher.CheckAccess())
            {
                imageControl.SetImageSource(imageName);
            }
            else
            {
                imageControl.Dispatcher.Invoke(new Action(() => { imageControl.SetImageSource(imageName); }));
            }

        }
        #endregion

        #region IWidgetMediator Members

        /// <summary>
        /// Explicit interface member returning the base Name.
        /// </summary>
        string IWidgetMediator.Name
        {
            get { return base.Name; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, reachable only through an IDisposable reference; it forwards to
        /// the base Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        #endregion
    }

 
}
