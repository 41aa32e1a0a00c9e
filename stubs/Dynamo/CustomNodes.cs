// Stand-in for the Dynamo host, not Dynamo: what is known of a custom node.
using System;
using System.Collections.Generic;

namespace Dynamo
{
    public class CustomNodeInfo
    {
        public CustomNodeInfo(Guid functionId, string name, string path)
        {
            FunctionId = functionId;
            Name = name;
            Path = path;
        }

        public Guid FunctionId { get; }
        public string Name { get; }
        public string Path { get; }
    }

    public class CustomNodeDefinition
    {
        public CustomNodeDefinition(Guid functionId, IEnumerable<CustomNodeDefinition> dependencies)
        {
            FunctionId = functionId;
            Dependencies = dependencies;
        }

        public Guid FunctionId { get; }

        /// <summary>The custom nodes that this one uses, all the way down.</summary>
        public IEnumerable<CustomNodeDefinition> Dependencies { get; }
    }
}
