// Stand-in for the Dynamo host, not Dynamo: workspaces and the package dependencies of a graph.
using System;
using System.Collections.Generic;
using Dynamo.Engine;
using Dynamo.Graph.Nodes;

namespace Dynamo.Graph.Workspaces
{
    public interface IWorkspaceModel
    {
        IEnumerable<NodeModel> Nodes { get; }
    }

    public interface ICustomNodeWorkspaceModel
    {
        string FileName { get; }
    }

    public interface IPackageInfo
    {
        string Name { get; }
        Version Version { get; }
    }

    public class WorkspaceModel : IWorkspaceModel
    {
        public Guid Guid { get; set; }
        public string FileName { get; set; }
        public string Name { get; set; }
        public IEnumerable<NodeModel> Nodes { get; set; } = new List<NodeModel>();
        public IEnumerable<PackageDependencyInfo> NodeLibraryDependencies { get; set; } = new List<PackageDependencyInfo>();
    }

    public class HomeWorkspaceModel : WorkspaceModel
    {
        public HomeWorkspaceModel(EngineController engineController)
        {
            EngineController = engineController;
        }

        public EngineController EngineController { get; }
    }

    public class CustomNodeWorkspaceModel : WorkspaceModel, ICustomNodeWorkspaceModel
    {
    }

    /// <summary>
    /// This stub has only two states; Dynamo's enum also has others, such as IncorrectVersion.
    /// </summary>
    public enum PackageDependencyState
    {
        Loaded,
        Missing
    }

    public class PackageDependencyInfo : IPackageInfo
    {
        public PackageDependencyInfo(string name, Version version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }
        public Version Version { get; }
        public PackageDependencyState State { get; set; }
    }
}
