using System;
using System.IO;
using System.Xml;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.DTM.Parsers
{
    /// <summary>
    /// An XML document built from a template file of the package: the parsers load the template,
    /// set values in it and return the finished XML.
    /// </summary>
    public abstract class TemplateDocument
    {
        protected readonly string _SchemaPath;
        protected readonly IDPIPackage _Package;
        protected readonly ILogger _Log;
        protected XmlDocument _Document;

        protected TemplateDocument(string schemaPath, IDPIPackage package, ILogger log)
        {
            _SchemaPath = schemaPath;
            _Package = package;
            _Log = log;
        }

        /// <summary>
        /// Loads the template file: a path relative to the schema folder, or an absolute path (as
        /// the DTM's resource paths into its package are).
        /// </summary>
        public bool LoadFromFile(string resource)
        {
            if (string.IsNullOrEmpty(resource))
                return false;
            string path = Path.Combine(_SchemaPath ?? string.Empty, resource);
            if (!File.Exists(path))
            {
                _Log.Error(string.Format("{0}::LoadFromFile: template {1} not found", GetType().Name, path));
                return false;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                _Document = document;
                return true;
            }
            catch (XmlException ex)
            {
                _Log.Exception(string.Format("{0}::LoadFromFile: template {1} is not valid XML", GetType().Name, path), ex);
                return false;
            }
        }

        /// <summary>The finished document, or an empty string when no template is loaded.</summary>
        public string Build()
        {
            return _Document == null ? string.Empty : _Document.OuterXml;
        }

        /// <summary>Appends an element with these attributes to the first element of that name.</summary>
        protected XmlElement AddElement(string parentName, string name, params string[] attributes)
        {
            XmlElement parent = _Document == null ? null : FindElement(parentName);
            if (parent == null)
                return null;
            XmlElement element = _Document.CreateElement(name, parent.NamespaceURI);
            for (int i = 0; i + 1 < attributes.Length; i += 2)
                element.SetAttribute(attributes[i], attributes[i + 1]);
            parent.AppendChild(element);
            return element;
        }

        protected XmlElement FindElement(string name)
        {
            if (_Document == null)
                return null;
            if (_Document.DocumentElement.LocalName == name)
                return _Document.DocumentElement;
            foreach (XmlNode node in _Document.DocumentElement.SelectNodes(string.Format("//*[local-name()='{0}']", name)))
                return (XmlElement)node;
            return null;
        }
    }

    /// <summary>The result document of an online compare: one status entry a mismatch, a status flag or a communication error.</summary>
    public class OnlineCompare : TemplateDocument
    {
        public OnlineCompare(string schemaPath, IDPIPackage package, ILogger log)
            : base(schemaPath, package, log)
        {
        }

        public void SetStatusEntry(int index, string name, string text)
        {
            AddElement("StatusEntries", "StatusEntry", "index", index.ToString(), "name", name, "text", text);
        }

        public void SetCommunicationError(string errorCode, string text)
        {
            AddElement("OnlineCompare", "CommunicationError", "communicationError", errorCode, "text", text);
        }

        public void SetStatusFlag(string flag)
        {
            XmlElement root = FindElement("OnlineCompare");
            if (root != null)
                root.SetAttribute("statusFlag", flag);
        }
    }

    /// <summary>An audit-trail entry listing the variables a user changed, with old and new values.</summary>
    public class VariableAuditTrail : TemplateDocument
    {
        public VariableAuditTrail(string schemaPath, IDPIPackage package, ILogger log)
            : base(schemaPath, package, log)
        {
        }

        public void AddVariableEvent(string name, string oldValue, string newValue)
        {
            AddElement("VariableEvents", "VariableEvent", "name", name, "oldValue", oldValue, "newValue", newValue, "time", DateTime.Now.ToString("s"));
        }
    }
}
