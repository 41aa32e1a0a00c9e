// Stand-in for the Dynamo host, not Dynamo: the view models of the model and its current workspace, without WPF.
using System.Linq;
using Dynamo.Engine;
using Dynamo.Graph.Workspaces;
using Dynamo.Models;
using Dynamo.ViewModels;
using Newtonsoft.Json;

namespace Dynamo.ViewModels
{
    public class DynamoViewModel
    {
        private readonly DynamoModel model;

        public DynamoViewModel(DynamoModel model)
        {
            this.model = model;
        }

        public EngineController EngineController => model.EngineController;

        public WorkspaceViewModel CurrentSpaceViewModel => new WorkspaceViewModel(model.CurrentWorkspace);
    }

    public class WorkspaceViewModel
    {
        public WorkspaceViewModel(WorkspaceModel model)
        {
            Model = model;
        }

        public WorkspaceModel Model { get; }
    }
}

namespace Dynamo.Wpf.ViewModels.Core.Converters
{
    /// <summary>
    /// Writes the view of a workspace: the view of each node (Id, Name).
    /// </summary>
    public class WorkspaceViewWriteConverter : WriteConverter<WorkspaceViewModel>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only Id and Name per node; Dynamo also writes node positions, cameras and
            // annotations.
            var nodeViews = ((WorkspaceViewModel)value).Model.Nodes.Select(node => new { Id = node.GUID.ToString("N"), node.Name });
            serializer.Serialize(writer, new { NodeViews = nodeViews.ToList() });
        }
    }

    public class AnnotationViewModelConverter : NothingConverter { }
}
