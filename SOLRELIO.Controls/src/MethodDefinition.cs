/*
 * Configuration elements for method widgets and their pages. MethodWidgetDefinition adds a default
 * page name and an abort method type to WidgetDefinition; MethodPageDefinition links pages by
 * nextPage and previousPage names and flags the last, cancel and condition pages, which are false
 * until set; MethodPagesDefinition adds no fields.
 */
using System;

using SOLRELIO.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class MethodWidgetDefinition : WidgetDefinition
    {
        public MethodWidgetDefinition()
        {
        }

        [ConfigXMLField("defaultMethodPage")]       
        public string DefaultMethodPage{get;set;}

        #region Config XML Fields
        [ConfigXMLField("abortMethodType")]
        public string AbortMethodType { get; set; }

        #endregion
    }

    [Serializable]
    public class MethodPageDefinition : ConfigurationElement
    {
        public MethodPageDefinition()
        {
        }

        #region Config XML Fields
        /// <summary>
        /// Page links are plain strings; nothing here checks that a page with that name exists.
        /// </summary>
        [ConfigXMLField("nextPage")]
        public string NextPage { get; set; }

        [ConfigXMLField("previousPage")]
        public string PreviousPage { get; set; }

        [ConfigXMLField("isLast")]
        public bool IsLast { get; set; }

        [ConfigXMLField("isCancelPage")]
        public bool IsCancelPage { get; set; }

        [ConfigXMLField("isConditionPage")] 
        public bool IsConditionPage { get; set; }

        #endregion
    }

      [Serializable]
   public class MethodPagesDefinition:ConfigurationElement
      {
          public MethodPagesDefinition()
          {

          }
      }
}
