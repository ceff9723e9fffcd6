using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;

namespace SOLRELIO.Client
{
    /// <summary>
    /// Watches parameters that change whenever the device's configuration changes (a change
    /// counter): it reads them from the device every monitor interval (seconds) and raises
    /// ConfigurationChanged when one differs from the value it last knew. The known values are kept
    /// as a string ("name=value" pairs joined by ';') so that they can outlive the UI session.
    /// </summary>
    public class ConfigChangeManager : IDisposable
    {
        protected IClientDevice _Device;
        protected int _MonitorInterval;
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();
        private readonly object _Lock = new object();
        private Timer _Timer;
        private IAsyncResult _PendingRead;

        public ConfigChangeManager(IClientDevice device, int monitorInterval)
        {
            _Device = device;
            _MonitorInterval = monitorInterval;
        }

        /// <summary>Raised when a watched parameter has a value other than the one last known.</summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>The parameters to watch; the device's subclass names them.</summary>
        public virtual List<string> GetConfigParameters()
        {
            return new List<string>();
        }

        /// <summary>Starts polling; the first read comes after one interval.</summary>
        public void Start()
        {
            int period = _MonitorInterval * 1000;
            lock (_Lock)
                if (_Timer == null)
                    _Timer = new Timer(OnInterval, null, period, period);
        }

        public void Stop()
        {
            lock (_Lock)
            {
                if (_Timer != null)
                    _Timer.Dispose();
                _Timer = null;
            }
        }

        /// <summary>The known values as "name=value;name=value".</summary>
        public string GetConfigurationData()
        {
            lock (_Lock)
                return string.Join(";", _Values.Select(pair => pair.Key + "=" + pair.Value));
        }

        /// <summary>Replaces the known values with those of a string from GetConfigurationData.</summary>
        public void SetConfigurationData(string data)
        {
            lock (_Lock)
            {
                _Values.Clear();
                foreach (string pair in (data ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int separator = pair.IndexOf('=');
                    if (separator > 0)
                        _Values[pair.Substring(0, separator)] = pair.Substring(separator + 1);
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnInterval(object state)
        {
            ItemCollection items = new ItemCollection();
            items.AddRange(GetConfigParameters().Select(name => new Item(name)));
            lock (_Lock)
            {
                if (_Timer == null || items.Count == 0 || (_PendingRead != null && !_PendingRead.IsCompleted))
                    return;
                _PendingRead = _Device.ReadAsync(new OperationContext { Priority = Priorities.Background, OperationMode = OperationMode.Online }, items, OnRead);
            }
        }

        private void OnRead(ReadResponse response)
        {
            if (response == null || response.ResultCollection == null)
                return;
            bool changed = false;
            lock (_Lock)
            {
                foreach (ItemValueResult result in response.ResultCollection.Where(r => r != null && StatusCode.IsGood(r.StatusCode)))
                {
                    string value = result.Value == null ? string.Empty : result.Value.ToString();
                    string known;
                    if (_Values.TryGetValue(result.Name, out known) && known != value)
                        changed = true;
                    _Values[result.Name] = value;
                }
            }
            EventHandler handler = ConfigurationChanged;
            if (changed && handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
