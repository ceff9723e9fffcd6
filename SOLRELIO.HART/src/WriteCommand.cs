using System;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Write handler that matches written items against configured write transactions, reads any
    /// missing request parameters first, then runs the command for each matching transaction.
    /// </summary>
    public class WriteCommand : HartCommand
    {
        #region Constructor

        public WriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, ILogger logger)
            : base (dataSource, tag, config, logger)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the data to meter
        /// </summary>
        /// <param name="context">Operation context contians information about session, meter, username, user group etc.</param>
        /// <param name="itemsToWrite">Item-value pair to be written to the device. <example><use attribute "HEIGHT_TANK" for parameter"HE"/></example></param>
        /// <param name="results">Output collection contains the result after execution per parameter</param>
        /// <param name="diagnosticInfo">command diagnostics informations</param>
        /// <returns>status code for command execution. <example>if command execution fails and it returns with status code StatusCode.Bad</example></returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            // The context is kept in a field so later command execution can reach it.
            _Context = context;
            StatusCode returnStatus = StatusCode.Good;
            results = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            // One default result per requested item is added up front, whether or not any
            // transaction uses it.
            foreach (ItemValue writeItem in itemsToWrite)
            {
                ItemResult result = new ItemResult(new ItemIdentifier(writeItem.Name));
                results.Add(result);
            }
            //Check for valid write and required read before write   
            //Get all the write transaction
            ConfigurationElementCollection writeTransactionPool = GetTransactionCollection();
            // With no configured transactions nothing is sent and the status stays Good.
            if (0 < writeTransactionPool.Count)
            {
                //For every write transaction available if the write attributes match with given collection then go to read step
                foreach (ConfigurationElement transaction in writeTransactionPool)
                {
                    if (null == transaction)
                        continue;

                    RequestParameterCollection transactionReqestParameter = GetRequestParameters(transaction);

                    ItemCollection itemsToRead;
                    // A transaction is used only if at least one of its request parameters was
                    // named in the write; the others are skipped.
                    if (!IsValidTransaction(itemsToWrite, transactionReqestParameter, out itemsToRead))
                        continue;

                    if (0 < itemsToRead.Count)
                    {
                        ItemValueResultCollection readItemResults = null;
                        DiagnosticInfoCollection readItemDiagnosticInfo = null;
                        // A read that fails with an error is reported and the command for this
                        // transaction is skipped; a warning still carries the values read.
                        StatusCode readStatus = _DataSource.Read(context, itemsToRead, out readItemResults, out readItemDiagnosticInfo);
                        if (StatusCode.IsError(readStatus))
                        {
                            returnStatus = readStatus;
                            continue;
                        }
                        foreach (IParameter requestParameter in transactionReqestParameter)
                        {
                            // Only parameters the read returned are filled in, so a partial
                            // read leaves the rest unchanged.
                            if (readItemResults.Contains(requestParameter.Name))
                            {
                                requestParameter.Value = readItemResults[requestParameter.Name].Value;
                            }
                        }
                    }
                    // The request set is replaced for each matching transaction; once a command
                    // fails, its status is kept and returned.
                    _Requests = transactionReqestParameter;
                    StatusCode commandStatus = ExecuteCommand();
                    if (StatusCode.IsGood(returnStatus))
                        returnStatus = commandStatus;
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Copies written values into the matching request parameters and lists the other
        /// non-constant parameters to read. Returns true once any parameter was matched by name.
        /// </summary>
        private bool IsValidTransaction(ItemValueCollection itemsToWrite, RequestParameterCollection requestParameter, out ItemCollection itemsToRead)
        {
            bool returnStatus = false;
            itemsToRead = new ItemCollection();
            if (null == requestParameter)
                return returnStatus;
            //Fill in values from the write call available if any
            foreach (IParameter requestElement in requestParameter)
            {
                if (null == requestElement)
                    continue;

                string identifier = requestElement.Name;
                // Matching uses exact, case-sensitive string equality on the names.
                foreach (ItemValue valuesToWrite in itemsToWrite)
                {
                    if (null == valuesToWrite)
                        continue;
                    
                    if (valuesToWrite.Name == identifier)
                    {
                        //send raw value to dps
                        requestElement.Value = valuesToWrite.Value;
                        //First set the actual value in the parameter and then check for scaling factor
                        //This is to use actual value as it is in case the parameter asks for NoScalingFactor in dps
                        requestElement.Value = IsParameterHasScalingFactor(requestElement) ? CalculateScalingFactor(requestElement) : valuesToWrite.Value;
                        returnStatus = true;
                        break;
                    }
                    else
                    {   //if not found in the dynamic then set for read operation
                        // Constant parameters carry their own value, so they are never read.
                        if (requestElement.IsConstantParam)
                            continue;
                        // Names the caller writes under another request element are left off the
                        // read list.
                        if (itemsToWrite.Contains(identifier))
                            continue;
                        // Keeps the read list free of duplicates, because every non-matching write
                        // item passes this point again.
                        if(!(itemsToRead.Contains(identifier)))
                            itemsToRead.Add(new Item(identifier));
                    }
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// This operation never reads
        /// </summary>
        /// <param name="context">operation context</param>
        /// <param name="itemsToRead">item names</param>
        /// <param name="values">empty</param>
        /// <param name="diagnosticInfo">diag info</param>
        /// <returns>bad since this operation should never read</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            values = null;
            diagnosticInfo = null;

            StringBuilder sb = new StringBuilder();
            foreach (Item item in itemsToRead)
            {
                // Names are joined with no separator, so in the log message they run together.
                sb.Append(item.Name);
            }

            _Log.Error(String.Format("WriteCommand::Read:ReadCommand is not available for the parameters {0}", sb), default(LogType));

            return StatusCode.Bad;
        }
        #endregion
    }
}
