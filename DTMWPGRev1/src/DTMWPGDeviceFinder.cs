/*
 * Reads the vendor code, device type code and software revision from a server device in one read
 * and turns them into a DeviceIdentity. The constructor only stores the device and logger, and
 * Find does all the work. Each result is looked up by item name, converted to a string and parsed
 * as an Int32, and any failure is logged and leaves that field at -1. Neither a bad read status
 * nor a missing result collection causes any parsing. The shown device validation compares the
 * returned codes and revision with the device definition.
 */
using System;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Util;

namespace DTMWPGRev1
{
    /// <summary>
    /// DTMWPGDeviceFinder finds device using device property.
    /// </summary>
    public class DTMWPGDeviceFinder
    {
        #region Private Fields

        /// <summary>
        /// Holds Logger Instance
        /// </summary>
        protected ILogger _Log;

        /// <summary>
        /// Holds IDeviceBase Instance.
        /// </summary>
        private IServerDevice _Device;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DTMWPGDeviceFinder"/> class.
        /// </summary>
        /// <param name="device">The i device base.</param>
        /// <param name="logger">The logger.</param>
        public DTMWPGDeviceFinder(IServerDevice device, ILogger logger)
        {
            _Log = logger;
            // A null device is accepted here without a check. Find then returns null instead of
            // reading anything.
            _Device = device;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// To find device.
        /// </summary>
        /// <returns> Device identity.</returns>
        public DeviceIdentity Find()
        {
            // Returns null only when there is no device. Otherwise it returns an identity in which
            // each field read failure leaves its preset sentinel.
            DeviceIdentity DevIdentity = null;

            if (_Device == null)
            {
                return DevIdentity;
            }

            // Both are out parameters filled by Read. ItemValues can still be null after a good
            // status, which is checked further down.
            ItemValueResultCollection ItemValues = null;
            DiagnosticInfoCollection DiagnosticInfo = null;

            //prepare out device properties.
            ItemCollection DevIdentityProperties = new ItemCollection();
            // These names are matched again below with exact, case-sensitive string equality, so
            // renaming an item means changing both places.
            DevIdentityProperties.Add(new Item("manufacturer_id"));
            DevIdentityProperties.Add(new Item("software_revision"));
            DevIdentityProperties.Add(new Item("DevTypeCodeExp"));

            //Set value -1 as wrong value
            DevIdentity = new DeviceIdentity { VendorCode = -1, DeviceTypeCode = -1, SoftwareRevision = -1, BoardType = -1 };

            //Fetch Device Properties.
            StatusCode deviceReadStatusCode = _Device.Read(new SOLRELIO.Common.OperationContext() { Priority = Priorities.Normal, OperationMode = SOLRELIO.Common.OperationMode.FromCachedDevice }, DevIdentityProperties, out ItemValues, out DiagnosticInfo);

            // With a bad status no field is parsed, so the caller gets an identity with every code
            // at -1 rather than null, and must treat -1 as unknown.
            if (StatusCode.IsGood(deviceReadStatusCode))
            {
                // A good status with no result collection also returns the all -1 identity.
                if (ItemValues == null)
                {
                    return DevIdentity;
                }

                //Get Vendor Code
                ItemValueResult VendorCodeItem = ItemValues.Where(I => I.Name == "manufacturer_id").FirstOrDefault();
                // Unlike the other two items, a missing or null vendor code item is not logged.
                if (VendorCodeItem != null)
                {
                    if (VendorCodeItem.Value != null)
                    {
                        // TryParse sets IDCode to 0 when it fails, but the field is assigned only
                        // on success, so the -1 sentinel survives.
                        int IDCode = -1;
                        // The value is parsed from its string form, so a boxed integer 38 becomes
                        // "38" and parses, while "38.0" or "0x26" fails and is logged.
                        if (Int32.TryParse(VendorCodeItem.Value.ToString(), out IDCode))
                        {
                            DevIdentity.VendorCode = IDCode;
                        }
                        else
                        {
                            _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Failed to convert Vendor Code value {0} ", VendorCodeItem.Value.ToString()));
                        }
                    }
                }

                //Get DeviceType Code
                ItemValueResult DevTypeCodeItem = ItemValues.Where(I => I.Name == "DevTypeCodeExp").FirstOrDefault();
                // A missing item, a null value and a value that does not parse each log a
                // different message, which tells the three failures apart.
                if (DevTypeCodeItem != null)
                {
                    if (DevTypeCodeItem.Value != null)
                    {
                        int IDCode = -1;
                        // The same parse rule as the vendor code applies, so a failed parse leaves
                        // DeviceTypeCode at -1.
                        if (Int32.TryParse(DevTypeCodeItem.Value.ToString(), out IDCode))
                        {
                            DevIdentity.DeviceTypeCode = IDCode;
                        }
                        else
                        {
                            _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Failed to convert Device Type Code value {0} ", DevTypeCodeItem.Value.ToString()));
                        }
                    }
                    else
                    {
                        _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Device Type value is null"));
                    }
                }
                else
                {
                    _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Failed to read Device Type Code"));
                }

                //Get Software Revision
                ItemValueResult DeviceTypeRevItem = ItemValues.Where(I => I.Name == "software_revision").FirstOrDefault();
                if (DeviceTypeRevItem != null)
                {
                    if (DeviceTypeRevItem.Value != null)
                    {
                        int SRev = -1;
                        // A failed parse leaves SoftwareRevision at -1, which is below any
                        // non-negative minimum version, so validation would take the older
                        // revision branch.
                        if (Int32.TryParse(DeviceTypeRevItem.Value.ToString(), out SRev))
                        {
                            DevIdentity.SoftwareRevision = SRev;
                        }
                        else
                        {
                            _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Failed to convert Software Revision value {0} ", DeviceTypeRevItem.Value.ToString()));
                        }
                    }
                    else
                    {
                        _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Software Revision value is null"));
                    }
                }
                else
                {
                    _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Failed to read Software Revision"));
                }

            }
            else
            {
                _Log.Error(string.Format("DTMWPGDeviceFinder :: Find : Status Code is Bad, Device Validation failed."));
            }
            // BoardType is never read here, so it is always -1 in the returned identity.
            return DevIdentity;
        }

        #endregion Public Methods
    }
}
