using SOLRELIO.Client;
using SOLRELIO.Feature;

namespace SOLRELIO.Delegates
{
    /// <summary>Receives the response of an asynchronous read.</summary>
    public delegate void DeviceReadCallback(ReadResponse readResponse);

    /// <summary>Receives the response of an asynchronous write.</summary>
    public delegate void DeviceWriteCallback(WriteResponse writeResponse);

    /// <summary>Asks the view to show the popup widget of this name.</summary>
    public delegate void ShowOverlayDelegate(string popupName);

    /// <summary>Asks the view to show the method wizard of this name.</summary>
    public delegate void ShowMethodOverlayDelegate(string methodName);

    /// <summary>Raised by a feature when it has read its state.</summary>
    public delegate void FeatureReadDelegate(object sender, FeatureChangedEventArgs args);

    /// <summary>Raised by the feature manager when every feature has read its state.</summary>
    public delegate void AllFeaturesReadCompleteDelegate();

    /// <summary>Tells that a popup (overlay) closed.</summary>
    public delegate void CloseOverlayEventHandler(object sender);

    /// <summary>Tells that a method wizard (method overlay) closed.</summary>
    public delegate void CloseMethodOverlayEventHandler(object sender);
}
