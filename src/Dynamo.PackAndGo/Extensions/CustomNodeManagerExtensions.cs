/*
 * Checks whether a custom node file is already known to Dynamo's CustomNodeManager by comparing
 * names rather than full paths.
 */
using System;
using System.IO;
using System.Linq;

using Dynamo.Core;

namespace GenerativeDesign.Dynamo.PackAndGo.Extensions
{
    public static class CustomNodeManagerExtensions
    {
        public static bool IsCustomNodeLoaded(this CustomNodeManager manager, string path)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }
            if (String.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            try
            {
                // Only the file name counts: "C:\a\Wall.dyf" gives "Wall", which is matched
                // case-insensitively against cached node names, so a same-named node from another
                // folder also matches.
                var name = Path.GetFileNameWithoutExtension(path);
                var cachedInfo = manager.NodeInfos.Values.FirstOrDefault(info => info.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                return cachedInfo != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
