/*
 * Gathers the packages and custom node files that the nodes of a home workspace depend on, then
 * copies them into a dependencies folder. CollectGraphDependencies clears and refills two maps,
 * one from package name to package info and one from custom node id to .dyf path.
 * TryPackDependencies reads those maps, so collection must run first; with empty maps and an
 * existing folder, packing only prunes it. A custom node stored inside a package is recorded as
 * that package, which is found by looking for pkg.json two folders above the file. Packing syncs
 * the destination: matching copies are kept, changed or unverifiable ones are recopied, and
 * leftovers are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dynamo;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Nodes.CustomNodes;
using Dynamo.Graph.Workspaces;
using Dynamo.Interfaces;
using GenerativeDesign.Dynamo.PackAndGo.Extensions;
using GenerativeDesign.Dynamo.PackAndGo.Models;
using GenerativeDesign.Dynamo.PackAndGo.Studies;

namespace GenerativeDesign.Dynamo.PackAndGo
{
    public partial class NodeDependencyManager
    {
        private readonly WorkspaceModel HomeWorkspace;
        private readonly ICustomNodeManager CustomNodeManager;

        private readonly List<string> PackageFolders;
        /// <summary>
        /// Keyed by package name; the first info recorded for a name wins and later ones are
        /// ignored.
        /// </summary>
        private readonly Dictionary<string, PackagePathInfo> PackageNameToInfo;
        /// <summary>
        /// Keys are FunctionId.ToString() and values are .dyf paths, only for custom nodes that are
        /// not inside a package.
        /// </summary>
        private readonly Dictionary<string, string> CustomNodeIdToPath;

        public NodeDependencyManager(WorkspaceModel workspaceModel, ICustomNodeManager customNodeManager, IPreferences preferenceSettings)
        {
            HomeWorkspace = workspaceModel;
            CustomNodeManager = customNodeManager;
            PackageFolders = preferenceSettings.CustomPackageFolders;
            PackageNameToInfo = new Dictionary<string, PackagePathInfo>();
            CustomNodeIdToPath = new Dictionary<string, string>();
        }

        /// <summary>
        /// Reports failure through the out parameter instead of throwing. Packages are packed
        /// before definitions, so an error while copying definitions leaves the package folder
        /// already updated.
        /// </summary>
        public bool TryPackDependencies(DirectoryInfo dependenciesDirectory, out Exception exception)
        {
            try
            {
                exception = null;

                NodeDependencyManager.PackPackages(this.PackageNameToInfo.Values.ToList(), dependenciesDirectory);
                NodeDependencyManager.PackCustomDefinitions(this.CustomNodeIdToPath.Values.ToList(), dependenciesDirectory);

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public void CollectGraphDependencies()
        {
            // Clearing first makes repeated calls reflect only the current graph, not entries from
            // earlier graphs.
            PackageNameToInfo.Clear();
            CustomNodeIdToPath.Clear();

            CollectIronPythonDependencyInfo();

            foreach (NodeModel node in HomeWorkspace.Nodes)
            {
                if (node is Function)
                {
                    CollectCustomNodeDependencyInfo(node as Function);
                }
                else
                {
                    CollectNodeModelDependencyInfo(node);
                }
            }
        }

        public void CollectCustomNodeDependencyInfo(Function customNode)
        {
            var customNodeDefinition = customNode.Definition;
            // The definition is processed together with each definition in its Dependencies, so
            // custom nodes used inside this one are recorded too.
            var customNodeDefinitions = new List<CustomNodeDefinition> { customNodeDefinition };
            customNodeDefinitions.AddRange(customNodeDefinition.Dependencies.ToList());
            ICustomNodeWorkspaceModel workspaceModel = null;

            foreach (var definition in customNodeDefinitions)
            {
                // Returns on the first definition whose workspace cannot be found; entries
                // recorded before it stay in the maps.
                if (!CustomNodeManager.TryGetFunctionWorkspace(definition.FunctionId, false, out workspaceModel))
                {
                    return;
                }

                var filePath = workspaceModel.FileName;

                // If the dependency is from a package we don't need to pack the .dyf files, just the outer package
                // If it is not from a package, pack the .dyf files.
                var packageInfo = GetPackageInfoFromAssemblyOrCustomNodePath(filePath);
                // A package hit records the whole package once by name; otherwise the .dyf itself
                // is recorded once by function id.
                if (packageInfo != null)
                {
                    if (!PackageNameToInfo.ContainsKey(packageInfo.Name))
                    {
                        PackageNameToInfo.Add(packageInfo.Name, packageInfo);
                    }
                }
                else if (!CustomNodeIdToPath.ContainsKey(definition.FunctionId.ToString()))
                {
                    CustomNodeIdToPath.Add(definition.FunctionId.ToString(), filePath);
                }
            }
        }

        private void CollectIronPythonDependencyInfo()
        {
            // The same name is used both to match the dependency entry and as a substring of the
            // imported library paths.
            string IronPythonPackageName = "DynamoIronPython2.7";
            var libraryDependencies = HomeWorkspace.NodeLibraryDependencies;
            if (libraryDependencies == null)
            {
                return;
            }

            foreach (var dependency in libraryDependencies)
            {
                // Only a dependency that is currently loaded is packed.
                if (dependency is PackageDependencyInfo packageInfo
                    && packageInfo.Name == IronPythonPackageName
                    && packageInfo.State == PackageDependencyState.Loaded)
                {
                    // Only HomeWorkspaceModel exposes EngineController, so other workspace types
                    // add nothing here.
                    if (HomeWorkspace is HomeWorkspaceModel hws)
                    {
                        // Takes the first imported library path containing the package name; that
                        // assembly path is then walked up to its pkg.json.
                        var ironPythonAssemblyLocation = hws.EngineController.LibraryServices.ImportedLibraries.FirstOrDefault(s => s.Contains(IronPythonPackageName));
                        if (!string.IsNullOrEmpty(ironPythonAssemblyLocation))
                        {
                            MapPackageNameToInfo(ironPythonAssemblyLocation);
                        }
                    }
                }
            }
        }

        private void MapPackageNameToInfo(string assemblyPath)
        {
            var packageInfo = GetPackageInfoFromAssemblyOrCustomNodePath(assemblyPath);
            if (packageInfo != null && !PackageNameToInfo.ContainsKey(packageInfo.Name))
            {
                PackageNameToInfo.Add(packageInfo.Name, packageInfo);
            }
        }

        // If the DLL or .dyf is a part of a package the pkg.json path would be 2 directories up
        // otherwise null is returned
        public static PackagePathInfo GetPackageInfoFromAssemblyOrCustomNodePath(string assemblyPath)
        {
            // For "C:\Pkgs\Foo\bin\Foo.dll", combining with "..", ".." and normalising gives
            // "C:\Pkgs\Foo", so pkg.json is looked for as "C:\Pkgs\Foo\pkg.json".
            var pkgJsonPath = Path.Combine(
                Path.GetFullPath(Path.Combine(assemblyPath, "..", "..")),
                "pkg.json");

            // Any error while checking or reading pkg.json yields null, which callers treat as the
            // file not being part of a package.
            try
            {
                if (!File.Exists(pkgJsonPath))
                {
                    return null;
                }
                return PackagePathInfo.LoadFromFile(pkgJsonPath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void PackPackages(List<PackagePathInfo> incomingPackages, DirectoryInfo dependenciesDirectory)
        {
            // With nothing to pack and no folder there is nothing to do; with an empty list but an
            // existing folder the method continues so that stale packages get deleted.
            if (!incomingPackages.Any() && !dependenciesDirectory.Exists)
            {
                return;
            }

            dependenciesDirectory.CreateIfNotExisting();
            var packagesDirectory = dependenciesDirectory.CreateSubdirectory(Study.PackagesDirectoryName);

            // Snapshot of existing package folders; each folder matched by an incoming package is
            // removed from it, and whatever remains is deleted at the end.
            var currentPackages = packagesDirectory.EnumerateDirectories().Select(dir => dir.FullName).ToList();

            foreach (var package in incomingPackages)
            {
                var packageSrcDirectoryInfo = new DirectoryInfo(package.Path);
                var packageDestPath = Path.Combine(packagesDirectory.FullName, package.Name);

                // If the folder exists, check the version
                // If you can't verify the version, regenerate
                if (Directory.Exists(packageDestPath))
                {
                    // The folder already exists here, so this only returns its DirectoryInfo.
                    var packageDestDirectoryInfo = Directory.CreateDirectory(packageDestPath);
                    currentPackages.Remove(packageDestDirectoryInfo.FullName);

                    // Reads pkg.json from the top of the existing copy; an equal version skips the
                    // package, while a different version or an unreadable file leads to delete and
                    // recopy.
                    if (PackagePathInfo.TryLoadFromFile(packageDestDirectoryInfo.GetFiles(Study.PkgJsonFile, System.IO.SearchOption.TopDirectoryOnly).FirstOrDefault()?.FullName, out PackagePathInfo copiedPackage))
                    {
                        if (package.Version == copiedPackage?.Version)
                        {
                            continue;
                        }
                    }

                    packageDestDirectoryInfo.TryDelete();
                    packageSrcDirectoryInfo.CopyTo(packageDestDirectoryInfo, true);
                }
            }

            // A second pass copies packages with no destination folder yet. They were not in the
            // snapshot, so the final cleanup leaves them alone.
            foreach (var package in incomingPackages)
            {
                var packageSrcDirectoryInfo = new DirectoryInfo(package.Path);
                var packageDestPath = Path.Combine(packagesDirectory.FullName, package.Name);

                if (!Directory.Exists(packageDestPath))
                {
                    var packageDestDirectoryInfo = Directory.CreateDirectory(packageDestPath);
                    packageSrcDirectoryInfo.CopyTo(packageDestDirectoryInfo, true);
                }
            }

            // Deletes folders of packages that the graph no longer uses.
            foreach (var package in currentPackages)
            {
                new DirectoryInfo(package).TryDelete();
            }
        }

        public static void PackCustomDefinitions(List<string> sourceCustomDefinitionPaths, DirectoryInfo dependenciesDirectory)
        {
            // Same early exit as PackPackages: an empty list still proceeds when the folder
            // exists, so old .dyf files get removed.
            if (!sourceCustomDefinitionPaths.Any() && !dependenciesDirectory.Exists)
            {
                return;
            }

            dependenciesDirectory.CreateIfNotExisting();
            var definitionsDirectory = dependenciesDirectory.CreateSubdirectory(Study.DefinitionsDirectoryName);

            // Snapshot of full file paths, compared against dyfDestPath to decide which files to
            // keep.
            var currentCustomDefinitions = definitionsDirectory.GetFiles().Select(f => f.FullName).ToList();

            foreach (var customDefinitionPath in sourceCustomDefinitionPaths)
            {
                // Destination is keyed by file name only, so two sources with the same file name
                // end up in one destination file, and the later one wins.
                var dyfName = Path.GetFileName(customDefinitionPath);
                var dyfDestPath = Path.Combine(definitionsDirectory.FullName, dyfName);

                // If the .dyf file already exists in the Definitions folder the contents will always be the same
                // filenames include id so there is no need to check for changes
                if (File.Exists(dyfDestPath))
                {
                    currentCustomDefinitions.Remove(dyfDestPath);
                }

                // Copies with overwrite whether or not the file already exists; the existence
                // check above only keeps it out of the cleanup list.
                File.Copy(customDefinitionPath, dyfDestPath, true);
            }

            // Removes definition files that the current graph no longer uses.
            foreach (var customDefinitionPath in currentCustomDefinitions)
            {
                File.Delete(customDefinitionPath);
            }
        }
    }
}
