/*
 * Holds the settings of one screen control as properties tagged with ConfigXMLField names, on top
 * of ConfigurationElement. LayoutDefinition adds no members, only its own type. The constructor
 * makes a control enabled and visible until set otherwise. Width and Height start at -1, while the
 * other numbers start at 0, the other flags at false and the strings at null.
 */
using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A control of a screen: what it shows (TypeOf, DataItem), where and how. Width and Height are
    /// -1 when not set.
    /// </summary>
    [Serializable]
    public class ControlDefinition : ConfigurationElement
    {
        /// <summary>
        /// -1 is the "not set" marker, so an explicit width or height of 0 can still be told apart
        /// from no size. The fields are protected, so subclasses can use them without going through
        /// the properties.
        /// </summary>
        protected int _Width = -1;
        protected int _Height = -1;
        /// <summary>
        /// Protected positions that start at 0. No property in this class wraps them, so only
        /// subclasses reach them.
        /// </summary>
        protected int _left;
        protected int _top;

        public ControlDefinition()
        {
            // Only Enabled and Visible get a start value here, so a control with neither setting
            // is enabled and shown.
            Enabled = true;
            Visible = true;
        }

        /// <summary>
        /// Width and Height are backed by the -1 fields rather than being auto-properties, which is
        /// what keeps the -1 default.
        /// </summary>
        [ConfigXMLField("width")] public int Width { get { return _Width; } set { _Width = value; } }
        [ConfigXMLField("height")] public int Height { get { return _Height; } set { _Height = value; } }
        [ConfigXMLField("margin")] public string Margin { get; set; }
        [ConfigXMLField("dock")] public string Dock { get; set; }
        /// <summary>
        /// Conditions and access stay raw text; nothing in this class parses or evaluates them.
        /// </summary>
        [ConfigXMLField("includeIf")] public string IncludeIf { get; set; }
        [ConfigXMLField("enableIf")] public string EnableIf { get; set; }
        [ConfigXMLField("access")] public string Access { get; set; }
        [ConfigXMLField("dataItem")] public string DataItem { get; set; }
        [ConfigXMLField("toolTip")] public string ToolTip { get; set; }
        [ConfigXMLField("horizontalAlignment")] public string HorizontalAlignment { get; set; }
        [ConfigXMLField("verticalAlignment")] public string VerticalAlignment { get; set; }
        [ConfigXMLField("textAlignment")] public string TextAlignment { get; set; }
        [ConfigXMLField("backColor")] public string BackColor { get; set; }
        [ConfigXMLField("background")] public string Background { get; set; }
        [ConfigXMLField("value")] public string Value { get; set; }
        [ConfigXMLField("groupName")] public string GroupName { get; set; }
        [ConfigXMLField("description")] public string Description { get; set; }
        [ConfigXMLField("prefixLabel")] public string PrefixLabel { get; set; }
        [ConfigXMLField("delimiter")] public string Delimiter { get; set; }
        [ConfigXMLField("errorDescription")] public string ErrorDescription { get; set; }
        /// <summary>
        /// These flags default to false, except Enabled and Visible, which the constructor sets to
        /// true.
        /// </summary>
        [ConfigXMLField("enabled")] public bool Enabled { get; set; }
        [ConfigXMLField("visible")] public bool Visible { get; set; }
        [ConfigXMLField("showUnit")] public bool ShowUnit { get; set; }
        [ConfigXMLField("isLast")] public bool IsLast { get; set; }
        [ConfigXMLField("navigationEvent")] public bool NavigationEvent { get; set; }
        [ConfigXMLField("isDefault")] public bool IsDefault { get; set; }
        [ConfigXMLField("isDynamic")] public bool IsDynamic { get; set; }
        [ConfigXMLField("isImageRadioButton")] public bool IsImageRadioButton { get; set; }
        [ConfigXMLField("noTitle")] public bool NoTitle { get; set; }
        [ConfigXMLField("autoWrite")] public bool AutoWrite { get; set; }
        /// <summary>
        /// Integer layout settings default to 0 when absent, unlike Width and Height.
        /// </summary>
        [ConfigXMLField("span")] public int Span { get; set; }
        [ConfigXMLField("prepend")] public int Prepend { get; set; }
        [ConfigXMLField("append")] public int Append { get; set; }
        [ConfigXMLField("maxWidth")] public int MaxWidth { get; set; }
        [ConfigXMLField("maxLength")] public int MaxLength { get; set; }
        [ConfigXMLField("tabIndent")] public int TabIndent { get; set; }
    }

    /// <summary>A layout of a screen; its children are the controls and layouts it arranges.</summary>
    [Serializable]
    public class LayoutDefinition : ControlDefinition
    {
    }
}
