using System;
using System.Collections.ObjectModel;
using System.Linq;
using SOLRELIO.Client;

namespace SOLRELIO.Data
{
    /// <summary>The data items a widget or data item binds to, found by name; disposing it disposes them.</summary>
    public class DataItemCollection : KeyedCollection<string, IDataItem>, IDisposable
    {
        protected override string GetKeyForItem(IDataItem item)
        {
            return item.Name;
        }

        /// <summary>Disposes the items that are disposable and empties the collection.</summary>
        public void Dispose()
        {
            foreach (IDisposable item in this.OfType<IDisposable>().ToList())
                item.Dispose();
            Clear();
        }
    }
}
