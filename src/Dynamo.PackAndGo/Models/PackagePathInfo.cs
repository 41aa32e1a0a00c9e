/*
 * Package metadata read from a package JSON file: name, version, library assembly names and the
 * folder the file sits in. LoadFromFile deserializes the file with the shared assembly-name
 * converter and then fills Path; TryLoadFromFile turns any failure into false.
 */
using System;
using System.IO;
using System.Reflection;

using Dynamo.Graph.Workspaces;

using GenerativeDesign.Dynamo.PackAndGo.Properties;
using GenerativeDesign.Dynamo.PackAndGo.Serialization;
using Newtonsoft.Json;

namespace GenerativeDesign.Dynamo.PackAndGo.Models
{
    public class PackagePathInfo : IPackageInfo
    {
        #region Properties.

        public string Name { get; set; }
        public Version Version { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Maps the JSON key node_libraries; each string entry becomes an AssemblyName through
        /// StringAssemblyNameConverter.
        /// </summary>
        [JsonProperty("node_libraries")]
        public AssemblyName[] NodeLibraries { get; set; }

        #endregion Properties.

        public PackagePathInfo(string name, string version)
        {
            Name = name;
            // Version.Parse throws on text such as "1.x", so construction fails for an unparsable
            // version.
            Version = Version.Parse(version);
            Path = "";
        }

        public static PackagePathInfo LoadFromFile(string pkgjsonPath)
        {
            if (!File.Exists(pkgjsonPath))
            {
                throw new FileNotFoundException(Resources.Exception_PackageJsonFile_NotFound, pkgjsonPath);
            }
            try
            {
                var package = JsonConvert.DeserializeObject<PackagePathInfo>(File.ReadAllText(pkgjsonPath), converters);
                package.Path = new FileInfo(pkgjsonPath).DirectoryName;
                return package;
            }
            catch (Exception exception)
            {
                // Any deserialization error, including a JSON body of null, surfaces as a
                // FileLoadException that carries the cause.
                throw new FileLoadException(Resources.Exception_PackageJsonFile_CannotLoad, exception);
            }
        }

        public static bool TryLoadFromFile(string pkgjsonPath, out PackagePathInfo package)
        {
            try
            {
                package = LoadFromFile(pkgjsonPath);
                return package != null;
            }
            catch
            {
                package = null;
                return false;
            }
        }

        #region Private Fields.

        private static JsonConverter[] converters = new JsonConverter[]
        {
            new StringAssemblyNameConverter()
        };

        #endregion Private Fields.
    }
}
