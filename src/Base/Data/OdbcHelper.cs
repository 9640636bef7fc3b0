/*
 * Lists the names of the ODBC data sources defined on the machine, for both the system and the
 * current user. GetDsnOfSystem chooses the registry or the ini files by platform. It merges the
 * two lists and removes duplicates, so callers always get a list even when reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// ODBC data sources configured on this machine.
    /// </summary>
    public static class OdbcHelper
    {
        private const string DataSourcesKey = @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources";

        /// <summary>
        /// Names of the system and user data sources (empty when none). On Windows they come
        /// from the registry, elsewhere from the section names of /etc/odbc.ini and ~/.odbc.ini.
        /// </summary>
        public static List<string> GetDsnOfSystem()
        {
            var names = new List<string>();
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Machine-wide sources are read first, then the current user's, so on a name
                    // clash the machine entry's spelling is the one kept.
                    names.AddRange(RegistryNames(Registry.LocalMachine));
                    names.AddRange(RegistryNames(Registry.CurrentUser));
                }
                else
                {
                    names.AddRange(IniSectionNames("/etc/odbc.ini"));
                    names.AddRange(IniSectionNames(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".odbc.ini")));
                }
            }
            catch (Exception ex)
            {
                // Reading stops at the first error, but names already collected are still
                // returned.
                LogExtension.LogError(string.Empty, "Error while reading the ODBC data sources.", ex, MethodBase.GetCurrentMethod());
            }
            // Duplicates are removed ignoring case; the first spelling seen is kept.
            return names.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static IEnumerable<string> RegistryNames(RegistryKey root)
        {
            using (var key = root.OpenSubKey(DataSourcesKey))
            {
                // Each value name under the key is one source name; a missing key gives an empty
                // list.
                return key == null ? new string[0] : key.GetValueNames();
            }
        }

        private static IEnumerable<string> IniSectionNames(string path)
        {
            if (!File.Exists(path))
            {
                return new string[0];
            }
            // Example: the lines "[ Sales ]", "Driver=x" and "[ODBC Data Sources]" give only
            // "Sales". Section names are trimmed, empty ones are dropped, and the "ODBC" and "ODBC
            // Data Sources" sections are never counted as sources.
            return File.ReadAllLines(path)
                .Select(line => line.Trim())
                .Where(line => line.StartsWith("[") && line.EndsWith("]"))
                .Select(line => line.Substring(1, line.Length - 2).Trim())
                .Where(name => name.Length > 0
                    && !string.Equals(name, "ODBC", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(name, "ODBC Data Sources", StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
