/*
 * Configuration element types for alerts, each property tied by ConfigXMLField to the XML
 * attribute named in its attribute. AlertDefinition's text fields start as empty strings, so until
 * set they read as "" rather than null, except IncludeIf, which is an auto-property and stays
 * null. AlertConditionDefinition inherits every alert field without adding any, while
 * AlertLinkDefinition and AlertConditionsDefinition derive straight from ConfigurationElement.
 */
using System;

using SOLRELIO.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class AlertDefinition : ConfigurationElement
    {
        public AlertDefinition()
        {
            
        }

        #region Config XML Fields

        string _alertCode = string.Empty;
        [ConfigXMLField("alertCode")]
        public string AlertCode
        {
            get
            {
                return _alertCode;
            }
            set
            {
                _alertCode = value;
            }
        }

        string _resolution = string.Empty;
        [ConfigXMLField("resolution")]
        public string Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                _resolution = value;
            }
        }

        string _imageSource = string.Empty;
        [ConfigXMLField("imgSource")]
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
            }
        }

        string _additionalInfoWidget = string.Empty;
        [ConfigXMLField("additionalInfoWidget")]
        public string AdditionalInfoWidget
        {
            get
            {
                return _additionalInfoWidget;
            }
            set
            {
                _additionalInfoWidget = value;
            }
        }
        string _severity = string.Empty;
        [ConfigXMLField("severity")]
        public string Severity
        {
            get
            {
                return _severity;
            }
            set
            {
                _severity = value;
            }
        }

        string _Description = string.Empty;
        [ConfigXMLField("description")]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        #endregion

        /// <summary>
        /// Unlike the backed fields above, this auto-property is null until set, so a plain
        /// comparison with an empty string would miss the unset case; IsNullOrEmpty covers both.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }
    }

    /// <summary>
    /// Both properties are null until set; the XML key "link" maps to WidgetLink, not to a property
    /// named Link.
    /// </summary>
    [Serializable] 
    public class AlertLinkDefinition : ConfigurationElement
    {
        [ConfigXMLField("link")]
        public string WidgetLink { get; set; }

        [ConfigXMLField("description")]
        public string Description { get; set; }
     
    }
    [Serializable]
       public class AlertConditionsDefinition:ConfigurationElement
      {
          public AlertConditionsDefinition()
          {

          }
      }
    /// <summary>
    /// Adds no members, so an alert condition carries exactly the same configurable fields as an
    /// AlertDefinition, IncludeIf included.
    /// </summary>
    [Serializable]
    public class AlertConditionDefinition : AlertDefinition
    {

    }

}
