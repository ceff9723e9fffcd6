using SOLRELIO.Core;

namespace SOLRELIO.UI
{
    /// <summary>The controller of a widget on screen, as the device sees it.</summary>
    public interface IWidgetController
    {
        /// <summary>Applies the enable and visible rules to the widget's controls again.</summary>
        void RefreshControls();

        /// <summary>True when a value the user entered and not yet written is invalid.</summary>
        bool IsInValidHotItemsExist();

        /// <summary>Told when the configuration of the device changed (its features may differ now).</summary>
        void OnDeviceConfigurationChanged();
    }

    /// <summary>Creates the controls and widgets of the screens from their definitions.</summary>
    public interface IControlFactory
    {
        /// <summary>Loads the control dictionary of the package.</summary>
        bool Initialize(IDPIPackage package, string ctrlDictionaryPath);
    }
}
