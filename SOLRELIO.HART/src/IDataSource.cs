using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads and writes the items of a device through its commands, and keeps the parameter cache.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// The channel the commands are sent through.
        /// </summary>
        IHartChannel Channel { get; }

        /// <summary>
        /// Reads items, from the cache when the context asks for cached values.
        /// </summary>
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Writes items through the commands that write them.
        /// </summary>
        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Stores the value of an item in the parameter cache.
        /// </summary>
        void SetCachedParameterData(string name, object value);

        /// <summary>
        /// Drops the cached values of these items (of every item when null) that a read command
        /// reads, so that the next cached read asks the device; items that only the cache holds stay.
        /// </summary>
        void ExpireCache(IEnumerable<string> names);

        /// <summary>
        /// The items by the command that reads or writes them: key = command name, value = item
        /// names. Items that no command of that type handles are left out.
        /// </summary>
        Dictionary<string, List<string>> GroupVariablesByCommand(ItemCollection items, CommandType type);
    }
}
