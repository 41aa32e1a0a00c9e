/*
 * Metadata of a study, written to and read from the dependencies folder as JSON. Construction
 * requires a non-blank script name, starts with an empty description and takes its version from
 * Utils.majorVersion.
 */
namespace GenerativeDesign.Dynamo.PackAndGo.Studies
{
    using System;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    public class StudyInfo
    {
        public string ScriptName { get; set; }

        public string Description { get; set; }

        public bool Validated { get; set; }

        public string Version { get; set; }

        public JToken DefaultStudySettings { get; set; }

        public StudyInfo(string scriptName)
        {
            // Whitespace-only names are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(scriptName)) throw new ArgumentException($"Cannot be null or empty", nameof(scriptName));

            this.ScriptName = scriptName;
            this.Description = "";
            this.Version = Utils.majorVersion;
        }

        public StudyInfo(string scriptName, string description)
            : this(scriptName)
        {
            this.Description = description;
        }

        /// <summary>
        /// Json.NET builds instances through this constructor; properties outside its parameters,
        /// such as Version and Validated, are then set through their setters, so a stored Version
        /// replaces the default.
        /// </summary>
        [JsonConstructor]
        public StudyInfo(string scriptName, string description, JToken defaultStudySettings)
            : this(scriptName, description)
        {
            this.DefaultStudySettings = defaultStudySettings;
        }
    }
}
