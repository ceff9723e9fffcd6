/*
 * Reads and writes a HART device's items by grouping them per configured command and running one
 * handler per group, with a locked dictionary as the parameter cache. Read answers from the cache
 * when the operation mode asks for cached values or when no command reads the item. It sends the
 * remaining items through their read handlers, then adds a Bad result for each requested item
 * still without a value. Write runs each write handler, merges its per-item results with the
 * handler's status, and caches each value whose result is not an error. Worse folds all these
 * statuses into the one status returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// The data source of a HART device: runs each item's command through the handler the package
    /// names for it (created by type name; plain HartCommand when none is named) and keeps the
    /// parameter cache.
    /// </summary>
    public class HartDataSource : IDataSource
    {
        #region Fields

        private readonly HartConfiguration _Configuration;
        private readonly ITypeLoader _TypeLoader;
        private readonly ILogger _Log;
        /// <summary>
        /// Item name to last known value, shared by all callers, so each access locks on the
        /// dictionary itself; Write fills it through SetCachedParameterData after each write that
        /// is not in error.
        /// </summary>
        private readonly Dictionary<string, object> _Cache = new Dictionary<string, object>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the data source of a device.
        /// </summary>
        /// <param name="configuration">HART configuration of the package</param>
        /// <param name="channel">channel to the device</param>
        /// <param name="typeLoader">finds the command handler classes by type name</param>
        /// <param name="logger">logger</param>
        public HartDataSource(HartConfiguration configuration, IHartChannel channel, ITypeLoader typeLoader, ILogger logger)
        {
            _Configuration = configuration;
            Channel = channel;
            _TypeLoader = typeLoader;
            _Log = logger;
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IHartChannel Channel { get; private set; }

        /// <inheritdoc />
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Out parameters cannot be used inside a lambda, so the same collection is also held
            // in this local for the final Where filter.
            ItemValueResultCollection found = new ItemValueResultCollection();
            values = found;
            diagnosticInfo = new DiagnosticInfoCollection();
            StatusCode status = StatusCode.Good;
            // Both cached modes take a cache hit first; a miss still falls through to the device
            // below.
            bool fromCache = context.OperationMode == OperationMode.Cached || context.OperationMode == OperationMode.FromCachedDevice;
            ItemCollection deviceItems = new ItemCollection();
            foreach (Item item in itemsToRead)
            {
                object value;
                // An item that no command reads lives in the cache only (static values).
                if ((fromCache || _Configuration.GetCommand(item.Name, CommandType.Read) == null) && TryGetCachedParameterData(item.Name, out value))
                    values.Add(new ItemValueResult(item.Name, value, StatusCode.Good));
                else
                    deviceItems.Add(item);
            }
            // Items that no command reads are left out of the groups, so a cache miss for such an
            // item reaches the final loop and is reported Bad.
            foreach (KeyValuePair<string, List<string>> group in GroupVariablesByCommand(deviceItems, CommandType.Read))
            {
                ItemCollection items = new ItemCollection();
                items.AddRange(group.Value.Select(name => new Item(name)));
                ItemValueResultCollection groupValues = null;
                DiagnosticInfoCollection groupDiagnostics = null;
                HartCommand command = CreateCommand(group.Key);
                // When the type loader cannot resolve the handler class, the group counts as Bad
                // and its out collections stay null, which the ?? fallbacks below absorb; its
                // items are then reported by the final loop.
                status = Worse(status, command == null ? StatusCode.Bad : command.Read(context, items, out groupValues, out groupDiagnostics));
                values.AddRange(groupValues ?? new ItemValueResultCollection());
                diagnosticInfo.AddRange(groupDiagnostics ?? new DiagnosticInfoCollection());
            }
            // Any requested name still without a result gets a Bad entry: no command, no handler
            // class, or a handler that skipped the item.
            foreach (Item item in itemsToRead.Where(item => !found.Contains(item.Name)))
            {
                _Log.Error(string.Format("HartDataSource::Read: no value for {0}", item.Name));
                values.Add(new ItemValueResult(item.Name, null, StatusCode.Bad));
                status = Worse(status, StatusCode.Bad);
            }
            return status;
        }

        /// <inheritdoc />
        public StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Kept in a local for the same lambda reason as in Read.
            ItemResultCollection written = new ItemResultCollection();
            results = written;
            diagnosticInfo = new DiagnosticInfoCollection();
            StatusCode status = StatusCode.Good;
            ItemCollection items = new ItemCollection();
            items.AddRange(itemsToWrite);
            foreach (KeyValuePair<string, List<string>> group in GroupVariablesByCommand(items, CommandType.Write))
            {
                ItemValueCollection values = new ItemValueCollection();
                // The group lists names only, so the values to send are picked back out of
                // itemsToWrite.
                values.AddRange(itemsToWrite.Where(item => group.Value.Contains(item.Name)));
                ItemResultCollection groupResults = null;
                DiagnosticInfoCollection groupDiagnostics = null;
                HartCommand command = CreateCommand(group.Key);
                StatusCode groupStatus;
                try
                {
                    // Only these three conversion exceptions are caught and turn the group Bad;
                    // any other exception leaves this method.
                    groupStatus = command == null ? StatusCode.Bad : command.Write(context, values, out groupResults, out groupDiagnostics);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
                {
                    // a value that does not convert to its field: the command is not sent
                    _Log.Exception(string.Format("HartDataSource::Write: {0} is not sent", group.Key), ex);
                    groupStatus = StatusCode.Bad;
                }
                status = Worse(status, groupStatus);
                diagnosticInfo.AddRange(groupDiagnostics ?? new DiagnosticInfoCollection());
                foreach (ItemValue value in values)
                {
                    // An item the handler gave no result still gets one here, so each item of the
                    // group is reported. Worse then lets a Bad or warning group status replace a
                    // Good item status, while an item already in error keeps its own status.
                    ItemResult result = (groupResults == null ? null : groupResults[value.Name]) ?? new ItemResult(new ItemIdentifier(value.Name));
                    // Handlers add a Good result per item up front; the command's status decides.
                    result.StatusCode = Worse(result.StatusCode, groupStatus);
                    results.Add(result);
                    // Only values whose result is not an error enter the cache, so a later cached
                    // read returns the last value written without error.
                    if (!StatusCode.IsError(result.StatusCode))
                        SetCachedParameterData(value.Name, value.Value);
                }
            }
            // Names that no write command handles were dropped by the grouping and end here as
            // Bad.
            foreach (ItemValue value in itemsToWrite.Where(item => !written.Contains(item.Name)))
            {
                _Log.Error(string.Format("HartDataSource::Write: no command writes {0}", value.Name));
                results.Add(new ItemResult(new ItemIdentifier(value.Name)) { StatusCode = StatusCode.Bad });
                status = Worse(status, StatusCode.Bad);
            }
            return status;
        }

        /// <inheritdoc />
        public void SetCachedParameterData(string name, object value)
        {
            lock (_Cache)
                _Cache[name] = value;
        }

        /// <inheritdoc />
        public void ExpireCache(IEnumerable<string> names)
        {
            // Null names means every cached key. Only items that some read command reads are
            // removed, so cache-only values stay. ToList copies the names first because removing
            // from _Cache while enumerating its Keys would throw.
            lock (_Cache)
                foreach (string name in (names ?? _Cache.Keys).Where(name => _Configuration.GetCommand(name, CommandType.Read) != null).ToList())
                    _Cache.Remove(name);
        }

        /// <inheritdoc />
        public Dictionary<string, List<string>> GroupVariablesByCommand(ItemCollection items, CommandType type)
        {
            Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();
            foreach (Item item in items)
            {
                HartCommandDefinition command = _Configuration.GetCommand(item.Name, type);
                if (command == null)
                    continue;
                List<string> names;
                // Groups are keyed by the command definition's Name, and a repeated item name is
                // added only once.
                if (!groups.TryGetValue(command.Name, out names))
                    groups.Add(command.Name, names = new List<string>());
                if (!names.Contains(item.Name))
                    names.Add(item.Name);
            }
            return groups;
        }

        #endregion

        #region Private Methods

        private bool TryGetCachedParameterData(string name, out object value)
        {
            lock (_Cache)
                return _Cache.TryGetValue(name, out value);
        }

        /// <summary>
        /// The handler of a command: the class its definition names, else HartCommand.
        /// </summary>
        private HartCommand CreateCommand(string commandName)
        {
            HartCommandDefinition definition = _Configuration.GetCommand(commandName);
            // An empty Type selects plain HartCommand. Otherwise the named class is created with
            // the same four constructor arguments, so it needs a constructor that takes them. A
            // type name the loader cannot resolve yields null, which the callers count as Bad.
            if (string.IsNullOrEmpty(definition.Type))
                return new HartCommand(this, definition, _Configuration, _Log);
            Type type = _TypeLoader.LoadType(definition.Type);
            return type == null ? null : (HartCommand)Activator.CreateInstance(type, this, definition, _Configuration, _Log);
        }

        /// <summary>
        /// The first error, else the last warning, else Good.
        /// </summary>
        private static StatusCode Worse(StatusCode current, StatusCode next)
        {
            // With W a warning: Good then W gives W, W then Bad gives Bad, and Bad then anything
            // stays Bad; a Good after W keeps W.
            return StatusCode.IsError(current) || StatusCode.IsGood(next) ? current : next;
        }

        #endregion
    }
}
