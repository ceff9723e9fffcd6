/*
 * Holds plain data: a named diagnostic message, a list type for such messages, and the identity
 * numbers read from a device, whose codes are integers.
 */
using System;
using System.Collections.Generic;

namespace SOLRELIO.Common
{
    [Serializable]
    public class DiagnosticInfo
    {
        public string Name { get; set; }
        public string Message { get; set; }
    }

    [Serializable]
    public class DiagnosticInfoCollection : List<DiagnosticInfo>
    {
    }

    /// <summary>Identity read from a connected device.</summary>
    public class DeviceIdentity
    {
        public int VendorCode { get; set; }
        public int DeviceTypeCode { get; set; }
        public int SoftwareRevision { get; set; }
        public int BoardType { get; set; }
    }
}
