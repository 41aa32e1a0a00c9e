/*
 * Exercises the dependency check that runs on a script. PackedScript builds a script whose side
 * folder holds a package and custom nodes. Open starts Dynamo with a resolve callback that records
 * whether the user was asked and answers with a chosen resolve type. Loaded lists what was loaded
 * afterwards. Tests cover loading with Transient, loading nothing with None, asking nothing when
 * matching dependencies already sit in user folders or the path is a custom node, and the dialog
 * view model's options and change notification.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dynamo.Models;
using Dynamo.PackageManager;
using GenerativeDesign.Dynamo.PackAndGo.Enums;
using GenerativeDesign.Dynamo.PackAndGo.ViewModels;
using Xunit;

namespace GenerativeDesign.Dynamo.PackAndGo.Tests
{
    public class ResolveDependenciesTests
    {
        // A script whose .Dependencies folder holds the package Geometry 1.2.0 (with the custom node Box) and the custom node Local.
        private static string PackedScript(DynamoFolder folder)
        {
            var script = folder.Script("site", System.Array.Empty<object>());
            var packed = Path.Combine(folder.Work, "site.Dependencies");
            // Package gets the side folder's packages directory as its root, and Box is written to
            // a dyf subfolder of the path it returns.
            folder.CustomNode(Path.Combine(folder.Package("Geometry", "1.2.0", Path.Combine(packed, "packages")), "dyf"), "Box");
            folder.CustomNode(Path.Combine(packed, "definitions"), "Local");
            return script;
        }

        /// <summary>
        /// Starts a fresh model and package manager and swaps in a resolve callback, so the test
        /// sees whether the user would be asked and what they answer. Only then is the script
        /// checked.
        /// </summary>
        private static (DynamoModel model, bool asked) Open(DynamoFolder folder, string script, DependenciesResolveType choice)
        {
            var (model, manager) = folder.Start();
            var asked = false;
            manager.OnResolveDependencies = () => { asked = true; return choice; };
            manager.CheckIfWorkspaceHasExistingDependenciesAndResolve(script);
            return (model, asked);
        }

        private static IEnumerable<string> Loaded(DynamoModel model)
        {
            // Packages come first as name and version, then custom node names, sorted so the order
            // is stable for the equality checks. For example, Transient gives Geometry 1.2.0, Box,
            // Local.
            return model.GetPackageManagerExtension().PackageLoader.LocalPackages.Select(p => $"{p.Name} {p.VersionName}")
                .Concat(model.CustomNodeManager.NodeInfos.Values.Select(n => n.Name).Order());
        }

        [Fact]
        public void TransientLoadsTheMissingPackagesAndCustomNodes()
        {
            using var folder = new DynamoFolder();

            var (model, asked) = Open(folder, PackedScript(folder), DependenciesResolveType.Transient);

            Assert.True(asked);
            Assert.Equal(new[] { "Geometry 1.2.0", "Box", "Local" }, Loaded(model));
        }

        [Fact]
        public void NoneLoadsNothing()
        {
            using var folder = new DynamoFolder();

            var (model, asked) = Open(folder, PackedScript(folder), DependenciesResolveType.None);

            Assert.True(asked);
            Assert.Empty(Loaded(model));
        }

        [Fact]
        public void OnlyAMissingOrOlderDependencyAsks()
        {
            using var folder = new DynamoFolder();
            var script = PackedScript(folder);
            // A same-named custom node and a same-version package in the user locations make the
            // packed copies redundant, so no question is asked.
            folder.CustomNode(Path.Combine(folder.User, "definitions"), "Local");
            folder.Package("Geometry", "1.2.0");
            Assert.False(Open(folder, script, DependenciesResolveType.Transient).asked);

            // Placing Geometry 1.0.0, older than the packed 1.2.0, makes the same script ask
            // again.
            folder.Package("Geometry", "1.0.0");
            Assert.True(Open(folder, script, DependenciesResolveType.Transient).asked);
        }

        [Fact]
        public void ACustomNodePathAsksNothing()
        {
            using var folder = new DynamoFolder();
            // The .dyf copy shares the script's name and side folder, so only the extension
            // differs from the Transient case that asks.
            var definition = Path.ChangeExtension(PackedScript(folder), ".dyf");
            File.Copy(Path.ChangeExtension(definition, ".dyn"), definition);

            Assert.False(Open(folder, definition, DependenciesResolveType.Transient).asked);
        }

        [Fact]
        public void TheDialogOffersNoneAndPermanentStartingAtNone()
        {
            var viewModel = new DependenciesResolveViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            Assert.Equal(new[] { DependenciesResolveType.None, DependenciesResolveType.Permanent }, viewModel.Options);
            Assert.Equal(DependenciesResolveType.None, viewModel.Selection);
            viewModel.Selection = DependenciesResolveType.Permanent;
            // Setting Selection raises exactly one PropertyChanged, and it names Selection.
            Assert.Equal(new[] { nameof(viewModel.Selection) }, changed);
        }
    }
}
