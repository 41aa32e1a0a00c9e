/*
 * Directory helpers for creating, copying and deleting folder trees. CopyTo copies the files of a
 * folder, then recurses into its subfolders, creating each target folder first; TryCopyTo and
 * TryDelete wrap the work and report failure as false instead of throwing.
 */
using System;
using System.IO;

using GenerativeDesign.Dynamo.PackAndGo.Properties;

namespace GenerativeDesign.Dynamo.PackAndGo.Extensions
{
    public static class DirectoryInfoExtensions
    {
        public static void CreateIfNotExisting(this DirectoryInfo directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }
            if (!Directory.Exists(directory.FullName))
            {
                directory.Create();
            }
        }

        ///https://stackoverflow.com/a/844059
        public static void CopyTo(this DirectoryInfo source, DirectoryInfo target, bool recursive)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            // Check if the source directory exists
            if (!source.Exists)
            {
                throw new ArgumentException(String.Format(Resources.Exception_Directory_NotFound, source.FullName));
            }

            CreateIfNotExisting(target);

            // Files of the same name already in the target are overwritten.
            foreach (var fileInfo in source.GetFiles())
            {
                fileInfo.CopyTo(Path.Combine(target.FullName, fileInfo.Name), true);
            }

            var directories = source.GetDirectories();
            // When not recursive, only the top-level files are copied and subfolders are ignored.
            if (!recursive || directories.Length == 0)
            {
                return;
            }

            foreach (var subdirectory in directories)
            {
                // Each subfolder gets a matching target folder, e.g. src\img copies into
                // target\img, and the recursion repeats the same steps there.
                subdirectory.CopyTo(target.CreateSubdirectory(subdirectory.Name), recursive);
            }
        }

        public static bool TryCopyTo(this DirectoryInfo source, DirectoryInfo target, bool recursive)
        {
            try
            {
                // Any exception, including null arguments or a missing source, becomes false;
                // files copied before the failure stay in the target.
                source.CopyTo(target, recursive);
                return true;
            }
            catch
            {
                return false;
            }
        }

        ///https://stackoverflow.com/questions/611921/how-do-i-delete-a-directory-with-read-only-files-in-c
        public static bool TryDelete(this DirectoryInfo directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }
            // A directory that is already gone counts as deleted.
            if (!directory.Exists)
            {
                return true;
            }

            try
            {
                // Attributes are reset on the directory and on every nested file and folder, so
                // read-only entries do not stop the recursive delete.
                directory.Attributes = FileAttributes.Normal;
                foreach (var subDirectory in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    subDirectory.Attributes = FileAttributes.Normal;
                }
                directory.Delete(true);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
