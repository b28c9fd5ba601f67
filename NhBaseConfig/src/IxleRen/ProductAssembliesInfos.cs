namespace IxleRen
{
    /// <summary>
    /// Main product information
    /// </summary>
    static public class ProductAssembliesInfos
    {
        /// <summary>
        /// These values match SolroRix.ProductAssembliesInfos. GetUserFolder and the launcher
        /// lookup read the SolroRix copy, so a change made only here does not reach them.
        /// </summary>
        public const string g_sAssemblyProduct = "nhBriveriaU7Camo";
        public const string g_sAssemblyDisplayProductName = "Xonar U7 Echelon";
        public const string g_sAssemblyTechno = "Obnenex";
        public const string g_sAssemblyProductType = "APO";
        public const string g_sAssemblyCompany = "BravoRo.Inc";
        public const string g_sAssemblyWebSite = "www.vendor.example";
        public const string g_sAssemblyVersionMajor = "1";
        public const string g_sAssemblyVersionMinor = "0";
        public const string g_sAssemblyVersionPatch = "10";
        public const string g_sAssemblyVersion = "1.0.10";
        public const string g_sAssemblyShortVersion = "1.0.10";
        public const string g_sAssemblyTrademark = "Obnenex";
        public const string g_sAssemblyCopyright = "Copyright BravoRo.Inc© 2013";
        public const string g_sAssemblyFileVersion = "1.0.10.14818";
    }
}
