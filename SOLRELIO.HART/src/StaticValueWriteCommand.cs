using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Write handler that keeps written values in the data source's parameter cache and sends
    /// nothing to the device.
    /// </summary>
    public class StaticValueWriteCommand : HartCommand
    {
        #region Constructors

        public StaticValueWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, ILogger logger)
            : base(dataSource, tag, config, logger)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the data to meter
        /// </summary>
        /// <param name="context">Operation context contains information about session, meter, username, user group etc.</param>
        /// <param name="itemsToWrite">Item-value pairs to be written to the device. <example><use attribute "HEIGHT_TANK" for parameter"HE"/></example></param>
        /// <param name="resultCollection">Output collection contains the result after command execution for individual parameter</param>
        /// <param name="diagnosticInfo">command diagnostics informations</param>
        /// <returns>status code for command execution. <example>if command execution fails and it returns with status code StatusCode.Bad</example></returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            // A null context or a null or empty item collection is rejected here, before any cache
            // entry changes.
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode returnStatus = StatusCode.Good;
            resultCollection = new ItemResultCollection();

            // No diagnostics are ever produced, so callers get null here rather than an empty
            // collection.
            diagnosticInfo = null;

            //  Store all the items in the cached parameter data.

            foreach (ItemValue itemValue in itemsToWrite)
            {
                // Null entries are skipped and get no result, so the result count can be lower
                // than the input count.
                if (null == itemValue)
                    continue;

                // Every stored item gets a default result; the status returned is always Good as
                // long as the guards pass.
                ItemResult itemResult = new ItemResult(new ItemIdentifier(itemValue.Name));
                resultCollection.Add(itemResult);

                // A repeated name overwrites the earlier cached value, and the last value in the
                // collection wins.
                _DataSource.SetCachedParameterData(itemValue.Name, itemValue.Value);
            }

            return returnStatus;
        }

        #endregion

    }
}
