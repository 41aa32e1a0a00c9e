// Stand-in for the Dynamo host, not Dynamo: the model that a host starts over a user folder and opens scripts with.
using System;
using System.IO;
using System.Linq;
using CoreNodeModels.Input;
using Dynamo.Core;
using Dynamo.Engine;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Nodes.CustomNodes;
using Dynamo.Graph.Workspaces;
using Dynamo.Logging;
using Dynamo.PackageManager;
using Newtonsoft.Json.Linq;

namespace Dynamo.Models
{
    public class DynamoModel
    {
        private DynamoModel(string userFolder)
        {
            PathManager = new PathManager(userFolder, PreferenceSettings);
            PreferenceSettings.CustomPackageFolders.Add(PathManager.DefaultPackagesDirectory);
            PackageManagerExtension = new PackageManagerExtension(new PackageLoader(CustomNodeManager, EngineController.LibraryServices));
        }

        public DynamoLogger Logger { get; } = new DynamoLogger();
        public PreferenceSettings PreferenceSettings { get; } = new PreferenceSettings();
        public PathManager PathManager { get; }
        public CustomNodeManager CustomNodeManager { get; } = new CustomNodeManager();
        public EngineController EngineController { get; } = new EngineController();
        public WorkspaceModel CurrentWorkspace { get; private set; }
        internal PackageManagerExtension PackageManagerExtension { get; }

        /// <summary>
        /// Starts over a user folder: loads every .dyf of the definition folders and every package of the package folders.
        /// </summary>
        public static DynamoModel Start(string userFolder)
        {
            var model = new DynamoModel(userFolder);
            foreach (var file in model.PathManager.DefinitionDirectories.Where(Directory.Exists).SelectMany(dir => Directory.GetFiles(dir, "*.dyf")))
            {
                model.CustomNodeManager.AddUninitializedCustomNode(file, false, out _);
            }
            var packages = model.PathManager.PackagesDirectories.Where(Directory.Exists)
                .SelectMany(Directory.GetDirectories)
                .Where(dir => File.Exists(Path.Combine(dir, "pkg.json")))
                .Select(dir => Package.FromDirectory(dir, model.Logger))
                .Where(package => package != null)
                .ToList();
            model.PackageManagerExtension.PackageLoader.LoadPackages(packages);
            return model;
        }

        /// <summary>
        /// Opens a .dyn as the current workspace.
        /// </summary>
        public void OpenFileFromPath(string filePath)
        {
            var json = JObject.Parse(File.ReadAllText(filePath));
            var loaded = PackageManagerExtension.PackageLoader.LocalPackages.Select(package => package.Name).ToList();
            CurrentWorkspace = new HomeWorkspaceModel(EngineController)
            {
                Guid = Guid.Parse((string)json["Uuid"]),
                FileName = filePath,
                Name = Path.GetFileNameWithoutExtension(filePath),
                Nodes = (json["Nodes"] ?? new JArray()).Select(ReadNode).ToList(),
                NodeLibraryDependencies = (json["NodeLibraryDependencies"] ?? new JArray())
                    .Where(dependency => (string)dependency["ReferenceType"] == "Package")
                    .Select(dependency => new PackageDependencyInfo((string)dependency["Name"], Version.Parse((string)dependency["Version"]))
                    {
                        // Only the name is compared, so a package loaded at another version still
                        // counts as Loaded here, where Dynamo marks it IncorrectVersion.
                        State = loaded.Contains((string)dependency["Name"]) ? PackageDependencyState.Loaded : PackageDependencyState.Missing
                    })
                    .ToList()
            };
        }

        private NodeModel ReadNode(JToken json)
        {
            NodeModel node;
            if (NodeModel.IsOfType<Filename>(json))
            {
                node = new Filename { HintPath = (string)json["HintPath"], Value = (string)json["HintPath"] };
            }
            else if (NodeModel.IsOfType<Function>(json))
            {
                node = new Function { Definition = CustomNodeManager.GetDefinition(Guid.Parse((string)json["FunctionSignature"])) };
            }
            else
            {
                node = new NodeModel();
            }
            node.GUID = Guid.Parse((string)json["Id"]);
            node.Name = (string)json["Name"];
            node.IsFrozen = (bool?)json["IsFrozen"] ?? false;
            node.IsSetAsOutput = (bool?)json["IsSetAsOutput"] ?? false;
            return node;
        }
    }
}
