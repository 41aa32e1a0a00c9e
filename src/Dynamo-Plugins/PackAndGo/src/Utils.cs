using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;

namespace GenerativeDesign
{
    /// <summary>
    /// Holds Reusable information shared across packages.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// This is checking if a type inherits from a generic type.  This would
        /// be used for finding types that are of a generic class, or of a subclass
        /// of a generic class.
        /// </summary>
        /// <param name="generic"></param>
        /// <param name="toCheck"></param>
        /// <returns></returns>
        public static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            for (; toCheck != null && toCheck != typeof(object); toCheck = toCheck.BaseType)
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for the language pack that we have translations for and defaults to en-US
        /// if the language pack is not one we have translations for.
        /// </summary>
        /// <returns>en-US if the language pack isn't one of the supported ones and the current language pack if it is</returns>
        public static String LanguageFlag()
        {
            var supportedLanguages = new HashSet<string>(new[]{
                "cs-CZ",
                "de-DE",
                "en-GB",
                "en-US",
                "es-ES",
                "fr-FR",
                "it-IT",
                "ja-JP",
                "ko-KR",
                "pl-PL",
                "pt-BR",
                "ru-RU",
                "zh-CN",
                "zh-TW"
            });
            var localeLang = Thread.CurrentThread.CurrentUICulture.ToString();
            if (!supportedLanguages.Any(s => s.Equals(localeLang, StringComparison.InvariantCultureIgnoreCase)))
            {
                localeLang = "en-US";
            }
            return localeLang;
        }

        /// <summary>
        /// Checks if an assembly is at least a certain version
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="minVersion"></param>
        /// <returns></returns>
        public static bool IsAtLeastVersion(this System.Reflection.Assembly assembly, Version minVersion)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            return assembly.GetName().Version >= minVersion;
        }

        public static readonly string majorVersion = "2026";
        public static readonly string appPathRelease = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), "Autodesk", $@"AECGenerativeDesign {majorVersion}", "GenerativeDesignClient", "GenerativeDesign.exe");
        public static readonly string appPathPreview = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), "Autodesk", @"AECGenerativeDesign Preview", "GenerativeDesignClient", "GenerativeDesign.exe");
        public static readonly string appUserData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $@"dynamoplayer-8", majorVersion, "User data", "dplayergd");
    }
}
