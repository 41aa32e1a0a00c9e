// Stand-in for the Dynamo host, not Dynamo: the converters that write a workspace as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreNodeModels.Input;
using Dynamo.Engine;
using Dynamo.Graph.Nodes;
using Dynamo.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dynamo.Graph.Workspaces
{
    /// <summary>
    /// A converter of something that the stand-in has no type for: it converts nothing.
    /// </summary>
    public abstract class NothingConverter : JsonConverter
    {
        /// <summary>
        /// Converters derived from this one never take part in serialization here, while Dynamo's
        /// ConnectorConverter and the others read and write their types.
        /// </summary>
        public override bool CanConvert(Type objectType) => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// A converter that only writes objects of type T.
    /// </summary>
    public abstract class WriteConverter<T> : JsonConverter
    {
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => throw new NotSupportedException();
    }

    public class ConnectorConverter : NothingConverter
    {
        public ConnectorConverter(ILogger logger) { }
    }

    public class DummyNodeWriteConverter : NothingConverter { }

    public class TypedParameterConverter : NothingConverter { }

    public class LinterManagerConverter : NothingConverter
    {
        public LinterManagerConverter(ILogger logger) { }
    }

    /// <summary>
    /// Writes a workspace: Uuid, Name, Nodes, Inputs, Outputs (the nodes set as output, with their value) and NodeLibraryDependencies.
    /// </summary>
    public class WorkspaceWriteConverter : WriteConverter<WorkspaceModel>
    {
        public WorkspaceWriteConverter(EngineController engineController) { }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var workspace = (WorkspaceModel)value;
            writer.WriteStartObject();
            writer.WritePropertyName("Uuid");
            writer.WriteValue(workspace.Guid.ToString());
            writer.WritePropertyName("Name");
            writer.WriteValue(workspace.Name);
            writer.WritePropertyName("Nodes");
            serializer.Serialize(writer, workspace.Nodes.ToList());
            writer.WritePropertyName("Inputs");
            writer.WriteStartArray();
            // Inputs is always an empty array here, while Dynamo lists the nodes marked as inputs.
            writer.WriteEndArray();
            writer.WritePropertyName("Outputs");
            serializer.Serialize(writer, workspace.Nodes.Where(node => node.IsSetAsOutput).Select(node =>
            {
                var nodeValue = (node as Filename)?.Value;
                return new { Id = node.GUID.ToString("N"), node.Name, Type = nodeValue is null ? "unknown" : "string", InitialValue = nodeValue ?? "" };
            }).ToList());
            writer.WritePropertyName("NodeLibraryDependencies");
            serializer.Serialize(writer, workspace.NodeLibraryDependencies?.ToList());
            writer.WriteEndObject();
        }
    }

    public class NodeLibraryDependencyConverter : WriteConverter<PackageDependencyInfo>
    {
        public NodeLibraryDependencyConverter(ILogger logger) { }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var dependency = (PackageDependencyInfo)value;
            serializer.Serialize(writer, new { dependency.Name, Version = dependency.Version.ToString(), ReferenceType = "Package" });
        }
    }

    /// <summary>
    /// Resolves references by id: a node's GUID, or a new id for anything else.
    /// </summary>
    public class IdReferenceResolver : IReferenceResolver
    {
        private readonly Dictionary<string, object> references = new Dictionary<string, object>();

        public void AddReference(object context, string reference, object value) => references[reference] = value;

        public string GetReference(object context, object value)
        {
            var reference = references.FirstOrDefault(pair => ReferenceEquals(pair.Value, value)).Key;
            if (reference is null)
            {
                reference = value is NodeModel node ? node.GUID.ToString() : Guid.NewGuid().ToString();
                references[reference] = value;
            }
            return reference;
        }

        public bool IsReferenced(object context, object value) => references.ContainsValue(value);

        public object ResolveReference(object context, string reference) => references.TryGetValue(reference, out var value) ? value : null;
    }
}
