using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SOLRELIO.UI
{
    /// <summary>The mediators of a widget, found by name; disposing it disposes them.</summary>
    public class MediatorCollection : KeyedCollection<string, IWidgetMediator>, IDisposable
    {
        protected override string GetKeyForItem(IWidgetMediator item)
        {
            return item.Name;
        }

        /// <summary>Disposes the mediators that are disposable and empties the collection.</summary>
        public void Dispose()
        {
            foreach (IDisposable mediator in this.OfType<IDisposable>().ToList())
                mediator.Dispose();
            Clear();
        }
    }

    /// <summary>The widgets shown side by side (e.g. the tabs of a tab widget); disposing it disposes them.</summary>
    public class UIWidgetCollection : List<IWidget>, IDisposable
    {
        /// <summary>Disposes the widgets and empties the collection.</summary>
        public void Dispose()
        {
            foreach (IWidget widget in this.ToList())
            {
                if (widget != null)
                    widget.Dispose();
            }
            Clear();
        }
    }
}
