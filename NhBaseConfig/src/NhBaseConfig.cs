/*
 * Application-wide helpers for a WPF program. They cover a single-instance check that restores a
 * same-named process's window and shuts this application down, a per-user folder with an
 * append-only error log inside it, and loading of localized XAML resource dictionaries.
 * SetLanguageResourceDictionary turns a language into a resource path with GetLocXAML and merges
 * it through LoadResources, resolved against the entry assembly. The folder name is built from the
 * SolroRix product constants. Members that use Application.Current need a running WPF application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Reflection;
using System.Threading;

namespace NhBaseConfig
{
    public static class NhBaseConfig
    {
        public static void CheckSingleInstance()
        {
            // GetProcessesByName returns every process with this executable's process name, and
            // the calling process is one of them.
            Process[] mProc = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            try
            {
                // Only processes that own a main window are considered. The loop acts on the first
                // match and returns, so at most one window is restored.
                foreach (Process mProcess in mProc.Where(p => p.MainWindowHandle != IntPtr.Zero))
                {
                    Win32API.ShowWindow(mProcess.MainWindowHandle, Win32API.SW_SHOWNORMAL);
                    Application.Current.Shutdown();
                    return;
                }
            }
            finally
            {
                // Every Process object in the array is disposed here, including after the early
                // return inside the loop.
                foreach (Process mProcess in mProc)
                {
                    mProcess.Dispose();
                }
            }
        }

        public static String GetUserFolder()
        {
            // Product and version are joined with no separator. For example, this gives
            // "<LocalApplicationData>\nhBriveriaU7Camo1.0.10".
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + SolroRix.ProductAssembliesInfos.g_sAssemblyProduct + SolroRix.ProductAssembliesInfos.g_sAssemblyVersion;
        }

        public static void ComExceptionLoger(String exp)
        {
            String userFolder = GetUserFolder();
            // AppendText does not create missing folders, so the folder is created first.
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(userFolder);
            // AppendText creates the log file when it is missing. The using block flushes and
            // closes the file after each entry.
            using (System.IO.StreamWriter w = System.IO.File.AppendText(userFolder + "\\ComException.log"))
            {
                // Each entry is one line of the form "<local time> : <message>". The time is
                // formatted with the current culture.
                w.WriteLine(String.Format("{0} : {1}", DateTime.Now, exp));
            }
        }

        public static void LoadResources(string assemblyName, string xamlResourceFile)
        {
            ResourceDictionary resources = new ResourceDictionary();

            Uri uri = new Uri("pack://application:,,,/" + assemblyName + ";component/" + xamlResourceFile);
            resources.Source = uri;

            // The dictionary is added, not swapped in. When a key appears in several merged
            // dictionaries, the one added last wins, so a later language load overrides an earlier
            // one.
            Application.Current.Resources.MergedDictionaries.Add(resources);
        }

        public static void SetLanguageResourceDictionary(ELanguage eLang)
        {
            // The XAML is looked up in the entry (executable) assembly, so the localization files
            // must be compiled into that assembly.
            AssemblyName assemblyName = new AssemblyName(Assembly.GetEntryAssembly().FullName);
            String sLocXAML = GetLocXAML(eLang);
            LoadResources(assemblyName.Name, sLocXAML);
        }

        private static String GetLocXAML(ELanguage eLang)
        {
            // kLang_en and any value not listed below keep this en-US default.
            String sLocXAML = "en-US";

            switch (eLang)
            {
                case ELanguage.kLang_fr:
                    sLocXAML = "fr-FR";
                    break;
                case ELanguage.kLang_de:
                    sLocXAML = "de-DE";
                    break;
                case ELanguage.kLang_zhS:
                    sLocXAML = "zh-CN";
                    break;
                case ELanguage.kLang_zhT:
                    sLocXAML = "zh-TW";
                    break;
                case ELanguage.kLang_it:
                    sLocXAML = "it-IT";
                    break;
                case ELanguage.kLang_ja:
                    sLocXAML = "ja-JP";
                    break;
                case ELanguage.kLang_ko:
                    sLocXAML = "ko-KR";
                    break;
                case ELanguage.kLang_ru:
                    sLocXAML = "ru-RU";
                    break;
                case ELanguage.kLang_da:
                    sLocXAML = "da-DK";
                    break;
                case ELanguage.kLang_nl:
                    sLocXAML = "nl-NL";
                    break;
                case ELanguage.kLang_hu:
                    sLocXAML = "hu-HU";
                    break;
                case ELanguage.kLang_pl:
                    sLocXAML = "pl-PL";
                    break;
                case ELanguage.kLang_pt:
                    sLocXAML = "pt-PT";
                    break;
                case ELanguage.kLang_ro:
                    sLocXAML = "ro-RO";
                    break;
                case ELanguage.kLang_sl:
                    sLocXAML = "sl-SI";
                    break;
                case ELanguage.kLang_es:
                    sLocXAML = "es-ES";
                    break;
                case ELanguage.kLang_sv:
                    sLocXAML = "sv-SE";
                    break;
                case ELanguage.kLang_tr:
                    sLocXAML = "tr-TR";
                    break;
                case ELanguage.kLang_uk:
                    sLocXAML = "uk-UA";
                    break;
            }

            // For example, kLang_de gives "Localization\de-DE\LocalizationDictionary.de-DE.xaml".
            return "Localization\\" + sLocXAML + "\\LocalizationDictionary." + sLocXAML + ".xaml";
        }


        /// <summary>
        /// Created when the class is first used. The name comes from the full name of the assembly
        /// holding this class, so every process loading that same assembly opens the same named
        /// mutex. The calling thread owns it only if this call creates it.
        /// </summary>
        static Mutex singleInstanceMutex = new Mutex(true, "Single" + System.Reflection.Assembly.GetExecutingAssembly().FullName);
    }
}
