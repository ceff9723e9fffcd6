using System;

namespace SOLRELIO.UI
{
    /// <summary>
    /// The dependency container of a UI: the objects it holds are handed to the constructors of the
    /// types it resolves.
    /// </summary>
    public interface IDPIContainer : IDisposable
    {
        /// <summary>Registers an instance; the container holds it and disposes it with itself.</summary>
        void RegisterInstance<T>(T instance);

        /// <summary>Registers an instance that the container owns: it is disposed with the container.</summary>
        void RegisterInstanceWithLifetimeManager<T>(T instance);

        /// <summary>
        /// Maps a type to the class that implements it. The first Resolve creates the one instance,
        /// which the container owns.
        /// </summary>
        void RegisterTypeWithLifetimeManager(Type from, Type to);

        /// <summary>Returns the registered object, or creates it, filling its constructor from the container.</summary>
        T Resolve<T>();
    }
}
