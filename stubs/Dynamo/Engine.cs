// Stand-in for the Dynamo host, not Dynamo: the engine, as far as the node libraries it imported.
using System.Collections.Generic;

namespace Dynamo.Engine
{
    public class EngineController
    {
        public LibraryServices LibraryServices { get; } = new LibraryServices();
    }

    public class LibraryServices
    {
        /// <summary>The paths of the node library assemblies imported so far.</summary>
        public List<string> ImportedLibraries { get; } = new List<string>();
    }
}
