using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using NhBaseConfig;
using Xunit;

namespace NhTests
{
    public class NhLauncherTests
    {
        const string KeyPath = "SOFTWARE\\BravoRo.Inc\\nhBriveriaU7Camo\\1.0.10";

        static ELanguage LanguageWith(object lang, string culture)
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                if (lang != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                        key.SetValue("lang", lang, RegistryValueKind.DWord);
                }
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                return NhLauncher.GetCurrentLanguage();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
                Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            }
        }

        [Fact]
        public void GetCurrentLanguage_ReadsTheUserKeyElseTheCulture()
        {
            Assert.Equal(ELanguage.kLang_de, LanguageWith(1200, "fr-FR"));
            Assert.Equal((ELanguage)1050, LanguageWith(1050, "fr-FR"));
            Assert.Equal(ELanguage.kLang_fr, LanguageWith(null, "fr-FR"));
            Assert.Equal(ELanguage.kLang_en, LanguageWith(null, "fr-CA"));
        }
    }
}
