using System.IO;
using System.Xml;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.DTM.Parsers
{
    /// <summary>
    /// An audit-trail entry of variable changes, built on a template document: each change becomes a
    /// <c>VariableEvent</c> element (name, oldValue, newValue) under the template's root. The DTM
    /// layer owns the document the frame expects and fills this out.
    /// </summary>
    public class VariableAuditTrail
    {
        private readonly string _SchemaPath;
        private readonly IDPIPackage _Package;
        private readonly ILogger _Log;
        private XmlDocument _Document;

        public VariableAuditTrail(string schemaPath, IDPIPackage package, ILogger log)
        {
            _SchemaPath = schemaPath ?? string.Empty;
            _Package = package;
            _Log = log;
        }

        /// <summary>Loads the template file of that name from the schema folder.</summary>
        public bool LoadFromFile(string resource)
        {
            string path = Path.Combine(_SchemaPath, resource ?? string.Empty);
            if (!File.Exists(path))
            {
                _Log.Error(string.Format("VariableAuditTrail::LoadFromFile: template {0} not found", path));
                return false;
            }
            _Document = new XmlDocument();
            _Document.Load(path);
            return true;
        }

        public void AddVariableEvent(string name, string oldValue, string newValue)
        {
            XmlElement variableEvent = _Document.CreateElement("VariableEvent");
            variableEvent.SetAttribute("name", name);
            variableEvent.SetAttribute("oldValue", oldValue);
            variableEvent.SetAttribute("newValue", newValue);
            _Document.DocumentElement.AppendChild(variableEvent);
        }

        public string Build()
        {
            return _Document.OuterXml;
        }
    }
}
