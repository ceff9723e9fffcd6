using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// A HART command of the package (element <c>HartCommand</c>): its number, whether it reads or
    /// writes, the handler class by type name (attribute <c>type</c>; none means HartCommand) and
    /// its transactions as children.
    /// </summary>
    [Serializable]
    public class HartCommandDefinition : ConfigurationElement
    {
        public HartCommandDefinition()
        {
            // A command without a number (a handler working on the cache only) is never sent.
            Number = -1;
        }

        /// <summary>
        /// HART command number.
        /// </summary>
        [ConfigXMLField("number")]
        public int Number { get; set; }

        /// <summary>
        /// Read: the command reads the items of its reply parameters; Write: it writes the items of
        /// its request parameters.
        /// </summary>
        [ConfigXMLField("commandType")]
        public CommandType CommandType { get; set; }

        /// <summary>
        /// The transactions of the command, in document order.
        /// </summary>
        public IEnumerable<TransactionDefinition> Transactions
        {
            get { return Children.OfType<TransactionDefinition>(); }
        }

        /// <summary>
        /// The items the command reads (reply parameters) or writes (request parameters), constants
        /// aside.
        /// </summary>
        public IEnumerable<string> ItemNames
        {
            get
            {
                IEnumerable<ParameterDefinition> parameters = CommandType == CommandType.Read
                    ? Transactions.SelectMany(transaction => transaction.Children.OfType<ReplyDefinition>()).Cast<ParameterDefinition>()
                    : Transactions.SelectMany(transaction => transaction.Children.OfType<RequestDefinition>());
                return parameters.Where(parameter => parameter.Value == null).Select(parameter => parameter.Name);
            }
        }
    }

    /// <summary>
    /// A transaction of a HART command (element <c>Transaction</c>): its children are the request
    /// parameters (elements <c>Request</c>) and the reply parameters (elements <c>Reply</c>).
    /// </summary>
    [Serializable]
    public class TransactionDefinition : ConfigurationElement
    {
    }

    /// <summary>
    /// A data field of a HART command: the item it carries (name), its data type and byte size.
    /// Fields follow one another unless an offset is given (bits of one byte share an offset).
    /// </summary>
    [Serializable]
    public abstract class ParameterDefinition : ConfigurationElement
    {
        protected ParameterDefinition()
        {
            Offset = -1;
        }

        /// <summary>
        /// Unsigned, Enum (unsigned integers of 1 to 4 bytes), Float (IEEE 754), Bit (a flag
        /// under Mask), PackedASCII or Latin1.
        /// </summary>
        [ConfigXMLField("dataType")]
        public string DataType { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        [ConfigXMLField("size")]
        public int Size { get; set; }

        /// <summary>
        /// Byte offset in the command data; -1 places the field after the previous one.
        /// </summary>
        [ConfigXMLField("offset")]
        public int Offset { get; set; }

        /// <summary>
        /// The bits of a Bit field.
        /// </summary>
        [ConfigXMLField("mask")]
        public int Mask { get; set; }

        /// <summary>
        /// Constant value of the field; null for a field that carries an item.
        /// </summary>
        [ConfigXMLField("value")]
        public string Value { get; set; }

        /// <summary>
        /// Device value = item value * ScalingFactor; 0 means no scaling.
        /// </summary>
        [ConfigXMLField("scalingFactor")]
        public double ScalingFactor { get; set; }
    }

    /// <summary>
    /// A request parameter of a transaction (element <c>Request</c>).
    /// </summary>
    [Serializable]
    public class RequestDefinition : ParameterDefinition
    {
    }

    /// <summary>
    /// A reply parameter of a transaction (element <c>Reply</c>).
    /// </summary>
    [Serializable]
    public class ReplyDefinition : ParameterDefinition
    {
    }

    /// <summary>
    /// A virtual command of the <c>ExpressionSection</c> (element <c>ExprCommand</c>): its
    /// children are the device states that make up a computed item.
    /// </summary>
    [Serializable]
    public class ExprCommandDefinition : ConfigurationElement
    {
    }

    /// <summary>
    /// An item named in an expression (element <c>Item</c>).
    /// </summary>
    [Serializable]
    public class ItemDefinition : ConfigurationElement
    {
    }
}
