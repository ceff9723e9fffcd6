/*
 * Gives derived classes a shared logger, property change notification and the standard dispose
 * pattern, where Dispose runs the virtual Dispose(true) and then suppresses finalization.
 */
using System;
using System.ComponentModel;
using SOLRELIO.Util;

namespace SOLRELIO.Core
{
    /// <summary>Base of the framework's observable objects: a logger, change notification and disposal.</summary>
    public abstract class SOLRELIOBase : INotifyPropertyChanged, IDisposable
    {
        protected ILogger _Log;

        protected SOLRELIOBase(ILogger logger)
        {
            _Log = logger;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the event first keeps a handler removed between the null check and the call
            // from making the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
