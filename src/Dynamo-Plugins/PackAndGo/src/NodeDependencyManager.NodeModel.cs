using Dynamo.Graph.Nodes;

namespace GenerativeDesign.Dynamo.PackAndGo
{
    public partial class NodeDependencyManager
    {
        // A node whose type comes from a package's assembly depends on that package
        public void CollectNodeModelDependencyInfo(NodeModel node)
        {
            MapPackageNameToInfo(node.GetType().Assembly.Location);
        }
    }
}
