/*
 * Contract for fetching the current study and exporting it to a folder, with cache-clearing and
 * dependency-packing options.
 */
using GenerativeDesign.Dynamo.PackAndGo.Studies;

using System.IO;

namespace GenerativeDesign.Dynamo.PackAndGo.Interfaces
{
    public interface IStudiesManager
    {
        Study GetCurrentStudy();

        StudyExportResult Export(Study study, DirectoryInfo directoryInfo, bool clearCache, bool fileDependencyPacking);
    }
}
