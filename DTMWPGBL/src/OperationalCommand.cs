using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    ///     This class contains operational hart command methods. It has methods which read and write write to device.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OperationalCommand : HartCommand
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="OperationalCommand" /> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="config">The configuration.</param>
        /// <param name="logger">The logger.</param>
        public OperationalCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config,
            ILogger logger) :
                base(dataSource, tag, config, logger)
        {
        }

        #endregion

        /// <summary>
        ///     Calls Write operation of _DataSource with the parameters that are populated from the requested itemCollection.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite,
            out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Each request name is taken from the write values when supplied; otherwise it is
            // queued so its current value can be read from the data source.
            _Context = context;
            var status = StatusCode.Good;

            #region Start

            resultCollection = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            
            #region ItemResultCollection

            foreach (var itemValue in itemsToWrite)
            {
                // One result per item to write is added up front, so the result collection always
                // matches the request even when a transaction fails.
                var result = new ItemResult(new ItemIdentifier(itemValue.Name));
                resultCollection.Add(result);
            }

            #endregion

            #endregion
            #region Update Items

            // The tag collection is built outside the transaction loop, so names still missing
            // from earlier transactions are read again for later ones.
            var tagCollection = new ItemCollection();

            foreach (ConfigurationElement transactions in GetTransactionCollection())
            {
                if (transactions == null)
                {
                    continue;
                }
                var requestParameters = GetRequestParameters(transactions);
                if (requestParameters.Count > 0)
                {
                    foreach (var request in requestParameters)
                    {
                        object value = null;
                        if (itemsToWrite.Contains(request.Name))
                        {
                            value = itemsToWrite[request.Name].Value;
                        }
                        else
                        {
                            var tag = new Item(new ItemIdentifier(request.Name));
                            tagCollection.Add(tag);
                        }
                        if (value != null)
                        {
                            request.Value = value;
                        }

                        #region REQUEST PARAMETRS

                        // Requests build up across all transactions, and a later read may
                        // overwrite values in requests of earlier transactions that have the same
                        // name.
                        _Requests.Add(request);

                        #endregion
                    }
                }

                if (tagCollection.Count > 0)
                {
                    ItemValueResultCollection result;
                    DiagnosticInfoCollection diagCollection;
                    // Missing values are read with the caller's context; a read that fails with an
                    // error stops the write and its status is returned, a warning still carries the
                    // values read.
                    status = _DataSource.Read(context, tagCollection, out result, out diagCollection);
                    if (StatusCode.IsError(status))
                    {
                        return status;
                    }

                    foreach (var parameter in _Requests)
                    {
                        var parametrs = (Parameter)parameter;
                        if (parametrs != null && result.Contains(parametrs.Name))
                        {
                            parametrs.Value = result[parametrs.Name].Value;
                        }
                    }
                }

                var responseParameters = GetReplyParameters(transactions);

                #region RESPONSE PARAMETRS

                foreach (var response in responseParameters)
                {
                    if (response == null)
                    {
                        continue;
                    }
                    _Responses.Add(response);
                }

                #endregion
                #region Execute Command

                // The first transaction that fails with an error stops the write and its status is
                // returned.
                status = ExecuteCommand();
                if (StatusCode.IsError(status))
                {
                    return status;
                }

                #endregion
            }
            #endregion
            return status;
        }
        /// <summary>
        ///     Calls Read operation of _DataSource with the parameters that are populated from the requested itemCollection.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns></returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
            out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            _Context = context;
            var status = StatusCode.Good;
            #region Start
            values = new ItemValueResultCollection();
            // The diagnostic info is left null here, unlike in Write, so callers must check it
            // before use.
            diagnosticInfo = null;
            #endregion

            var transactionCollection = GetTransactionCollection();
            foreach (
                var config in
                    transactionCollection.Cast<ConfigurationElement>())
            {
                // Each transaction replaces the response list, so a requested item appears once
                // for every transaction that replies with it.
                _Responses = GetReplyParameters(config);

                #region Execute Command

                status = ExecuteCommand();

                #endregion
                foreach (var item in itemsToRead)
                {
                    var parameter = _Responses.Where(I => I.Name.Equals(item.Name)).FirstOrDefault();
                    if (parameter != null)
                    {
                        var result = new ItemValueResult();
                        result.Name = parameter.Name;
                        result.Value = parameter.Value;
                        // Each value carries the status of the command that produced it, while the
                        // method returns only the last status.
                        result.StatusCode = status;
                        values.Add(result);
                    }
                }
            }

            return status;
        }
    }
}
