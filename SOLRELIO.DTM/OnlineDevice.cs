using System;
using System.Collections.Generic;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Feature;
using SOLRELIO.HART;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// The connected device as the business object reaches it: reads and writes through the data
    /// source on the frame's channel (with its parameter cache), and the features of the device.
    /// </summary>
    public class OnlineDevice : IServerDevice
    {
        private readonly IDataSource _DataSource;
        private readonly DeviceConfiguration _Configuration;
        private readonly RequestQueue _Requests;
        private readonly FeatureManager _FeatureManager;

        internal OnlineDevice(IDataSource dataSource, DeviceConfiguration configuration, IDPIPackage package, IResourceProvider resourceProvider,
            IEnumerable<FeatureDefinition> features, ITypeLoader typeLoader, RequestQueue requests, ILogger log)
        {
            _DataSource = dataSource;
            _Configuration = configuration;
            _Requests = requests;
            Package = package;
            ResourceProvider = resourceProvider;
            _FeatureManager = new FeatureManager(this, features, typeLoader, log);
        }

        /// <summary>The data source the device is read and written through.</summary>
        public IDataSource DataSource { get { return _DataSource; } }

        /// <summary>The features of the device configuration, read from this device.</summary>
        public FeatureManager FeatureManager { get { return _FeatureManager; } }
        public IDPIPackage Package { get; private set; }
        public IResourceProvider ResourceProvider { get; private set; }

        public VariableDefinition GetVariableDefinition(string name)
        {
            return _Configuration.GetVariableDefinition(name);
        }

        public bool IsFeatureSetMatch(string expression)
        {
            return _FeatureManager.IsFeatureSetMatch(expression);
        }

        /// <summary>Reads from the device, or from the cache when the context asks for cached values.</summary>
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            return _DataSource.Read(context, itemsToRead, out values, out diagnosticInfoCollection);
        }

        public StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            return _DataSource.Write(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection);
        }

        /// <summary>Queues a read; the callback gets its response on the worker thread.</summary>
        public IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback callback)
        {
            return _Requests.EnqueueRead(context, itemsToRead, Read, callback);
        }

        /// <summary>Drops the cached device values, so that the next cached read asks the device.</summary>
        public void ExpireCache()
        {
            _DataSource.ExpireCache(null);
        }

        /// <summary>Drops the cached values of these items.</summary>
        public void ExpireCache(IEnumerable<string> names)
        {
            _DataSource.ExpireCache(names ?? new string[0]);
        }
    }
}
