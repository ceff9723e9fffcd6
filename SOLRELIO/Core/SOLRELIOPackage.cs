using System;
using System.IO;
using SOLRELIO.Util;

namespace SOLRELIO.Core
{
    /// <summary>A device package: the folder of data files a DTM ships with.</summary>
    public interface IDPIPackage
    {
        AssemblyPackageInformation Information { get; }
        bool Load();
        string GetFileAbsoultePath(string relativePath);
        Stream GetFileStream(string relativePath);
    }

    /// <summary>
    /// The package named by an AssemblyPackageInformation: the folder of that name beside the DTM
    /// assembly. Relative paths may use either separator and may start with one.
    /// </summary>
    public class SOLRELIOPackage : IDPIPackage
    {
        private readonly ILogger _Log;

        public SOLRELIOPackage(AssemblyPackageInformation information, ILogger log)
        {
            Information = information;
            _Log = log;
            RootPath = Path.Combine(information.Directory, information.AssemblyName);
        }

        public AssemblyPackageInformation Information { get; private set; }

        public string RootPath { get; private set; }

        public bool Load()
        {
            if (Directory.Exists(RootPath))
                return true;
            _Log.Error(string.Format("SOLRELIOPackage::Load: package folder {0} not found", RootPath));
            return false;
        }

        public string GetFileAbsoultePath(string relativePath)
        {
            string path = (relativePath ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(RootPath, path.TrimStart(Path.DirectorySeparatorChar));
        }

        /// <summary>Opens a file of the package for reading, or returns null when it is missing.</summary>
        public Stream GetFileStream(string relativePath)
        {
            string path = GetFileAbsoultePath(relativePath);
            if (File.Exists(path))
                return File.OpenRead(path);
            _Log.Error(string.Format("SOLRELIOPackage::GetFileStream: file {0} not found", path));
            return null;
        }
    }
}
