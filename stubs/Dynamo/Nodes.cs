// Stand-in for the Dynamo host, not Dynamo: the nodes of a graph.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dynamo.Graph.Nodes
{
    public class NodeModel
    {
        [JsonProperty("Id")]
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsSetAsOutput { get; set; }

        /// <summary>
        /// Whether a node of a .dyn or .dyf is of the given type, by the name its ConcreteType starts with.
        /// </summary>
        internal static bool IsOfType<T>(JToken node)
        {
            return ((string)node["ConcreteType"])?.Split(',')[0].Trim() == typeof(T).FullName;
        }
    }
}

namespace Dynamo.Graph.Nodes.CustomNodes
{
    public class Function : NodeModel
    {
        [JsonIgnore]
        public CustomNodeDefinition Definition { get; set; }
    }
}

namespace CoreNodeModels.Input
{
    public class Filename : Dynamo.Graph.Nodes.NodeModel
    {
        public string HintPath { get; set; }
        public string Value { get; set; }
    }
}
