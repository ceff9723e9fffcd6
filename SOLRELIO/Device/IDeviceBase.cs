/*
 * Declares the device contracts that features, formatters and views program against. IDeviceBase
 * is the part both sides share: package, resources, variable definitions, feature-set checks and
 * asynchronous reads. IServerDevice adds a synchronous Read for the business object side, while
 * IClientDevice adds what a UI needs: configurations, widgets, subscriptions, writes, overlays,
 * dialogs and disposal. DeviceCommunicationStatus records whether that UI's device is online.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Feature;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Validators;

namespace SOLRELIO.Device
{
    /// <summary>What a device offers to the features and formatters that run on it, UI side or BO side.</summary>
    public interface IDeviceBase
    {
        IDPIPackage Package { get; }
        IResourceProvider ResourceProvider { get; }
        VariableDefinition GetVariableDefinition(string name);
        bool IsFeatureSetMatch(string expression);
        /// <summary>
        /// Results arrive as a ReadResponse through the DeviceReadCallback rather than as the
        /// return value.
        /// </summary>
        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback callback);
    }

    /// <summary>The device of the BO side, which reads the device (or its cache) directly.</summary>
    public interface IServerDevice : IDeviceBase
    {
        /// <summary>
        /// The values and diagnostics come back through out parameters, alongside the returned
        /// StatusCode for the read as a whole.
        /// </summary>
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
    }

    /// <summary>The device of a UI: its data, configurations, widgets, features and requests.</summary>
    public interface IClientDevice : IDeviceBase, IDisposable
    {
        DeviceDefinition DeviceDefinition { get; }
        string DeviceName { get; }
        OperationMode OperationMode { get; set; }
        int UserLevel { get; set; }
        DeviceCommunicationStatus DeviceCommunicationStatus { get; set; }
        /// <summary>
        /// On DeviceConfiguration, GetEnumLabel resolves a variable's enumeration item label, and
        /// GetUnitText looks the unit code up in the enumeration of the variable named by the
        /// variable's Unit.
        /// </summary>
        DeviceConfiguration FDADeviceConfiguration { get; }
        /// <summary>
        /// GetWidgetDefinition searches only the section named widgetSection and returns null when
        /// that section or element is absent.
        /// </summary>
        UIConfiguration UIConfiguration { get; }
        FeatureManager FeatureManager { get; }
        IControlFactory ControlFactory { get; }
        ITypeLoader TypeLoader { get; }
        ILogger Logger { get; }
        IEnumerable<IWidgetController> WidgetCollection { get; }

        /// <summary>
        /// The view subscribes to these to show the popup or method wizard whose name is passed.
        /// </summary>
        event ShowOverlayDelegate ShowOverlay;
        event ShowMethodOverlayDelegate ShowMethodOverlay;

        bool Initialize();
        bool IsObserver();
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback callback);
        void CancelRequests(string sessionID, bool ignoreWriteRequests = true);

        IDeviceDataSubscription CreateSubscription(string name, string sessionID);
        void AddSubscription(IDeviceDataSubscription subscription);
        void RemoveSubscription(IDeviceDataSubscription subscription);

        IDataItem CreateBindableDataItem(string name);
        IVariable GetOrCreateVariable(string name);
        EnumerationDefinition GetEnumeration(string name);
        string GetLabelForItem(string name);
        string GetFormattedText(string formatter, object value, string formatString);
        IValidator GetValidator(string type);
        bool IsConditionValid(string condition);

        void AddWidget(IWidgetController widget);
        void RemoveWidget(IWidgetController widget);
        void RefreshWidgets();
        void RefreshFeatures(List<string> expressions);
        void RefreshFormatters(List<string> formatters);
        bool ValidateBeforeWrite();

        void LaunchPopup(string popupName);
        void LaunchMethod(string methodName);
        void OnOverlayClosed(object sender);
        void LogAuditTrailVaraibleEvents(List<VariableAuditTrailData> auditTrailCollection);
        MessageBoxResult ShowUserDialog(string msgContent, string title, MessageButtons msgBoxBtn, MessageType msgType, MessageDefault defaultBtn, bool localizedString = false);
    }

    /// <summary>Whether the UI's device is reached online.</summary>
    public enum DeviceCommunicationStatus
    {
        /// <summary>
        /// Offline is 0, so it is also the default value of an unset field of this type.
        /// </summary>
        Offline,
        Online
    }
}
