// Stand-in for the Dynamo host, not Dynamo: packages and their loader.
using System;
using System.Collections.Generic;
using System.IO;
using Dynamo.Core;
using Dynamo.Engine;
using Dynamo.Logging;
using Dynamo.Models;
using Newtonsoft.Json.Linq;

namespace Dynamo.PackageManager
{
    /// <summary>
    /// A folder with a pkg.json, custom nodes in dyf/ and node library assemblies in bin/.
    /// </summary>
    public class Package
    {
        private Package(string rootDirectory, string name, string versionName)
        {
            RootDirectory = rootDirectory;
            Name = name;
            VersionName = versionName;
        }

        public string RootDirectory { get; }
        public string Name { get; }
        public string VersionName { get; }

        public static Package FromDirectory(string rootPath, ILogger logger)
        {
            try
            {
                var json = JObject.Parse(File.ReadAllText(Path.Combine(rootPath, "pkg.json")));
                return new Package(rootPath, (string)json["name"], (string)json["version"]);
            }
            catch (Exception ex)
            {
                logger.Log("PackageManager", $"Cannot read the package at {rootPath}: {ex.Message}");
                return null;
            }
        }

        internal IEnumerable<string> Files(string folder, string pattern)
        {
            var path = Path.Combine(RootDirectory, folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, pattern) : Array.Empty<string>();
        }
    }

    public class PackageLoader
    {
        private readonly List<Package> localPackages = new List<Package>();
        private readonly CustomNodeManager customNodeManager;
        private readonly LibraryServices libraryServices;

        public PackageLoader(CustomNodeManager customNodeManager, LibraryServices libraryServices)
        {
            this.customNodeManager = customNodeManager;
            this.libraryServices = libraryServices;
        }

        public IEnumerable<Package> LocalPackages => localPackages;

        public void LoadPackages(IEnumerable<Package> packages)
        {
            foreach (var package in packages)
            {
                localPackages.Add(package);
                foreach (var file in package.Files("dyf", "*.dyf"))
                {
                    customNodeManager.AddUninitializedCustomNode(file, false, out _);
                }
                // The bin/ assemblies are only recorded as paths here, whereas Dynamo's loader
                // loads them and imports their nodes.
                libraryServices.ImportedLibraries.AddRange(package.Files("bin", "*.dll"));
            }
        }
    }

    public class PackageManagerExtension
    {
        public PackageManagerExtension(PackageLoader packageLoader)
        {
            PackageLoader = packageLoader;
        }

        public PackageLoader PackageLoader { get; }
    }

    public static class DynamoModelExtensions
    {
        public static PackageManagerExtension GetPackageManagerExtension(this DynamoModel model)
        {
            return model.PackageManagerExtension;
        }
    }
}
