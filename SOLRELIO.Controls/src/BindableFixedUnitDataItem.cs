/*
 * Shows a fixed, localized text instead of a device reading. The label named in the item's
 * definition is looked up through the resource provider in three places: at construction, again on
 * every culture change, and again when formatted text is requested. As a result, Value and _Text
 * both carry that label string.
 */
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Client;
using SOLRELIO.Util;
using SOLRELIO.Configuration;

namespace SOLRELIO.Controls
{
    public class BindableFixedUnitDataItem : DataItem
    {
        ILogger _Log;
        public BindableFixedUnitDataItem(VariableDefinition dataItemDefinition,
            IClientDevice device, IResourceProvider stringProvider, ILogger logger)
            : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger;
            // Without both a definition and a provider the label cannot be resolved, so Value is
            // not assigned here and stays as the base constructor left it.
            if (stringProvider == null || dataItemDefinition == null)
            {
                _Log.Error("BindableFixedUnitDataItem :: ResourceProvider is Null.",LogType.FileOnly);
                return;
            }
            Value = stringProvider.GetString(((IConfigurationElement)dataItemDefinition).Label);
        }
        /// <summary>
        /// Called when [culture changed].
        /// </summary>
        /// <param name="culture">The culture.</param>
        public override void OnCultureChanged(string culture)
        {
            if (_Definition == null || _ResourceProvider==null)
            {
                return;
            }
            // Looking the label up again gives its text for the newly selected culture.
            Value = _ResourceProvider.GetString(((IConfigurationElement)_Definition).Label);
        }
        /// <summary>
        /// Gets the formated text.
        /// </summary>
        public override void GetFormatedText()
        {
            if (_Definition == null || _ResourceProvider == null)
            {
                return;
            }
            _Text = _ResourceProvider.GetString(((IConfigurationElement)_Definition).Label);
        }
    }
}
