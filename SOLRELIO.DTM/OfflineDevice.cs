/*
 * Keeps one stored value per variable name for a device configuration, starting from each
 * variable's default value and replaced by later writes. Reads look names up and report Bad for a
 * name with no stored value. Writes check the name against the configuration and turn text into
 * the variable's data type before storing it. Both collection methods go item by item, so one
 * failing item does not stop the others, and Read and Write lock the dictionary around each lookup
 * and store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// The offline dataset: the values the business object keeps for its device, first the default
    /// values of the variables, then what an upload or a user wrote. A value written as text is
    /// stored as the variable's data type (Float, Unsigned/Enum, Int, Bool; other types stay text).
    /// </summary>
    public class OfflineDevice
    {
        private readonly DeviceConfiguration _Configuration;
        private readonly ILogger _Log;
        /// <summary>
        /// Keyed by variable name. It holds converted values, so a Float variable holds a float
        /// even when it was written as text.
        /// </summary>
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public OfflineDevice(DeviceConfiguration configuration, ILogger log)
        {
            _Configuration = configuration;
            _Log = log;
            foreach (VariableDefinition variable in configuration.Variables)
            {
                object value;
                // A default that is null or fails conversion leaves the variable without a value,
                // so reading it is Bad until something is written.
                if (variable.DefaultValue != null && TryConvert(variable, variable.DefaultValue, out value))
                    _Values[variable.Name] = value;
            }
        }

        /// <summary>Reads one item; an item without a value in the dataset is Bad.</summary>
        public StatusCode Read(OperationContext context, Item item, out ItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            object value;
            bool found;
            // This lock pairs with the one in Write, so a lookup never runs during a store.
            lock (_Values)
                found = _Values.TryGetValue(item.Name, out value);
            diagnosticInfo = null;
            if (!found)
            {
                diagnosticInfo = new DiagnosticInfo { Name = item.Name, Message = "no value in the offline dataset" };
                result = new ItemValueResult(item.Name, null, StatusCode.Bad);
                return StatusCode.Bad;
            }
            result = new ItemValueResult(item.Name, value, StatusCode.Good);
            return StatusCode.Good;
        }

        /// <summary>Reads the items; Bad when any of them has no value.</summary>
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (Item item in itemsToRead)
            {
                ItemValueResult result;
                DiagnosticInfo diagnosticInfo;
                // Every item gets a result, even a failed one, so values keeps the order and count
                // of itemsToRead. Only failed items add a diagnostic.
                if (!StatusCode.IsGood(Read(context, item, out result, out diagnosticInfo)))
                {
                    status = StatusCode.Bad;
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
                values.Add(result);
            }
            return status;
        }

        /// <summary>Stores the values; a value of an undefined variable, or text that does not fit its data type, is Bad.</summary>
        public StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (ItemValue item in itemsToWrite)
            {
                ItemResult result = new ItemResult(new ItemIdentifier(item.Name));
                VariableDefinition variable = _Configuration.GetVariableDefinition(item.Name);
                object value;
                // Good items are stored even when other items in the same call fail, and nothing
                // is rolled back.
                if (variable == null || !TryConvert(variable, item.Value, out value))
                {
                    _Log.Error(string.Format("OfflineDevice::Write: {0} = {1} does not fit the dataset", item.Name, item.Value));
                    diagnosticInfoCollection.Add(new DiagnosticInfo { Name = item.Name, Message = "not a value of this variable" });
                    result.StatusCode = status = StatusCode.Bad;
                }
                else
                {
                    lock (_Values)
                        _Values[item.Name] = value;
                }
                resultCollection.Add(result);
            }
            return status;
        }

        /// <summary>
        /// Non-string values, null included, pass through unchanged and count as fitting. Only text
        /// is parsed.
        /// </summary>
        private static bool TryConvert(VariableDefinition variable, object value, out object converted)
        {
            converted = value;
            string text = value as string;
            if (text == null)
                return true;
            try
            {
                // A data type not named below keeps the text as it is and still returns true.
                switch (variable.DataType)
                {
                    case "Float":
                        // Parsing uses the invariant culture: "1.5" gives 1.5f, while "1,5" throws
                        // FormatException and makes the write Bad.
                        converted = float.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "Unsigned":
                    case "Enum":
                        // Text beyond the uint range, such as "4294967296", throws
                        // OverflowException and fails the same way.
                        converted = uint.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "Int":
                        converted = int.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "Bool":
                        // bool.Parse accepts "true" or "False" in any letter case, but "1" throws
                        // FormatException.
                        converted = bool.Parse(text);
                        break;
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
