/*
 * Maps a configured set of device states to one status text for a requested tag. Read looks up the
 * tag's expression definition in ExpressionSection and gathers every item named under its device
 * states. It fetches them all in one cached read, then walks the states from the lowest Priority
 * value upward and reports the Value of the first state that IsAlertActive finds active. A state
 * is active when any of its items reads as true, except that high_power_active counts only when a
 * separate read of power_mode yields 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.Util;
using Priorities = SOLRELIO.Core.Priorities;

namespace DTMWPGBL
{
    /// <summary>
    ///     Device Status Image Command
    /// </summary>
    internal class DeviceStatusImage : HartCommand
    {
        #region Fields

        /// <summary>
        /// Holds the configuration that Read searches for ExpressionSection; the constructor also
        /// passes it to the base class.
        /// </summary>
        private readonly HartConfiguration _Config;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceStatusImage" /> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="commandDefinition">The command definition.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="config">The configuration</param>
        public DeviceStatusImage(IDataSource dataSource, HartCommandDefinition commandDefinition,
            HartConfiguration config, ILogger logger) :
            base(dataSource, commandDefinition, config, logger)
        {
            _Config = config;
        }

        #endregion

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
            // Stays Bad unless the batch read runs, so a missing section, a missing definition or
            // states with no items all end as Bad.
            var status = StatusCode.Bad;

            #region Start

            // Only the first requested item is served; its name is both the output tag and the key
            // into ExpressionSection.
            var tag = itemsToRead.FirstOrDefault().Name;
            values = new ItemValueResultCollection();
            var result = new ItemValueResult(tag)
            {
                Value = "Good",
                StatusCode = StatusCode.Bad
            };
            if (result != null)
            {
                // The single result is added before any lookup, so values holds it with status Bad
                // even when Read returns early; the later changes to result are what the caller
                // receives.
                values.Add(result);
            }
            diagnosticInfo = new DiagnosticInfoCollection();

            #endregion

            #region Update Items

            var itemCollection = new ItemCollection();
            var section = _Config.GetSection("ExpressionSection");
            if (section == null)
            {
                _Log.Error("DeviceStatusImage::Read:ExpressionSection is not defined in Hart Configuration xml");
                return StatusCode.Bad;
            }
            var expressionCommand = section.GetElement(tag) as ExprCommandDefinition;
            if (expressionCommand == null)
            {
                _Log.Error(string.Format(
                    "DeviceStatusImage::Read:Unable to get expressionCommandDefinition for the item {0}", tag));
                return StatusCode.Bad;
            }
           // Cast runs lazily on each enumeration below; a child that is not a
           // DeviceStateDefinition throws InvalidCastException there.
           IEnumerable<DeviceStateDefinition> deviceStateCollection = expressionCommand.GetChildren().Cast<DeviceStateDefinition>();
           
           

            if (deviceStateCollection != null)
            {
				// The first pass only collects names: every item under every state goes into one
				// collection, so the device is queried once for all states.
				foreach (var stateDef in deviceStateCollection.OrderBy(p => p.Priority).ToList())
                {
                    if (stateDef == null)
                    {
                        continue;
                    }

                    foreach (var child in stateDef.GetChildren())
                    {
                        var itemDef = (ItemDefinition)child;
                        if (itemDef == null)
                        {
                            continue;
                        }
                        var item = new Item(itemDef.Name);
                        itemCollection.Add(item);
                    }
                }

                if (itemCollection.Count > 0)
                {
                    var valueResultCollection = new ItemValueResultCollection();
                    // The read uses cached mode rather than the caller's context, and its
                    // diagnostics replace the empty collection created above.
                    status = _DataSource.Read(new OperationContext {OperationMode = OperationMode.Cached},
                        itemCollection, out valueResultCollection, out diagnosticInfo);

                    // The second pass keeps the same ascending Priority order, and the first
                    // active state wins: with state A at priority 1 and B at priority 2 both
                    // active, result takes A's Value.
                    foreach (var stateDef in deviceStateCollection.OrderBy(p => p.Priority).ToList())
                    {
                        if (stateDef == null)
                        {
                            continue;
                        }

                        var isAlertActive = IsAlertActive(stateDef, valueResultCollection);

                        if (!isAlertActive)
                        {
                            continue;
                        }


                        result.Value = stateDef.Value;
                        // The status of the batch read is copied in when a state matches;
                        // with no active state the value stays "Good" and takes the status below.
                        result.StatusCode = status;
                        return status;
                    }
                    // With no active state the value stays "Good" and only the batch read status
                    // is copied.
                    result.StatusCode = status;
                }
                return status;

            }

            #endregion

            return status;
        }

        /// <summary>
        ///     Determines whether the alert is active or not
        /// </summary>
        /// <param name="stateDefinition">
        ///     The device status entry which has the content. If atleast one of the content is active for that
        ///     particular entry, hence device state is valid.
        /// </param>
        /// <param name="valueResultCollection">Value results. This is the data read from the device.</param>
        /// <returns>Returns if the alert is valid or not.</returns>
        private bool IsAlertActive(DeviceStateDefinition stateDefinition, ItemValueResultCollection valueResultCollection)
        {
            // Stays false when the state has no children or no item qualifies.
            var result = false;
            var deviceStateChildren = stateDefinition.GetChildren();
            if (deviceStateChildren == null)
            {
                _Log.Error(string.Format(
                    "DeviceStatusImage:IsAlertActive:Unable to check alert condition, Items are not present in {0} state",
                    stateDefinition.Name));
                return result;
            }

            foreach (var itemDef in stateDefinition.GetChildren().Cast<ItemDefinition>())
            {
                if (itemDef == null)
                {
                    continue;
                }
                // Items absent from the batch result, or read as null, are skipped and do not
                // change the outcome.
                var itemRead = valueResultCollection.Where(IV => IV.Name.Equals(itemDef.Name)).FirstOrDefault();
                if (itemRead == null || itemRead.Value == null)
                {
                    continue;
                }

                #region CheckingHighPowerwithMode

                // Stays -1 when power_mode cannot be read, and a value that fails to parse becomes
                // 0; neither equals 1, so high_power_active then counts as inactive.
                var powerMode = -1;
                if (itemDef.Name == "high_power_active" && itemRead.Value.ToString().ToLower() == "true")
                {
                    var tagRead = new ItemCollection();
                    ItemValueResultCollection resultOne;
                    DiagnosticInfoCollection diagInfoCollectionOne;
                    tagRead.Add(new Item("power_mode"));
                    // power_mode is read on its own at high priority from the cache, because it is
                    // not part of the batch collected in Read.
                    var status = _DataSource.Read(
                        new OperationContext() {Priority = Priorities.High, OperationMode = OperationMode.Cached},
                        tagRead, out resultOne, out diagInfoCollectionOne);
                    if (StatusCode.IsGood(status))
                    {
                        if (resultOne == null)
                        {
                            // A good status with no result collection skips this item entirely.
                            continue;
                        }
                        var item = resultOne.Where(I => I.Name == "power_mode").FirstOrDefault();
                        if (item == null || item.Value == null)
                        {
                            _Log.Error("DeviceStatusImage :: IsAlertActive : resultOne.Value for powerMode value is null");
                        }
                        if (item != null && item.Value != null)
                        {
                            if (!int.TryParse(item.Value.ToString(), out powerMode))
                            {
                                _Log.Error("DeviceStatusImage :: IsAlertActive : powerMode value is null");
                            }
                        }
                    }
                }

                // TryParse sets result to false when the text is not a boolean, so a value such as
                // "1" or "yes" counts as inactive.
                bool.TryParse(itemRead.Value.ToString(), out result);
                // high_power_active reading true is active only in power mode 1: with power_mode
                // "1" the loop stops with true, and with "0" or -1 result is reset to false and
                // the next item is checked.
                if(itemDef.Name == "high_power_active" && result !=false)
                {
                       if (powerMode == 1)
                        {
                            break;
                        }
                        result = false;
                    }
                
                else if (result)
                {
                    // Any other item reading true ends the search, so the method returns true
                    // exactly when some item qualified.
                    break;
                }
                #endregion
            }

            return result;
        }
    }
}
