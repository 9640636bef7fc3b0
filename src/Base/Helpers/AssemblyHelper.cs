using System;
using System.IO;
using System.Reflection;

namespace Syncfusion.Server.Base.Helpers
{
    /// <summary>
    /// Checks for optional assemblies the application can use.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// True when the dll is in the application's bin folder or an assembly of that name can be loaded.
        /// </summary>
        public static bool IsAssemblyExist(string dll)
        {
            if (string.IsNullOrWhiteSpace(dll))
            {
                return false;
            }
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var searchPath = AppDomain.CurrentDomain.RelativeSearchPath;
            var binFolders = string.IsNullOrEmpty(searchPath) ? new[] { "bin" } : searchPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var binFolder in binFolders)
            {
                if (File.Exists(Path.Combine(baseDirectory, binFolder.Trim(), dll)))
                {
                    return true;
                }
            }
            try
            {
                var name = dll.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? dll.Substring(0, dll.Length - 4) : dll;
                return Assembly.Load(new AssemblyName(name)) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
