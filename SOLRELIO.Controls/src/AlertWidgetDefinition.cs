/*
 * Configuration element for an alert widget; it adds no members to the inherited widget
 * definition.
 */
using SOLRELIO.Configuration;
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class AlertWidgetDefinition : WidgetDefinition
    {
        public AlertWidgetDefinition()
        {
        }
    }
}
