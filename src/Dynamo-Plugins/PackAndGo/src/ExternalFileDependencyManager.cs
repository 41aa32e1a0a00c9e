/*
 * Copies the files referenced by a workspace's Filename input nodes into a subfolder of a
 * dependencies directory, then repoints those nodes at the copies. CollectExternalFileDependencies
 * must run first; it fills the path-to-node map that TryPackExternalFiles reads.
 * TryPackExternalFiles first deletes stale files from the subfolder, then copies and repoints. Any
 * exception from clearing or copying is caught and returned through the out parameter instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreNodeModels.Input;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Workspaces;
using GenerativeDesign.Dynamo.PackAndGo.Extensions;
using GenerativeDesign.Dynamo.PackAndGo.Studies;

namespace GenerativeDesign.Dynamo.PackAndGo
{
    public class ExternalFileDependencyManager
    {
        private readonly WorkspaceModel workspaceModel;
        /// <summary>
        /// Keyed by each node's HintPath, so one entry stands for every node sharing that path.
        /// </summary>
        private Dictionary<string, Filename> filePathToFilePathNode { get; set; }

        public ExternalFileDependencyManager(WorkspaceModel workspaceModel)
        {
            this.workspaceModel = workspaceModel ?? throw (new ArgumentNullException("workspaceModel"));
            this.filePathToFilePathNode = new Dictionary<string, Filename>();
        }

        public void CollectExternalFileDependencies()
        {
            foreach (var node in this.workspaceModel.Nodes)
            {
                if (node is not Filename filenameNode)
                {
                    continue;
                }

                // Only the first node found for a given path is stored and later repointed; other
                // nodes with the same path keep the old path.
                if (!this.filePathToFilePathNode.ContainsKey(filenameNode.HintPath))
                {
                    this.filePathToFilePathNode.Add(filenameNode.HintPath, filenameNode);
                }
            }
        }

        public bool TryPackExternalFiles(DirectoryInfo dependenciesDirectory, out Exception exception)
        {
            // With no directory and nothing collected there is nothing to delete or copy, so the
            // directory is not created.
            if (!dependenciesDirectory.Exists && !this.filePathToFilePathNode.Any())
            {
                exception = null;
                return true;
            }

            try
            {
                exception = null;
                // Clearing runs before packing so that stale copies are removed without deleting a
                // source that already lives in the subfolder.
                this.ClearExternalFiles(dependenciesDirectory);
                PackExternalFiles(this.filePathToFilePathNode, dependenciesDirectory);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private void ClearExternalFiles(DirectoryInfo dependenciesDirectory)
        {
            if (!dependenciesDirectory.Exists)
            {
                return;
            }

            if (!Directory.Exists(Path.Combine(dependenciesDirectory.FullName, Study.ExternalFilesDirectoryName)))
            {
                return;
            }

            var externalFiles = Directory.GetFiles(Path.Combine(dependenciesDirectory.FullName, Study.ExternalFilesDirectoryName));
            if (externalFiles.Length < 1)
            {
                return;
            }

            // A file is deleted only if its full path matches no collected path exactly, as Except
            // uses default string equality.
            externalFiles.ToList().Except(this.filePathToFilePathNode.Keys.ToList()).ToList().ForEach(f => File.Delete(f));
        }

        private static void PackExternalFiles(Dictionary<string, Filename> files, DirectoryInfo dependenciesDirectory)
        {
            dependenciesDirectory.CreateIfNotExisting();

            var externalFilesDirectory = dependenciesDirectory.CreateSubdirectory(Study.ExternalFilesDirectoryName);

            foreach (var file in files)
            {
                var sourceFile = new FileInfo(file.Key);

                // Files already inside the subfolder are neither copied nor repointed.
                if (sourceFile.Directory.FullName == externalFilesDirectory.FullName)
                {
                    continue;
                }

                var targetFilePath = Path.Combine(externalFilesDirectory.FullName, sourceFile.Name);

                // On a name clash the existing copy is kept and the node is not repointed.
                if (File.Exists(targetFilePath))
                {
                    continue;
                }

                File.Copy(sourceFile.FullName, targetFilePath);

                UpdateFilePathNode(file.Value, targetFilePath);
            }
        }

        private static void UpdateFilePathNode(Filename filenameNode, string value)
        {
            if (filenameNode == null)
            {
                throw new ArgumentNullException("filenameNode");
            }

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("'value' cannot be null or empty", "value");
            }

            // Repointing happens only once the copy is confirmed on disk.
            if (!(File.Exists(value)))
            {
                return;
            }

            filenameNode.HintPath = value;
            filenameNode.Value = value;
        }
    }
}
