// Stand-in for the Dynamo host, not Dynamo: preferences, paths, custom node manager and change notification.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Nodes.CustomNodes;
using Dynamo.Graph.Workspaces;
using Dynamo.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dynamo.Core
{
    /// <summary>
    /// CommonDataDirectory is placed inside the user folder in this stub, while in Dynamo it is a
    /// machine-wide common data folder, separate from the user data folder.
    /// </summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class PreferenceSettings : IPreferences
    {
        public List<string> CustomPackageFolders { get; set; } = new List<string>();
    }

    /// <summary>
    /// The folders of a user folder: packages/ and definitions/ are the defaults, the package folders come from the preferences.
    /// </summary>
    public class PathManager : IPathManager
    {
        private readonly IPreferences preferences;

        public PathManager(string userFolder, IPreferences preferences)
        {
            this.preferences = preferences;
            DefaultPackagesDirectory = Path.Combine(userFolder, "packages");
            DefaultUserDefinitions = Path.Combine(userFolder, "definitions");
            CommonDataDirectory = Path.Combine(userFolder, "common");
        }

        public string DefaultPackagesDirectory { get; }
        public IEnumerable<string> PackagesDirectories => preferences.CustomPackageFolders;
        public string CommonDataDirectory { get; }
        public string DefaultUserDefinitions { get; }
        public IEnumerable<string> DefinitionDirectories => new[] { DefaultUserDefinitions };
    }

    public class CustomNodeManager : ICustomNodeManager
    {
        public Dictionary<Guid, CustomNodeInfo> NodeInfos { get; } = new Dictionary<Guid, CustomNodeInfo>();

        /// <summary>
        /// Registers a .dyf by the Uuid and Name it holds, without loading its graph.
        /// </summary>
        public bool AddUninitializedCustomNode(string file, bool isTestMode, out CustomNodeInfo info)
        {
            info = null;
            try
            {
                var json = JObject.Parse(File.ReadAllText(file));
                info = new CustomNodeInfo(Guid.Parse((string)json["Uuid"]), (string)json["Name"], file);
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is ArgumentException || ex is FormatException)
            {
                return false;
            }
            NodeInfos[info.FunctionId] = info;
            return true;
        }

        public bool TryGetFunctionWorkspace(Guid id, bool isTestMode, out ICustomNodeWorkspaceModel ws)
        {
            // The workspace built here carries only the id, name and path, with no nodes; Dynamo
            // opens and initializes the graph of the .dyf instead.
            ws = NodeInfos.TryGetValue(id, out var info)
                ? new CustomNodeWorkspaceModel { Guid = id, Name = info.Name, FileName = info.Path }
                : null;
            return ws != null;
        }

        /// <summary>
        /// The definition of a custom node, with every custom node that its .dyf uses, all the way down.
        /// </summary>
        internal CustomNodeDefinition GetDefinition(Guid id, ISet<Guid> seen = null)
        {
            seen ??= new HashSet<Guid> { id };
            var dependencies = new List<CustomNodeDefinition>();
            if (NodeInfos.TryGetValue(id, out var info))
            {
                foreach (var used in UsedFunctionIds(JObject.Parse(File.ReadAllText(info.Path))).Where(seen.Add))
                {
                    var definition = GetDefinition(used, seen);
                    dependencies.Add(definition);
                    dependencies.AddRange(definition.Dependencies);
                }
            }
            return new CustomNodeDefinition(id, dependencies);
        }

        internal static IEnumerable<Guid> UsedFunctionIds(JObject graph)
        {
            return (graph["Nodes"] ?? new JArray())
                .Where(NodeModel.IsOfType<Function>)
                .Select(node => Guid.Parse((string)node["FunctionSignature"]));
        }
    }
}
