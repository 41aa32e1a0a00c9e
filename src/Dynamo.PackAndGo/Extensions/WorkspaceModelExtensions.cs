/*
 * Produces a JSON object for a Dynamo workspace. The workspace model is serialized with write
 * converters, and every "$type" in that text is renamed to "ConcreteType". The current workspace
 * view model is serialized on its own and attached to the result as "View". Output entries that
 * belong to frozen nodes then have their type and initial value erased. ReplaceTypeDeclarations
 * swaps the type key in either direction, so text can be converted back with fromServer set to
 * true.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System;

using Dynamo.Graph.Workspaces;
using Dynamo.ViewModels;
using Dynamo.Wpf.ViewModels.Core.Converters;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Globalization;

namespace GenerativeDesign.Dynamo.PackAndGo.Extensions
{
    public static class WorkspaceModelExtensions
    {
        /// <summary>
        /// Export the in-memory graph as JSON.
        /// The write converters are applied to the workspace appropriately for each element.
        /// </summary>
        /// <param name="graph">A workspace model</param>
        /// <param name="dynamoViewModel">A view model providing the engine controller and the current workspace view.</param>
        public static JObject GetGraphJSON(this IWorkspaceModel graph, DynamoViewModel dynamoViewModel)
        {
            var jsonSerializerSettings = new JsonSerializerSettings()
            {
                Error = (sender, args) =>
                {
                    // Marking each error as handled and printing it makes the serializer skip a
                    // failing member rather than stop the whole export.
                    args.ErrorContext.Handled = true;
                    System.Console.WriteLine(args.ErrorContext.Error);
                },
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.Indented,
                Culture = System.Globalization.CultureInfo.InvariantCulture,
                Converters = new List<JsonConverter>()
                {
                    new ConnectorConverter(null),
                    new WorkspaceWriteConverter(dynamoViewModel.EngineController),
                    new DummyNodeWriteConverter(),
                    new TypedParameterConverter(),
                    new LinterManagerConverter(null),
                    new NodeLibraryDependencyConverter(null)
                },
                ReferenceResolverProvider = () => new IdReferenceResolver()
            };
            // The swap works on raw text, so it also changes "$type" where it appears inside
            // string values.
            var workSpaceJsonText = ReplaceTypeDeclarations(JsonConvert.SerializeObject(graph, jsonSerializerSettings));

            var graphViewSerializerSettings = new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    args.ErrorContext.Handled = true;
                    Console.WriteLine(args.ErrorContext.Error);
                },
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.Indented,
                Culture = CultureInfo.InvariantCulture,
                Converters = new List<JsonConverter>()
                {
                    new WorkspaceViewWriteConverter(),
                    new AnnotationViewModelConverter()
                }
            };

            // The view comes from the view model's current space, not from the graph argument, and
            // its "$type" keys are left unrenamed.
            var graphCanvasJsonText = JsonConvert.SerializeObject(dynamoViewModel.CurrentSpaceViewModel, graphViewSerializerSettings);

            var workSpaceSerializedObject = JObject.Parse(workSpaceJsonText);
            var graphCanvasSerializedObject = JToken.Parse(graphCanvasJsonText);

            // JObject.Add throws if the workspace JSON already has a "View" property.
            workSpaceSerializedObject.Add("View", graphCanvasSerializedObject);

            // Get the ids of frozen nodes, so we can erase the content of their outputs.
            HashSet<string> frozenNodeIds = new HashSet<string>(
                graph.Nodes.Where(x => x.IsFrozen).Select(x => x.GUID.ToString().Replace("-", string.Empty)));

            // Each output entry's "Id" is compared against the frozen set. A GUID such as
            // 1a2b3c4d-0000-... becomes 1a2b3c4d0000... once its hyphens are removed, and must
            // match in that form.
            foreach (var outputBlock in workSpaceSerializedObject.GetValue("Outputs"))
            {
                string id = outputBlock["Id"].ToString();
                if (frozenNodeIds.Contains(id))
                {
                    // The frozen node's stored value is dropped from the export and marked with
                    // the type "unknown".
                    outputBlock["Type"] = "unknown";
                    outputBlock["InitialValue"] = "";
                }
            }

            return workSpaceSerializedObject;
        }

        /// <summary>
        /// When fromServer is false, "$type" becomes "ConcreteType". When it is true,
        /// "ConcreteType" becomes a literal "$type".
        /// </summary>
        internal static string ReplaceTypeDeclarations(string json, bool fromServer = false)
        {
            var modifiedJson = json;
            if (fromServer)
            {
                var regex = new Regex("ConcreteType");
                modifiedJson = regex.Replace(modifiedJson, @"$type");
            }
            else
            {
                // The dollar sign is escaped because, unescaped, it is a regex end-of-input
                // anchor.
                var regex = new Regex(@"\$type");
                modifiedJson = regex.Replace(modifiedJson, "ConcreteType");
            }
            return modifiedJson;
        }
    }
}
