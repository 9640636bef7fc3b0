// Stand-in for the UpdateDRMValue package, which no registry here serves: it only stores the license key text
// the administrator enters in App_Data/drm.key under the application's base directory. It does not check, make
// or decode keys and grants nothing.
using System;
using System.IO;

namespace UpdateDRMValue
{
    /// <summary>
    /// Stores the license key.
    /// </summary>
    public static class DRMValue
    {
        /// <summary>
        /// Writes the key text to App_Data/drm.key (replacing an earlier one); keys are not used here.
        /// </summary>
        public static void UpdateDRMValue(string licenseKey, object keys)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "drm.key"), licenseKey ?? string.Empty);
        }
    }
}
