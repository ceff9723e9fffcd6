using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Client
{
    /// <summary>A read response handed to the widget mediators after a read.</summary>
    public class ResultValueItemsEventArgs : EventArgs
    {
        public ResultValueItemsEventArgs(ReadResponse response)
        {
            Response = response;
        }

        public ReadResponse Response { get; private set; }
    }

    /// <summary>A read response delivered by a subscription; mediators may treat it as a read's.</summary>
    public class SubscriptionEvent : ResultValueItemsEventArgs
    {
        public SubscriptionEvent(ReadResponse response)
            : base(response)
        {
        }
    }

    /// <summary>The outcome of a write, handed to the widget mediators.</summary>
    public class ResultItemsEventArgs : EventArgs
    {
        public ResultItemsEventArgs(StatusCode statusCode, ItemResultCollection itemResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode = statusCode;
            ItemResultCollection = itemResultCollection;
            DiagnosticInfoCollection = diagnosticInfoCollection;
        }

        public StatusCode StatusCode { get; private set; }
        public ItemResultCollection ItemResultCollection { get; private set; }
        public DiagnosticInfoCollection DiagnosticInfoCollection { get; private set; }
    }

    /// <summary>The values about to be written, handed to the widget mediators.</summary>
    public class WriteItemsEventArgs : EventArgs
    {
        public WriteItemsEventArgs(ItemValueCollection itemValueCollection)
        {
            ItemValueCollection = itemValueCollection;
        }

        public ItemValueCollection ItemValueCollection { get; private set; }
    }

    /// <summary>A data item whose value, state or visibility changed; its delegates are nested here.</summary>
    public class DataItemEventArgs : EventArgs
    {
        public delegate void DataItemValueChangedEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemReadEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemHiddenEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemVisibleEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemEnabledEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemDisabledEventDelegate(object sender, DataItemEventArgs e);

        public DataItemEventArgs(IDataItem item)
        {
            Item = item;
        }

        public IDataItem Item { get; private set; }
    }

    /// <summary>Receives the updates of a subscription.</summary>
    public delegate void DeviceSubscriptionEventDelegate(object sender, SubscriptionEvent eventArgs);
}
