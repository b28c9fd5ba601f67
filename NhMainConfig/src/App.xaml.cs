using System.Windows;

namespace NhMainConfig
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A second start brings the running window to the front and shuts down. Otherwise the
        /// theme, the base resources and the launcher's language are loaded before the main
        /// window is made.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // prevent two instance of the control panel
            NhBaseConfig.NhBaseConfig.CheckSingleInstance();

            string configModuleName = @"nhBriveriaU7Camo";
            string resourcesDirectory = configModuleName + "BaseConfig";
            NhBaseConfig.NhBaseConfig.LoadResources(resourcesDirectory, "BRIVERIATheme.xaml");
            NhBaseConfig.NhBaseConfig.LoadResources(resourcesDirectory, "BaseUIResources.xaml");
            NhBaseConfig.ELanguage currentLanguage = NhBaseConfig.NhLauncher.GetCurrentLanguage();
            NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(currentLanguage);
        }
    }
}
