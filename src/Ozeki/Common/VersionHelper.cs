using System.Reflection;

namespace Ozeki.Common
{
    /// <summary>
    /// Helper class for library version related purposes.
    /// </summary>
    internal static class VersionHelper
    {
        /// <summary>
        /// Gets the current SDK version.
        /// </summary>
        /// <returns>An object from the Version class, containing the SDK version.</returns>
        public static System.Version GetSDKVersion()
        {
            // The version comes from the assembly that contains this helper, so it reflects the
            // SDK's own build even when called from an application.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Gets the current SDK version.
        /// </summary>
        /// <returns>A string value containing the SDK version.</returns>
        public static string GetSDKVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }
    }
}
