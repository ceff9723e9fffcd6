/*
 * Holds widgets keyed by their Name, so a widget can be looked up by name. Dispose disposes every
 * non-null widget and then empties the collection.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SOLRELIO.UI;

#endregion

namespace SOLRELIO.Controls
{
    public class TabControlWidgetCollection : KeyedCollection<string , IWidget>, IDisposable
    {
        #region Protected Methods

        /// <summary>
        /// Adding a second widget with an existing Name throws, so names must be unique within the
        /// collection.
        /// </summary>
        protected override string GetKeyForItem(IWidget item)
        {
            return item.Name;
        }
        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// With false nothing happens; widgets are only disposed through the public Dispose.
        /// </summary>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                IEnumerator<IWidget> enumerator = GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current != null)
                    {
                        IWidget widget = enumerator.Current;
                        if (widget != null)
                        {
                            widget.Dispose();
                            widget = null;
                        }
                    }
                }

                // Clear runs after the loop, because changing the collection while enumerating it
                // would throw.
                Clear();
            }
        }

        #endregion
    }
}
