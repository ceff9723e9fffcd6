using System;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HART master frame format values
    /// </summary>
    public enum HartFrameState
    {
        /// <summary>
        /// Receive-state sequence of a HART frame, in the order the fields arrive on the wire.
        /// </summary>
        None,           //None
        Preample,       //Preample bytes
        Delimiter,      //Represents delimiter bits
        Address,        //1 byte long address
        Command,        //1 bytes command
        ByteCount,      //1 byte contains the length of the remaining part of frame
        /// <summary>
        /// Two status bytes come only in slave-to-master frames, so a parser for master frames
        /// skips this state.
        /// </summary>
        Status,         //2 bytes reserved for Slave to Master frame
        Data,           //Data bytes
        /// <summary>
        /// Longitudinal parity over the frame, checked before the Ready state.
        /// </summary>
        CheckByte,      //1 byte of Longitudinal check byte
        Ready
    }

    /// <summary>
    /// Represents the Hart Master Type
    /// </summary>
    public enum HartMasterType
    {
        /// <summary>
        /// The declared order sets the implicit values: SecondaryMaster is 0 and PrimaryMaster is
        /// 1.
        /// </summary>
        SecondaryMaster,
        PrimaryMaster
    }

    /// <summary>
    /// Modem Usage State
    /// </summary>
    public enum NetworkUsageStatus
    {
        /// <summary>
        /// Explicit zero means an uninitialized field reads as None, apart from Idle.
        /// </summary>
        None = 0,
        Idle,
        PrimaryMasterToSlave,
        SecondaryMasterToSlave,
        SlaveToPrimaryMaster,
        SlaveToSecondaryMaster,
        BurstToPrimaryMaster,
        BurstToSecondaryMaster
    }

    /// <summary>
    /// HART error codes
    /// </summary>
    public enum HartErrorCode
    {
        NoError = 0,  // No error
        /// <summary>
        /// Raised when a read is attempted through a command that only writes.
        /// </summary>
        READ_ERROR, //indicates the required command is read operations
    }
}
