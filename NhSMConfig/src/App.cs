/*
 * Runs the settings tool either as a one-shot command-line action or as a windowed panel.
 * App_Startup first turns the parameter and log file names into paths under the user's local
 * application data folder, and seeds the parameter file from the copy beside the executable when
 * that folder is first created. The first argument then picks one action. Most actions load
 * Parameters with DeserializeFromXML, change it or push it to NhBaseConfig.NhLauncher or to the
 * ZaldeNix settings control between its Use and Release calls, save it with SerializeToXML and
 * shut down. Only /hide and /show skip Shutdown, and every failure is recorded through LogToFile.
 */
using System;
using System.Linq;

using System.Windows;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace NhSMConfig
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds a bare file name until App_Startup prefixes the per-user folder. SerializeToXML,
        /// DeserializeFromXML and LogToFile read these fields, so calling them before startup would
        /// use paths relative to the current directory.
        /// </summary>
        private static string serializeToXMLFileName = @"appParameters.avx";
        /// <summary>
        /// Becomes the path of the parameter file shipped beside the executable, and is used only
        /// to seed the per-user copy.
        /// </summary>
        private static string defaultSerializeToXMLFileName = @"appParameters.avx";
        private static string logFileName = @"appfile.log";

        /// <summary>
        /// Used for every parameter read. A file containing a DTD makes the read throw instead of
        /// being processed, and no external resources are resolved, so such a file falls into the
        /// retry path of DeserializeFromXML.
        /// </summary>
        private static readonly XmlReaderSettings safeXmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

        /// <summary>
        /// Set to true only by /hide, and read after argument handling to skip the single-instance
        /// check.
        /// </summary>
        public static bool Noui = false;

        /// <summary>
        /// The first argument, lowercased, chooses exactly one branch. Later arguments are read
        /// only by the branches that need values.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Per-user folder under local application data, with the trailing folder name used
                // as it stands. The mix of backslash and forward slash separators below is
                // accepted by Windows path handling.
                string initAppSharedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\nhBriveriaU7Camo1.0.10";
                serializeToXMLFileName = initAppSharedPath + "/" + serializeToXMLFileName;
                logFileName = initAppSharedPath + "/" + logFileName;

                // Seeding happens only when the folder itself is missing. If the folder exists but
                // the file was removed, nothing is copied and DeserializeFromXML falls back to
                // built-in defaults.
                if (!Directory.Exists(initAppSharedPath))
                {
                    // Location is this assembly's file path, so the shipped copy is looked for in
                    // the same directory.
                    string strExeFilePath = Assembly.GetExecutingAssembly().Location;
                    string strPath = System.IO.Path.GetDirectoryName(strExeFilePath);
                    defaultSerializeToXMLFileName = strPath + "/" + defaultSerializeToXMLFileName;
                    Directory.CreateDirectory(initAppSharedPath);
                    // With no shipped copy the new folder stays empty, and the first read produces
                    // defaults.
                    if (File.Exists(defaultSerializeToXMLFileName))
                    {
                        File.Copy(defaultSerializeToXMLFileName, serializeToXMLFileName);
                    }
                }

                // /loadparameters applies the saved parameters without changing the file: opacity,
                // position, size, smoothness and the seven hotkeys, then the bar model and colour,
                // then the active preset.
                if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/loadparameters")
                {
                    ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();

                    // DeserializeFromXML falls back to a default object whenever reading fails, so
                    // param is not null here.
                    Parameters param = DeserializeFromXML();
                    Preset prst = null;
                    NhBaseConfig.NhLauncher.SetOpacity(param.Opacity);
                    NhBaseConfig.NhLauncher.SetPosition(param.Position);
                    NhBaseConfig.NhLauncher.SetSize(param.Size);
                    // Pushes one smoothness value into all four presets, then activates it on the
                    // active preset.
                    param.ActiveSmoothness(param.Smoothness);

                    NhBaseConfig.NhLauncher.SetHideKey(param.HideKey);
                    NhBaseConfig.NhLauncher.SetOpacityMinusKey(param.OpacityMinusKey);
                    NhBaseConfig.NhLauncher.SetOpacityPlusKey(param.OpacityPlusKey);
                    NhBaseConfig.NhLauncher.SetSwitchOverlayPosKey(param.SwitchOverlayPosKey);
                    NhBaseConfig.NhLauncher.SetAdjustOverlaySizeKey(param.AdjustOverlaySizeKey);
                    NhBaseConfig.NhLauncher.SetSwitchEnhancerKey(param.SwitchEnhancerKey);
                    NhBaseConfig.NhLauncher.SetActivateAudiodFilteringKey(param.ActivateAudiodFilteringKey);

                    // The enum is passed as its underlying number. Bar opacity and colour are sent
                    // only when a model other than kModel_None is chosen.
                    NhBaseConfig.NhLauncher.SetBarModel((uint)param.BarModel);
                    if (param.BarModel != EModel.kModel_None)
                    {
                        NhBaseConfig.NhLauncher.SetBarOpacity(param.BarOpacity);

                        // The bar takes the colour of the first enhancer that is on, checked from
                        // 1 to 4. For example, with enhancer 1 off and enhancers 2 and 3 on,
                        // Enhancer2BarRGBColor is used. If none is on, or the preset is not found,
                        // no colour is sent.
                        if (param.UseEnhancerColor)
                        {
                            prst = param.PresetManager.GetPresetFromID(param.ActivePresetID);
                            if (prst != null && prst.Enhancer1 != null && prst.Enhancer1.State == true)
                            {
                                NhBaseConfig.NhLauncher.SetBarColor(prst.Enhancer1BarRGBColor);
                            }
                            else if (prst != null && prst.Enhancer2 != null && prst.Enhancer2.State == true)
                            {
                                NhBaseConfig.NhLauncher.SetBarColor(prst.Enhancer2BarRGBColor);
                            }
                            else if (prst != null && prst.Enhancer3 != null && prst.Enhancer3.State == true)
                            {
                                NhBaseConfig.NhLauncher.SetBarColor(prst.Enhancer3BarRGBColor);
                            }
                            else if (prst != null && prst.Enhancer4 != null && prst.Enhancer4.State == true)
                            {
                                NhBaseConfig.NhLauncher.SetBarColor(prst.Enhancer4BarRGBColor);
                            }
                        }
                        else
                        {
                            // Uses the fixed colour stored in the parameters, three ints that
                            // start as 255, 255, 255.
                            NhBaseConfig.NhLauncher.SetBarColor(param.BarRGBColor);
                        }
                    }

                    // prst is looked up above only when the bar uses enhancer colours. This second
                    // lookup finds the active preset in every other case, so UpdateAll still runs.
                    if(prst == null && param != null && param.PresetManager != null)
                    {
                        prst = param.PresetManager.GetPresetFromID(param.ActivePresetID);
                    }

                    if (prst != null && param != null)
                    {
                        // Applies the whole active preset while the settings control is still
                        // held, before the Release call.
                        prst.UpdateAll(param.UseEnhancerColor);
                    }

                    ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();

                    // Asks the app to exit once the settings have been released.
                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/hide")
                {
                    // Hidden mode makes no Shutdown call, so the app keeps running and the
                    // single-instance check below is skipped.
                    App.Noui = true;
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/show")
                {
                    // /show also keeps the app running, but in normal mode, where a second copy of
                    // the process is refused below.
                    App.Noui = false;
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/smstate")
                {
                    if (e.Args.Length > 1)
                    {
                        string isActivated = e.Args[1];

                        ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                        // Only the exact lowercase string "true" switches the state on. Any other
                        // value, including "True" or "1", switches it off.
                        if (isActivated == "true")
                        {
                            ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.enumSetting_SonicMapper_State, true);
                        }
                        else
                        {
                            ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.enumSetting_SonicMapper_State, false);
                        }
                        ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
                    }
                    else
                    {
                        // When the value is missing, the call is logged and echoed to the console
                        // and no setting is changed.
                        string strToLog = "/SMState argument in launch of NhSMConfig.exe But no State";
                        LogToFile(strToLog);

                        System.Console.WriteLine(strToLog);
                    }

                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/smprocessingstate")
                {
                    if (e.Args.Length > 1)
                    {
                        string isActivated = e.Args[1];

                        ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                        // Follows the same rule as /smstate, applied to the processing setting:
                        // only "true" turns it on.
                        if (isActivated == "true")
                        {
                            ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.enumSetting_SonicMapper_Processing, true);
                        }
                        else
                        {
                            ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.enumSetting_SonicMapper_Processing, false);
                        }
                        ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
                    }
                    else
                    {
                        string strToLog = "/SMProcessingState argument in launch of NhSMConfig.exe But no State";
                        LogToFile(strToLog);

                        System.Console.WriteLine(strToLog);
                    }

                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/gd")
                {
                    if (e.Args.Length > 1)
                    {
                        // Records the game name and, when game detection is on and the game's
                        // preset exists, makes that preset active and applies it.
                        string gameName = e.Args[1];
                        Parameters param = DeserializeFromXML();
                        // The check on param itself always passes here; the check that matters is
                        // on the two managers.
                        if (param != null && param.GamesManager != null && param.PresetManager != null)
                        {
                            ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                            // AddGame returns null when the name matches this executable, returns
                            // the existing entry for a known name, or else adds an entry whose
                            // PresetID is -1.
                            Game game = param.GamesManager.AddGame(gameName);
                            if (game != null && param.GameDetectionActivated)
                            {
                                Preset prst = param.PresetManager.GetPresetFromID(game.PresetID);
                                if (prst != null)
                                {
                                    param.ActivePresetID = game.PresetID;
                                    prst.UpdateAll(param.UseEnhancerColor);
                                }
                            }
                            ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
                        }
                        // Saved even when detection is off, so newly seen games stay in the list.
                        SerializeToXML(param);
                    }
                    else
                    {
                        string strToLog = "/GD argument in launch of NhSMConfig.exe But no game Name";
                        LogToFile(strToLog);

                        System.Console.WriteLine("/GD argument in launch of NhSMConfig.exe but no game Name");
                    }
                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/position")
                {
                    // /position needs two values after the switch. For example, "/position 0.25
                    // 0.9" stores Point(0.25, 0.9).
                    if (e.Args.Length > 2)
                    {
                        string newPosX = e.Args[1];
                        string newPosY = e.Args[2];

                        try
                        {
                            // Parsing with en-US keeps the decimal mark as '.' whatever the user's
                            // regional settings. NumberStyles.Any also allows thousands
                            // separators, so "1,5" reads as 15.
                            CultureInfo ci = new CultureInfo("en-US");
                            float x = float.Parse(newPosX, System.Globalization.NumberStyles.Any, ci);
                            float y = float.Parse(newPosY, System.Globalization.NumberStyles.Any, ci);

                            Point point = new Point(x, y);
                            Parameters param = DeserializeFromXML();
                            if (param != null)
                            {
                                param.Position = point;
                            }
                            // Written back only after both values parse. A parse error jumps to
                            // the catch and leaves the file as it was.
                            SerializeToXML(param);
                        }
                        catch (Exception ex)
                        {
                            // Only the exception message is logged and echoed, and Shutdown still
                            // follows.
                            string strToLog = "/position invalide argument in launch of NhSMConfig.exe: " + ex.Message;
                            LogToFile(strToLog);

                            System.Console.WriteLine(strToLog);
                        }
                    }
                    else
                    {
                        string strToLog = "/position argument in launch of NhSMConfig.exe But not enough position parameters";
                        LogToFile(strToLog);

                        System.Console.WriteLine("/position argument in launch of NhSMConfig.exe but not enough position parameters");
                    }
                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/opacity")
                {
                    if (e.Args.Length > 1)
                    {
                        string newOpacity = e.Args[1];

                        try
                        {
                            CultureInfo ci = new CultureInfo("en-US");
                            // Uses the same en-US parsing as /position for a single value, and the
                            // number is stored as given.
                            double opacity = double.Parse(newOpacity, System.Globalization.NumberStyles.Any, ci);

                            Parameters param = DeserializeFromXML();
                            if (param != null)
                            {
                                param.Opacity = opacity;
                            }
                            SerializeToXML(param);
                        }
                        catch (Exception ex)
                        {
                            string strToLog = "/opacity invalide argument in launch of NhSMConfig.exe: " + ex.Message;
                            LogToFile(strToLog);

                            System.Console.WriteLine(strToLog);
                        }
                    }
                    else
                    {
                        string strToLog = "/opacity argument in launch of NhSMConfig.exe But not enough opacity parameters";
                        LogToFile(strToLog);

                        System.Console.WriteLine("/opacity argument in launch of NhSMConfig.exe but not enough opacity parameters");
                    }
                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/size")
                {
                    if (e.Args.Length > 1)
                    {
                        string newSize = e.Args[1];

                        try
                        {
                            CultureInfo ci = new CultureInfo("en-US");
                            // /size takes one float, parsed the same way and stored as given.
                            float size = float.Parse(newSize, System.Globalization.NumberStyles.Any, ci);

                            Parameters param = DeserializeFromXML();
                            if (param != null)
                            {
                                param.Size = size;
                            }
                            SerializeToXML(param);
                        }
                        catch (Exception ex)
                        {
                            string strToLog = "/size invalide argument in launch of NhSMConfig.exe: " + ex.Message;
                            LogToFile(strToLog);

                            System.Console.WriteLine(strToLog);
                        }
                    }
                    else
                    {
                        string strToLog = "/size argument in launch of NhSMConfig.exe But not enough size parameters";
                        LogToFile(strToLog);

                        System.Console.WriteLine("/size argument in launch of NhSMConfig.exe but not enough size parameters");
                    }
                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/nextenhancer")
                {
                    // Asks the active preset to switch to its next enhancer, passing
                    // UseEnhancerColor, and then saves the parameters.
                    Parameters param = DeserializeFromXML();
                    if (param != null && param.PresetManager != null)
                    {
                        ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                        
                        Preset prst = param.PresetManager.GetPresetFromID(param.ActivePresetID);
                        if (prst != null)
                        {
                            prst.ActiveNextEnhancer(param.UseEnhancerColor);
                        }
                        ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
                    }
                    SerializeToXML(param);

                    this.Shutdown();
                }
                else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/toggleenhancerstate")
                {
                    // Toggles the audio enhancer state of the active preset inside the settings
                    // session, then saves.
                    Parameters param = DeserializeFromXML();
                    if (param != null && param.PresetManager != null)
                    {
                        ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                        
                        Preset prst = param.PresetManager.GetPresetFromID(param.ActivePresetID);
                        if (prst != null)
                        {
                            prst.ToggleAudioEnhancerState();
                        }
                        ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
                    }
                    SerializeToXML(param);

                    this.Shutdown();
                }
                else
                {
                    // Reached for unknown switches and also when there are no arguments at all, so
                    // a plain launch logs this line and exits.
                    string strToLog = "Invalid arguments in launch of NhSMConfig.exe";
                    LogToFile(strToLog);

                    System.Console.WriteLine(strToLog);
                    this.Shutdown();
                }

                // Runs after every branch, since none of them returns. It loads the theme and base
                // UI dictionaries from the assembly named by the module name plus "BaseConfig",
                // then the dictionary for the launcher's current language.
                string configModuleName = @"nhBriveriaU7Camo";
                string baseConfigAssemblyName = configModuleName + "BaseConfig";
                NhBaseConfig.NhBaseConfig.LoadResources(baseConfigAssemblyName, "BRIVERIATheme.xaml");
                NhBaseConfig.NhBaseConfig.LoadResources(baseConfigAssemblyName, "BaseUIResources.xaml");
                NhBaseConfig.ELanguage currentLanguage = NhBaseConfig.NhLauncher.GetCurrentLanguage();
                NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(currentLanguage);

                // prevent two instance of the control panel
                if (App.Noui == false)
                {
                    // The list of processes with this name includes the current one, so a length
                    // above 1 means another copy is already running, and this copy logs and exits.
                    System.Diagnostics.Process thisProcess = System.Diagnostics.Process.GetCurrentProcess();
                    System.Diagnostics.Process[] allProcesses = System.Diagnostics.Process.GetProcessesByName(thisProcess.ProcessName, thisProcess.MachineName);
                    if (allProcesses.Length > 1)
                    {
                        LogToFile("Error: More than one process in this machine!");
                        this.Shutdown();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above is logged by its message only and ends
                // the app.
                string strToLog = "Error Exception: " + ex.Message;
                LogToFile(strToLog);
                Shutdown();
            }
        }

        /// <summary>
        /// Rewrites the per-user parameter file with the whole object through XmlSerializer.
        /// Failures are logged rather than thrown, so callers cannot tell whether the save
        /// happened.
        /// </summary>
        public static void SerializeToXML(Parameters appParameters)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Parameters));
                TextWriter txtWriter = new StreamWriter(serializeToXMLFileName);
                serializer.Serialize(txtWriter, appParameters);
                txtWriter.Close();
            }
            catch (Exception ex)
            {
                LogToFile(ex.Message);
            }
        }

        /// <summary>
        /// Makes up to three read attempts. An attempt counts only if it yields an object whose
        /// PresetManager holds all four presets. A missing file on the first attempt skips the
        /// retries, and after the third failure the file is deleted. Any path without a valid
        /// result ends in a fresh default set.
        /// </summary>
        public static Parameters DeserializeFromXML()
        {
            Parameters appParameters = null;
            if (appParameters == null)
            {
                try
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(Parameters));
                    using (TextReader txtReader = new StreamReader(serializeToXMLFileName))
                    using (XmlReader xmlReader = XmlReader.Create(txtReader, safeXmlReaderSettings))
                    {
                        appParameters = (Parameters)deserializer.Deserialize(xmlReader);
                    }
                    // A well-formed file that lacks any of the four presets is treated like a read
                    // error and retried.
                    if (appParameters == null ||
                        appParameters.PresetManager == null ||
                        appParameters.PresetManager.Preset1 == null ||
                        appParameters.PresetManager.Preset2 == null ||
                        appParameters.PresetManager.Preset3 == null ||
                        appParameters.PresetManager.Preset4 == null
                        )
                    {
                        throw new Exception("invalide appParameters in DeserializeFromXML, take default value!");
                    }
                }
                catch (FileNotFoundException)
                {
                    // its the first time that we launch the app, so file does not exist.
                }
                catch
                {
                    try
                    {
                        LogToFile("First try of DeserializeFromXML Failed");
                        // Waits 500 ms before the second attempt, and the third waits the same
                        // again, so a file that keeps failing costs about one second plus the
                        // reads.
                        System.Threading.Thread.Sleep(500);

                        XmlSerializer deserializer = new XmlSerializer(typeof(Parameters));
                        using (TextReader txtReader = new StreamReader(serializeToXMLFileName))
                        using (XmlReader xmlReader = XmlReader.Create(txtReader, safeXmlReaderSettings))
                        {
                            appParameters = (Parameters)deserializer.Deserialize(xmlReader);
                        }
                        if (appParameters == null ||
                            appParameters.PresetManager == null ||
                            appParameters.PresetManager.Preset1 == null ||
                            appParameters.PresetManager.Preset2 == null ||
                            appParameters.PresetManager.Preset3 == null ||
                            appParameters.PresetManager.Preset4 == null
                            )
                        {
                            throw new Exception("invalide appParameters in DeserializeFromXML, take default value!");
                        }
                    }
                    catch
                    {
                        try
                        {
                            LogToFile("second try of DeserializeFromXML Failed");
                            System.Threading.Thread.Sleep(500);

                            XmlSerializer deserializer = new XmlSerializer(typeof(Parameters));
                            using (TextReader txtReader = new StreamReader(serializeToXMLFileName))
                            using (XmlReader xmlReader = XmlReader.Create(txtReader, safeXmlReaderSettings))
                            {
                                appParameters = (Parameters)deserializer.Deserialize(xmlReader);
                            }
                            if (appParameters == null ||
                                appParameters.PresetManager == null ||
                                appParameters.PresetManager.Preset1 == null ||
                                appParameters.PresetManager.Preset2 == null ||
                                appParameters.PresetManager.Preset3 == null ||
                                appParameters.PresetManager.Preset4 == null
                                )
                            {
                                throw new Exception("invalide appParameters in DeserializeFromXML, take default value!");
                            }
                        }
                        catch (Exception ex)
                        {
                            // exception on the third time. The file is corrupted. delete the file.
                            LogToFile("third try of DeserializeFromXML Failed error:");
                            LogToFile(ex.Message);
                            if (File.Exists(serializeToXMLFileName))
                            {
                                // Removing the unreadable file lets the next save write a fresh
                                // one. The log keeps only the last exception message.
                                File.Delete(serializeToXMLFileName);
                            }
                            appParameters = null;
                        }
                    }
                }
            }
            if (appParameters == null)
            {
                // The default set holds the preset manager's own presets, Preset1 as the active
                // one, and an empty game list.
                LogToFile("Generate new set of parameters");
                // default value
                appParameters = new Parameters();
                appParameters.PresetManager = new PresetManager();
                // The active ID is taken from Preset1 rather than from the field default of 1.
                appParameters.ActivePresetID = appParameters.PresetManager.Preset1.ID;
                appParameters.GamesManager = new GamesManager();
            }
            return appParameters;
        }

        /// <summary>
        /// Appends one line "time : text" to the per-user log, creating the file if needed. The
        /// time uses the current culture's default format.
        /// </summary>
        public static void LogToFile(string textToLog)
        {
            using (StreamWriter w = File.AppendText(logFileName))
            {
                string line = String.Format("{0} : {1}", System.DateTime.Now, textToLog);
                w.WriteLine(line);
            }
        }

        /// <summary>
        /// Marks every exception raised on the UI thread as handled after logging its message, so
        /// such exceptions do not end the app.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            App.LogToFile(e.Exception.Message);
            e.Handled = true;
        }
    }
}
