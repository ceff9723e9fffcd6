/*
 * Configuration element for a subscribe item, with no attributes or defaults of its own.
 */
using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class SubscribeItemDefination : ConfigurationElement
    {
        public SubscribeItemDefination()
        {
        }
    }
}
