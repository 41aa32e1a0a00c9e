/*
 * Opens a graph of two Filename input nodes, one of them frozen, and checks the JSON built from
 * its workspace: the frozen node's output has type unknown and an empty initial value, the live
 * one keeps type string and its full path, and both nodes and both node views remain.
 */
using System.IO;
using System.Linq;
using Dynamo.ViewModels;
using GenerativeDesign.Dynamo.PackAndGo.Extensions;
using Xunit;
using static GenerativeDesign.Dynamo.PackAndGo.Tests.DynamoFolder;

namespace GenerativeDesign.Dynamo.PackAndGo.Tests
{
    public class GraphJsonTests
    {
        [Fact]
        public void GraphJsonEmptiesTheOutputsOfFrozenNodesOnly()
        {
            using var folder = new DynamoFolder();
            var frozen = Path.Combine(folder.Work, "frozen.csv");
            var live = Path.Combine(folder.Work, "live.csv");
            var script = folder.Script("graph", new[] { Filename(frozen, isFrozen: true), Filename(live) });
            var (model, _) = folder.Start();
            model.OpenFileFromPath(script);

            var json = model.CurrentWorkspace.GetGraphJSON(new DynamoViewModel(model));

            // Outputs are keyed by file name, so each can be compared as one type and initial
            // value pair.
            var outputs = json["Outputs"].ToDictionary(o => (string)o["Name"], o => ((string)o["Type"], (string)o["InitialValue"]));
            Assert.Equal(("unknown", ""), outputs["frozen.csv"]);
            Assert.Equal(("string", live), outputs["live.csv"]);
            Assert.All(json["Nodes"], node => Assert.StartsWith("CoreNodeModels.Input.Filename", (string)node["ConcreteType"]));
            Assert.Equal(2, json["View"]["NodeViews"].Count());
        }
    }
}
