/*
 * Builds default export locations and file names, and keeps the last chosen export folder as plain
 * text in a settings file under the local application data folder. GetLastExportPath falls back to
 * the Documents-based default folder, creating it if needed, whenever the stored path is missing,
 * unreadable or no longer exists. Errors while reading or saving the setting are swallowed.
 */
using System;
using System.IO;

namespace VelnoRo.Rhino.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Get the default export directory (Documents/Allenor Exports).
        /// </summary>
        public static string GetDefaultExportDirectory()
        {
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var defaultDir = Path.Combine(documents, "Allenor Exports");

            if (!Directory.Exists(defaultDir))
            {
                Directory.CreateDirectory(defaultDir);
            }

            return defaultDir;
        }

        /// <summary>
        /// Generate a default filename for export.
        /// </summary>
        public static string GenerateFilename(string projectName, string viewName)
        {
            // Because the hyphen is joined in first, the combined name is never blank, so the
            // Untitled fallback is never reached from here; for example "My House" and "Top" give
            // "My-House-Top-" followed by today's date and ".glb".
            var name = projectName + "-" + viewName;
            name = SanitizeFilename(name);
            var date = DateTime.Now.ToString("yyyy-MM-dd");
            return name + "-" + date + ".glb";
        }

        /// <summary>
        /// Sanitize a string for use as a filename.
        /// </summary>
        public static string SanitizeFilename(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "Untitled";

            // The set of invalid characters comes from the running platform, so the same name can
            // sanitise differently across systems.
            var invalid = Path.GetInvalidFileNameChars();
            foreach (var c in invalid)
            {
                name = name.Replace(c, '_');
            }
            // Spaces are legal in file names and are replaced in a separate step; the truncation
            // below counts characters, so a 120-character result keeps its first 100.
            name = name.Replace(' ', '-');

            // Limit length
            if (name.Length > 100)
                name = name.Substring(0, 100);

            return name;
        }

        /// <summary>
        /// Get the last used export directory from settings.
        /// </summary>
        public static string GetLastExportPath()
        {
            try
            {
                var settingsPath = GetSettingsFilePath();
                if (File.Exists(settingsPath))
                {
                    // Trim drops any trailing newline or whitespace; a folder that no longer
                    // exists falls through to the default.
                    var path = File.ReadAllText(settingsPath).Trim();
                    if (Directory.Exists(path))
                        return path;
                }
            }
            catch { }

            return GetDefaultExportDirectory();
        }

        /// <summary>
        /// Save the last export directory to settings.
        /// </summary>
        public static void SaveLastExportPath(string path)
        {
            try
            {
                var settingsPath = GetSettingsFilePath();
                var dir = Path.GetDirectoryName(settingsPath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Overwrites the whole file with the raw path and no trailing newline; the
                // reader's Trim would tolerate one if it were added.
                File.WriteAllText(settingsPath, path);
            }
            catch { }
        }

        private static string GetSettingsFilePath()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(appData, "Allenor", "ExporterSettings.txt");
        }
    }
}
