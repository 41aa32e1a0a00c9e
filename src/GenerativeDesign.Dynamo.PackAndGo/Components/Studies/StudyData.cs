/*
 * Holds the packages and custom definitions found in, or still missing from, a study's
 * dependencies folder. The constructor turns null lists into empty arrays, so callers can read
 * Count directly, and HasDependencies is true when either list has at least one entry.
 */
namespace GenerativeDesign.Dynamo.PackAndGo.Studies
{
    using GenerativeDesign.Dynamo.PackAndGo.Models;

    using System;
    using System.Collections.Generic;

    public struct StudyDependencyData
    {
        public ICollection<PackagePathInfo> Packages { get; }

        public ICollection<System.IO.FileInfo> Definitions { get; }

        public StudyDependencyData(ICollection<PackagePathInfo> packages, ICollection<System.IO.FileInfo> definitions)
        {
            this.Packages = packages ?? Array.Empty<PackagePathInfo>();
            this.Definitions = definitions ?? Array.Empty<System.IO.FileInfo>();
        }

        public bool HasDependencies()
        {
            return (this.Packages is not null && this.Packages.Count > 0) 
                || (this.Definitions is not null && this.Definitions.Count > 0);
        }
    }
}
