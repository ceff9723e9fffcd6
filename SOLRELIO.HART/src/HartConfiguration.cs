using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HART Master connection types
    /// </summary>
    public enum HartConnectionType
    {
        /// <summary>
        /// No connection type chosen.
        /// </summary>
        NONE,       //None
        RS_485,     //For RS485
        BEL_202,    //For BELL202
        /// <summary>
        /// The simulator variants use the same physical layers as the real ones.
        /// </summary>
        RS_485_SIM, // For simulator over RS-485
        BEL_202_SIM //For simulator over bell-202
    }

    /// <summary>
    /// Address Type to be used for HART communication
    /// </summary>
    public enum HartAddressType
    {
        /// <summary>
        /// The explicit values 0 and 1 keep stored or serialized settings stable if members get
        /// reordered.
        /// </summary>
        Short = 0, //For short addess
        Long  = 1  //For long addess
    }

    /// <summary>
    /// The device configuration of a HART device package: the variables, enumerations and sections
    /// of DeviceConfiguration, and its HART commands found by name or by the item they handle.
    /// </summary>
    public class HartConfiguration : DeviceConfiguration
    {
        private List<HartCommandDefinition> _Commands = new List<HartCommandDefinition>();

        /// <summary>
        /// Reads the configuration and collects its HART commands.
        /// </summary>
        public override bool Load(Stream stream)
        {
            if (!base.Load(stream))
                return false;
            _Commands = FindAll<HartCommandDefinition>().ToList();
            return true;
        }

        /// <summary>
        /// The HART commands, in document order.
        /// </summary>
        public IEnumerable<HartCommandDefinition> Commands
        {
            get { return _Commands; }
        }

        /// <summary>
        /// The command of that name, or null.
        /// </summary>
        public HartCommandDefinition GetCommand(string name)
        {
            return _Commands.FirstOrDefault(command => command.Name == name);
        }

        /// <summary>
        /// The first command of that type that reads or writes the item, or null.
        /// </summary>
        public HartCommandDefinition GetCommand(string itemName, CommandType type)
        {
            return _Commands.FirstOrDefault(command => command.CommandType == type && command.ItemNames.Contains(itemName));
        }
    }
}
