/*
 * Resolves a type name to a Type in three steps: Type.GetType, then a search of the non-dynamic
 * assemblies already loaded in the app domain, then, after loading every .dll in the package's
 * folder, that search once more. A name that is still not found is logged as an error, and the
 * method returns null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.Device
{
    public interface ITypeLoader
    {
        Type LoadType(string typeName);
    }

    /// <summary>
    /// Finds a class by its type name among the loaded assemblies and, failing that, among the
    /// assemblies in the DTM's folder (the folder that holds the package).
    /// </summary>
    public class TypeLoader : ITypeLoader
    {
        private readonly IDPIPackage _Package;
        private readonly ILogger _Log;

        public TypeLoader(IDPIPackage package, ILogger log)
        {
            _Package = package;
            _Log = log;
        }

        public Type LoadType(string typeName)
        {
            // A null or empty name returns null without being logged.
            if (string.IsNullOrEmpty(typeName))
                return null;
            Type type = Type.GetType(typeName) ?? Find(typeName);
            if (type == null && _Package != null && Directory.Exists(_Package.Information.Directory))
            {
                foreach (string file in Directory.GetFiles(_Package.Information.Directory, "*.dll"))
                {
                    // Files that are not .NET assemblies throw BadImageFormatException and are
                    // skipped; any other load failure is not caught.
                    try
                    {
                        Assembly.LoadFrom(file);
                    }
                    catch (BadImageFormatException)
                    {
                    }
                }
                type = Find(typeName);
            }
            if (type == null)
                _Log.Error(string.Format("TypeLoader::LoadType: type {0} not found", typeName));
            return type;
        }

        private static Type Find(string typeName)
        {
            // The assembly part is dropped, so "A.B.C, Lib" becomes "A.B.C" and the first loaded
            // assembly that defines A.B.C wins, whichever assembly the name gave.
            string name = typeName.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
        }
    }
}
