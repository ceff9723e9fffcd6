using System;
using System.Collections.Generic;
using System.Linq;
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
    /// with labels and units in the DTM's language. An item that has not answered PrintItemTimeOut
    /// after the report started keeps a Bad status.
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
            // all items are read at once, so items that never answer cost the timeout once, not each
            List<IConfigurationElement> elements = section.Children.ToList();
            List<PrintItem> items = elements.Select(Create).ToList();
            List<PendingRead> reads = items.Select(item => item == null ? null : new PendingRead(item)).ToList();
            DateTime deadline = DateTime.Now.AddMilliseconds(PrintItemTimeOut);
            for (int i = 0; i < elements.Count; i++)
            {
                IConfigurationElement element = elements[i];
                PrintItem item = items[i];
                XmlElement line = document.CreateElement("PrintItem");
                line.SetAttribute("name", element.Name);
                VariableDefinition variable = _Dtm.GetVariableDefinition(element.Name);
                string label = element.Label ?? (variable != null ? variable.Label : element.Name);
                line.SetAttribute("label", _Dtm.ResourceProvider.GetString(label));
                StatusCode status = item == null ? StatusCode.Bad : reads[i].Wait(deadline, _Log);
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

        /// <summary>A print item's read, started at once and waited for later.</summary>
        private class PendingRead
        {
            private readonly PrintItem _Item;
            // not disposed: an item may still answer after the wait gave up
            private readonly ManualResetEvent _Read = new ManualResetEvent(false);
            private StatusCode _Status = StatusCode.Bad;

            public PendingRead(PrintItem item)
            {
                _Item = item;
                item.Read(readStatus =>
                {
                    _Status = readStatus;
                    _Read.Set();
                });
            }

            /// <summary>The read's status, or Bad when the item has not answered by the deadline.</summary>
            public StatusCode Wait(DateTime deadline, ILogger log)
            {
                TimeSpan left = deadline - DateTime.Now;
                if (!_Read.WaitOne(left > TimeSpan.Zero ? left : TimeSpan.Zero))
                {
                    log.Error(string.Format("PrintReport: print item {0} did not answer", _Item.Name));
                    return StatusCode.Bad;
                }
                return _Status;
            }
        }
    }
}
