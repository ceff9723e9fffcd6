using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Client;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Represent data item which handles unit values like engineering units
    /// </summary>
    public class BindableUnitDataItem : DataItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindableUnitDataItem" /> class.
        /// </summary>
        /// <param name="dataItemDefinition">The data item definition.</param>
        /// <param name="device">The device.</param>
        /// <param name="stringProvider">The string provider.</param>
        /// <param name="logger">The logger.</param>
        public BindableUnitDataItem(VariableDefinition dataItemDefinition,
            IClientDevice device, IResourceProvider stringProvider, ILogger logger)
            : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger;
        }
        /// <summary>
        /// Gets the formated text.
        /// </summary>
        public override void GetFormatedText()
        {
            // Without a value there is nothing to format and the previous text is kept.
            if (Value == null)
            {
                return;
            }
            base.GetFormatedText();
        }
    }
}
