/*
 * Keeps a single lazily built list of *.nsx preset files read from a user folder and an optional
 * default folder. It links the current preset to the shared settings object: the current preset is
 * whichever list entry's Name equals the stored current-preset-name string, and a stored bool
 * records whether the live settings still match that preset. Loading and saving pass the ids in
 * NSPresetSupportSettings to LoadParameters or SaveParameters, and a change reported for any of
 * those ids clears the saved flag. Each settings access is wrapped in its own Use/Release pair,
 * while the constructor holds one extra reference and a handler subscription until Dispose.
 */
using System;
using System.Linq;
using System.IO;

namespace ZaldeNix
{
    public class NahimicSettingsUserPresetManager : INahimicSettingsObserver, IDisposable
    {
        /// <summary>
        /// Raised by SelectPreset with the previously current preset when a different preset is
        /// chosen.
        /// </summary>
        public event EventHandler<PresetEventArgs> PresetUnselected;

        public bool IsBlind { get; set; }
        public bool IsMuted { get; set; }

        public class PresetEventArgs : EventArgs
        {
            public NSPreset Preset { get; set; }
        }

        /// <summary>
        /// Starts true so that Dispose does nothing if the constructor failed. It becomes false
        /// only after subscribing and loading the list.
        /// </summary>
        bool _bDisposed = true;

        /// <summary>
        /// Instances come only from Instance. The preset folder is created before InitPresetList,
        /// because Directory.GetFiles throws on a missing folder.
        /// </summary>
        private NahimicSettingsUserPresetManager()
        {
            IsBlind = false;
            IsMuted = false;
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettingsObserverHandler.Subscribe(this);

            if (!Directory.Exists(NSPresetDirectory))
            {
                Directory.CreateDirectory(NSPresetDirectory);
            }

            InitPresetList();
            _bDisposed = false;
        }

        /// <summary>
        /// Unsubscribes and releases the constructor's reference once; later calls only suppress
        /// finalization again.
        /// </summary>
        public void Dispose()
        {
                if (!_bDisposed)
                {
                    NahimicSettingsBaseControl.s_NahimicSettingsObserverHandler.Unsubscribe(this);
                    NahimicSettingsBaseControl.ReleaseNahimicSettings();
                    _bDisposed = true;
                }
                GC.SuppressFinalize(this);
        }

        private static NahimicSettingsUserPresetManager _instance;
        /// <summary>
        /// Built on first access and then reused.
        /// </summary>
        public static NahimicSettingsUserPresetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NahimicSettingsUserPresetManager();
                }
                return _instance;
            }
        }

        NSPresetList _presets = new NSPresetList();

        /// <summary>
        /// Appends user presets with IsDefault false, then default presets with IsDefault true, so
        /// user presets always come first. It does not clear the list; ResetPresetList does that.
        /// </summary>
        void InitPresetList()
        {
            string[] files = Directory.GetFiles(NSPresetDirectory, "*.nsx");
            foreach (string sFile in files)
            {
                NSPreset preset = new NSPreset(sFile);
                preset.IsDefault = false;
                _presets.Add(preset);
            }

            if (NSDefaultPresetDirectory != null)
            {
                string[] defaultFiles = Directory.GetFiles(NSDefaultPresetDirectory, "*.nsx");
                foreach (string sFile in defaultFiles)
                {
                    NSPreset preset = new NSPreset(sFile);
                    preset.IsDefault = true;
                    _presets.Add(preset);
                }
            }
        }

        internal void ResetPresetList()
        {
            _presets.Clear();
            InitPresetList();
        }

        /// <summary>
        /// Linear scan by == in list order; returns -1 when the preset is absent.
        /// </summary>
        int GetPresetIndex(NSPreset preset)
        {
            int index = 0;
            foreach (NSPreset item in _presets)
            {
                if (item == preset)
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Each read or write takes and releases its own reference to the shared settings object.
        /// </summary>
        public bool IsCurrentPresetSaved
        {
            get
            {
                bool bSaved = true;
                NahimicSettingsBaseControl.UseNahimicSettings();
                NahimicSettingsBaseControl.s_NahimicSettings.GetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.NSETTING_UseCurrentPresetSaved, out bSaved);
                NahimicSettingsBaseControl.ReleaseNahimicSettings();
                return bSaved;
            }
            set
            {
                NS_SetCurrentPresetSaveState(value);
            }
        }

        private void NS_SetCurrentPresetSaveState(bool saved)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.NSETTING_UseCurrentPresetSaved, saved);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        /// <summary>
        /// Writes only when the stored name differs, so re-selecting the same preset makes no
        /// SetStringSetting call. A null preset stores an empty name.
        /// </summary>
        private void NS_SetCurrentPresetName(NSPreset preset)
        {
            string sPresetName = "";
            if (preset != null)
            {
                sPresetName = preset.Name;
            }
            NahimicSettingsBaseControl.UseNahimicSettings();
            string sCurrentPresetName = null;
            NahimicSettingsBaseControl.s_NahimicSettings.GetStringSetting(NahimicSettingsIPCLib.ENahimicSetting.NSETTING_CurrentPresetName, out sCurrentPresetName);

            if (sCurrentPresetName != sPresetName)
            {
                NahimicSettingsBaseControl.s_NahimicSettings.SetStringSetting(NahimicSettingsIPCLib.ENahimicSetting.NSETTING_CurrentPresetName, sPresetName);
            }

            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        /// <summary>
        /// PresetUnselected fires before the stored name changes, so handlers still see the old
        /// CurrentPreset. It is raised only when an old preset exists, it differs from the new one,
        /// and there are subscribers.
        /// </summary>
        public void SelectPreset(NSPreset preset)
        {
            NSPreset oldPreset = CurrentPreset;
            if (oldPreset != null)
            {
                if (PresetUnselected != null)
                {
                    if (oldPreset != preset)
                    {
                        PresetEventArgs ev = new PresetEventArgs();
                        ev.Preset = oldPreset;
                        PresetUnselected(this, ev);
                    }
                }
            }
            NS_SetCurrentPresetName(preset);
            LoadCurrentPreset();
        }

        /// <summary>
        /// Does nothing when no preset matches the stored name. A null NSPresetSupportSettings
        /// gives an empty id array. Example: three support entries produce an array of their three
        /// ids.
        /// </summary>
        public void LoadCurrentPreset()
        {
            NSPreset preset = CurrentPreset;
            if(preset == null)
            {
                return;
            }

            string sFullFilename = Path.GetFullPath(preset.FileName);
            int nNumSetting = 0;
            if (NSPresetSupportSettings != null)
            {
                nNumSetting = NSPresetSupportSettings.Count;
            }
            NahimicSettingsIPCLib.ENahimicSetting[] NSettings = new NahimicSettingsIPCLib.ENahimicSetting[nNumSetting];
            for (int i = 0; i < nNumSetting; i++)
            {
                NSettings[i] = NSPresetSupportSettings[i].NSetting;
            }
            NahimicSettingsBaseControl.UseNahimicSettings();
            if (NahimicSettingsBaseControl.s_NahimicSettings != null)
            {
                // IsBlind is raised only for the duration of LoadParameters.
                IsBlind = true;
                NahimicSettingsBaseControl.s_NahimicSettings.LoadParameters(sFullFilename, NSettings);
                IsBlind = false;
            }
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            // After loading, the live settings equal the file, so the preset is marked saved.
            NS_SetCurrentPresetSaveState(true);
        }

        /// <summary>
        /// Null and default presets are ignored, so files in the default folder are never
        /// overwritten. Unlike LoadCurrentPreset, this reads NSPresetSupportSettings.Count with no
        /// null check.
        /// </summary>
        public void SavePreset(NSPreset preset)
        {
            if (preset == null || preset.IsDefault)
            {
                return;
            }

            string sFilename = Path.GetFullPath(preset.FileName);

            NahimicSettingsIPCLib.ENahimicSetting[] NSettings = new NahimicSettingsIPCLib.ENahimicSetting[NSPresetSupportSettings.Count];
            for (int i = 0; i < NSPresetSupportSettings.Count; i++)
            {
                NSettings[i] = NSPresetSupportSettings[i].NSetting;
            }

            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SaveParameters(sFilename, NSettings);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            NS_SetCurrentPresetSaveState(true);
        }

        /// <summary>
        /// Takes the first free file name: "New Preset.nsx", then "New Preset 0.nsx", "New Preset
        /// 1.nsx" and so on.
        /// </summary>
        public void AddNewPreset()
        {
            string sFilename = NSPresetDirectory + "\\New Preset.nsx";
            int nIndex = 0;

            while (File.Exists(sFilename))
            {
                sFilename = NSPresetDirectory + "\\New Preset " + nIndex + ".nsx";
                nIndex++;
            }
            NSPreset preset = new NSPreset(sFilename);
            _presets.Add(preset);
            // The list is rebuilt from disk, and the name stored next is matched by CurrentPreset
            // against the rebuilt entries.
            ResetPresetList();
            NS_SetCurrentPresetSaveState(true);
            NS_SetCurrentPresetName(preset);
        }

        public void DeleteCurrentPreset()
        {
            NSPreset currPreset = CurrentPreset;
            // Default presets are read-only and are never deleted.
            if (currPreset == null || currPreset.IsDefault)
            {
                return;
            }

            // The index is taken before the list is rebuilt, so the next selection stays near the
            // deleted preset's position.
            int nPrevIndex = GetPresetIndex(currPreset);
            string sFilename = Path.GetFullPath(currPreset.FileName);
            File.Delete(sFilename);
            ResetPresetList();

            NSPreset nextPreset = null;
            if (_presets.Count > 0)
            {
                // Clamps the old index into the shorter list. Example: deleting index 4 of 5
                // leaves 4 entries, and Min(4, 3) gives 3, the new last entry. If the list is
                // empty, nextPreset stays null and an empty name is stored.
                int nNextIndex = Math.Max(Math.Min(nPrevIndex, _presets.Count - 1), 0);
                nextPreset = _presets[nNextIndex];
            }

            NS_SetCurrentPresetName(nextPreset);
            NS_SetCurrentPresetSaveState(true);
        }

        /// <summary>
        /// Requires a current preset, because currPreset is dereferenced with no null check.
        /// </summary>
        public void RenameCurrentPreset(string sNewPresetName)
        {
            NSPreset currPreset = CurrentPreset;
            currPreset.Name = sNewPresetName;
            currPreset.RenameFile();
            ResetPresetList();
            // Stores the preset's name, the new one or the old one if the file was not moved, so
            // CurrentPreset still finds the renamed preset.
            NS_SetCurrentPresetName(currPreset);
        }

        /// <summary>
        /// Returns the same list object for the manager's lifetime; ResetPresetList clears and
        /// refills it in place, so holders see every reload.
        /// </summary>
        public NSPresetList Presets
        {
            get{ return _presets; }
        }

        /// <summary>
        /// Resolved by name on every read. If a user preset and a default preset share a Name, the
        /// user preset wins because it comes first in the list.
        /// </summary>
        public NSPreset CurrentPreset
        {
            get
            {
                string sCurrentPresetName = null;
                NahimicSettingsBaseControl.UseNahimicSettings();
                NahimicSettingsBaseControl.s_NahimicSettings.GetStringSetting(NahimicSettingsIPCLib.ENahimicSetting.NSETTING_CurrentPresetName, out sCurrentPresetName);
                NahimicSettingsBaseControl.ReleaseNahimicSettings();

                if (sCurrentPresetName == null)
                {
                    return null;
                }

                foreach (NSPreset item in _presets)
                {
                    if (item.Name == sCurrentPresetName)
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Searches by the fixed name "Flat" and returns null if no loaded preset has that name.
        /// </summary>
        public NSPreset DefaultPreset
        {
            get
            {
                string sPresetName = "Flat";

                foreach (NSPreset item in _presets)
                {
                    if (item.Name == sPresetName)
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        string _nsPresetDirectory;
        /// <summary>
        /// A null or empty folder falls back to a path under LocalApplicationData. The setter
        /// creates the folder if needed and rebuilds the list.
        /// </summary>
        public string NSPresetDirectory
        {
            get
            {
                if (_nsPresetDirectory == null || _nsPresetDirectory.Length == 0)
                {
                    _nsPresetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\NAHIMICAPO1.0.0\\Presets";
                }               
                return _nsPresetDirectory;
            }
            set
            {
                _nsPresetDirectory = value;
                if (!Directory.Exists(NSPresetDirectory))
                {
                    Directory.CreateDirectory(NSPresetDirectory);
                }
                ResetPresetList();
            }
        }

        string _nsDefaultPresetDirectory;
        /// <summary>
        /// While null, InitPresetList skips default presets. Setting it rebuilds the list.
        /// </summary>
        public string NSDefaultPresetDirectory
        {
            get
            {
                return _nsDefaultPresetDirectory;
            }
            set
            {
                _nsDefaultPresetDirectory = value;
                ResetPresetList();
            }
        }

        public NSPresetSupportList NSPresetSupportSettings { get; set; }

        /// <summary>
        /// The probe entry carries only NSetting, so Contains finds it only if NSPresetSupportEntry
        /// equality compares that field.
        /// </summary>
        public void SettingChanged(NahimicSettingsIPCLib.ENahimicSetting value)
        {
            if (NSPresetSupportSettings != null && NSPresetSupportSettings.Contains(new NSPresetSupportEntry(){ NSetting = value}))
            {
                NS_SetCurrentPresetSaveState(false);
            }
        }

        public void StreamListChanged()
        {

        }
    }
}
