using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// The DTM's connection to its device. OnLine is another spelling of Connected: connected and
    /// the device accepted.
    /// </summary>
    public enum CommunicationStatus
    {
        /// <summary>Not connected since the DTM started, or the connection was refused.</summary>
        NotConnected,
        Connected,
        OnLine = Connected,
        /// <summary>Was connected and has been disconnected.</summary>
        Disconnected
    }

    /// <summary>The FDT user levels; an observer may only look.</summary>
    public enum FDTUserLevel
    {
        Observer = 0,
        Operator,
        Maintenance,
        PlanningEngineer,
        Administrator,
        OEMService
    }

    /// <summary>Tells a running job (a download) that it should stop.</summary>
    public class CancellationToken
    {
        private volatile bool _IsCancellationRequested;

        public bool IsCancellationRequested
        {
            get { return _IsCancellationRequested; }
        }

        public void Cancel()
        {
            _IsCancellationRequested = true;
        }
    }

    /// <summary>A file of the package named in the resource section, e.g. a template of the DTM.</summary>
    public class ResourceDefinition : ConfigurationElement
    {
        /// <summary>The file, relative to the package folder.</summary>
        [ConfigXMLField("file")] public string File { get; set; }
    }
}
