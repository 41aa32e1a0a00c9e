/*
 * Outcome of a study export: either failed or completed.
 */
namespace GenerativeDesign.Dynamo.PackAndGo.Studies
{
    public enum ExportStatus
    {
        Failed, Completed
    }
}
