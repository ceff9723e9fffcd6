using System;
using SOLRELIO.UI;
using SOLRELIO.Util;
using Unity;
using Unity.Lifetime;

namespace SOLRELIO.Core
{
    /// <summary>
    /// The container of a UI, on top of the Unity container: it creates the types it resolves by
    /// constructor injection and disposes what it owns when it is disposed.
    /// </summary>
    public class SOLRELIOContainer : IDPIContainer
    {
        private readonly IUnityContainer _Container = new UnityContainer();
        private readonly ILogger _Log;
        private bool _Disposed;

        public SOLRELIOContainer(ILogger log)
        {
            _Log = log;
        }

        /// <summary>Registers an instance under Unity's default lifetime: held, and disposed with the container.</summary>
        public void RegisterInstance<T>(T instance)
        {
            _Container.RegisterInstance<T>(instance);
        }

        /// <summary>Registers an instance that is disposed with the container.</summary>
        public void RegisterInstanceWithLifetimeManager<T>(T instance)
        {
            _Container.RegisterInstance<T>(instance, new ContainerControlledLifetimeManager());
        }

        /// <summary>Maps a type to its class; the one instance is created on the first Resolve and disposed with the container.</summary>
        public void RegisterTypeWithLifetimeManager(Type from, Type to)
        {
            _Container.RegisterType(from, to, new ContainerControlledLifetimeManager());
        }

        /// <summary>Returns the registered object, or creates it from the container; logs and rethrows when it can't.</summary>
        public T Resolve<T>()
        {
            try
            {
                return _Container.Resolve<T>();
            }
            catch (ResolutionFailedException ex)
            {
                _Log.Exception(string.Format("SOLRELIOContainer::Resolve: failed to resolve {0}", typeof(T)), ex);
                throw;
            }
        }

        /// <summary>Disposes what the container owns. The container may be registered in itself, so a second call does nothing.</summary>
        public void Dispose()
        {
            if (_Disposed)
                return;
            _Disposed = true;
            _Container.Dispose();
        }
    }
}
