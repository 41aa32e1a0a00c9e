// Stand-in for the Dynamo host, not Dynamo: the interfaces of its preferences, paths and custom node manager.
using System;
using System.Collections.Generic;
using Dynamo.Graph.Workspaces;

namespace Dynamo.Interfaces
{
    public interface IPreferences
    {
        List<string> CustomPackageFolders { get; set; }
    }

    public interface IPathManager
    {
        string DefaultPackagesDirectory { get; }
        IEnumerable<string> PackagesDirectories { get; }
        string CommonDataDirectory { get; }
        string DefaultUserDefinitions { get; }
        IEnumerable<string> DefinitionDirectories { get; }
    }

    public interface ICustomNodeManager
    {
        bool TryGetFunctionWorkspace(Guid id, bool isTestMode, out ICustomNodeWorkspaceModel ws);
    }
}
