/*
 * Runs pack-and-go exports end to end on temp folders and checks the .Dependencies folder written
 * beside each script. Each test builds packages, custom nodes and data files with DynamoFolder,
 * starts a fresh model, opens the script and calls Export. The re-export tests export the same
 * script name twice to see how the earlier folder is replaced or kept. The last two tests call
 * PackagePathInfo.LoadFromFile and the DirectoryInfo.CopyTo extension directly.
 */
using System;
using System.IO;
using System.Linq;
using CoreNodeModels.Input;
using Dynamo.Models;
using GenerativeDesign.Dynamo.PackAndGo.Extensions;
using GenerativeDesign.Dynamo.PackAndGo.Models;
using GenerativeDesign.Dynamo.PackAndGo.Studies;
using Xunit;
using static GenerativeDesign.Dynamo.PackAndGo.Tests.DynamoFolder;

namespace GenerativeDesign.Dynamo.PackAndGo.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The model is returned too, because Export changes node values such as Filename.HintPath
        /// in its current workspace.
        /// </summary>
        private static (StudyExportResult result, DynamoModel model) Export(DynamoFolder folder, string script)
        {
            var (model, manager) = folder.Start();
            model.OpenFileFromPath(script);
            return (manager.Export(model.CurrentWorkspace, true), model);
        }

        [Fact]
        public void ExportPacksPackagesDefinitionsAndFiles()
        {
            using var folder = new DynamoFolder();
            // Box sits in the package's dyf/ folder, so it comes through Geometry; Outer and Inner
            // are loose definitions.
            var box = folder.CustomNode(Path.Combine(folder.Package("Geometry", "1.2.0"), "dyf"), "Box");
            var definitions = Path.Combine(folder.User, "definitions");
            // The script names only Outer, so Inner is packed only because Outer's .dyf uses it.
            var outer = folder.CustomNode(definitions, "Outer", folder.CustomNode(definitions, "Inner"));
            var points = Path.Combine(folder.Work, "points.csv");
            Write(points, "x,y");
            var script = folder.Script("site", new[] { Function(box), Function(outer), Filename(points) });

            var (result, model) = Export(folder, script);

            Assert.Equal(ExportStatus.Completed, result.Status);
            var packed = Path.Combine(folder.Work, "site.Dependencies");
            // A package is copied as its folder, loose definitions go flat into definitions/, and
            // data files go into files/.
            Assert.Equal(
                new[] { "definitions/Inner.dyf", "definitions/Outer.dyf", "files/points.csv", "packages/Geometry/dyf/Box.dyf", "packages/Geometry/pkg.json" },
                Files(packed));
            // After the export, the Filename node points at its copy inside the packed folder
            // rather than at work/points.csv.
            Assert.Equal(Path.Combine(packed, "files", "points.csv"), model.CurrentWorkspace.Nodes.OfType<Filename>().Single().HintPath);
        }

        [Fact]
        public void ReExportReplacesAChangedPackageAndDropsWhatIsNoLongerUsed()
        {
            using var folder = new DynamoFolder();
            var geometry = folder.Package("Geometry", "1.0.0");
            var box = folder.CustomNode(Path.Combine(geometry, "dyf"), "Box");
            var mesh = folder.CustomNode(Path.Combine(folder.Package("Mesh", "1.0.0"), "dyf"), "Mesh");
            var local = folder.CustomNode(Path.Combine(folder.User, "definitions"), "Local");
            Export(folder, folder.Script("site", new[] { Function(box), Function(mesh), Function(local) }));

            // This rewrites only Geometry's pkg.json to 2.0.0 and keeps dyf/Box.dyf, so the second
            // Start loads the new version.
            folder.Package("Geometry", "2.0.0");
            // The same name, site, sends this export into the same site.Dependencies, now using
            // only Box.
            var (result, _) = Export(folder, folder.Script("site", new[] { Function(box) }));

            Assert.Equal(ExportStatus.Completed, result.Status);
            var packed = Path.Combine(folder.Work, "site.Dependencies");
            // Mesh and Local from the first export are gone, and the Geometry copy carries the new
            // version.
            Assert.Equal(new[] { "packages/Geometry/dyf/Box.dyf", "packages/Geometry/pkg.json" }, Files(packed));
            Assert.Equal(new Version(2, 0, 0), PackagePathInfo.LoadFromFile(Path.Combine(packed, "packages", "Geometry", "pkg.json")).Version);
        }

        [Fact]
        public void ExportPacksIronPythonWhenTheScriptDependsOnIt()
        {
            using var folder = new DynamoFolder();
            var ironPython = folder.Package("DynamoIronPython2.7", "2.5.0");
            Write(Path.Combine(ironPython, "bin", "DSIronPython.dll"), "");

            // The script has no nodes, so the package is reached only through its
            // NodeLibraryDependencies entry, and its bin/ folder must come along.
            var (result, _) = Export(folder, folder.Script("python", Array.Empty<object>(), "DynamoIronPython2.7@2.5.0"));

            Assert.Equal(ExportStatus.Completed, result.Status);
            Assert.Contains("packages/DynamoIronPython2.7/bin/DSIronPython.dll", Files(Path.Combine(folder.Work, "python.Dependencies")));
        }

        [Fact]
        public void AFailedExportLeavesTheEarlierFolderAsItWas()
        {
            using var folder = new DynamoFolder();
            var local = folder.CustomNode(Path.Combine(folder.User, "definitions"), "Local");
            var points = Path.Combine(folder.Work, "points.csv");
            Write(points, "x,y");
            Export(folder, folder.Script("site", new[] { Function(local), Filename(points) }));
            var packed = Path.Combine(folder.Work, "site.Dependencies");
            var before = Files(packed);

            // The only node names a file that does not exist, so this second export of site fails.
            var (result, _) = Export(folder, folder.Script("site", new[] { Filename(Path.Combine(folder.Work, "missing.csv")) }));

            Assert.Equal(ExportStatus.Failed, result.Status);
            Assert.Contains("missing.csv", result.Message);
            // The folder from the first export, with Local and points.csv, is still there
            // unchanged after the failure.
            Assert.Equal(before, Files(packed));
        }

        [Fact]
        public void PackagePathInfoReadsPkgJsonAndRefusesAMissingOne()
        {
            using var folder = new DynamoFolder();
            var package = folder.Package("Geometry", "1.2.0");

            var info = PackagePathInfo.LoadFromFile(Path.Combine(package, "pkg.json"));

            Assert.Equal(("Geometry", new Version(1, 2, 0), package), (info.Name, info.Version, info.Path));
            Assert.Equal("Geometry", info.NodeLibraries.Single().Name);
            // A folder without pkg.json throws FileNotFoundException rather than giving null.
            Assert.Throws<FileNotFoundException>(() => PackagePathInfo.LoadFromFile(Path.Combine(folder.Root, "pkg.json")));
        }

        [Fact]
        public void CopyToCopiesSubFoldersAndRefusesAMissingSource()
        {
            using var folder = new DynamoFolder();
            Write(Path.Combine(folder.Root, "source", "bin", "a.dll"), "");
            var target = new DirectoryInfo(Path.Combine(folder.Root, "target"));

            // The target does not exist beforehand, so CopyTo has to create it along with bin/.
            new DirectoryInfo(Path.Combine(folder.Root, "source")).CopyTo(target, true);

            Assert.Equal(new[] { "bin/a.dll" }, Files(target.FullName));
            var missing = Path.Combine(folder.Root, "missing");
            // The message must match exactly, including the full missing path.
            var error = Assert.Throws<ArgumentException>(() => new DirectoryInfo(missing).CopyTo(target, true));
            Assert.Equal($"Unable to find directory: {missing}", error.Message);
        }
    }
}
