using System;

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
}
