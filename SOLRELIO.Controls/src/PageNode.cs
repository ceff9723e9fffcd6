/*
 * Keeps a method page together with its on-screen view and its page and layout definitions.
 * Dispose releases the page and, when the view is an IControl, the view as well.
 */
using System;
using System.Windows;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Node containing information about method page. This can also be used for serialization
    /// </summary>
    public class PageNode : IDisposable
    {
        #region Fields(Private)

        private IWPGMethodPage _Page;
        private UIElement _View;
		
        #endregion Fields(Private)

        #region Properties(Public)

        public IWPGMethodPage Page
        {
            get
            {
                return _Page;
            }
            set
            {
                _Page = value;
            }
        }

        public UIElement View
        {
            get
            {
                return _View;
            }
            set
            {
                _View = value;
                // Every view assigned here is made non-focusable, so keyboard focus goes to the
                // controls inside the page and not to the layout element.
                if (_View != null)
                {
                    //This is to ensure that the page layout has no focus
                    _View.Focusable = false;
                }
            }
        }

        public MethodPageDefinition PageDefinition
        {
            get;
            set;
        }

        public MethodPageLayoutDefinition PageLayoutDefinition
        {
            get;
            set;
        }

        #endregion Properties(public)

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The page is disposed and cleared first; the view is disposed only when it implements
        /// IControl, and the layout definition reference is dropped without being disposed.
        /// </summary>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_Page != null)
                {
                    _Page.Dispose();
                    _Page = null;
                }

                if (_View != null)
                {
                    IControl cntrl = _View as IControl;
                    if (cntrl != null)
                    {
                        ((IDisposable)cntrl).Dispose();
                        cntrl = null;
                    }
                }

                if (PageLayoutDefinition != null)
                {
                    PageLayoutDefinition = null;
                }
            }
        }


        #endregion
    }
}
