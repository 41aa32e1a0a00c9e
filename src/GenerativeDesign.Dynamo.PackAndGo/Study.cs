/*
 * Represents a .dyn study file together with its sibling <name>.Dependencies folder, from which it
 * reads an info.json and a study image. The constructor eagerly loads both, falling back to a
 * StudyInfo named after the file when no readable info exists. Every lookup goes through
 * GetDependenciesDirectory, so a missing file or folder yields null info and image, false
 * IsValidStudy, and true from the delete methods. SaveStudyInfo writes the info into a given
 * folder, keeping any default study settings already stored there.
 */
namespace GenerativeDesign.Dynamo.PackAndGo.Studies
{
    using GenerativeDesign.Dynamo.PackAndGo.Extensions;

    using Newtonsoft.Json;

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Windows.Media.Imaging;

    public class Study
    {
        /// <summary>
        /// Extensions are compared case-sensitively against this lowercase list, so Tower.png is
        /// found but Tower.PNG is not.
        /// </summary>
        private static string[] supportedImageImportExtensions = new[] { ".png", ".jpg", ".jpeg" };
        /// <summary>
        /// Null properties are left out when writing info.json and ignored when reading it.
        /// </summary>
        private static readonly JsonSerializerSettings defaultSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// Same folder layout names and values as in PackAndGoManager, plus the info file name and
        /// image extension.
        /// </summary>
        public static readonly string PkgJsonFile = "pkg.json";
        public static readonly string DependenciesDirectoryName = ".Dependencies";
        public static readonly string PackagesDirectoryName = "packages";
        public static readonly string DefinitionsDirectoryName = "definitions";
        public static readonly string ExternalFilesDirectoryName = "files";
        public static readonly string DefinitionExtension = ".dyf";
        public static readonly string InfoFileName = "info.json";
        public static readonly string ImageExportExtension = ".png";

        public FileInfo File { get; private set; }

        public StudyInfo Info { get; private set; }

        public BitmapImage Image { get; set; }

        public bool IsValidStudy => this.GetDependenciesDirectory() is not null;

        public Study(string filePath)
        {
            this.File = new FileInfo(filePath);
            // The fallback uses the full file name with extension, for example Tower.dyn.
            this.Info = this.FindStudyInfo() ?? new StudyInfo(this.File.Name);
            this.Image = this.FindStudyImage();
        }

        public DirectoryInfo GetDependenciesDirectory()
        {
            if (!this.File.Exists) return null;

            string dependenciesDirName = Path.GetFileNameWithoutExtension(this.File.Name) + Study.DependenciesDirectoryName;
            string dependenciesDirPath = Path.Combine(this.File.DirectoryName, dependenciesDirName);
            if (!Directory.Exists(dependenciesDirPath)) return null;

            return new DirectoryInfo(dependenciesDirPath);
        }

        public StudyInfo FindStudyInfo()
        {
            return Study.FindStudyInfo(this.GetDependenciesDirectory());
        }

        public static StudyInfo FindStudyInfo(DirectoryInfo dependenciesDir)
        {
            if (dependenciesDir is null) return null;

            FileInfo infoFile = dependenciesDir.GetFiles(Study.InfoFileName, SearchOption.TopDirectoryOnly)?.FirstOrDefault();
            if (infoFile is null) return null;

            // Read errors propagate to the caller; only malformed JSON is turned into null below.
            var infoContent = System.IO.File.ReadAllText(infoFile.FullName);

            try
            {
                return JsonConvert.DeserializeObject<StudyInfo>(infoContent, Study.defaultSettings);
            }
            catch
            {
                return null;
            }
        }

        public void SaveStudyInfo(DirectoryInfo target)
        {
            if (target is null) throw new ArgumentNullException(nameof(target));

            target.CreateIfNotExisting();

            var filepath = Path.Combine(target.FullName,  Study.InfoFileName);
            // Settings already stored in the target replace this instance's value, even when the
            // stored value is null.
            var existingInfo = Study.FindStudyInfo(target);
            if (existingInfo is not null)
            {
                this.Info.DefaultStudySettings = existingInfo.DefaultStudySettings;
            }

            // CreateText overwrites any existing info.json.
            using (StreamWriter sw = System.IO.File.CreateText(filepath))
            {
                JsonSerializer.Create(Study.defaultSettings).Serialize(sw, this.Info);
            }
        }

        public BitmapImage FindStudyImage()
        {
            var dependenciesDir = this.GetDependenciesDirectory();
            return this.FindStudyImage(dependenciesDir);
        }
        
        public BitmapImage FindStudyImage(DirectoryInfo dependenciesDir)
        {
            if (dependenciesDir is null) return null;

            var fileName = Path.GetFileNameWithoutExtension(this.File.Name);
            // An image matches when its name without extension equals the study's, ignoring case,
            // for example Tower.jpg for Tower.dyn.
            Func<FileInfo, bool> IsStudyImage = (file) => Path.GetFileNameWithoutExtension(file.Name).Equals(fileName, StringComparison.InvariantCultureIgnoreCase) && supportedImageImportExtensions.Contains(file.Extension);

            // Only the top level of the folder is searched, and the first match in enumeration
            // order is used.
            FileInfo image = dependenciesDir.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly).FirstOrDefault((file) => IsStudyImage(file));
            if (image is null) return null;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad decodes the whole image during EndInit and releases the file, so the image
            // can later be deleted or replaced.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            try
            {
                bitmap.UriSource = new System.Uri(image.FullName);
                bitmap.EndInit();
            }
            catch
            {
                return null;
            }
            return bitmap;
        }

        public bool DeleteImage()
        {
            DirectoryInfo dependenciesDir = this.GetDependenciesDirectory();
            // No folder means nothing to delete, which counts as success; false comes only from a
            // failed delete.
            if (dependenciesDir is null) return true;

            var fileName = Path.GetFileNameWithoutExtension(this.File.Name);
            Func<FileInfo, bool> IsStudyImage = (file) => Path.GetFileNameWithoutExtension(file.Name).Equals(fileName, StringComparison.InvariantCultureIgnoreCase) && supportedImageImportExtensions.Contains(file.Extension);

            // Uses the same matching as FindStudyImage and deletes only the first matching image.
            FileInfo image = dependenciesDir.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly).FirstOrDefault((file) => IsStudyImage(file));
            if (image is null) return true;

            try
            {
                image.Delete();
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool DeleteStudyInfo()
        {
            DirectoryInfo dependenciesDir = this.GetDependenciesDirectory();
            if (dependenciesDir is null) return true;

            FileInfo infoFile = dependenciesDir.GetFiles(Study.InfoFileName, SearchOption.TopDirectoryOnly)?.FirstOrDefault();
            // A missing info file also counts as success.
            if (infoFile is null) return true;

            try
            {
                infoFile.Delete();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
