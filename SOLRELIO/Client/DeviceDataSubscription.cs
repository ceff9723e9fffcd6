/*
 * Reads a set of items again and again through the device's ReadAsync on a timer and hands each
 * response to the subscribers as a SubscriptionEvent. Subscribe starts the timer, which fires at
 * once and then every SubscriptionInterval milliseconds. Unsubscribe disposes the timer. The item
 * list, the timer and the pending read are shared between callers and the timer thread under one
 * lock. The collection type removes an item from every subscription at once, or disposes them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Util;

namespace SOLRELIO.Client
{
    /// <summary>Items read again and again at an interval, each read delivered as a SubscriptionEvent.</summary>
    public interface IDeviceDataSubscription : IDisposable
    {
        string Name { get; }

        /// <summary>Milliseconds between two reads; 0 reads once.</summary>
        int SubscriptionInterval { get; set; }

        /// <summary>Stop after the first update.</summary>
        bool isUpdateOnce { get; set; }

        Priorities Priority { get; set; }

        /// <summary>True once an update has been delivered.</summary>
        bool UpdatedOnce { get; }

        event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;

        void AddItem(Item item);
        bool ContainsItem(string name);
        void RemoveItem(string name);
        void Subscribe();
        void Unsubscribe();
    }

    /// <summary>
    /// Reads its items through the device at its interval. A read still under way when the interval
    /// comes round again is not doubled.
    /// </summary>
    public class DeviceDataSubscription : IDeviceDataSubscription
    {
        private readonly IClientDevice _Device;
        private readonly string _SessionID;
        private readonly ILogger _Log;
        private readonly ItemCollection _Items = new ItemCollection();
        /// <summary>
        /// Guards _Items, _Timer and _PendingRead, which callers and timer ticks both touch.
        /// </summary>
        private readonly object _Lock = new object();
        private Timer _Timer;
        /// <summary>
        /// The handle of the last read started; while it is not completed, timer ticks start no new
        /// read.
        /// </summary>
        private IAsyncResult _PendingRead;

        public DeviceDataSubscription(string name, string sessionID, IClientDevice device, ILogger log)
        {
            Name = name;
            _SessionID = sessionID;
            _Device = device;
            _Log = log;
            Priority = Priorities.Normal;
        }

        public string Name { get; private set; }
        public int SubscriptionInterval { get; set; }
        public bool isUpdateOnce { get; set; }
        public Priorities Priority { get; set; }
        public bool UpdatedOnce { get; private set; }

        public event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;

        public void AddItem(Item item)
        {
            lock (_Lock)
                if (!_Items.Contains(item.Name))
                    _Items.Add(item);
        }

        public bool ContainsItem(string name)
        {
            lock (_Lock)
                return _Items.Contains(name);
        }

        public void RemoveItem(string name)
        {
            lock (_Lock)
                _Items.RemoveAll(item => item.Name == name);
        }

        public void Subscribe()
        {
            lock (_Lock)
            {
                // A second Subscribe while running does nothing, so a new SubscriptionInterval
                // takes effect only after Unsubscribe and Subscribe.
                if (_Timer != null)
                    return;
                // Due time 0 reads at once. An interval of 0 or less gives Timeout.Infinite as the
                // period, so there is only that one tick. For 500 the ticks come at 0, 500, 1000
                // ms and so on.
                _Timer = new Timer(OnInterval, null, 0, SubscriptionInterval > 0 ? SubscriptionInterval : Timeout.Infinite);
            }
        }

        public void Unsubscribe()
        {
            lock (_Lock)
            {
                if (_Timer != null)
                    _Timer.Dispose();
                _Timer = null;
            }
        }

        public void Dispose()
        {
            Unsubscribe();
        }

        private void OnInterval(object state)
        {
            ItemCollection items = new ItemCollection();
            lock (_Lock)
            {
                // A null timer means Unsubscribe ran after this tick was dispatched. With a 500 ms
                // interval and a read taking 1200 ms, the ticks at 500 and 1000 are skipped.
                if (_Timer == null || _Items.Count == 0 || (_PendingRead != null && !_PendingRead.IsCompleted))
                    return;
                // Reads a separate collection, so AddItem or RemoveItem during the read does not
                // change the items being read.
                items.AddRange(_Items);
                // Started inside the lock, so _PendingRead is set before the next tick can check
                // it. The mode is the device's mode at this tick.
                _PendingRead = _Device.ReadAsync(new OperationContext { Priority = Priority, SessionID = _SessionID, OperationMode = _Device.OperationMode }, items, OnRead);
            }
        }

        private void OnRead(ReadResponse response)
        {
            // Runs on the request's thread and counts any response, whatever its status.
            UpdatedOnce = true;
            if (isUpdateOnce)
                Unsubscribe();
            DeviceSubscriptionEventDelegate handler = DeviceSubscriptionEvent;
            if (handler != null)
                handler(this, new SubscriptionEvent(response));
        }
    }

    /// <summary>The subscriptions of a widget or a device.</summary>
    public class DeviceDataSubscriptionCollection : List<IDeviceDataSubscription>, IDisposable
    {
        /// <summary>Takes the item out of every subscription.</summary>
        public void Remove(string itemName)
        {
            // Null entries are skipped here and in Dispose.
            foreach (IDeviceDataSubscription subscription in this.Where(s => s != null))
                subscription.RemoveItem(itemName);
        }

        /// <summary>Disposes and drops every subscription.</summary>
        public void Dispose()
        {
            foreach (IDeviceDataSubscription subscription in this.Where(s => s != null))
                subscription.Dispose();
            // Cleared after disposing, so no disposed subscription stays in the collection.
            Clear();
        }
    }
}
