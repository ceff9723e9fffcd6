namespace SOLRELIO.HART
{
    /// <summary>
    /// HART response codes of a command reply (the first status byte), as the device reports them
    /// in <c>StatusCode.Code</c> and <c>StatusCode.SpecErrorCode</c>.
    /// </summary>
    public static class CommErrorCode
    {
        /// <summary>Passed parameter too large.</summary>
        public const int ERR_PARAMETER_TOO_LARGE = 3;
        /// <summary>Passed parameter too small.</summary>
        public const int ERR_PARAMETER_TOO_SMALL = 4;
        /// <summary>Device-specific (transmitter-specific) command error.</summary>
        public const int ERR_XMTR_SPECIFIC = 6;
        /// <summary>The device is in multidrop mode.</summary>
        public const int MULTIDROP_MODE = 11;
        /// <summary>Access restricted: the device is locked by another master.</summary>
        public const int ERR_ACCESS_RESTRICTED = 16;
        /// <summary>The device is busy.</summary>
        public const int ERR_BUSY = 32;
    }
}
