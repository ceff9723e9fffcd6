using System;
using System.Globalization;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Handler of a HART command of the package. Reads send each transaction and return the reply
    /// parameters that were asked for; writes fill the request parameters from the items. Handlers
    /// that differ derive from it and are named in the command definition by type name.
    /// </summary>
    public class HartCommand
    {
        #region Fields

        /// <summary>
        /// HART response codes that are warnings (data is valid); all other non-zero codes are errors.
        /// </summary>
        private static readonly int[] _WarningCodes = { 8, 14, 24, 25, 26, 27, 30, 31 };

        private readonly HartCommandDefinition _Definition;

        protected IDataSource _DataSource;
        protected OperationContext _Context;
        protected RequestParameterCollection _Requests = new RequestParameterCollection();
        protected ReplyParameterCollection _Responses = new ReplyParameterCollection();
        protected ILogger _Log;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the handler of a command.
        /// </summary>
        /// <param name="dataSource">data source whose channel and cache the command uses</param>
        /// <param name="tag">the command definition</param>
        /// <param name="config">the HART configuration of the package</param>
        /// <param name="logger">logger</param>
        public HartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, ILogger logger)
        {
            _DataSource = dataSource;
            _Definition = tag;
            _Log = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends the command's transactions and returns the asked-for items among their replies.
        /// </summary>
        /// <returns>status of the last transaction</returns>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            _Context = context;
            StatusCode status = StatusCode.Good;
            ItemValueResultCollection results = new ItemValueResultCollection();
            values = results;
            diagnosticInfo = new DiagnosticInfoCollection();
            foreach (ConfigurationElement transaction in GetTransactionCollection())
            {
                _Requests = GetRequestParameters(transaction);
                _Responses = GetReplyParameters(transaction);
                status = ExecuteCommand();
                foreach (IParameter response in _Responses.Where(response => itemsToRead.Contains(response.Name) && !results.Contains(response.Name)))
                    results.Add(new ItemValueResult(response.Name, response.Value, status));
            }
            return status;
        }

        /// <summary>
        /// Sends the command's transactions with the written items in their request parameters.
        /// </summary>
        /// <returns>status of the last transaction</returns>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            _Context = context;
            StatusCode status = StatusCode.Good;
            diagnosticInfo = new DiagnosticInfoCollection();
            foreach (ConfigurationElement transaction in GetTransactionCollection())
            {
                _Requests = GetRequestParameters(transaction);
                foreach (IParameter request in _Requests.Where(request => itemsToWrite.Contains(request.Name)))
                {
                    request.Value = itemsToWrite[request.Name].Value;
                    if (IsParameterHasScalingFactor(request))
                        request.Value = CalculateScalingFactor(request);
                }
                _Responses = GetReplyParameters(transaction);
                status = ExecuteCommand();
            }
            resultCollection = new ItemResultCollection();
            foreach (ItemValue item in itemsToWrite)
                resultCollection.Add(new ItemResult(new ItemIdentifier(item.Name)) { StatusCode = status });
            return status;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The transactions of the command.
        /// </summary>
        protected ConfigurationElementCollection GetTransactionCollection()
        {
            ConfigurationElementCollection transactions = new ConfigurationElementCollection();
            transactions.AddRange(_Definition.Transactions);
            return transactions;
        }

        /// <summary>
        /// New request parameters of a transaction; constants carry their value.
        /// </summary>
        protected RequestParameterCollection GetRequestParameters(ConfigurationElement transaction)
        {
            RequestParameterCollection parameters = new RequestParameterCollection();
            parameters.AddRange(transaction.Children.OfType<RequestDefinition>().Select(definition => new Parameter(definition)));
            return parameters;
        }

        /// <summary>
        /// New reply parameters of a transaction.
        /// </summary>
        protected ReplyParameterCollection GetReplyParameters(ConfigurationElement transaction)
        {
            ReplyParameterCollection parameters = new ReplyParameterCollection();
            parameters.AddRange(transaction.Children.OfType<ReplyDefinition>().Select(definition => new Parameter(definition)));
            return parameters;
        }

        /// <summary>
        /// True when the device value of the parameter is scaled.
        /// </summary>
        protected bool IsParameterHasScalingFactor(IParameter parameter)
        {
            return parameter.Definition.ScalingFactor != 0 && parameter.Value != null;
        }

        /// <summary>
        /// The device value of the parameter's item value: value * scaling factor.
        /// </summary>
        protected object CalculateScalingFactor(IParameter parameter)
        {
            return Convert.ToDouble(parameter.Value, CultureInfo.InvariantCulture) * parameter.Definition.ScalingFactor;
        }

        /// <summary>
        /// Sends the command with the request parameters as data, checks the response code, then
        /// decodes the reply data into the reply parameters and caches their values.
        /// </summary>
        /// <returns>Good, or the HART response code as a warning or an error; Bad when the device does not answer</returns>
        protected StatusCode ExecuteCommand()
        {
            byte[] reply = _DataSource.Channel.SendCommand(_Definition.Number, HartEncoding.Encode(_Requests));
            if (reply == null || reply.Length < 2)
            {
                _Log.Error(string.Format("HartCommand::ExecuteCommand: no answer to command {0}", _Definition.Number));
                return StatusCode.Bad;
            }
            StatusCode status = StatusCode.Good;
            if (reply[0] != 0)
            {
                status = new StatusCode(reply[0], _WarningCodes.Contains(reply[0]) ? "Warning" : "Error", string.Format("HART command {0}: response code {1}", _Definition.Number, reply[0]))
                {
                    SpecErrorCode = reply[0]
                };
                _Log.Warning(status.Message);
                if (StatusCode.IsError(status))
                    return status;
            }
            HartEncoding.Decode(reply.Skip(2).ToArray(), _Responses);
            foreach (IParameter response in _Responses.Where(response => !response.IsConstantParam && response.Value != null))
            {
                if (IsParameterHasScalingFactor(response))
                    response.Value = Convert.ToDouble(response.Value, CultureInfo.InvariantCulture) / response.Definition.ScalingFactor;
                _DataSource.SetCachedParameterData(response.Name, response.Value);
            }
            return status;
        }

        #endregion
    }
}
