using System;

namespace SolroRix
{
    /// <summary>
    /// g_sVADFilterNamePrefix resolves to SolroRix.ProductAssembliesInfos in this namespace, so it
    /// follows that product name.
    /// </summary>
    public static class Device
    {
/// <summary>
/// device configuration independent
/// </summary>
        public const String g_sVADFilterNamePrefix = ProductAssembliesInfos.g_sAssemblyProduct;
/// <summary>
/// This physical ID may not enter here. It needs to be present in the registry. 
/// Otherwise, the Mixer will not show it and the audio device will not appear.
/// </summary>
        public const String g_sPhysicalHWID = "usb#vid_1043&pid_85c1&mi_00";

        #region JackSens
        /// <summary>
        /// g_eJackAPI fixes the chosen value at compile time.
        /// </summary>
        public enum EJackSensAPI
        {
            eJackSensWindows,
            eJackSensRealtek,
        }
        public const String g_sPhysicalHeadphonesFilterName = "hpout00topo";
        public const EJackSensAPI g_eJackAPI = EJackSensAPI.eJackSensWindows;
        #endregion JackSens

        #region ImpendanceValues
        /// <summary>
        /// These values are not 0-based indexes: casting an index to this type yields a named value
        /// only for 0. The levels step down by 6 from high to low.
        /// </summary>
        public enum EImpedanceValues
        {
            eLowImpedance = -12,
            eMediumImpedance = -6,
            eHighImpedance = 0
        } /* impedance value */
        #endregion ImpendanceValues

    }
}
namespace SolroRix
{
    /// <summary>
    /// Product constants read by NhBaseConfig and NhLauncher.
    /// </summary>
    static public class ProductAssembliesInfos
    {
        /// <summary>
        /// Also used as the filter name prefix in Device and as part of the user folder name.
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
        public const string g_sCmediaVersionWin7 = "7.0.11.19";
        public const string g_sCmediaVersionWin8 = "8.0.11.19";
        public const string g_sDSPVersion = "CM6632A";
        public const string g_sFWVersion = "0110";
        /// <summary>
        /// Must equal the launcher's window class exactly, because EvalWindow compares it
        /// case-sensitively.
        /// </summary>
        public const string g_sNhUILauncherWindowClass = "NHUILAUNCHERU7CAMO";
        public const string g_sTheme = "BRIVERIA";
        public const Boolean g_bDeviceManagementSupport = true;
        public const Boolean g_sAdvPannel = true;
        public const Boolean g_bMuxLineMic = true;
        public const Boolean g_bSonicMapperPlugin = true;
        public const Boolean g_bBeamFormingPlugin = false;
        public const Boolean g_bDolbyPlugin = true;
        public const Boolean g_bTexturedSonicMapperSupport = true;
        public const Boolean g_bSupport24as32 = false;

    }
}
