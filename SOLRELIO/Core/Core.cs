/*
 * Holds small shared types of the core: a priority scale, the input/output states the controls
 * show, and the identity of a device package assembly together with the folder it is searched in.
 */
using System;

namespace SOLRELIO.Core
{
    /// <summary>
    /// Members take the values 0 through 9 in declaration order, so Background is 0 and Highest is
    /// 9, and inserting a member shifts every value after it.
    /// </summary>
    public enum Priorities
    {
        Background,
        Low,
        Medium,
        Normal,
        Communication,
        High,
        HighPriority,
        CONTROL,
        Immediate,
        Highest
    }

    /// <summary>Input/output state of a data item as the controls show it.</summary>
    public enum IOStatus
    {
        OK, ERROR, HOT, INSECURE, DYNAMIC, INVALID,
        Good, Good_NoData, GoodDynamic, NotGood, Normal, Uncertain, Warning, Failed, Initializing, Pending,
        Bad_OutOfService_Dynamic, Bad_OutOfService_HasPendingChanges, Bad_OutOfService_NoData,
        Changed, Modified, Dirty, Updated, Synchronized, Hot, Overridden, NotAccessed, Reference,
        ConfigurationPending, NoConfigurationPending, Disabled, DisableDisplayOnly, DisableWritable,
        DynamicDefault, DynamicVariable, MarkedForDynamicRead, MisFormatted
    }

    /// <summary>Identifies a device package assembly and the folder it is searched in.</summary>
    public class AssemblyPackageInformation
    {
        /// <summary>
        /// Values are fixed after construction by the private setters; SOLRELIOPackage joins
        /// Directory and AssemblyName into its package folder, so directory "dtm" and name "Pkg"
        /// give "dtm/Pkg" where '/' is the separator.
        /// </summary>
        public AssemblyPackageInformation(string assemblyName, string version, string publicKeyToken, string directory)
        {
            AssemblyName = assemblyName;
            Version = version;
            PublicKeyToken = publicKeyToken;
            Directory = directory;
        }

        public string AssemblyName { get; private set; }
        public string Version { get; private set; }
        public string PublicKeyToken { get; private set; }
        public string Directory { get; private set; }
    }
}
