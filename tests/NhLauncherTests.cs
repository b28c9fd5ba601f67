/*
 * Tests NhLauncher.GetCurrentLanguage, which takes the language from the DWORD "lang" value under
 * the current user's product key, and otherwise from the thread culture. Also checks that
 * Win32API.COPYDATASTRUCT has the native field offsets for this process's pointer size. The helper
 * writes to the real user registry, so it restores the earlier value and culture itself.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using NhBaseConfig;
using Xunit;

namespace NhTests
{
    public class NhLauncherTests
    {
        const string KeyPath = "SOFTWARE\\BravoRo.Inc\\nhBriveriaU7Camo\\1.0.10";

        /// <summary>
        /// Only the "lang" value is changed, and what was there is put back afterwards.
        /// </summary>
        static ELanguage LanguageWith(object lang, string culture)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                object savedLang = key.GetValue("lang");
                // The kind is read only when a value exists, because GetValueKind on a missing
                // name throws. DWord is then a placeholder that is never used.
                RegistryValueKind savedKind = savedLang == null ? RegistryValueKind.DWord : key.GetValueKind("lang");
                try
                {
                    if (lang != null)
                        key.SetValue("lang", lang, RegistryValueKind.DWord);
                    else
                        key.DeleteValue("lang", false);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                    // The result is taken while both the registry value and the culture are set,
                    // and the finally block restores both even if the call throws.
                    return NhLauncher.GetCurrentLanguage();
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = saved;
                    if (savedLang != null)
                        key.SetValue("lang", savedLang, savedKind);
                    else
                        key.DeleteValue("lang", false);
                }
            }
        }

        [Fact]
        public void GetCurrentLanguage_ReadsTheUserKeyElseTheCulture()
        {
            Assert.Equal(ELanguage.kLang_de, LanguageWith(1200, "fr-FR"));
            Assert.Equal((ELanguage)1050, LanguageWith(1050, "fr-FR"));
            Assert.Equal(ELanguage.kLang_fr, LanguageWith(null, "fr-FR"));
            // fr-CA gives English while fr-FR gives French, so the culture is not matched on the
            // language alone.
            Assert.Equal(ELanguage.kLang_en, LanguageWith(null, "fr-CA"));
        }

        [Fact]
        public void CopyDataStruct_HasTheNativeLayoutForThisProcess()
        {
            // COPYDATASTRUCT is { ULONG_PTR dwData; DWORD cbData; PVOID lpData; }.
            Assert.Equal(IntPtr.Size, (int)Marshal.OffsetOf(typeof(Win32API.COPYDATASTRUCT), "cbData"));
            Assert.Equal(2 * IntPtr.Size, (int)Marshal.OffsetOf(typeof(Win32API.COPYDATASTRUCT), "lpData"));
        }
    }
}
