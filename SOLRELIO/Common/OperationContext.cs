using System;
using SOLRELIO.Core;

namespace SOLRELIO.Common
{
    /// <summary>
    /// How a read or write is carried out: its priority, where values come from and its session.
    /// </summary>
    [Serializable]
    public class OperationContext
    {
        public OperationContext()
        {
            Priority = Priorities.Normal;
            OperationMode = OperationMode.Unknown;
        }

        public Priorities Priority { get; set; }
        public OperationMode OperationMode { get; set; }
        public string SessionID { get; set; }
    }

    public enum OperationMode
    {
        Unknown,
        Online,
        Offline,
        Cached,
        FromCachedDevice,
        Immediate,
        DeviceInitiated,
        HighPower,
        Standard,
        StopOnError
    }
}
