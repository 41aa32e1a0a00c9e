/*
 * Exports a workspace's graph and external-file dependencies into a folder beside the .dyn file,
 * and, when a file is opened, loads the dependencies packed there that are not already loaded.
 * Export first backs up any existing dependencies folder to a temp location, packs external files
 * (optionally) and then node dependencies, and on either failure deletes the partial folder and
 * restores the backup. On open, CheckIfWorkspaceHasExistingDependenciesAndResolve reads the
 * folder, filters out what is already loaded, and asks OnResolveDependencies how to load the rest.
 * Transient loading uses the packed folder in place; Permanent copies packages and definitions
 * into writable user directories first and loads only the new copies.
 */
namespace GenerativeDesign.Dynamo.PackAndGo
{
    using global::Dynamo;
    using global::Dynamo.Core;
    using global::Dynamo.Graph.Nodes;
    using global::Dynamo.Graph.Workspaces;
    using global::Dynamo.Interfaces;
    using global::Dynamo.Logging;
    using global::Dynamo.Models;
    using global::Dynamo.PackageManager;

    using GenerativeDesign.Dynamo.PackAndGo.Enums;
    using GenerativeDesign.Dynamo.PackAndGo.Extensions;
    using GenerativeDesign.Dynamo.PackAndGo.Models;
    using GenerativeDesign.Dynamo.PackAndGo.Studies;

    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;

    public class PackAndGoManager : IDisposable
    {
        /// <summary>
        /// Names of the dependencies folder layout: &lt;study&gt;.Dependencies holding packages
        /// (each package root marked by a pkg.json), definitions (.dyf files) and files.
        /// </summary>
        public static readonly string PkgJsonFile = "pkg.json";
        public static readonly string DependenciesDirectoryName = ".Dependencies";
        public static readonly string PackagesDirectoryName = "packages";
        public static readonly string DefinitionsDirectoryName = "definitions";
        public static readonly string DefinitionExtension = ".dyf";
        public static readonly string ExternalFilesDirectoryName = "files";

        private readonly DynamoModel dynamoModel;
        private readonly PackageLoader packageLoader;
        private readonly CustomNodeManager customNodeManager;
        private readonly IPreferences preferences;
        private readonly IPathManager pathManager;
        private readonly ILogger log;

        /// <summary>
        /// Asked for the resolve mode only after missing dependencies are found; while it is null,
        /// detection is skipped entirely.
        /// </summary>
        public Func<DependenciesResolveType> OnResolveDependencies { get; set; }

        /// <summary>
        /// Invoked from ResolveDependencies when loading or copying throws, before the failure is
        /// logged.
        /// </summary>
        public Action OnResolveDependenciesFail { get; set; }

        public PackAndGoManager(
            DynamoModel dynamoModel,
            CustomNodeManager customNodeManager,
            IPreferences preferences,
            IPathManager pathManager,
            ILogger logger)
        {
            this.dynamoModel = dynamoModel ?? throw new ArgumentNullException(nameof(dynamoModel));
            this.customNodeManager = customNodeManager ?? throw new ArgumentNullException(nameof(customNodeManager));
            this.preferences = preferences ?? throw new ArgumentNullException(nameof(preferences));
            this.pathManager = pathManager ?? throw new ArgumentNullException(nameof(pathManager));
            this.log = logger ?? throw new ArgumentNullException(nameof(logger));
            // The constructor throws when the package manager extension supplies no loader, so
            // later methods use packageLoader without null checks.
            this.packageLoader = dynamoModel.GetPackageManagerExtension()?.PackageLoader;
            if (this.packageLoader == null)
                throw new DllNotFoundException($"Cannot use {nameof(PackAndGoManager)} without {nameof(PackageLoader)}");
        }

        public void CheckIfWorkspaceHasExistingDependenciesAndResolve(string filepath)
        {
            // Paths containing the .dyf extension are skipped, so opening a custom node definition
            // never triggers resolution.
            if (string.IsNullOrEmpty(filepath) || filepath.Contains(PackAndGoManager.DefinitionExtension)) return;

            try
            {
                // TryGetDependenciesData returns false when there is no dependencies folder or it
                // holds neither packages nor definitions.
                if (this.OnResolveDependencies is null || !this.TryGetDependenciesData(filepath, out var dependencyData))
                    return;

                var loadedPackages = this.packageLoader.LocalPackages;
                // A packed package is dropped when any locally loaded package satisfies
                // IsEquivalentOrPreviousTo against it; only the remainder counts as missing.
                var packages = dependencyData.Packages
                    .Where(p => !loadedPackages.Any(lp => p.IsEquivalentOrPreviousTo(lp)))
                    .ToList();
                // Definitions are matched to loaded custom nodes by the packed file's full path.
                var definitions = dependencyData.Definitions
                    .Where(f => !customNodeManager.IsCustomNodeLoaded(f.FullName))
                    .ToList();

                var missingDependencyData = new StudyDependencyData(packages, definitions);
                if (!missingDependencyData.HasDependencies()) return;

                // The callback runs only here, after something is known to be missing, so nothing
                // is asked when all dependencies are already loaded.
                var resolveType = this.OnResolveDependencies();
                this.ResolveDependencies(missingDependencyData, resolveType);
            }
            catch
            {
            }
        }

        public StudyExportResult Export(WorkspaceModel currentWorkspace, bool fileDependencyPacking)
        {
            DirectoryInfo tempDirectory = null;
            try
            {
                NodeDependencyManager nodeDependencyManager = new NodeDependencyManager(currentWorkspace, this.customNodeManager, this.preferences);
                ExternalFileDependencyManager externalFileDependencyManager = new ExternalFileDependencyManager(currentWorkspace);
                nodeDependencyManager.CollectGraphDependencies();
                externalFileDependencyManager.CollectExternalFileDependencies();

                FileInfo dynFile = new FileInfo(currentWorkspace.FileName);
                // The folder name comes from the workspace Name with any extension removed plus
                // .Dependencies, for example Name "Tower" gives Tower.Dependencies beside the .dyn
                // file.
                DirectoryInfo dependenciesDir = new DirectoryInfo(System.IO.Path.Combine(dynFile.Directory.FullName, PackAndGoManager.GetDependenciesDirectoryName(currentWorkspace.Name)));

                if (dependenciesDir.Exists)
                {
                    // Create a temp copy of the backup dependency folder, to restore if export fails
                    tempDirectory = new DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()));
                    dependenciesDir.CopyTo(tempDirectory, true);
                }

                Exception exception = null;

                // External files are packed only when fileDependencyPacking is true, and always
                // before node dependencies; the first failure stops the export.
                if (fileDependencyPacking 
                    && !externalFileDependencyManager.TryPackExternalFiles(dependenciesDir, out exception))
                {
                    // Removes the partially written folder and copies the backup back, so a failed
                    // export leaves the previous dependencies as they were.
                    RunPostFailedExportActions(tempDirectory, dependenciesDir);
                    return StudyExportResult.Failed(exception);
                }

                if (!nodeDependencyManager.TryPackDependencies(dependenciesDir, out exception))
                {
                    RunPostFailedExportActions(tempDirectory, dependenciesDir);
                    return StudyExportResult.Failed(exception);
                }

                var directory = dynFile.Directory.FullName;
                return StudyExportResult.Completed($"Succesfully exported to {directory}", directory);
            }
            finally
            {
                if (tempDirectory is not null && tempDirectory.Exists)
                    tempDirectory.TryDelete();
            }
        }

        private bool TryGetDependenciesData(string dynFilePath, out StudyDependencyData dependencyData)
        {
            var packages = new List<PackagePathInfo>();
            dependencyData = default;

            var dependenciesDir = this.GetDependenciesDirectory(dynFilePath);
            if (dependenciesDir is null) return false;

            // Only the top-level packages and definitions folders are looked for, matched
            // case-insensitively; either may be absent, leaving its list null.
            var contentDirectories = dependenciesDir.GetDirectories();
            var packageJsons = contentDirectories
                .FirstOrDefault(dir => dir.Name.Equals(PackAndGoManager.PackagesDirectoryName, StringComparison.InvariantCultureIgnoreCase))
                ?.GetFiles(PackAndGoManager.PkgJsonFile, SearchOption.AllDirectories)?.ToList();
            var customDefinitions = contentDirectories
                .FirstOrDefault(dir => dir.Name.Equals(PackAndGoManager.DefinitionsDirectoryName, StringComparison.InvariantCultureIgnoreCase))
                ?.GetFiles($"*{PackAndGoManager.DefinitionExtension}", SearchOption.AllDirectories)?.ToList();

            if (packageJsons is not null && packageJsons.Count > 0)
                packages = packageJsons.Select(path => PackagePathInfo.LoadFromFile(path.FullName)).ToList();

            // A null definitions list becomes an empty array in StudyDependencyData, so the result
            // is false only when both lists are empty.
            dependencyData = new StudyDependencyData(packages, customDefinitions);

            return dependencyData.HasDependencies();
        }

        private void ResolveDependencies(StudyDependencyData dependencyData, DependenciesResolveType resolveType)
        {
            log.Log("Pack'N'Go", $"Loading {dependencyData.Packages.Count} packages and {dependencyData.Definitions.Count} definition dependencies for study as {resolveType}");

            ICollection<Package> packages = null;
            ICollection<FileInfo> definitions = null;
            CustomNodeInfo customNodeInfo = default;

            try
            {
                // None leaves both collections null, which makes the check below return without
                // loading anything.
                switch (resolveType)
                {
                    case DependenciesResolveType.Transient:
                        (packages, definitions) = this.ResolveTransientDependencies(dependencyData);
                        break;
                    case DependenciesResolveType.Permanent:
                        (packages, definitions) = this.ResolvePermanentDependencies(dependencyData);
                        break;
                    case DependenciesResolveType.None:
                        break;
                }

                if ((packages is null || packages.Count == 0) && (definitions is null || definitions.Count == 0))
                    return;

                // Packages are handed to the loader before definitions are registered with the
                // custom node manager.
                this.packageLoader.LoadPackages(packages);
                foreach (var file in definitions)
                    this.customNodeManager.AddUninitializedCustomNode(file.FullName, false, out customNodeInfo);
            }
            catch (Exception ex)
            {
                OnResolveDependenciesFail();
                log.Log("Pack'N'Go", $"Loading dependencies for study failed.  Exception: {ex.Message}");
            }
        }

        private (ICollection<Package> packages, ICollection<FileInfo> definitions) ResolveTransientDependencies(StudyDependencyData dependencyData)
        {
            // Transient mode copies nothing: packages are read straight from their packed folders
            // and definitions are used where they lie.
            var packages = dependencyData.Packages.Select(p => Package.FromDirectory(p.Path, this.log)).ToList();
            return (packages, dependencyData.Definitions);
        }

        private (ICollection<Package> packages, ICollection<FileInfo> definitions) ResolvePermanentDependencies(StudyDependencyData dependencyData)
        {
            var currentSecurity = new FileSystemCurrentUserSecurity();

            // The default packages directory is used when the current user can modify it;
            // otherwise the first configured package directory outside the common data directory,
            // other than the default, that grants Modify access is used.
            var packagesDir = new DirectoryInfo(this.pathManager.DefaultPackagesDirectory);
            if (!currentSecurity.HasAccess(packagesDir, System.Security.AccessControl.FileSystemRights.Modify))
            {
                packagesDir = this.pathManager.PackagesDirectories
                    .Where(path => !path.Contains(this.pathManager.CommonDataDirectory))
                    .Where(path => !path.Contains(this.pathManager.DefaultPackagesDirectory))
                    .Select(path => new DirectoryInfo(path))
                    .FirstOrDefault(d => currentSecurity.HasAccess(d, System.Security.AccessControl.FileSystemRights.Modify));
            }

            // Definitions follow the same rule, starting from the default user definitions
            // directory and excluding only paths under the common data directory.
            var definitionDir = new DirectoryInfo(this.pathManager.DefaultUserDefinitions);
            if (!currentSecurity.HasAccess(definitionDir, System.Security.AccessControl.FileSystemRights.Modify))
            {
                definitionDir = this.pathManager.DefinitionDirectories
                    .Where(path => !path.Contains(this.pathManager.CommonDataDirectory))
                    .Select(path => new DirectoryInfo(path))
                    .FirstOrDefault(d => currentSecurity.HasAccess(d, System.Security.AccessControl.FileSystemRights.Modify));
            }

            // A missing target throws only if it is needed: with no packages to install, a null
            // packagesDir is accepted.
            if ((packagesDir is null && dependencyData.Packages.Count > 0) || (definitionDir is null && dependencyData.Definitions.Count > 0))
                throw new UnauthorizedAccessException(Properties.Resources.Exception_Unauthorized_DirectoryWriteAccess);

            var packages = new List<Package>();
            var definitions = new List<FileInfo>();

            foreach (var package in dependencyData.Packages)
            {
                if (packagesDir is not null)
                {
                    var source = new DirectoryInfo(package.Path);
                    var target = Path.Combine(packagesDir.FullName, source.Name);

                    // A package whose folder name already exists in the target is neither copied
                    // nor returned, so existing installs are never overwritten or reloaded.
                    if (!Directory.Exists(target))
                    {
                        var targetDir = packagesDir.CreateSubdirectory(source.Name);
                        source.CopyTo(targetDir, true);

                        packages.Add(Package.FromDirectory(targetDir.FullName, this.log));
                    }
                }
            }

            foreach (var definition in dependencyData.Definitions)
            {
                if (definitionDir is not null)
                {
                    var target = Path.Combine(definitionDir.FullName, definition.Name);

                    // Likewise a definition whose file name already exists is skipped; only newly
                    // copied files are returned for registration.
                    if (!File.Exists(target))
                    {
                        definition.CopyTo(target);
                        definitions.Add(new FileInfo(target));
                    }
                }
            }

            return (packages, definitions);
        }

        private static void RunPostFailedExportActions(DirectoryInfo tempDirectory, DirectoryInfo targetDir)
        {
            // The partial folder is deleted first; if no backup was taken the dependencies folder
            // is simply removed.
            if (targetDir is not null && targetDir.Exists)
                targetDir.TryDelete();

            if (tempDirectory is not null && tempDirectory.Exists)
                tempDirectory.TryCopyTo(targetDir, true);
        }

        public DirectoryInfo GetDependenciesDirectory(string filepath)
        {
            FileInfo dynFile = new FileInfo(filepath);
            // Returns null when the file or its folder does not exist; for Tower.dyn the folder
            // looked for is Tower.Dependencies in the same directory.
            if (!dynFile.Exists) return null;

            string dependenciesDirName = System.IO.Path.GetFileNameWithoutExtension(dynFile.Name) + PackAndGoManager.DependenciesDirectoryName;
            string dependenciesDirPath = System.IO.Path.Combine(dynFile.DirectoryName, dependenciesDirName);
            if (!Directory.Exists(dependenciesDirPath)) return null;

            return new DirectoryInfo(dependenciesDirPath);
        }

        private static string GetDependenciesDirectoryName(string filepath)
        {
            FileInfo dynFile = new FileInfo(filepath);
            return System.IO.Path.GetFileNameWithoutExtension(dynFile.Name) + PackAndGoManager.DependenciesDirectoryName;
        }

        public void Dispose()
        {

        }
    }
}
