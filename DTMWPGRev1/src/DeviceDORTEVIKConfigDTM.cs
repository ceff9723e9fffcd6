/*
 * COM-visible DTM entry object for the wireless device. It registers itself in the DTM component
 * categories, creates and wires a DTMWPGDeviceDTMBase in Initialize, and validates a connected
 * device against the device definition. The constructor stores the assembly folder in _DTMPath,
 * and GetPackageAssemblyInfo passes that folder into the package information Initialize uses to
 * build the base. Business-object events are forwarded to each DTMWPGActiveXControl held in the
 * base's control map.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32;

using SOLRELIO.DTM;
using SOLRELIO.Util;
using Jigfdt.Fdt100;

namespace DTMWPGRev1
{
    /// <summary>
    /// DeviceDORTEVIKConfigDTM implements IGenericDeviceDTM2 interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("29F1A40F-5F04-4C57-8EFA-529009C8629F")]
    [ProgId("DTMWPGRev1.BO.V1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DeviceDORTEVIKConfigDTM : GenericDeviceDTM2, IWPGDeviceDtm
    {
        #region Public Static Methods

        /// <summary>
        /// Resolves the folder holding this assembly so the package information can locate its
        /// files. CodeBase is a URI, so its local path is taken, and a "file:\" prefix that
        /// survives Path.GetDirectoryName is stripped to leave a plain path.
        /// </summary>
        public DeviceDORTEVIKConfigDTM()
        {
            _DTMPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            if (_DTMPath.Contains("file:\\"))
            {
                _DTMPath = _DTMPath.Replace("file:\\", "");
            }
        }

        /// <summary>
        /// Register
        /// </summary>
        /// <param name="key">key</param>
        [ComRegisterFunction]
        public static void ComRegister(String key)
        {
            // The registration framework passes a full registry path. Stripping the
            // HKEY_CLASSES_ROOT prefix leaves a path relative to Registry.ClassesRoot.
            StringBuilder builder = new StringBuilder(key);
            builder.Replace("HKEY_CLASSES_ROOT\\", "");

            //ComCat Registration
            RegistryKey regkeyDTM = Registry.ClassesRoot.OpenSubKey(builder.ToString() + "\\Implemented Categories", true);
            // Two category subkeys are created under the class's Implemented Categories key, with
            // default values "FDT DTM" and "FDT DTM Device". Each key is closed right after its
            // value is written.
            RegistryKey regkeytempDTM1 = regkeyDTM.CreateSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            regkeytempDTM1.SetValue("", "FDT DTM");
            regkeytempDTM1.Close();
            RegistryKey regkeytempDTM2 = regkeyDTM.CreateSubKey("{036D1491-387B-11D4-86E1-00E0987270B9}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            regkeytempDTM2.SetValue("", "FDT DTM Device");
            regkeytempDTM2.Close();

            // A third category subkey is named by the HART enum description, and its default value
            // is the enum member name.
            string protocol = EnumUtility.GetEnumDescription(Protocols.HART);
            RegistryKey regkeytempDTM3 = regkeyDTM.CreateSubKey(protocol, RegistryKeyPermissionCheck.ReadWriteSubTree);
            regkeytempDTM3.SetValue("", Protocols.HART.ToString());
            regkeytempDTM3.Close();
        }

        [ComUnregisterFunction]
        public static void ComUnregister(String key)
        {
            StringBuilder builder = new StringBuilder(key);

            builder.Replace("HKEY_CLASSES_ROOT\\", "");
            Registry.ClassesRoot.OpenSubKey(builder.ToString(), true);
            // Deleting the whole class key tree also removes the Implemented Categories entries
            // that ComRegister added beneath it.
            Registry.ClassesRoot.DeleteSubKeyTree(builder.ToString());
        }
        #endregion Public Static Methods

        #region Protected Methods

        /// <summary>
        /// Initialize Logger
        /// </summary>
        protected override void InitializeLogger()
        {
            // The assembly folder is resolved the same way as in the constructor, but here it only
            // locates logConfig.xml. Log files go to a Log subfolder of a fixed absolute folder.
            string DLLPath = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            if (DLLPath.Contains("file:\\"))
            {
                DLLPath = DLLPath.Replace("file:\\", "");
            }

            string logFolder = @"C:\RTIS\Device\DORTEVIK_V01_Wireless_DTM_266C01h";
            string logFilePath = Path.Combine(logFolder, "Log");
            string fullLogFilePath = Path.Combine(DLLPath, "logConfig.xml");
            _Log = new Logger(logFilePath, fullLogFilePath);
        }

        /// <summary>
        /// Does nothing until _DtmBase and its control map exist. Null entries and controls that
        /// are not DTMWPGActiveXControl are skipped; every other control receives the event name
        /// and parameter.
        /// </summary>
        public override void NotifyDTMEventToUI(string eventName, string eventParameter)
        {
            if (_DtmBase == null || _DtmBase.ActiveXControlMap == null)
            {
                return;
            }

            DTMWPGActiveXControl DTMActiveX;
            foreach (IDeviceDTMActiveXControl DeviceDtmActiveXControl in _DtmBase.ActiveXControlMap.Values)
            {
                if (DeviceDtmActiveXControl != null)
                {
                    DTMActiveX = DeviceDtmActiveXControl as DTMWPGActiveXControl;
                    if (DTMActiveX != null)
                    {
                        DTMActiveX.NotifyDTMBOEvent(eventName, eventParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize DORTEVIKDeviceDtm
        /// </summary>
        protected override void Initialize()
        {
            bool initialized = false;
            try
            {
                SOLRELIO.Core.AssemblyPackageInformation AssemblyPackageInformation = GetPackageAssemblyInfo();

                // The base receives this class's COM GUID, as a string, for its device type ID,
                // together with the UI ProgID string.
                string deviceTypeID = typeof(DeviceDORTEVIKConfigDTM).GUID.ToString();
                string registeredActiveXProgID = "DTMWPGRev1.UI.V1";

                SOLRELIO.Core.IDPIPackage package = new SOLRELIO.Core.SOLRELIOPackage(AssemblyPackageInformation, _Log);

                _DtmBase = new DTMWPGDeviceDTMBase(_Log, package, deviceTypeID, registeredActiveXProgID);
                // A false return is logged, but the event subscription and timeouts below still
                // run. The finally block then disposes the base, clears the field and throws.
                initialized = _DtmBase.Initialize(this);
                if (!initialized)
                {
                    _Log.Error("DeviceDORTEVIKConfigDTM::Initialize:Unable to create DTM instance, failed to intialize DeviceDtmBase");
                }

                _DtmBase.DeviceValidate += new SOLRELIO.Delegates.DeviceValidationDelegate(DtmBase_DeviceValidate);
                _DtmBase.ConnectionTimeOut = 5000;
                _DtmBase.DisConnectionTimeOut = 5000;
            }
            finally
            {
                // An exception thrown inside the try also leaves initialized false. In that case
                // this block disposes the base and throws its own exception in place of the
                // original.
                if (!initialized)
                {
                    if (_DtmBase != null)
                    {
                        _DtmBase.Dispose();
                        _DtmBase = null;
                    }

                    throw new Exception("DeviceDORTEVIKConfigDTM initialization Failed.");
                }
            }
        }

        /// <summary>
        /// Returns null when the base, its online device, the device definition, the found identity
        /// or the online resource provider is missing. Otherwise a result is always built, and it
        /// starts as Invalid with the res_InvalidDevice message.
        /// </summary>
        private SOLRELIO.Device.DeviceValidationResult DtmBase_DeviceValidate()
        {
            SOLRELIO.Device.DeviceValidationResult ValidationResult = null;
            string ResultMessage = _DtmBase.ResourceProvider.GetString("res_InvalidDevice");
            SOLRELIO.Device.DeviceValidity validationState = SOLRELIO.Device.DeviceValidity.Invalid;

            if (_DtmBase == null || _DtmBase.OnlineDevice == null)
            {
                return ValidationResult;
            }

            DTMWPGDeviceFinder DeviceFinder = new DTMWPGDeviceFinder(_DtmBase.OnlineDevice, _Log);
            SOLRELIO.Common.DeviceIdentity OnlineDeviceIdentity = DeviceFinder.Find();

            int minVersion = -1;
            int maxVersion = -1;
            if (_DtmBase.DeviceDefinition == null || OnlineDeviceIdentity == null)
            {
                return ValidationResult;
            }

            //Validate device type
            if (_DtmBase.DeviceDefinition.VendorCode == OnlineDeviceIdentity.VendorCode.ToString())
            {
                // Vendor and device type codes are compared as text, with the identity's codes
                // converted by ToString. Only when both match does the state become Valid and the
                // version range get loaded.
                if (_DtmBase.DeviceDefinition.DeviceTypeCode == OnlineDeviceIdentity.DeviceTypeCode.ToString())
                {
                    validationState = SOLRELIO.Device.DeviceValidity.Valid;
                    minVersion = _DtmBase.DeviceDefinition.MinVersion;
                    maxVersion = _DtmBase.DeviceDefinition.MaxVersion;
                }
            }

            if (_DtmBase.OnlineDevice == null || _DtmBase.OnlineDevice.ResourceProvider == null)
            {
                return ValidationResult;
            }

            // The version range is inclusive. With min 1 and max 3, revision 2 clears the message,
            // while revision 0 or 4 stays Valid but carries the Invalid_Transmitter_Revision
            // message.
            if (validationState == SOLRELIO.Device.DeviceValidity.Valid)
            {
                if (minVersion <= OnlineDeviceIdentity.SoftwareRevision && maxVersion >= OnlineDeviceIdentity.SoftwareRevision)
                {
                    validationState = SOLRELIO.Device.DeviceValidity.Valid;
                    ResultMessage = string.Empty;

                    _Log.Debug("DTMWPGApplication :: ValidateDevice : Valid Device");
                }
                else if (minVersion > OnlineDeviceIdentity.SoftwareRevision)
                {
                    validationState = SOLRELIO.Device.DeviceValidity.Valid;
                    _Log.Debug("DTMWPGApplication :: ValidateDevice : Valid Device With Older TransmitterRevision");
                    ResultMessage = string.Format(_DtmBase.OnlineDevice.ResourceProvider.GetString("Invalid_Transmitter_Revision"), OnlineDeviceIdentity.SoftwareRevision, minVersion);
                }
                else if (maxVersion < OnlineDeviceIdentity.SoftwareRevision)
                {
                    validationState = SOLRELIO.Device.DeviceValidity.Valid;
                    _Log.Error("DTMWPGApplication :: ValidateDevice : InvalidTransmitterRevision");
                    ResultMessage = string.Format(_DtmBase.OnlineDevice.ResourceProvider.GetString("Invalid_Transmitter_Revision"), OnlineDeviceIdentity.SoftwareRevision, minVersion);
                }
            }

            //Set the validation result
            ValidationResult = new SOLRELIO.Device.DeviceValidationResult(validationState, ResultMessage);

            return ValidationResult;
        }

        protected override SOLRELIO.Core.AssemblyPackageInformation GetPackageAssemblyInfo()
        {
            // Package name, version string, key token and the assembly folder from the constructor
            // identify the package that Initialize hands to SOLRELIOPackage.
            SOLRELIO.Core.AssemblyPackageInformation DTMAssemblyInfo = new SOLRELIO.Core.AssemblyPackageInformation("DTMWPGPackage", "1.0.2", "fb4907956b3d3671", _DTMPath);
            return DTMAssemblyInfo;
        }
        #endregion Protected Methods
    }
}
