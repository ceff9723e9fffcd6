/*
 * Configuration element for a grid row that holds enableIf and height attributes and exposes its
 * child elements as column definitions.
 */
using SOLRELIO.Configuration;
using System;
using System.Collections.Generic;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class RowDefinition : ConfigurationElement
    {
        private string _enableIf = string.Empty;
        /// <summary>
        /// The field initializer sets -1, but the constructor then overwrites it, so a new row
        /// starts with a height of 500.
        /// </summary>
        protected int _Height = -1;

        #region Properties
        /// <summary>
        /// Gets the columns definition.
        /// </summary>
        public List<ColumnDefinition> Columns
        {
            get
            {
                // Builds a new list on every get by casting each child to ColumnDefinition. A
                // child of any other type throws InvalidCastException. Adding to or removing from
                // the returned list does not change Children.
                List<ColumnDefinition> retList = new List<ColumnDefinition>();
                foreach (IConfigurationElement element in this.Children)
                {
                    ColumnDefinition col = (ColumnDefinition)element;
                    retList.Add(col);
                }
                return retList;
            }
        }

        [ConfigXMLField("enableIf")]
        public string EnableIf
        {
            get { return _enableIf; }
            set { _enableIf = value; }
        }

        [ConfigXMLField("height")]
        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }
        #endregion

        #region Constructors
        public RowDefinition()
        {
            _Height = 500;
        }
        #endregion
    }
}
