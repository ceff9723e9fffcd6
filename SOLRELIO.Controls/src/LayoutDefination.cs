/*
 * Configuration element types for method page layouts. MethodPageLayoutDefinition exposes its
 * View, Subscriptions and Mediators children through read-only properties that search the
 * configured elements on each access, so nothing is cached and a missing child yields null.
 * ViewDefinition names itself "View" to match the name the View property looks up, and the other
 * element types carry at most an includeIf condition.
 */
using System;
using System.Linq;

using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class ViewDefinition : LayoutDefinition
    {
        public ViewDefinition()
        {
            // Matches the "View" string that MethodPageLayoutDefinition.View passes to GetElement.
            this.Name = "View";
        }
    }

    [Serializable]
    public class MethodPageLayoutDefinition : LayoutDefinition
    {
       public MethodPageLayoutDefinition()
        {
        }

        public ViewDefinition View
        {
            // The as cast gives null both when no "View" element is found and when the element
            // found is not a ViewDefinition.
            get { return this.GetElement("View") as ViewDefinition; }
        }

        public SubscriptionCollctionDefinition Subscriptions
        {
            get
            {
                SubscriptionCollctionDefinition Subscription = null;
                // Compares exact runtime types, so a subclass of SubscriptionCollctionDefinition
                // is not found; when several match, the first in Children wins.
                IConfigurationElement _Subscription = this.Children.Where(C => C.GetType() == typeof(SubscriptionCollctionDefinition)).FirstOrDefault();
                if (_Subscription != null)
                {
                    Subscription = _Subscription as SubscriptionCollctionDefinition;
                }
                return Subscription;
            }
        }

        public WidgetMediatorsDefinition Mediators
        {
            get
            {
                WidgetMediatorsDefinition Mediator = null;
                // Exact type match: a plain WidgetMediatorDefinition child is skipped, and only
                // the WidgetMediatorsDefinition subclass is returned.
                IConfigurationElement _Mediator = this.Children.Where(M => M.GetType() == typeof(WidgetMediatorsDefinition)).FirstOrDefault();
                if (_Mediator != null)
                {
                    Mediator = _Mediator as WidgetMediatorsDefinition;
                }
                return Mediator;
            }
        }

    }
    [Serializable]
    public class WidgetMediatorDefinition : ConfigurationElement
    {
        public WidgetMediatorDefinition()
        {
        }

        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }
    }

    /// <summary>
    /// Inherits IncludeIf from WidgetMediatorDefinition, so the collection element can itself carry
    /// an include condition.
    /// </summary>
    [Serializable]
    public class WidgetMediatorsDefinition : WidgetMediatorDefinition
    {
        public WidgetMediatorsDefinition()
        {

        }
    }

    [Serializable]
    public class EventSubscriptionDefinition : ConfigurationElement
    {
        public EventSubscriptionDefinition()
        {
        }
    }

    [Serializable]
    public class EventDefinition : ConfigurationElement
    {
        public EventDefinition()
        {
        }

        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }
    }

    [Serializable]
    public class SubscriptionCollctionDefinition : ConfigurationElement
    {
        public SubscriptionCollctionDefinition()
        {
        }
    }
}
