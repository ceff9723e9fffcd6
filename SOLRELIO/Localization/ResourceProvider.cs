using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.Localization
{
    /// <summary>Tells that the UI language changed; the argument is the language ID, e.g. "1033".</summary>
    public delegate void LanguageChangedDelegate(string language);

    /// <summary>The texts of the UI in its current language, found by resource key.</summary>
    public interface IResourceProvider
    {
        event LanguageChangedDelegate LanguageChanged;

        /// <summary>The text of the key, or the key itself when the language file has none.</summary>
        string GetString(string key);

        /// <summary>Loads a language file of the package, e.g. "_1033.Application.lang".</summary>
        bool Load(string langFile);

        /// <summary>Loads the language file of this language ID and tells the listeners.</summary>
        void OnLanguageChanged(string language);
    }

    /// <summary>
    /// Reads the language files <c>_&lt;languageID&gt;.Application.lang</c> of the package's language
    /// folder: <c>&lt;Resources&gt;&lt;Resource key="res_X"&gt;text&lt;/Resource&gt;...&lt;/Resources&gt;</c>.
    /// </summary>
    public class ResourceProvider : IResourceProvider
    {
        private readonly IDPIPackage _Package;
        private readonly string _LanguageFolder;
        private readonly ILogger _Log;
        private Dictionary<string, string> _Strings = new Dictionary<string, string>();

        public ResourceProvider(IDPIPackage package, string languageFolder, ILogger log)
        {
            _Package = package;
            _LanguageFolder = languageFolder ?? string.Empty;
            _Log = log;
        }

        public event LanguageChangedDelegate LanguageChanged;

        /// <summary>The language file loaded last, or null.</summary>
        public string LanguageFile { get; private set; }

        public string GetString(string key)
        {
            string text;
            return key != null && _Strings.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>Replaces the texts with those of the file; on failure the texts stay as they were.</summary>
        public bool Load(string langFile)
        {
            Stream stream = _Package.GetFileStream(Path.Combine(_LanguageFolder, langFile));
            if (stream == null)
                return false;
            Dictionary<string, string> strings = new Dictionary<string, string>();
            try
            {
                using (stream)
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(stream);
                    foreach (XmlElement resource in document.DocumentElement.GetElementsByTagName("Resource"))
                        strings[resource.GetAttribute("key")] = resource.InnerText;
                }
            }
            catch (XmlException ex)
            {
                _Log.Exception(string.Format("ResourceProvider::Load: language file {0} is not valid", langFile), ex);
                return false;
            }
            _Strings = strings;
            LanguageFile = langFile;
            return true;
        }

        public void OnLanguageChanged(string language)
        {
            if (!Load(string.Format("_{0}.Application.lang", language)))
            {
                _Log.Error(string.Format("ResourceProvider::OnLanguageChanged: no language file for the language {0}", language));
                return;
            }
            LanguageChangedDelegate handler = LanguageChanged;
            if (handler != null)
                handler(language);
        }
    }
}
