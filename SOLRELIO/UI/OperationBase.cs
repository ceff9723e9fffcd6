using System;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.UI
{
    /// <summary>
    /// Base of the operations of a widget event. The controller creates the class the operation
    /// definition names, with (definition, controller, logger), runs Execute once and disposes it.
    /// </summary>
    public abstract class OperationBase : IOperation
    {
        protected OperationDefinition _Definition;
        protected IWidgetController _WidgetController;
        protected ILogger _Log;

        protected OperationBase(OperationDefinition operationDefinition, IWidgetController widgetController, ILogger logger)
        {
            _Definition = operationDefinition;
            _WidgetController = widgetController;
            _Log = logger;
        }

        /// <summary>Runs the operation; false stops the event's later operations.</summary>
        public abstract bool Execute();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Lets go of the controller and the definition.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _WidgetController = null;
                _Definition = null;
            }
        }
    }
}
