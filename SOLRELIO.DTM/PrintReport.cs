using System;
using System.Threading;
using System.Xml;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// The printed report of a DTM: the items of the device configuration's print section
    /// (<c>&lt;PrintItem name="…" label="…" type="…"/&gt;</c>; type names a PrintItem class, none means
    /// the plain PrintItem), each read in turn, as
    /// <c>&lt;Report device="…" systemTag="…"&gt;&lt;PrintItem name label value unit status/&gt;…&lt;/Report&gt;</c>
    /// with labels and units in the DTM's language. An item that does not answer within
    /// PrintItemTimeOut keeps a Bad status.
    /// </summary>
    public class PrintReport
    {
        public const string PrintSection = "printSection";

        /// <summary>How long the report waits for an item's read, in milliseconds.</summary>
        public const int PrintItemTimeOut = 10000;

        private readonly DeviceDTMBase _Dtm;
        private readonly ILogger _Log;

        public PrintReport(DeviceDTMBase dtm, ILogger log)
        {
            _Dtm = dtm;
            _Log = log;
        }

        /// <summary>Reads the print items and returns the report document.</summary>
        public string Build()
        {
            XmlDocument document = new XmlDocument();
            XmlElement report = document.CreateElement("Report");
            report.SetAttribute("device", _Dtm.DeviceDefinition.Name);
            report.SetAttribute("systemTag", _Dtm.SystemTag);
            document.AppendChild(report);
            Section section = _Dtm.FDADeviceConfiguration.GetSection(PrintSection);
            if (section == null)
            {
                _Log.Error("PrintReport::Build: the device configuration has no print section");
                return document.OuterXml;
            }
            foreach (IConfigurationElement element in section.Children)
            {
                PrintItem item = Create(element);
                XmlElement line = document.CreateElement("PrintItem");
                line.SetAttribute("name", element.Name);
                VariableDefinition variable = _Dtm.GetVariableDefinition(element.Name);
                string label = element.Label ?? (variable != null ? variable.Label : element.Name);
                line.SetAttribute("label", _Dtm.ResourceProvider.GetString(label));
                StatusCode status = item == null ? StatusCode.Bad : Read(item);
                if (item != null)
                {
                    line.SetAttribute("value", item.Value);
                    line.SetAttribute("unit", string.IsNullOrEmpty(item.Unit) ? string.Empty : _Dtm.ResourceProvider.GetString(item.Unit));
                }
                line.SetAttribute("status", StatusCode.IsGood(status) ? "Good" : status.Classification ?? "Error");
                report.AppendChild(line);
            }
            return document.OuterXml;
        }

        private PrintItem Create(IConfigurationElement element)
        {
            if (string.IsNullOrEmpty(element.Type))
                return new PrintItem(element.Name, _Dtm, _Log);
            Type type = _Dtm.TypeLoader.LoadType(element.Type);
            try
            {
                PrintItem item = type == null ? null : Activator.CreateInstance(type, element.Name, _Dtm, _Log) as PrintItem;
                if (item == null)
                    _Log.Error(string.Format("PrintReport: print item {0} of type {1} could not be created", element.Name, element.Type));
                return item;
            }
            catch (MissingMethodException ex)
            {
                _Log.Exception(string.Format("PrintReport: {0} has no print item constructor", element.Type), ex);
                return null;
            }
        }

        private StatusCode Read(PrintItem item)
        {
            StatusCode status = StatusCode.Bad;
            // not disposed: an item may still answer after the wait gave up
            ManualResetEvent read = new ManualResetEvent(false);
            item.Read(readStatus =>
            {
                status = readStatus;
                read.Set();
            });
            if (!read.WaitOne(PrintItemTimeOut))
                _Log.Error(string.Format("PrintReport: print item {0} did not answer", item.Name));
            return status;
        }
    }
}
