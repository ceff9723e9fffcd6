using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// These defaults apply whenever the XML leaves the matching attribute out.
    /// </summary>
    [Serializable]
    public class WidgetDefinition : ContainerDefinition
    {
        ///<summary>
        /// Constrcutor 
        /// </summary>
        public WidgetDefinition()
        {
            CanSubscribe = true;
            // The default update interval is zero.
            UpdateInterval = 0;
            SyncDataOnLoad = true;
            LoadAckAll = false;
            // Widgets go to the ContentHolderWidget target unless the XML sets a "target"
            // attribute.
            Target = "ContentHolderWidget";
            IsSearch = true;
            ShowHeader = true;
            ShowHelp = false;
            // The initial value is the string "0", not a number.
            Value = "0";
            Style = false;
        }

        /// <summary>
        /// Target attribute value
        /// </summary>
        [ConfigXMLField("target")]
        public string Target { get; set; }

        /// <summary>
        /// Style attribute value
        /// </summary>
        [ConfigXMLField("style")]
        public bool Style { get; set; }

        /// <summary>
        /// Show Help attribute value
        /// </summary>
        [ConfigXMLField("showHelp")]
        public bool ShowHelp { get; set; }

        /// <summary>
        /// Show Header attribute value
        /// </summary>
        [ConfigXMLField("showHeader")]
        public bool ShowHeader { get; set; }

        /// <summary>
        /// Load Ack All attribute value
        /// </summary>
        [ConfigXMLField("loadAckAll")]
        public bool LoadAckAll { get; set; }

        /// <summary>
        /// Is Search attribute value
        /// </summary>
        [ConfigXMLField("isSearch")]
        public bool IsSearch { get; set; }

        ///<summary>
        ///  Load on Startup attribute value
        ///</summary> 
        [ConfigXMLField("loadOnStartup")]
        public bool LoadOnStartup { get; set; }

        ///<summary>
        ///  Can Subscribe attribute value
        ///</summary> 
        [ConfigXMLField("canSubscribe")]
        public bool CanSubscribe { get; set; }

        ///<summary>
        /// Update Interval attribute value
        ///</summary> 
        [ConfigXMLField("updateInterval")]
        public int UpdateInterval { get; set; }

        ///<summary>
        /// Sync Data On Load attribute value
        ///</summary> 
        [ConfigXMLField("syncDataOnLoad")]
        public bool SyncDataOnLoad { get; set; }

        /// <summary>
        /// Type attribute value
        /// </summary>
        [ConfigXMLField("widgetType")]
        public string WidgetType { get; set; }

        /// <summary>
        /// GetThe View Defintion.
        /// </summary>
        public ViewDefinition View
        {
            get
            {
                // Returns null when there is no child View element or when that element is not a
                // ViewDefinition.
                return GetElement("View") as ViewDefinition;
            }
        }
    }
}
