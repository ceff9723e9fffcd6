namespace SOLRELIO.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Class SOLRELIOElementHost
    /// </summary>
    public class SOLRELIOElementHost : System.Windows.Forms.Integration.ElementHost
    {
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.ContainerControl"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The embedded element can only be detached here while managed resources are still
                // being released; on the finalizer path the child may already be gone.
                FrameworkElement childFrameworkElement = this.Child as FrameworkElement;

                if (childFrameworkElement != null)
                {
                    // The handler is rebuilt by name through reflection because the method is not
                    // accessible from this subclass; the delegate compares equal to the one the
                    // base class attached, so the removal takes effect.
                    SizeChangedEventHandler eventHandler = (SizeChangedEventHandler)Delegate.CreateDelegate(
                        typeof(SizeChangedEventHandler), this, "childFrameworkElement_SizeChanged");
                    childFrameworkElement.SizeChanged -= eventHandler;
                }
            }

            base.Dispose(disposing);
        }
    }
}
