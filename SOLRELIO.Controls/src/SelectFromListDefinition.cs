/*
 * Configuration elements for two controls: SelectFromListDefinition adds enumeration, property and
 * list-type strings to ControlDefinition, and ImageStateInfoDefinition adds an image source, a
 * description and display settings, with fallbacks for margin and font weight.
 */
using System;

using SOLRELIO.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class SelectFromListDefinition : ControlDefinition
    {
        public SelectFromListDefinition()
        {

        }

        #region Config XML Fields
        [ConfigXMLField("enumeration")]
        public string Enumeration
        {
            get;
            set;
        }

        [ConfigXMLField("property")]
        public string Property
        {
            get;
            set;
        }

        [ConfigXMLField("listType")]
        public string ListType
        {
            get;
            set;
        } 
        #endregion
    }

    [Serializable]
    public class ImageStateInfoDefinition : ControlDefinition
    {
        public ImageStateInfoDefinition()
        {

        }

        #region Config XML Fields
        [ConfigXMLField("imageSource")]
        public string ImageSource
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for Margin below; Description, declared between them, is an auto-property
        /// and does not use it.
        /// </summary>
        private string _Margin = string.Empty;
        [ConfigXMLField("description")]
        public string Description
        {
            get;
            set;
        }
        [ConfigXMLField("margin")]
        public string Margin
        {
            // An unset or empty margin reads as "5,0,3,0", so setting "" restores that default
            // instead of clearing it; the string is returned as is, not parsed.
            get { if (string.IsNullOrEmpty(_Margin)) return "5,0,3,0"; return _Margin; }
            set { _Margin = value; }
        }

        string _FontWeight = "Bold";
        /// <summary>
        /// The property is named dFontWeight while its XML key is fontWeight; it reads "Bold" until
        /// set.
        /// </summary>
        [ConfigXMLField("fontWeight")]
        public string dFontWeight
        {
            get
            {
                return _FontWeight;
            }
            set
            {
                _FontWeight = value;
            }
        }

        bool _IsHyperlink = false;
        [ConfigXMLField("isHyperlink")]
        public bool IsHyperlink
        {
            get
            {
                return _IsHyperlink;
            }
            set
            {
                _IsHyperlink = value;
            }
        }
        #endregion
    }
}
