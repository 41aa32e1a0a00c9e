// The host's part, played by the Dynamo stand-in: start it over a user folder, open a script, call Pack & Go.
using System;
using System.IO;
using Dynamo.Models;
using Dynamo.PackageManager;
using Dynamo.ViewModels;
using GenerativeDesign.Dynamo.PackAndGo;
using GenerativeDesign.Dynamo.PackAndGo.Enums;
using GenerativeDesign.Dynamo.PackAndGo.Extensions;
using GenerativeDesign.Dynamo.PackAndGo.Properties;

// Since && binds tighter than ||, usage is shown for fewer than three arguments, or for "open"
// without its resolve type; for example, "open folder a.dyn" has three arguments and still fails.
if (args.Length < 3 || args[0] == "open" && args.Length < 4)
{
    Console.WriteLine("usage: export <dynamo-user-folder> <script.dyn>");
    Console.WriteLine("       open <dynamo-user-folder> <script.dyn> <None|Transient|Permanent>");
    Console.WriteLine("       json <dynamo-user-folder> <script.dyn>");
    return 1;
}

// Both paths are made absolute once, before the model starts, so later file access and relative
// paths don't rest on the working directory.
var script = Path.GetFullPath(args[2]);
var model = DynamoModel.Start(Path.GetFullPath(args[1]));
// The manager shares the model's custom node manager and path manager, so the listings below read
// the same state it changes.
var manager = new PackAndGoManager(model, model.CustomNodeManager, model.PreferenceSettings, model.PathManager, model.Logger);

switch (args[0])
{
    case "export":
        model.OpenFileFromPath(script);
        var result = manager.Export(model.CurrentWorkspace, true);
        Console.WriteLine($"{result.Status}: {result.Message}");
        // When no dependencies folder is returned, the empty array makes the loop list nothing, so
        // FullName is never read on null.
        var dependencies = manager.GetDependenciesDirectory(script);
        foreach (var file in dependencies?.GetFiles("*", SearchOption.AllDirectories) ?? Array.Empty<FileInfo>())
        {
            Console.WriteLine(Path.GetRelativePath(dependencies.FullName, file.FullName));
        }
        return 0;
    case "open":
        // Enum.Parse throws if the fourth argument is not a DependenciesResolveType name.
        var choice = Enum.Parse<DependenciesResolveType>(args[3]);
        // The callbacks must be set before the resolve call so it gets this fixed answer.
        manager.OnResolveDependencies = () =>
        {
            Console.WriteLine($"Asked how to resolve the missing dependencies: {choice}");
            return choice;
        };
        manager.OnResolveDependenciesFail = () => Console.WriteLine(Resources.ResolveDependencies_UI_Failed_To_Install_Dependencies);
        manager.CheckIfWorkspaceHasExistingDependenciesAndResolve(script);
        foreach (var package in model.GetPackageManagerExtension().PackageLoader.LocalPackages)
        {
            Console.WriteLine($"package {package.Name} {package.VersionName}");
        }
        foreach (var customNode in model.CustomNodeManager.NodeInfos.Values)
        {
            Console.WriteLine($"custom node {customNode.Name}");
        }
        return 0;
    case "json":
        model.OpenFileFromPath(script);
        // The view model is built here only to pass to GetGraphJSON.
        Console.WriteLine(model.CurrentWorkspace.GetGraphJSON(new DynamoViewModel(model)));
        return 0;
    default:
        // Unknown commands exit with 1, the same code as the usage error.
        Console.WriteLine($"unknown command: {args[0]}");
        return 1;
}
