/*
 * Drives a separate launcher window by sending it WM_COPYDATA messages. Each public setter writes
 * its payload into unmanaged memory and fills a COPYDATASTRUCT with the command number in dwData,
 * the payload pointer in lpData and its byte count in cbData. It then hands the struct to
 * SendCopyData. SendCopyData finds the launcher window by class name on first use and caches it in
 * launcherWnd. It marshals the struct into a second unmanaged block and sends it synchronously.
 * The payload and the struct block are each freed only after SendMessage returns.
 * GetCurrentLanguage stands apart: it picks a language from the registry or the current culture.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace NhBaseConfig
{
    public class NhLauncher
    {
        /// <summary>
        /// Handle of the launcher window, shared by every send. It is set by EvalWindow. Once
        /// found, it is reused for all later sends without searching again.
        /// </summary>
        static IntPtr launcherWnd = System.IntPtr.Zero;

        /// <summary>
        /// Stops at the first top-level window whose class matches. If none matches, launcherWnd
        /// stays zero and the next send searches again.
        /// </summary>
        private static void FindNhLauncher()
        {
            // EnumWindows is synchronous, so this local delegate is only needed for the length of
            // the call.
            Win32API.EnumWindowsProc ewp = new Win32API.EnumWindowsProc(EvalWindow);
            Win32API.EnumWindows(ewp, IntPtr.Zero);
        }

        /// <summary>
        /// Callback for each top-level window. Returning false stops the enumeration, and returning
        /// true moves on to the next window.
        /// </summary>
        private static bool EvalWindow(IntPtr hWnd, IntPtr lParam)
        {
            string sWindowClassName = Win32API.GetWindowClass(hWnd);

            // The match is an exact, case-sensitive comparison against the launcher class name
            // from SolroRix.
            if (sWindowClassName == SolroRix.ProductAssembliesInfos.g_sNhUILauncherWindowClass)
            {
                launcherWnd = hWnd;
                return (false);
            }
            return (true);
        }

        public static void DisplayEnhancer(EEnhancer eEnhancer)
        {
            // The enum value is sent as a 4-byte uint. For example, kEnh_Voice is sent as 8.
            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc((uint)eEnhancer);
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_DisplayEnhancer;
            cds.lpData = preAllocatedBuffer;
            cds.cbData = 4;//sizeof(int);
            SendCopyData(cds);
            // Freed only after SendCopyData returns. SendMessage does not return until the
            // launcher has handled the message.
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }

        public static void DisplayAudioEnhancerState(Boolean bState)
        {
            // The bool becomes a 4-byte value: true is 1 and false is 0.
            uint dwState = (uint)(bState ? 1 : 0);
            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc(dwState);
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_DisplayAudioEnhancerState;
            cds.lpData = preAllocatedBuffer;
            cds.cbData = 4;//sizeof(int);
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }

        public static void SetOpacity(double opacity)
        {
            // The double is narrowed to a 4-byte float to match cbData. For example, 0.75 arrives
            // exactly, while values with more precision than a float are rounded.
            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc((float)opacity);
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMOpacity;
            cds.lpData = preAllocatedBuffer;
            cds.cbData = 4;//sizeof(float);
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }

        public static void SetPosition(Point position)
        {
            // The receiver reads two contiguous floats, X first and then Y.
            float fPositionX = (float)(position.X);
            float fPositionY = (float)(position.Y);

            float[] pos = { fPositionX, fPositionY };

            // The block holds 8 bytes: 2 times sizeof(float).
            IntPtr preAllocatedFloatArray = Marshal.AllocHGlobal(2 * Marshal.SizeOf(typeof(float)));
            Marshal.Copy(pos, 0, preAllocatedFloatArray, pos.Length);


            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMPosition;
            cds.lpData = preAllocatedFloatArray;
            cds.cbData = 2 * 4;//2 floats
            SendCopyData(cds);
            // IntPtrFree calls FreeHGlobal, which matches the AllocHGlobal used above.
            Win32API.IntPtrFree(preAllocatedFloatArray);
            preAllocatedFloatArray = System.IntPtr.Zero;
        }

        public static void SetSize(float size)
        {
            // Already a float, so it is sent without conversion as 4 bytes.
            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc(size);
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMSize;
            cds.lpData = preAllocatedBuffer;
            cds.cbData = 4;//sizeof(float);
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }

        public static void StartCaptureKey()
        {
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_StartCaptureKey;
            // This command has no payload. Nothing is allocated, so nothing is freed; passing a
            // zero pointer to IntPtrFree would throw.
            cds.lpData = System.IntPtr.Zero;
            cds.cbData = 0;
            SendCopyData(cds);
        }

        public static void StopCaptureKey()
        {
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_StopCaptureKey;
            cds.lpData = System.IntPtr.Zero;
            cds.cbData = 0;
            SendCopyData(cds);
        }

        public static void SetHideKey(Int32[] Key)
        {
            // Key codes are copied in array order. A null array throws at Key.Length before any
            // allocation.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            //buffer suppose to be allocated yet
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMHideKey;
            cds.lpData = preAllocatedIntArray;
            // For example, a three-key shortcut sends 12 bytes.
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetMoveKey(Int32[] Key)
        {
            // Same packing as SetHideKey: the ints are copied in order and the length is 4 bytes
            // per key code.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);
       
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMMoveKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }
        public static void SetOpacityPlusKey(Int32[] Key)
        {
            // Same int-array packing as the other shortcut setters. Only the command number in
            // dwData differs.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMOpacityPlusKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }


        public static void SetOpacityMinusKey(Int32[] Key)
        {
            // The launcher tells shortcuts apart only by dwData, so each setter must keep its own
            // command number.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMOpacityMinusKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetSizePlusKey(Int32[] Key)
        {
            // An array of key codes, as in SetHideKey.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMSizePlusKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetSizeMinusKey(Int32[] Key)
        {
            // An array of key codes, as in SetHideKey.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMSizeMinusKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetSwitchOverlayPosKey(Int32[] Key)
        {
            // An array of key codes, as in SetHideKey.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMSwitchOverlayPosKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetAdjustOverlaySizeKey(Int32[] Key)
        {
            // An array of key codes, as in SetHideKey.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMAdjustOverlaySizeKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetSwitchEnhancerKey(Int32[] Key)
        {
            // An array of key codes, as in SetHideKey.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMSwitchEnhancerKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetActivateAudiodFilteringKey(Int32[] Key)
        {
            // An array of key codes, as in SetHideKey.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(Key.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(Key, 0, preAllocatedIntArray, Key.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMActivateAudiodFilteringKey;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * Key.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SetBarModel(UInt32 Model)
        {
            // The UInt32 is sent as its 4 bytes without conversion.
            IntPtr IntPtr_Model = Win32API.IntPtrAlloc(Model);
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetBarModel;
            cds.lpData = IntPtr_Model;
            cds.cbData = 4;//sizeof(uint);
            SendCopyData(cds);
            Win32API.IntPtrFree(IntPtr_Model);
            IntPtr_Model = System.IntPtr.Zero;
        }

        public static void SetBarOpacity(double opacity)
        {
            // Narrowed to a 4-byte float like SetOpacity, but sent under the bar opacity command.
            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc((float)opacity);
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetBarOpacity;
            cds.lpData = preAllocatedBuffer;
            cds.cbData = 4;//sizeof(float);
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }

        public static void SetBarColor(Int32[] RGBColor)
        {
            // Components are copied in the order given. For example, {255, 128, 0} sends 12 bytes.
            IntPtr preAllocatedIntArray = Marshal.AllocHGlobal(RGBColor.Length * Marshal.SizeOf(typeof(Int32)));
            Marshal.Copy(RGBColor, 0, preAllocatedIntArray, RGBColor.Length);

            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetBarColor;
            cds.lpData = preAllocatedIntArray;
            cds.cbData = 4 * RGBColor.Length; // 4 bytes per int
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedIntArray);
            preAllocatedIntArray = System.IntPtr.Zero;
        }

        public static void SendLoaded()
        {
            Win32API.COPYDATASTRUCT cds;
            // A command with no payload: lpData is zero and cbData is 0.
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_Load;
            cds.lpData = IntPtr.Zero;
            cds.cbData = 0;
            SendCopyData(cds);
        }

        public static void OpenSonicMapperConfig()
        {
            Win32API.COPYDATASTRUCT cds;
            // A command with no payload, like SendLoaded.
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_OpenSMConfig;
            cds.lpData = IntPtr.Zero;
            cds.cbData = 0;
            SendCopyData(cds);
        }

        public static ELanguage GetCurrentLanguage()
        {
            // English is the result when neither the registry nor the culture gives a listed
            // language.
            ELanguage eLang = ELanguage.kLang_en;
            int nLang = (int)eLang;
            try
            {
                using Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\BravoRo.Inc\\nhBriveriaU7Camo\\1.0.10");
                // A key that exists but holds no values falls through to the culture check.
                if (subKey != null && subKey.ValueCount > 0)
                {
                    // The stored value must be a boxed int. A missing "lang" value (null) or any
                    // other type throws, is caught below, and leads to the culture check. An int
                    // that matches no member is still cast to ELanguage and returned.
                    nLang = (int)subKey.GetValue("lang");
                    eLang = (ELanguage)nLang;
                    return (eLang);
                }
            }
            catch (Exception)
            {
            }
            // Only exact culture names match. For example, "fr-CA" matches no case and returns
            // kLang_en.
            String systemLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;

            switch (systemLanguage)
            {
                case "fr-FR":
                    eLang = ELanguage.kLang_fr;
                    break;
                case "de-DE":
                    eLang = ELanguage.kLang_de;
                    break;
                case "zh-CN":
                    eLang = ELanguage.kLang_zhS;
                    break;
                case "zh-TW":
                    eLang = ELanguage.kLang_zhT;
                    break;
                case "it-IT":
                    eLang = ELanguage.kLang_it;
                    break;
                case "ja-JP":
                    eLang = ELanguage.kLang_ja;
                    break;
                case "ko-KR":
                    eLang = ELanguage.kLang_ko;
                    break;
                case "ru-RU":
                    eLang = ELanguage.kLang_ru;
                    break;
                case "da-DK":
                    eLang = ELanguage.kLang_da;
                    break;
                case "nl-NL":
                    eLang = ELanguage.kLang_nl;
                    break;
                case "hu-HU":
                    eLang = ELanguage.kLang_hu;
                    break;
                case "pl-PL":
                    eLang = ELanguage.kLang_pl;
                    break;
                case "pt-PT":
                    eLang = ELanguage.kLang_pt;
                    break;
                case "ro-RO":
                    eLang = ELanguage.kLang_ro;
                    break;
                case "sl-SI":
                    eLang = ELanguage.kLang_sl;
                    break;
                case "es-ES":
                    eLang = ELanguage.kLang_es;
                    break;
                case "sv-SE":
                    eLang = ELanguage.kLang_sv;
                    break;
                case "tr-TR":
                    eLang = ELanguage.kLang_tr;
                    break;
                case "uk-UA":
                    eLang = ELanguage.kLang_uk;
                    break;
            }
            return (eLang);
        }

        private static void SendCopyData(Win32API.COPYDATASTRUCT cds)
        {
            if (launcherWnd == System.IntPtr.Zero)
            {
                FindNhLauncher();
            }

            // Sized by Marshal.SizeOf of COPYDATASTRUCT: 24 bytes in a 64-bit process (8, then 4
            // plus 4 padding, then 8) and 12 bytes in a 32-bit process.
            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc(cds);
            Marshal.StructureToPtr(cds, preAllocatedBuffer, false);

            // SendMessage blocks until the launcher's window procedure returns. That is why the
            // caller's payload must stay allocated until this method returns.
            Win32API.SendMessage(launcherWnd, Win32API.WM_COPYDATA, IntPtr.Zero, preAllocatedBuffer);
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }

        /// <summary>
        /// Same lookup and marshaling as SendCopyData, but PostMessage only queues the message and
        /// returns without waiting for the launcher to handle it.
        /// </summary>
        private static void PostCopyData(Win32API.COPYDATASTRUCT cds)
        {
            if (launcherWnd == System.IntPtr.Zero)
            {
                FindNhLauncher();
            }

            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc(cds);
            Marshal.StructureToPtr(cds, preAllocatedBuffer, false);

            Win32API.PostMessage(launcherWnd, Win32API.WM_COPYDATA, IntPtr.Zero, preAllocatedBuffer);
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }


        public static void HandleNhLauncherCommand(Win32API.COPYDATASTRUCT cds)
        {

        }


        public static void SetSonicMapperState(Boolean isEnabled)
        {
            // The bool becomes a 4-byte value: true is 1 and false is 0.
            int nNewState = isEnabled ? 1 : 0;
            IntPtr preAllocatedBuffer = Win32API.IntPtrAlloc((uint)nNewState);
            Win32API.COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)ENhLauncherCommand.kNhL_SetSMState;
            cds.lpData = preAllocatedBuffer;
            cds.cbData = 4;//sizeof(int);
            SendCopyData(cds);
            Win32API.IntPtrFree(preAllocatedBuffer);
            preAllocatedBuffer = System.IntPtr.Zero;
        }
    }
}
