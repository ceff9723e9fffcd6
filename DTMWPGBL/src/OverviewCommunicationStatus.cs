/*
 * Chooses the communication status image, and whether its button is shown, from subscribed device
 * status. AfterSubscribe requires physical_signaling_code and standardized_status_3 in the
 * subscription results plus a good status, then masks one bit group of the status value. When the
 * signaling code equals the wireless HART code, that masked value alone picks the limited or
 * connected image. Otherwise a further read of wireless_mode and join_status picks one of five
 * images inside its callback. DisplayCommunicationImage sets the image and the two ShowButton
 * methods hide or show its button, each moving the UI work onto the control's dispatcher thread
 * when called from another thread.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Timers;
using System.Windows.Threading;
namespace DTMWPGBL
{
    internal class OverviewCommunicationStatus : WidgetMediatorBase
    {
        public OverviewCommunicationStatus(string name, SOLRELIO.UI.IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {

        }

        /// <summary>
        /// Calls the base handler first, then runs its own checks. Any failed check logs and
        /// returns without changing the image or button.
        /// </summary>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            base.AfterSubscribe(sender, eventArgs);
            if (eventArgs == null)
            {
                _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : eventArgs is Null.");
                return;
            }

            if (eventArgs.Response == null)
            {
                _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : eventArgs.Response is Null.");
                return;
            }

            // When ResultCollection is null, no branch below runs and nothing is logged.
            if (eventArgs.Response.ResultCollection != null)
            {
                // Both items are checked for presence and a non-null value before the status is
                // looked at, so a missing item logs even when the status is bad.
                if (!eventArgs.Response.ResultCollection.Contains("physical_signaling_code"))
                {
                    _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : physical_signaling_code Item doesn't contain in ResultCollection.");
                    return;
                }

                if (eventArgs.Response.ResultCollection["physical_signaling_code"].Value == null)
                {
                    _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : physical_signaling_code Item ResultCollection collection value is Null.");
                    return;
                }
                if (!eventArgs.Response.ResultCollection.Contains("standardized_status_3"))
                {
                    _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : standardized_status_3 Item doesn't contain in ResultCollection.");
                    return;
                }

                if (eventArgs.Response.ResultCollection["standardized_status_3"].Value == null)
                {
                    _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : standardized_status_3 Item ResultCollection collection value is Null.");
                    return;
                }

                // Only a good subscription status updates the image. Any other status goes to the
                // else branch at the end, which logs and leaves the image as it was.
                if (StatusCode.IsGood(eventArgs.Response.Status))
                {
                    // -1 is only a starting value. TryParse overwrites it, and on failure the
                    // method returns before the value is used.
                    int physical_signaling_code = -1;
                    string physcial_signalling_value = eventArgs.Response.ResultCollection["physical_signaling_code"].Value.ToString();
                    if (!int.TryParse(physcial_signalling_value, out physical_signaling_code))
                    {
                        _Log.Error(string.Format("OverviewCommunicationStatus :: AfterSubscribe : Failed to convert physical_signaling_code value {0} ", physcial_signalling_value));
                        return;
                    }
                    int standardized_status_3 = -1;
                    string s_Status3 = eventArgs.Response.ResultCollection["standardized_status_3"].Value.ToString();
                    if (!int.TryParse(s_Status3, out standardized_status_3))
                    {
                        _Log.Error(string.Format("OverviewCommunicationStatus :: AfterSubscribe : Failed to convert standardized_status_3 value {0} ", s_Status3));
                        return;
                    }
                    // Keeps only the bits of DeviceStatus.ONE. standardized equals
                    // DeviceStatus.ONE exactly when all those bits are set in
                    // standardized_status_3, and that case selects the limited image below.
                    int standardized = standardized_status_3 & DeviceStatus.ONE;
                    //Getting Communication image control.
                    IControl c_CommunicationImage;
                    // Looked up here to get the ImageState passed to the button methods;
                    // DisplayCommunicationImage looks the control up again itself.
                    c_CommunicationImage = _WidgetController.GetControl("CommunicationsImage");
                    if (c_CommunicationImage == null)
                    {
                        _Log.Error("OverviewCommunicationStatus : AfterSubscribe : control is Null");
                        return;
                    }

                    ImageState imageControl = c_CommunicationImage as ImageState;
                    // Repeats the checks made in DisplayCommunicationImage, so the button methods
                    // are only ever given a non-null control.
                    if (imageControl == null || _Device == null || _Device.Package == null)
                    {
                        _Log.Error("OverviewCommunicationStatus : AfterSubscribe :: imageControl is Null");
                        return;
                    }
                    // For the wireless HART signaling code the image depends only on the masked
                    // status value, with no extra read. Both outcomes hide the button.
                    if (physical_signaling_code == PhysicalSignallingCodes.WIRELESS_HART)
                    {
                        if (standardized == DeviceStatus.ONE)
                        {
                            DisplayCommunicationImage("266C0101_comms_limited.gif");
                            ShowButtonStateOnImageHide(imageControl);
                        }
                        else
                        {
                            DisplayCommunicationImage("266C0101_comms_connected.gif");
                            ShowButtonStateOnImageHide(imageControl);
                        }
                    }
                    else
                     {
                        // For any other signaling code the wireless state is read from the device.
                        // The image is chosen in the callback, using standardized captured from
                        // this call.
                        ItemCollection items = new ItemCollection();
                        items.Add(new Item("wireless_mode"));
                        items.Add(new Item("join_status"));

                        if (_WidgetController == null)
                        {
                            _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : WidgetController is Null");
                            return;
                        }
                        _WidgetController.ReadAsync(new OperationContext(), items
                              , delegate(ReadResponse readResponse)
                              {
                                  if (readResponse == null || readResponse.ResultCollection == null)
                                  {
                                      _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : ReadAsync or  ReadAsync.ResultCollection is Null.");
                                      return;
                                  }
                                  // A failed read leaves the image and button as they were.
                                  if (StatusCode.IsError(readResponse.Status))
                                  {
                                      _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : Read faild.");
                                      return;
                                  }
                                  // join_status is required; a missing or null value stops the
                                  // update before wireless_mode is looked at.
                                  if (!readResponse.ResultCollection.Contains("join_status") || readResponse.ResultCollection["join_status"].Value == null)
                                  {
                                      _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : Read faild.");
                                      return;
                                  }
                                  int joinStatus = -1;
                                  string s_joinStatus = readResponse.ResultCollection["join_status"].Value.ToString();
                                  if (!int.TryParse(s_joinStatus, out joinStatus))
                                  {
                                      _Log.Error(string.Format("OverviewCommunicationStatus :: Failed to convert join_status value {0} ", s_joinStatus));
                                      return;
                                  }
                                  // Keeps the WIRELESS_HART_SIGNAL bits of join_status; the
                                  // joining case below needs all of them set.
                                  int joinStatus_Signal = joinStatus & DeviceStatus.WIRELESS_HART_SIGNAL;
                                  //Getting Wireless_mode value from the devie.
                                  
                                  if (!readResponse.ResultCollection.Contains("wireless_mode") || readResponse.ResultCollection["wireless_mode"].Value == null)
                                  {
                                      _Log.Error("ChangingGenericConfiguration :: ReadItems : Read faild.");
                                      return;
                                  }
                                  int i_WirelessMode = -1;
                                  string s_wirelessMode = readResponse.ResultCollection["wireless_mode"].Value.ToString();
                                  if (!int.TryParse(s_wirelessMode, out i_WirelessMode))
                                  {
                                      _Log.Error(string.Format("OverviewCommunicationStatus :: Failed to convert wireless_mode value {0} ", s_wirelessMode));
                                      return;
                                  }


                                   // Branches are tried in order and the first match wins. A
                                   // wireless_mode equal to the wireless HART code therefore
                                   // always gives limited or connected, whatever the join status.
                                   // Example: masked status value clear, wireless_mode not the
                                   // wireless HART code, and all WIRELESS_HART_SIGNAL bits set in
                                   // join_status gives the joining image.
                                   if (standardized == DeviceStatus.ONE && i_WirelessMode == PhysicalSignallingCodes.WIRELESS_HART)
                                {
                                    DisplayCommunicationImage("266C0101_comms_limited.gif");
                                    ShowButtonStateOnImageHide(imageControl);
                                }
                                else if (i_WirelessMode == PhysicalSignallingCodes.WIRELESS_HART)
                                {
                                    DisplayCommunicationImage("266C0101_comms_connected.gif");
                                    ShowButtonStateOnImageHide(imageControl);
                                }
                                else if (joinStatus_Signal == DeviceStatus.WIRELESS_HART_SIGNAL)
                                {
                                    DisplayCommunicationImage("266C0101_comms_joining.gif");
                                    ShowButtonStateOnImageHide(imageControl);
                                }
                                else if (i_WirelessMode == PhysicalSignallingCodes.SPECIAL)
                                {
                                    // Chosen only when wireless_mode equals SPECIAL and the join
                                    // signal bits are not all set. This is the only image name
                                    // here ending in .jpg.
                                    DisplayCommunicationImage("266C0101_comms_searching_for_network.jpg");
                                    ShowButtonStateOnImageHide(imageControl);
                                }
                                else
                                {
                                    // Fallback for every remaining combination, and the only case
                                    // that makes the button visible.
                                    DisplayCommunicationImage("266C0101_comms_notconnected.gif");
                                    ShowButtonStateOnImageVisible(imageControl);
                                }
                              });                        
                    }
                }
                else
                {
                    // Reached when the subscription status is not good, while the result
                    // collection itself is present.
                    _Log.Error("OverviewCommunicationStatus :: AfterSubscribe : eventArgs.Response.ResultCollection is Null.");
                }
            }
        }

        /// <summary>
        /// Looks up the image control again and requires it to be an ImageState with an
        /// ImageStateDefinition; the definition is only checked, not used further. Any failed check
        /// logs and returns. Callers still run their button method afterwards, so the button can
        /// change while the image stays the same.
        /// </summary>
        private void DisplayCommunicationImage(string imageName)
        {
            IControl c_CommunicationImage;
            if (_WidgetController == null)
            {
                _Log.Error("OverviewCommunicationStatus :: DisplayCommunicationImage : WidgetController is Null");
                return;
            }
            c_CommunicationImage = _WidgetController.GetControl("CommunicationsImage");
            if (c_CommunicationImage == null)
            {
                _Log.Error("OverviewCommunicationStatus : DisplayCommunicationImage : control is Null");
                return;
            }

            ImageState imageControl = c_CommunicationImage as ImageState;
            if (imageControl == null || _Device == null || _Device.Package == null)
            {
                _Log.Error("OverviewCommunicationStatus : DisplayCommunicationImage :: imageControl is Null");
                return;
            }

            if (imageControl.Definition == null)
            {
                _Log.Error("OverviewCommunicationStatus : DisplayCommunicationImage :: imageControl.Definition is Null");
                return;
            }

            SOLRELIO.Controls.ImageStateDefinition imageStateDefinition = imageControl.Definition as SOLRELIO.Controls.ImageStateDefinition;
            if (imageStateDefinition == null)
            {
                _Log.Error("OverviewCommunicationStatus : DisplayCommunicationImage :: imageStateDefinition is Null");
                return;
            }
            // WPF controls may only be touched on their dispatcher thread. On that thread the
            // image is set directly; otherwise Invoke runs it there and blocks this thread until
            // it finishes. The image is thus set before the caller's button call is queued.
            if (imageControl.Dispatcher.CheckAccess())
            {
                imageControl.SetImageSource(imageName);
                return;
            }
            else
            {
                imageControl.Dispatcher.Invoke((Action)(() =>
                {
                    imageControl.SetImageSource(imageName);
                }));
            }
        }

        /// <summary>
        /// Hidden keeps the button's layout space but does not draw it. Off the UI thread,
        /// BeginInvoke queues this same method without waiting; when it runs on the dispatcher
        /// thread, CheckAccess is true and the direct branch sets the value.
        /// </summary>
        private void ShowButtonStateOnImageHide(ImageState imageControl)
        {
            if (imageControl.Dispatcher.CheckAccess())
            {
                imageControl._ImageButton.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                imageControl.Dispatcher.BeginInvoke(new Action(() => { ShowButtonStateOnImageHide(imageControl); }));
            }
        }

        /// <summary>
        /// Same dispatch pattern as ShowButtonStateOnImageHide, used only for the not-connected
        /// image.
        /// </summary>
        private void ShowButtonStateOnImageVisible(ImageState imageControl)
        {
            if (imageControl.Dispatcher.CheckAccess())
            {
                imageControl._ImageButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                imageControl.Dispatcher.BeginInvoke(new Action(() => { ShowButtonStateOnImageVisible(imageControl); }));
            }
        }



    }
}
