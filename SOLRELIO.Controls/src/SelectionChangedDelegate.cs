using System;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Delegate for method selection change events
    /// </summary>
    /// <param name="sender">object that sent the event</param>
    /// <param name="e">the event</param>
    public delegate void SelectionChangedDelegate(Object sender, SelectionChangedEventArgs e);
}
