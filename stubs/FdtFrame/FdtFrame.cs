// Stand-in for an FDT 1.2 frame application: it finds the DTM's business object by its ProgID (there is
// no COM here), creates it, gives it its container (IFdtContainer, IDtmEvents, IFdtActiveX, IFdtDialog,
// IDtmAuditTrailEvents) and a HART communication to the device stand-in, and runs the frame's side of
// the DTM's jobs, telling what the DTM answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using DTMWPGRev1;
using Jigfdt.Fdt100;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Util;

namespace DTMWPG.Stubs
{
    /// <summary>
    /// The frame for one DTM and its device. Events the DTM reports (errors, progress, audit trail,
    /// dialogs) are kept in Messages and AuditTrail and written to Output when it is set.
    /// </summary>
    public class FdtFrame : IFdtContainer, IDtmEvents, IFdtActiveX, IFdtDialog, IDtmAuditTrailEvents
    {
        public const string BusinessObjectProgId = "DTMWPGRev1.BO.V1";
        public const string SystemTag = "PT-101";
        private const int JobTimeOut = 60000;

        private readonly string _Folder;
        private readonly Dictionary<string, bool> _Finished = new Dictionary<string, bool>();
        private int _InvokeId;

        /// <summary>
        /// Creates the frame for the DTM in the folder and the device stand-in with the package's
        /// HART configuration and the values of the data file (the package's HartDevice.xml by default).
        /// </summary>
        public FdtFrame(string dtmFolder, string deviceDataFile = null)
        {
            _Folder = dtmFolder;
            string package = Path.Combine(dtmFolder, "DTMWPGPackage");
            HartConfiguration configuration = new HartConfiguration();
            configuration.Load(File.OpenRead(Path.Combine(package, "DeviceConfiguration.xml")));
            Device = new HartDevice(configuration, deviceDataFile ?? Path.Combine(package, "HartDevice.xml"));
            Communication = new FrameCommunication(Device);
            Messages = new List<string>();
            AuditTrail = new List<string>();
        }

        public HartDevice Device { get; private set; }
        public FrameCommunication Communication { get; private set; }
        public object Dtm { get; private set; }
        public bool IsOnline { get; private set; }
        public List<string> Messages { get; private set; }
        public List<string> AuditTrail { get; private set; }
        public TextWriter Output { get; set; }

        /// <summary>The class of the assembly file that carries the business object's ProgID, or null.</summary>
        public static Type FindBusinessObject(string assemblyFile)
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(assemblyFile).GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(type => type != null).ToArray();
            }
            return types.FirstOrDefault(type =>
            {
                ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
                return progId != null && progId.Value == BusinessObjectProgId;
            });
        }

        /// <summary>The frame's start of a DTM: environment, language, a new dataset, the user (Maintenance) and the communication.</summary>
        public bool Start(object dtm)
        {
            Dtm = dtm;
            IDtm fdtDtm = (IDtm)dtm;
            return fdtDtm.Environment(SystemTag, this) && fdtDtm.SetLanguage(1033) && fdtDtm.InitNew(string.Empty)
                && fdtDtm.Config("<UserInformation userLevel=\"Maintenance\" />") && fdtDtm.SetCommunication(Communication);
        }

        #region Jobs

        public string Identify(string protocolId)
        {
            return ((IDtmInformation2)Dtm).GetDeviceIdentificationInformation(protocolId);
        }

        public bool GoOnline()
        {
            IsOnline = ((IDtm)Dtm).InvokeFunctionRequest(NextInvokeId(), "<FunctionCall functionId=\"GoOnline\" />");
            return IsOnline;
        }

        public bool Upload()
        {
            string invokeId = NextInvokeId();
            return ((IDtmOnlineParameter)Dtm).UploadRequest(invokeId, string.Empty) && WaitFinished(invokeId);
        }

        public bool Download()
        {
            string invokeId = NextInvokeId();
            return ((IDtmOnlineParameter)Dtm).DownloadRequest(invokeId, string.Empty) && WaitFinished(invokeId);
        }

        public string Compare()
        {
            return ((IDtmOnlineDiagnosis)Dtm).Compare();
        }

        public string Print()
        {
            return ((IDtmDocumentation)Dtm).GetDocumentation(string.Empty);
        }

        /// <summary>Reads through the business object's strings: from the device (Online) or the dataset (Offline).</summary>
        public StatusCode Read(OperationMode mode, out ItemValueResultCollection values, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            items.AddRange(names.Select(name => new Item(name)));
            string result;
            string diagnostics;
            StatusCode status = ((IWPGDeviceDtm)Dtm).Read(Serializer<OperationContext>.Serialize(new OperationContext { OperationMode = mode }), Serializer<ItemCollection>.Serialize(items), out result, out diagnostics);
            values = Serializer<ItemValueResultCollection>.Deserialize(result) as ItemValueResultCollection;
            return status;
        }

        /// <summary>Writes through the business object's strings: to the device (Online) or the dataset (Offline).</summary>
        public StatusCode Write(OperationMode mode, string name, object value)
        {
            string results;
            string diagnostics;
            ItemValueCollection values = new ItemValueCollection { new ItemValue(name, value) };
            return ((IWPGDeviceDtm)Dtm).Write(Serializer<OperationContext>.Serialize(new OperationContext { OperationMode = mode }), Serializer<ItemValueCollection>.Serialize(values), out results, out diagnostics);
        }

        private string NextInvokeId()
        {
            return Interlocked.Increment(ref _InvokeId).ToString();
        }

        private bool WaitFinished(string invokeId)
        {
            lock (_Finished)
            {
                bool success;
                DateTime end = DateTime.Now.AddMilliseconds(JobTimeOut);
                while (!_Finished.TryGetValue(invokeId, out success))
                    if (!Monitor.Wait(_Finished, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                        return false;
                return success;
            }
        }

        private void Finished(string invokeId, bool success)
        {
            lock (_Finished)
            {
                _Finished[invokeId] = success;
                Monitor.PulseAll(_Finished);
            }
        }

        private void Tell(string message)
        {
            lock (Messages)
                Messages.Add(message);
            if (Output != null)
                Output.WriteLine("  frame: " + message);
        }

        #endregion

        #region The frame's services

        public bool SaveRequest(string systemTag)
        {
            Tell("save request of " + systemTag);
            return true;
        }

        public string GetXmlSchemaPath()
        {
            return _Folder;
        }

        public void OnApplicationClosed(string invokeId)
        {
            Tell("user interface " + invokeId + " closed");
        }

        public void OnDownloadFinished(string invokeId, bool success)
        {
            Tell(string.Format("download {0} finished: {1}", invokeId, success));
            Finished(invokeId, success);
        }

        public void OnUploadFinished(string invokeId, bool success)
        {
            Tell(string.Format("upload {0} finished: {1}", invokeId, success));
            Finished(invokeId, success);
        }

        public void OnErrorMessage(string systemTag, string errorMessage)
        {
            Tell("message: " + errorMessage);
        }

        public void OnProgress(string systemTag, string title, short percent, bool show)
        {
            if (Output != null && show)
                Output.WriteLine("  frame: progress {0,3}% {1}", percent, title);
        }

        public bool CloseActiveXControlRequest(string invokeId)
        {
            Tell("close request of user interface " + invokeId);
            return true;
        }

        /// <summary>There is no user here: the dialog is told and answered with its default button.</summary>
        public string UserDialog(string systemTag, string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton)
        {
            string[] buttons = msgButtons.StartsWith("YesNo", StringComparison.Ordinal) ? new[] { "Yes", "No", "Cancel" } : new[] { "OK", "Cancel" };
            MessageDefault choice;
            int index = Enum.TryParse(msgDefaultButton, out choice) && (int)choice < buttons.Length ? (int)choice : 0;
            Tell(string.Format("dialog {0} \"{1}\": {2} -> {3}", msgType, title, msgContent, buttons[index]));
            return buttons[index];
        }

        public void OnStartTransaction(string systemTag)
        {
            Tell("audit trail transaction started");
        }

        public void OnAuditTrailEvent(string systemTag, string logEntry)
        {
            lock (AuditTrail)
                AuditTrail.Add(logEntry);
            Tell("audit trail: " + logEntry);
        }

        public void OnEndTransaction(string systemTag)
        {
            Tell("audit trail transaction ended");
        }

        #endregion
    }
}
