using System;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Result of a device operation. Code 0 is good; other codes are the device's response codes
    /// (HART response codes) or the framework's Bad/Uncertain codes. The classification
    /// ("Good", "Warning", "Error") tells a warning from an error.
    /// </summary>
    [Serializable]
    public struct StatusCode : IEquatable<StatusCode>
    {
        public const uint BadCode = 0x80000000;
        public const uint UncertainCode = 0x40000000;

        public uint Code { get; set; }
        public int SpecErrorCode { get; set; }
        public string Message { get; set; }
        public string Classification { get; set; }

        public StatusCode(uint code, string classification, string message) : this()
        {
            Code = code;
            Classification = classification;
            Message = message;
        }

        public static StatusCode Good { get { return new StatusCode(0, "Good", null); } }
        public static StatusCode Bad { get { return new StatusCode(BadCode, "Error", null); } }
        public static StatusCode Uncertain { get { return new StatusCode(UncertainCode, "Warning", null); } }

        public static bool IsGood(StatusCode status) { return status.Code == 0; }

        /// <summary>Bad: the framework's Bad code or any status classified as an error.</summary>
        public static bool IsBad(StatusCode status)
        {
            return (status.Code & BadCode) != 0 || string.Equals(status.Classification, "Error", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Error: not good and not a warning.</summary>
        public static bool IsError(StatusCode status)
        {
            return !IsGood(status) && !string.Equals(status.Classification, "Warning", StringComparison.OrdinalIgnoreCase);
        }

        public static implicit operator StatusCode(uint code)
        {
            return code == 0 ? Good : new StatusCode(code, (code & UncertainCode) != 0 ? "Warning" : "Error", null);
        }

        public static implicit operator StatusCode(int code) { return (uint)code; }
        public static explicit operator int(StatusCode status) { return (int)status.Code; }
        public static explicit operator uint(StatusCode status) { return status.Code; }

        public static bool operator ==(StatusCode a, StatusCode b) { return a.Code == b.Code; }
        public static bool operator !=(StatusCode a, StatusCode b) { return a.Code != b.Code; }
        public bool Equals(StatusCode other) { return Code == other.Code; }
        public override bool Equals(object obj) { return obj is StatusCode && Equals((StatusCode)obj); }
        public override int GetHashCode() { return Code.GetHashCode(); }
        public override string ToString() { return string.Format("0x{0:X8} {1} {2}", Code, Classification, Message); }
    }
}
