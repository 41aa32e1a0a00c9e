/*
 * Builds throwaway Dynamo setups on disk for the export tests: a user folder holding packages/ and
 * definitions/, a work folder for scripts, and helpers that write pkg.json, .dyf and .dyn files as
 * JSON. The node helpers return anonymous objects that CustomNode and Script serialize into Nodes
 * arrays. Start reads the definition and package folders, so a test writes those first and calls
 * Start afterwards. Dispose removes the whole temp tree.
 */
using System;
using System.IO;
using System.Linq;
using Dynamo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenerativeDesign.Dynamo.PackAndGo.Tests
{
    /// <summary>
    /// A temp folder with a Dynamo user folder (packages/, definitions/) and a work folder for scripts.
    /// </summary>
    public sealed class DynamoFolder : IDisposable
    {
        /// <summary>
        /// Each instance makes a fresh temp folder; User and Work are only paths and exist once
        /// something is written under them.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("packandgo").FullName;
        public string User => Path.Combine(Root, "user");
        public string Work => Path.Combine(Root, "work");

        /// <summary>
        /// Each call starts a new model, so a second call sees packages and definitions added since
        /// the first one.
        /// </summary>
        public (DynamoModel model, PackAndGoManager manager) Start()
        {
            var model = DynamoModel.Start(User);
            return (model, new PackAndGoManager(model, model.CustomNodeManager, model.PreferenceSettings, model.PathManager, model.Logger));
        }

        public string Package(string name, string version, string parent = null)
        {
            var folder = Directory.CreateDirectory(Path.Combine(parent ?? Path.Combine(User, "packages"), name)).FullName;
            Write(Path.Combine(folder, "pkg.json"), new { name, version, node_libraries = new[] { $"{name}, Version={version}.0" } });
            return folder;
        }

        /// <summary>
        /// Each use becomes a Function node whose FunctionSignature is that definition's id, so
        /// Outer using Inner points at Inner's Uuid.
        /// </summary>
        public Guid CustomNode(string folder, string name, params Guid[] uses)
        {
            var id = Guid.NewGuid();
            Write(Path.Combine(folder, name + ".dyf"), new { Uuid = id, Name = name, Nodes = uses.Select(Function) });
            return id;
        }

        public string Script(string name, object[] nodes, params string[] packages)
        {
            var path = Path.Combine(Work, name + ".dyn");
            var dependencies = packages.Select(p => new { Name = p.Split('@')[0], Version = p.Split('@')[1], ReferenceType = "Package" });
            Write(path, new { Uuid = Guid.NewGuid(), Name = name, Nodes = nodes, NodeLibraryDependencies = dependencies });
            return path;
        }

        /// <summary>
        /// The part of ConcreteType before the comma equals the type's FullName, which is what
        /// NodeModel.IsOfType compares.
        /// </summary>
        public static object Function(Guid definition) => new
        {
            ConcreteType = "Dynamo.Graph.Nodes.CustomNodes.Function, DynamoCore",
            Id = Guid.NewGuid(),
            FunctionSignature = definition
        };

        /// <summary>
        /// IsSetAsOutput is true, so the node also appears under Outputs when the workspace is
        /// written.
        /// </summary>
        public static object Filename(string path, bool isFrozen = false) => new
        {
            ConcreteType = "CoreNodeModels.Input.Filename, CoreNodeModels",
            Id = Guid.NewGuid(),
            Name = Path.GetFileName(path),
            HintPath = path,
            IsFrozen = isFrozen,
            IsSetAsOutput = true
        };

        /// <summary>
        /// A string content is serialized as a JSON string, so "x,y" lands in the file with its
        /// quotes.
        /// </summary>
        public static void Write(string path, object content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// Every file below folder, relative to it and sorted, so whole folder contents compare as
        /// arrays.
        /// </summary>
        public static string[] Files(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f)).Order().ToArray();
        }

        /// <summary>
        /// The recursive delete also removes any .Dependencies folders that exports made under
        /// Work.
        /// </summary>
        public void Dispose() => Directory.Delete(Root, true);
    }
}
