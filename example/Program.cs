// The host's part, played by the Dynamo stand-in: start it over a user folder, open a script, call Pack & Go.
using System;
using System.IO;
using Dynamo.Models;
using GenerativeDesign.Dynamo.PackAndGo;

if (args.Length < 3)
{
    Console.WriteLine("usage: export <dynamo-user-folder> <script.dyn>");
    return 1;
}

var script = Path.GetFullPath(args[2]);
var model = DynamoModel.Start(Path.GetFullPath(args[1]));
var manager = new PackAndGoManager(model, model.CustomNodeManager, model.PreferenceSettings, model.PathManager, model.Logger);

switch (args[0])
{
    case "export":
        model.OpenFileFromPath(script);
        var result = manager.Export(model.CurrentWorkspace, true);
        Console.WriteLine($"{result.Status}: {result.Message}");
        var dependencies = manager.GetDependenciesDirectory(script);
        foreach (var file in dependencies?.GetFiles("*", SearchOption.AllDirectories) ?? Array.Empty<FileInfo>())
        {
            Console.WriteLine(Path.GetRelativePath(dependencies.FullName, file.FullName));
        }
        return 0;
    default:
        Console.WriteLine($"unknown command: {args[0]}");
        return 1;
}
