using System.Collections.Generic;

namespace SOLRELIO.HART
{
    /// <summary>
    /// A request or reply parameter of a command being executed: its definition and its value.
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// The item the parameter carries.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The value to send, or the value received.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// True when the definition gives the value (it carries no item).
        /// </summary>
        bool IsConstantParam { get; }

        /// <summary>
        /// Data type, size, offset and scaling of the parameter.
        /// </summary>
        ParameterDefinition Definition { get; }
    }

    /// <summary>
    /// A parameter made from its definition for one execution of a command.
    /// </summary>
    public class Parameter : IParameter
    {
        /// <summary>
        /// Creates the parameter; a constant parameter starts with its constant value.
        /// </summary>
        public Parameter(ParameterDefinition definition)
        {
            Definition = definition;
            Value = definition.Value;
        }

        /// <inheritdoc />
        public string Name
        {
            get { return Definition.Name; }
        }

        /// <inheritdoc />
        public object Value { get; set; }

        /// <inheritdoc />
        public bool IsConstantParam
        {
            get { return Definition.Value != null; }
        }

        /// <inheritdoc />
        public ParameterDefinition Definition { get; private set; }
    }

    /// <summary>
    /// The request parameters of a transaction, in data order.
    /// </summary>
    public class RequestParameterCollection : List<IParameter>
    {
    }

    /// <summary>
    /// The reply parameters of a transaction, in data order.
    /// </summary>
    public class ReplyParameterCollection : List<IParameter>
    {
    }
}
