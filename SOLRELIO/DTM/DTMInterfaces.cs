using System.Runtime.InteropServices;

namespace SOLRELIO.DTM
{
    /// <summary>The state of the DTM business object, as an integer string through GetDTMData("DtmState").</summary>
    public enum DTMState
    {
        Online,
        OfflineReady,
        OfflineMaintenance,
        STATE_SETUP,
        STATE_EXECUTING
    }

    /// <summary>The business object of a device DTM, as its UIs see it.</summary>
    [ComVisible(true)]
    public interface IDeviceDtm
    {
    }

    /// <summary>A UI of the DTM, which the business object tells of its events.</summary>
    [ComVisible(true)]
    public interface IDeviceDTMActiveXControl
    {
        void NotifyDTMBOEvent(string eventName, string eventParameter);
    }
}
