/*
 * Tests whether a package satisfies a dependency: names equal ignoring case and a parsable version
 * at least the required one, e.g. with 1.2.0 needed, "1.3.0" passes and "beta" fails.
 */
using System;

using Dynamo.Graph.Workspaces;
using Dynamo.PackageManager;

namespace GenerativeDesign.Dynamo.PackAndGo.Extensions
{
    public static class PackageInfoExtensions
    {

        public static bool IsEquivalentOrPreviousTo(this IPackageInfo packageInfo, Package package)
        {
            return packageInfo.Name.Equals(package.Name, StringComparison.InvariantCultureIgnoreCase) &&
                   Version.TryParse(package.VersionName, out Version version) &&
                   version >= packageInfo.Version;
        }
    }
}
