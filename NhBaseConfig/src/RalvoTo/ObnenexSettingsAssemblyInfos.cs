/*
 * Holds the product name and version as compile-time constants; the dotted version repeats the
 * major, minor and patch parts.
 */
namespace RalvoTo
{
    /// <summary>
    /// Obnenex Settings Assembly Info
    /// </summary>
    public static class ObnenexSettingsAssemblyInfos
    {
        public const string g_sAssemblyProduct = "nhBriveriaU7Camo";
        public const string g_sAssemblyVersionMajor = "1";
        public const string g_sAssemblyVersionMinor = "0";
        public const string g_sAssemblyVersionPatch = "10";
        public const string g_sAssemblyVersion = "1.0.10";
    }
}
