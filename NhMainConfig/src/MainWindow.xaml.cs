/*
 * Runs the main settings window of an audio configuration tool. It lists the playback and capture
 * endpoints whose filter name contains Device.g_sPhysicalHWID, selects the system defaults, and
 * mirrors the selected render device's mixer format into three lists whose edits are written back
 * through AudioDeviceManagerCOM. Window_Loaded reads stored states, creates the advanced panel and
 * calls Initialize, which queries dolbyAPI, fills the lists and registers the endpoint and
 * window-message callbacks; Uninitialize undoes this once, guarded by m_IsInit. The render
 * selection decides which effects advPanelBorderUC enables, and _bAudioConfigBlind stops list
 * reloads from writing a format back. Every read or write of
 * NahimicSettingsBaseControl.s_NahimicSettings sits between UseNahimicSettings and
 * ReleaseNahimicSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

using NAudio.CoreAudioApi;
using NahimicSettingsIPCLib;
using ZaldeNix;
using DolbyHomeTheaterCOMDllLib;
using CMediaDriverAPICOMDllLib;
using AudioDeviceManagerLib;
using NhBaseConfig;
using SolroRix;

namespace NhMainConfig
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDolbyHomeTheaterObserver
    {
        #region  Windows handle
        // Remainder : handle values MUST be matched with app implementation
        internal const int AM_REALTEK_MESSAGE = 32769;
        #endregion
        #region Flags
        /// <summary>
        /// True from the end of a completed Initialize until the first Uninitialize. Uninitialize
        /// tests and clears it first, so its cleanup runs once even though both Window_Unloaded and
        /// Dispatcher_ShutdownStarted call it.
        /// </summary>
        private bool m_IsInit;
        #endregion

        #region Max and min height
        /// <summary>
        /// The constructor applies these limits. Window_Loaded then lowers MaxHeight when the
        /// primary screen's usable height minus 20 falls between the minimum and the default.
        /// </summary>
        private const double _maxWindowHeight = 700;
        private const double _minWindowHeight = 550;
        private const double _defaultWindowHeight = 700;
        #endregion

        /// <summary>
        /// Advanced effects panel, created once in Window_Loaded and added to RightPanelGrid. Many
        /// handlers null-check it before use.
        /// </summary>
        public AdvPanelBorderUC advPanelBorderUC = null;
        public BasicPanelBorderUC basicPanelBorderUC = null;

        /// <summary>
        /// Filtered render endpoints. Each UpdateRenderAudioDeviceList call rebuilds this as a new
        /// set and binds it as RenderDeviceListBox.ItemsSource. The HashSet drops a device equal,
        /// by AudioDevice's own equality, to one already added.
        /// </summary>
        public HashSet<AudioDevice> RenderDevices = null;
        /// <summary>
        /// Capture counterpart of RenderDevices. It stays null until UpdateCaptureAudioDeviceList
        /// first runs, and the loopback and mic/line-in handlers test for that.
        /// </summary>
        public HashSet<AudioDevice> CaptureDevices = null;
        public List<Reverb> ReverbList = null;

        #region Mixer Interface
        /// <summary>
        /// Kept in a field so that Uninitialize can unregister _mmDeviceNotification on the same
        /// enumerator instance it was registered with.
        /// </summary>
        private MMDeviceEnumerator _mmDeviceEnumerator = null;
        private MMDeviceNotification _mmDeviceNotification;
        #endregion

        #region Child Windows
        /// <summary>
        /// Child windows are created on first use and then reused. Their Unloaded handlers reset
        /// these references to null, so the next request builds a new window.
        /// </summary>
        private ChannelMixerWindow m_wChannelMixerWindow = null;
        private RecordMixerWindow m_wRecordMixerWindow = null;
        private AboutWindow _aboutWindow = null;
        /// <summary>
        /// Recomputed on each capture selection change and true only when the selected capture
        /// device is a microphone. BeamFormingCheckBox_Unchecked passes it to EnableMICEffect.
        /// </summary>
        private bool bSupportBeamForming = false;

        /// <summary>
        /// While true, AudioConfig_SelectionChanged returns at once. UpdateAudioDeviceData sets it
        /// around its programmatic selection of the format lists, so mirroring the device's current
        /// format doesn't call SetAudioFormat.
        /// </summary>
        private bool _bAudioConfigBlind = false;
        #endregion

        #region Dolby API Interface
        /// <summary>
        /// Static COM handle created in Initialize. If construction throws a COMException it stays
        /// null and DolbyPlugin is hidden.
        /// </summary>
        public static DolbyHomeTheaterCOMDllLib.DolbyHomeTheaterCOM dolbyAPI = null;
        #endregion

        /// <summary>
        /// PCM subformat GUID that AudioConfig_SelectionChanged places in
        /// WAVEFORMATEXTENSIBLE.SubFormat.
        /// </summary>
        public static readonly Guid MEDIASUBTYPE_PCM = new Guid("00000001-0000-0010-8000-00AA00389B71");

        /// <summary>
        /// Applies the fixed height limits before layout. The screen-dependent adjustment waits for
        /// Window_Loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Title = "nhBriveriaU7Camo.NhMainConfig";

            MaxHeight = _maxWindowHeight;
            MinHeight = _minWindowHeight;
            Height = _defaultWindowHeight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Configures the singleton preset manager before Initialize runs; Uninitialize
            // disposes it. FindResource throws if "UserPresetSupportList" isn't in scope.
            NahimicSettingsUserPresetManager.Instance.NSDefaultPresetDirectory = "./Resources/DefaultPresets/";
            NahimicSettingsUserPresetManager.Instance.NSPresetSupportSettings = (NSPresetSupportList)this.FindResource("UserPresetSupportList");

            // Adapt window size
            double usableScreenHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight; // -20px in order to take into account titlebar etc

            // Worked cases with the 550/700 limits: a usable height of 1050 gives 1030, above 700,
            // so Height is set to MaxHeight (700). A height of 640 gives 620, so MaxHeight drops
            // to 620 and WPF clamps the 700 height to it. A height of 500 gives 480, below 550, so
            // MaxHeight is pinned to MinHeight and the window stays at 550.
            double windowHeight = usableScreenHeight - 20;
            if (windowHeight < _minWindowHeight)
            {
                MaxHeight = MinHeight;
            }
            else if (windowHeight > _defaultWindowHeight)
            {
                Height = MaxHeight;
            }
            else
            {
                MaxHeight = windowHeight;
            }

            ProductName.Text = "for Xonar U7 Echelon";
       
            // Guarded so that a repeated Loaded event doesn't add a second panel to
            // RightPanelGrid.
            if (advPanelBorderUC == null)
            {
                advPanelBorderUC = new AdvPanelBorderUC();
                RightPanelGrid.Children.Add(advPanelBorderUC);
            }

            SonicMapperPlugin.Visibility = Visibility.Visible;
            bool bSonicMapperState = false;

            // Reads the stored SonicMapper state inside the Use/Release pair and shows it in the
            // checkbox.
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.GetBoolSetting(ENahimicSetting.RT_SETTING_SONICMAPPERSTATUS, out bSonicMapperState);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            SonicMapperCheckBox.IsChecked = bSonicMapperState;

            BeamFormingPlugin.Visibility = Visibility.Hidden;

            // Starts unchecked. Initialize replaces this with the state reported by dolbyAPI, or
            // hides the plugin when the COM object can't be created.
            DolbyPlugin.Visibility = Visibility.Visible;
            DolbyCheckBox.IsChecked = false;

            // Runs last because it uses advPanelBorderUC created above, and because its WndProc
            // hook needs the window handle, which exists by the time Loaded fires.
            Initialize();
        }

        /// <summary>
        /// Window_Unloaded and Dispatcher_ShutdownStarted both end up here, and m_IsInit makes the
        /// second call do nothing.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninitialize();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Uninitialize();
        }

        private void Initialize()
        {
            try
            {
                // Creating the COM class throws COMException if it can't be instantiated. The
                // catch then hides DolbyPlugin and the rest of setup continues without it.
                dolbyAPI = new DolbyHomeTheaterCOMDllLib.DolbyHomeTheaterCOMClass();
                bool bState = false;
                dolbyAPI.GetDolbyState(out bState);
                DolbyCheckBox.IsChecked = bState;

                // The observer is passed by ref through a local of the interface type. After
                // registration, OnDolbyEvent receives the state-change notifications.
                IDolbyHomeTheaterObserver observer = this;
                dolbyAPI.RegisterObserver(ref observer);
            }
            catch(System.Runtime.InteropServices.COMException)
            {
                DolbyPlugin.Visibility = Visibility.Hidden;
            }

            if (advPanelBorderUC != null)
            {
                advPanelBorderUC.Initialize();
            }

            // Order matters here. The lists must be filled before defaults are chosen from their
            // Items, and a device must be selected before UpdateAudioDeviceData and
            // UpdateVirtualSurroundPanel read SelectedItem.
            UpdateRenderAudioDeviceList();
            UpdateCaptureAudioDeviceList();

            ChooseDefaultDevice(DataFlow.Render);
            ChooseDefaultDevice(DataFlow.Capture);
            
            UpdateAudioDeviceData(DataFlow.Render);
            UpdateAudioDeviceData(DataFlow.Capture);

            UpdateVirtualSurroundPanel();

            // Register audio status change event
            _mmDeviceNotification = new MMDeviceNotification(this);

            // Registration happens only after the lists are first built, so no endpoint callback
            // reaches this window through _mmDeviceNotification before then.
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(_mmDeviceNotification);

            // div AM event
            HwndSource hwndSource = HwndSource.FromHwnd((new WindowInteropHelper(this)).Handle);
            // The hook lets WndProc see messages such as WM_COPYDATA sent to this window's handle.
            // The handle is non-zero only once the window has a source, which is why this runs
            // from Loaded.
            hwndSource.AddHook(new HwndSourceHook(WndProc));

            // Subscribing here means application shutdown also runs Uninitialize, even if Unloaded
            // is never raised for this window.
            Dispatcher.ShutdownStarted += new EventHandler(this.Dispatcher_ShutdownStarted);
            
            // Set last, so an exception earlier in Initialize leaves m_IsInit false and
            // Uninitialize skips cleanup of the partial setup.
            m_IsInit = true;
        }

        private void Uninitialize()
        {
            if (m_IsInit)
            {
                m_IsInit = false;

                // Preset handling on close works as follows. A default preset is reloaded,
                // discarding unsaved edits to it. A non-default preset with pending changes
                // prompts the user, saving on Yes and reloading on No.
                if (UserPresetControl != null)
                {
                    NSPreset preset = UserPresetControl.GetCurrentPreset();
                    if (preset.IsDefault)
                        UserPresetControl.ReloadCurrentPreset();
                    else
                    {
                        if (advPanelBorderUC != null && advPanelBorderUC.bIsAnyValueChange)
                        {
                            MessageBoxResult result = MessageBox.Show(
                                "The current profile is not saved.\nIf you close the UI, your current settings would be lost.\nWould you like to save the current settings?",
                                "Save profile ?",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question);
                            if (result == MessageBoxResult.Yes)
                                UserPresetControl.SavePreset(preset);
                            else
                                UserPresetControl.ReloadCurrentPreset();
                        }
                        advPanelBorderUC.bIsAnyValueChange = false;
                    }
                }

                if (m_wChannelMixerWindow != null)
                    m_wChannelMixerWindow.Close();

                if (m_wRecordMixerWindow != null)
                    m_wRecordMixerWindow.Close();

                // Unregister notification
                _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(_mmDeviceNotification);

                // Unsubscribing stops a later dispatcher shutdown from calling back into this
                // instance; m_IsInit is already false by then.
                Dispatcher.ShutdownStarted -= this.Dispatcher_ShutdownStarted;

                // Disposes the singleton preset manager configured in Window_Loaded.
                NahimicSettingsUserPresetManager.Instance.Dispose();
            }
        }

        /// <summary>
        /// Hooked into the window's message loop. It never sets handled and always returns zero, so
        /// every message, including the WM_COPYDATA it reacts to, still reaches normal WPF
        /// processing. The unsafe modifier permits the raw pointer read of the copied payload and
        /// requires the project to allow unsafe code.
        /// </summary>
        private unsafe IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case Win32API.WM_COPYDATA:
                    {
                        // The sender's COPYDATASTRUCT is read from lParam. dwData carries the
                        // command and lpData points to its payload, which is valid only while this
                        // message is being processed.
                        Win32API.COPYDATASTRUCT cds = (Win32API.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32API.COPYDATASTRUCT));
                        ENhLauncherCommand cmdType = (ENhLauncherCommand)(int)cds.dwData;
                        switch (cmdType)
                        {
                            case ENhLauncherCommand.CHANGE_LANGUAGE:
                                {
                                    // The language itself isn't in the message. It is read back
                                    // from NhLauncher and applied by swapping the language
                                    // resource dictionary.
                                    ELanguage lang = NhLauncher.GetCurrentLanguage();
                                    NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(lang);
                                    break;
                                }
                            case ENhLauncherCommand.SWITCH_SONICMAPPER:
                                {
                                    bool bCurrentSonicMapperState = false;
                                    // The payload is read immediately as a 32-bit int, before the
                                    // message returns. Any nonzero value means on; zero means off.
                                    int toSet = *((int*)cds.lpData.ToPointer());

                                    bCurrentSonicMapperState = toSet != 0;

                                    // Only the plain bool is captured for the queued update, so
                                    // nothing touches lpData after WndProc returns.
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        SonicMapperCheckBox.IsChecked = bCurrentSonicMapperState;
                                    }));
                                    break;
                                }
                        }
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns true only when the device's filter name contains Device.g_sPhysicalHWID,
        /// compared case-insensitively by lowercasing both sides; a null device or a null
        /// FilterName is rejected. For example, a FilterName holding the ID in upper case still
        /// matches a lower-case ID.
        /// </summary>
        public bool FilterRenderAudioDevice(AudioDevice audioDevice)
        {
            if (audioDevice == null || audioDevice.FilterName == null)
                return false;

            if (audioDevice.FilterName.ToLower().Contains(Device.g_sPhysicalHWID.ToLower()))
                return true;
            return false;
        }

        /// <summary>
        /// Applies the same case-insensitive containment test as FilterRenderAudioDevice, to
        /// capture endpoints.
        /// </summary>
        public bool FilterCaptureAudioDevice(AudioDevice audioDevice)
        {
            if (audioDevice == null || audioDevice.FilterName == null)
                return false;
            
            if (audioDevice.FilterName.ToLower().Contains(Device.g_sPhysicalHWID.ToLower()))
                return true;

            return false;
        }

        /// <summary>
        /// Builds a fresh set from active and disabled render endpoints (no other states are
        /// enumerated), rebinds RenderDeviceListBox, refreshes it and reselects the system default.
        /// Any exception is swallowed. RenderDevices has already been replaced by the new set by
        /// then, while the list box keeps its previous binding if the failure came before the
        /// rebind.
        /// </summary>
        public void UpdateRenderAudioDeviceList()
        {
            MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
            RenderDevices = new HashSet<AudioDevice>();
            
            try
            {
                MMDeviceCollection outputDevices = devEnum.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active | DeviceState.Disabled);
                foreach (MMDevice device in outputDevices)
                {
                    // This instance serves only the filter test; a separate AudioDevice is built
                    // for the set.
                    AudioDevice audioDevice = new AudioDevice(device);
                    if (FilterRenderAudioDevice(audioDevice))
                    {
                        RenderDevices.Add(new AudioDevice(device));
                    }
                }

                // ChooseDefaultDevice walks RenderDeviceListBox.Items, so the source must be bound
                // and refreshed before it runs.
                RenderDeviceListBox.ItemsSource = RenderDevices;
                RenderDeviceListBox.Items.Refresh();
                ChooseDefaultDevice(DataFlow.Render);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Capture counterpart of UpdateRenderAudioDeviceList, with the same active-or-disabled
        /// enumeration and filter. It has no try block, so an enumeration exception reaches the
        /// caller.
        /// </summary>
        public void UpdateCaptureAudioDeviceList()
        {
            MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
            CaptureDevices = new HashSet<AudioDevice>();

            MMDeviceCollection inputDevices = devEnum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active | DeviceState.Disabled);
            foreach (MMDevice device in inputDevices)
            {
                AudioDevice audioDevice = new AudioDevice(device);
                if (FilterCaptureAudioDevice(audioDevice))
                {
                    CaptureDevices.Add(new AudioDevice(device));
                }
            }

            CaptureDeviceListBox.ItemsSource = CaptureDevices;
            CaptureDeviceListBox.Items.Refresh();
   
            ChooseDefaultDevice(DataFlow.Capture);
        }

        /// <summary>
        /// Chooses the surround test picture and whether virtual surround is offered. Headphones
        /// always get it, with the headphone picture. Other render devices show the speaker picture
        /// and get it only when their mixer format has exactly 2 channels; a 6-channel speaker
        /// device, for example, shows the speaker picture with virtual surround disabled. Returns
        /// without change when nothing is selected.
        /// </summary>
        public void UpdateVirtualSurroundPanel()
        {
            AudioDevice selectedRenderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (selectedRenderDevice == null)
                return;

            // Both pictures are collapsed first, so exactly one is visible after the branch below.
            advPanelBorderUC.SurroundTestSpeakerPicture.Visibility = Visibility.Collapsed;
            advPanelBorderUC.SurroundTestHeadphonePicture.Visibility = Visibility.Collapsed;

            bool bEnableVirtualSurround = false;
            if (advPanelBorderUC != null)
            {
                if (selectedRenderDevice.Type == EAudioDeviceType.Headphones)
                {
                    bEnableVirtualSurround = true;
                    advPanelBorderUC.SurroundTestHeadphonePicture.Visibility = Visibility.Visible;
                }
                else
                {
                    advPanelBorderUC.SurroundTestSpeakerPicture.Visibility = Visibility.Visible;
                    if (selectedRenderDevice.MixerFormat.nChannels == 2)
                        bEnableVirtualSurround = true;
                }

                advPanelBorderUC.EnableVirtualSurround(bEnableVirtualSurround);
            }
        }

        /// <summary>
        /// Selects the first item as a fallback, then asks the enumerator for the flow's default
        /// multimedia endpoint and selects the list item equal to it. A missing default endpoint
        /// throws inside the try; the exception is swallowed and the first item stays selected.
        /// </summary>
        public void ChooseDefaultDevice(DataFlow dataFlow)
        {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            if (dataFlow == DataFlow.Render)
            {
                RenderDeviceListBox.SelectedIndex = 0;
            
                MMDevice defDevice = null;
                AudioDevice selectDevice = null;
                try
                {
                    defDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

                    AudioDevice defAudioDevice = new AudioDevice(defDevice);
                    // The render branch also sets every item's IsDefault, true only for the item
                    // equal to the system default, and then rebinds and refreshes so the list
                    // re-reads the flags. The capture branch below only selects.
                    foreach (AudioDevice device in RenderDeviceListBox.Items)
                    {
                        if (device.Equals(defAudioDevice))
                        {
                            device.IsDefault = true;
                            selectDevice = device;
                        }
                        else
                        {
                            device.IsDefault = false;
                        }
                    }
                                
                    RenderDeviceListBox.ItemsSource = RenderDevices;
                    RenderDeviceListBox.Items.Refresh();

                    // Without a match, the fallback selection of index 0 remains.
                    if (selectDevice != null)
                    {
                        RenderDeviceListBox.SelectedItem = selectDevice;
                    }
                }
                catch
                {

                }
            }
            else
            {
                CaptureDeviceListBox.SelectedIndex = 0;

                try
                {
                    MMDevice defDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                    AudioDevice defAudioDevice = new AudioDevice(defDevice);
                    foreach (AudioDevice device in CaptureDeviceListBox.Items)
                    {
                        if (device.Equals(defAudioDevice))
                        {
                            CaptureDeviceListBox.SelectedItem = device;
                            break;
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// For render, this mirrors the selected device's mixer format into AudioConfig,
        /// AudioSampleSize and AudioFreq. It disables the multichannel layouts for headset,
        /// line-level and headphone types, and points the volume, mute and 3D speaker controls at
        /// the device ID. For capture, it points volume and mute at the device and shows its
        /// loopback state, enabled only for an active device. With no selection, the render side
        /// changes nothing and the capture side disables the loopback box.
        /// </summary>
        public void UpdateAudioDeviceData(DataFlow dataFlow)
        {
            if (dataFlow == DataFlow.Render)
            {
                AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

                // Set before the lists are touched, because each programmatic SelectedItem
                // assignment below raises a selection change that must not write the format back.
                _bAudioConfigBlind = true;

                if (audioDevice != null)
                {
                    bool bIsEnabled = true;

                    // Remainder : headset is a special case of speaker audio device type
                    bIsEnabled = audioDevice.Type != EAudioDeviceType.Headset && audioDevice.Type != EAudioDeviceType.LineLevel && (audioDevice.Type != EAudioDeviceType.Headphones);

                    // Audio config list
                    // Remainder must be disabled for SPDIF device :  AudioConfigGrid.IsEnabled already set to disable on SPDIF but wouldn't update if going back to headphone SelectedIndex event is not triggered
                    AudioConfig40.IsEnabled = bIsEnabled;
                    AudioConfig51.IsEnabled = bIsEnabled;
                    AudioConfig71.IsEnabled = bIsEnabled;

                    // A value outside a switch leaves that list's previous selection unchanged;
                    // for example, a 5-channel or 32-bit mixer format selects nothing new.
                    WAVEFORMATEXTENSIBLE waveFormatExt = audioDevice.MixerFormat;

                    switch (waveFormatExt.nChannels)
                    {
                        case 2:
                            AudioConfig.SelectedItem = AudioConfig20;
                            break;
                        case 4:
                            AudioConfig.SelectedItem = AudioConfig40;
                            break;
                        case 6:
                            AudioConfig.SelectedItem = AudioConfig51;
                            break;
                        case 8:
                            AudioConfig.SelectedItem = AudioConfig71;
                            break;
                        default:
                            break;
                    }

                    // Audio sample size list
                    switch (waveFormatExt.wValidBitsPerSample)
                    {
                        case 16:
                            AudioSampleSize.SelectedItem = AudioSampleSize16;
                            break;
                        case 24:
                            AudioSampleSize.SelectedItem = AudioSampleSize24;
                            break;
                        default:
                            break;
                    }

                    // Audio sample per sec
                    switch (waveFormatExt.nSamplesPerSec)
                    {
                        case 44100:
                            AudioFreq.SelectedItem = AudioFreq44;
                            break;
                        case 48000:
                            AudioFreq.SelectedItem = AudioFreq48;
                            break;
                        case 96000:
                            AudioFreq.SelectedItem = AudioFreq96;
                            break;
                        case 192000:
                            AudioFreq.SelectedItem = AudioFreq192;
                            break;
                        default:
                            break;
                    }

                    // Cleared only after all three lists are set, so AudioConfig_SelectionChanged
                    // acts again on later user changes.
                    _bAudioConfigBlind = false;

                    PlaybackVolumeSlider.MMDeviceID = audioDevice.ID;
                    PlaybackMuteCheckbox.MMDeviceID = audioDevice.ID;

                    if( advPanelBorderUC != null )
                    {
                        advPanelBorderUC.Speakers3D.MMDeviceID = audioDevice.ID;
                        // The panel's visible speakers follow the device's channel count, e.g. 6
                        // for a format shown as 5.1.
                        advPanelBorderUC.ModifyVisibleSpeaker( waveFormatExt.nChannels );
                    }
                }
            }
            else
            {
                AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
                if (audioDevice != null)
                {
                    RecordVolumeSlider.MMDeviceID = audioDevice.ID;
                    RecordMuteCheckbox.MMDeviceID = audioDevice.ID;

                    string deviceID = audioDevice.ID;
                    
                    bool bIsEnabled = false;
                    try
                    {
                        // A failing COM call leaves bIsEnabled false, so the box shows unchecked
                        // instead of the error propagating.
                        AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOM();
                        audioDeviceManager.GetCaptureLoopbackState(deviceID, out bIsEnabled);
                    }
                    catch (COMException)
                    {
                    }
                    MicLoopbackCheckbox.IsChecked = bIsEnabled;

                    // Disabled endpoints still appear in the list, so loopback can be toggled only
                    // on an active one.
                    if (audioDevice.State == DeviceState.Active)
                        MicLoopbackCheckbox.IsEnabled = true;
                    else
                        MicLoopbackCheckbox.IsEnabled = false;
                }
                else
                {
                    MicLoopbackCheckbox.IsEnabled = false;
                }
            }
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging its custom header. DragMove needs the left
            // button held down, which this MouseLeftButtonDown handler guarantees.
            DragMove();
        }

        /// <summary>
        /// Disabled endpoints are listed but can't stay selected: the selection snaps back to the
        /// previously selected item, or clears if there was none, which raises a further selection
        /// change. Effects are then enabled only with a device selected and DolbyCheckBox not
        /// checked, the format grid is enabled for any non-SPDIF device, and the format lists are
        /// reloaded.
        /// </summary>
        private void RenderDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (audioDevice != null && audioDevice.State != DeviceState.Active)
            {
                if (e.RemovedItems.Count > 0)
                    RenderDeviceListBox.SelectedItem = e.RemovedItems[0];
                else
                    RenderDeviceListBox.SelectedItem = null;
            }

            if (advPanelBorderUC != null)
            {
                var bIsSelected = audioDevice != null;
                // IsChecked is a nullable bool, so only an explicit false enables effects; a
                // checked or indeterminate DolbyCheckBox keeps them off. For example, with a
                // device selected and the box unchecked, both EnableAudioEnhancement and
                // EnableTuning receive true.
                var bEnableFXs = bIsSelected && DolbyCheckBox.IsChecked == false;
                advPanelBorderUC.EnableAudioEnhancement(bEnableFXs);
                advPanelBorderUC.EnableTuning(bEnableFXs);
                // bNahimicSupport tracks only whether some render device is selected.
                advPanelBorderUC.bNahimicSupport = bIsSelected;
                UpdateVirtualSurroundPanel();
            }

            bool bEnableAudioConfigGrid = audioDevice != null && audioDevice.Type != EAudioDeviceType.SPDIF;

            AudioConfigGrid.IsEnabled = bEnableAudioConfigGrid;

            UpdateAudioDeviceData(DataFlow.Render);
        }

        /// <summary>
        /// Applies the same snap-back rule as the render list to disabled capture endpoints, then
        /// reloads the capture volume, mute and loopback controls and recomputes
        /// bSupportBeamForming.
        /// </summary>
        private void CaptureDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (audioDevice != null && audioDevice.State != DeviceState.Active)
            {
                if (e.RemovedItems.Count > 0)
                    CaptureDeviceListBox.SelectedItem = e.RemovedItems[0];
                else
                    CaptureDeviceListBox.SelectedItem = null;
            }

            UpdateAudioDeviceData(DataFlow.Capture);

            bSupportBeamForming = audioDevice != null && audioDevice.Type == EAudioDeviceType.Microphone;

            // Mic effects are re-enabled on every capture selection change, whatever the device
            // type. BeamFormingCheckBox_Checked is what turns them off.
            advPanelBorderUC.EnableMICEffect(true);
        }

        /// <summary>
        /// Rebuilds the render context menu each time it opens. The impedance items stay hidden
        /// unless the selected device is an active headphone endpoint, and the default-device item
        /// is enabled only for an active device.
        /// </summary>
        private void RenderDeviceContextMenu_Opened(object sender, EventArgs e)
        {
            AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

            MenuItemOutputSeparator.Visibility = Visibility.Hidden;
            MenuItemOutputLowImpedance.Visibility = Visibility.Hidden;
            MenuItemOutputMediumImpedance.Visibility = Visibility.Hidden;
            MenuItemOutputHighImpedance.Visibility = Visibility.Hidden;

            if (audioDevice != null && audioDevice.State == DeviceState.Active)
            {
                MenuItemOutputDefaultDevice.IsEnabled = true;

                if (audioDevice.Type == EAudioDeviceType.Headphones)
                {
                    int nGainDB;

                    // The hardware gain is read through the headphone filter's WDM path, which is
                    // resolved from the filter name and hardware ID, and then mapped to one
                    // checked impedance item.
                    AudioDeviceManagerLib.AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerLib.AudioDeviceManagerCOMClass();
                    string wdmName;
                    audioDeviceManager.GetFilterPath(Device.g_sPhysicalHeadphonesFilterName, Device.g_sPhysicalHWID, out wdmName);

                    CMediaDriverAPICOM api = new CMediaDriverAPICOMClass();
                    api.GetHardwareGainDB(wdmName, out nGainDB);

                    MenuItemOutputLowImpedance.IsChecked = false;
                    MenuItemOutputMediumImpedance.IsChecked = false;
                    MenuItemOutputHighImpedance.IsChecked = false;

                    // The impedance enum values serve as dB thresholds. A gain at or below the low
                    // value checks Low, one at or below the medium value checks Medium, and
                    // anything higher checks High. The three click handlers write these same
                    // values.
                    if (nGainDB <= (int)Device.EImpedanceValues.eLowImpedance)
                    {
                        MenuItemOutputLowImpedance.IsChecked = true;
                    }
                    else if (nGainDB <= (int)Device.EImpedanceValues.eMediumImpedance)
                    {
                        MenuItemOutputMediumImpedance.IsChecked = true;
                    }
                    else
                    {
                        MenuItemOutputHighImpedance.IsChecked = true;
                    }

                    MenuItemOutputSeparator.Visibility = Visibility.Visible;
                    MenuItemOutputLowImpedance.Visibility = Visibility.Visible;
                    MenuItemOutputMediumImpedance.Visibility = Visibility.Visible;
                    MenuItemOutputHighImpedance.Visibility = Visibility.Visible;
                }
            }
            else
            {
                MenuItemOutputDefaultDevice.IsEnabled = false;
            }
        }

        /// <summary>
        /// Suppresses the capture context menu entirely when no capture device is selected, by
        /// marking the opening as handled.
        /// </summary>
        private void CaptureDeviceListBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (audioDevice == null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enables the default-device item only when an active capture device is selected, the same
        /// rule the render menu applies.
        /// </summary>
        private void CaptureDeviceContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (audioDevice != null && audioDevice.State == DeviceState.Active)
            {
                MenuItemInputDefaultDevice.IsEnabled = true;
            }
            else
            {
                MenuItemInputDefaultDevice.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shared by both context menus. The sender's Name picks the list, and any name other than
        /// MenuItemOutputDefaultDevice means the capture list. The selected device's flow and ID
        /// then go to SetAsDefaultDevice.
        /// </summary>
        private void MenuItemAsDefaultDevice_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ListBox audioDevList = null;
            if (menuItem.Name == "MenuItemOutputDefaultDevice")
            {
                audioDevList = RenderDeviceListBox;
            }
            else
            {
                audioDevList = CaptureDeviceListBox;
            }

            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOM();
            AudioDevice selDevice = (AudioDevice)audioDevList.SelectedItem;
            audioDeviceManager.SetAsDefaultDevice(selDevice.DataFlow, selDevice.ID);
        }

        private void MenuItemSelectCaptureDevice_Click(object sender, RoutedEventArgs e)
        {
            SelectMicLineIn();
        }

        /// <summary>
        /// Writes the low impedance enum value as the hardware gain in dB through the headphone
        /// filter path, then checks only the Low item. The medium and high handlers differ only in
        /// the value written and the item checked.
        /// </summary>
        private void MenuItemOutputLowImpedance_Click(object sender, RoutedEventArgs e)
        {
            CMediaDriverAPICOM api = new CMediaDriverAPICOMClass();
            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerLib.AudioDeviceManagerCOMClass();
            string wdmName;
            audioDeviceManager.GetFilterPath(Device.g_sPhysicalHeadphonesFilterName, Device.g_sPhysicalHWID, out wdmName);
            api.SetHardwareGainDB(wdmName, (int)Device.EImpedanceValues.eLowImpedance);

            MenuItemOutputHighImpedance.IsChecked = false;
            MenuItemOutputMediumImpedance.IsChecked = false;
            MenuItemOutputLowImpedance.IsChecked = true;
        }

        /// <summary>
        /// Medium counterpart of MenuItemOutputLowImpedance_Click.
        /// </summary>
        private void MenuItemOutputMediumImpedance_Click(object sender, RoutedEventArgs e)
        {
            CMediaDriverAPICOM api = new CMediaDriverAPICOMClass();
            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerLib.AudioDeviceManagerCOMClass();
            string wdmName;
            audioDeviceManager.GetFilterPath(Device.g_sPhysicalHeadphonesFilterName, Device.g_sPhysicalHWID, out wdmName);
            api.SetHardwareGainDB(wdmName, (int)Device.EImpedanceValues.eMediumImpedance);

            MenuItemOutputHighImpedance.IsChecked = false;
            MenuItemOutputMediumImpedance.IsChecked = true;
            MenuItemOutputLowImpedance.IsChecked = false;
        }

        /// <summary>
        /// High counterpart of MenuItemOutputLowImpedance_Click.
        /// </summary>
        private void MenuItemOutputHighImpedance_Click(object sender, RoutedEventArgs e)
        {
            CMediaDriverAPICOM api = new CMediaDriverAPICOMClass();
            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerLib.AudioDeviceManagerCOMClass();
            string wdmName;
            audioDeviceManager.GetFilterPath(Device.g_sPhysicalHeadphonesFilterName, Device.g_sPhysicalHWID, out wdmName);
            api.SetHardwareGainDB(wdmName, (int)Device.EImpedanceValues.eHighImpedance);

            MenuItemOutputHighImpedance.IsChecked = true;
            MenuItemOutputMediumImpedance.IsChecked = false;
            MenuItemOutputLowImpedance.IsChecked = false;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Keeps a single About window, reused while it exists, restored from minimized and brought
        /// to the front. Its Unloaded handler clears the field, so a later click creates a new one.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            if (_aboutWindow == null)
            {
                _aboutWindow = new AboutWindow();
                _aboutWindow.Unloaded += _aboutWindow_Unloaded;
            }
            _aboutWindow.WindowState = WindowState.Normal;
            _aboutWindow.Show();
            _aboutWindow.Activate();
        }

        void _aboutWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _aboutWindow = null;
        }

        /// <summary>
        /// Rebuilds a WAVEFORMATEXTENSIBLE from the three lists' text and applies it to the
        /// selected render device when the rate, channel count or container bit depth differs from
        /// its current mixer format. Returns at once while _bAudioConfigBlind is set or while any
        /// list has no selection.
        /// </summary>
        private void AudioConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bAudioConfigBlind == true)
                return;

            if (AudioFreq.SelectedItem == null
                || AudioConfig.SelectedItem == null
                || AudioSampleSize.SelectedItem == null)
                return;

            // The ListBoxItem content strings are the format source, and the switches below
            // compare against them verbatim, so renaming an item's text in the markup changes
            // behaviour.
            string audioFreq = ((ListBoxItem)AudioFreq.SelectedItem).Content.ToString();
            string audioConfig = ((ListBoxItem)AudioConfig.SelectedItem).Content.ToString();
            string audioSampleSize = ((ListBoxItem)AudioSampleSize.SelectedItem).Content.ToString();

            AudioDevice selectedDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

            WAVEFORMATEXTENSIBLE waveFormatExt = new WAVEFORMATEXTENSIBLE();
            waveFormatExt.cbSize = 22;

            // short.Parse throws if the sample-size item text isn't a plain number such as "16" or
            // "24".
            waveFormatExt.wValidBitsPerSample = (ushort)short.Parse(audioSampleSize);
            if (waveFormatExt.wValidBitsPerSample == 24)
                waveFormatExt.wBitsPerSample = 24;
            else
                waveFormatExt.wBitsPerSample = waveFormatExt.wValidBitsPerSample;

            // An unmatched frequency label leaves nSamplesPerSec at 0.
            switch (audioFreq)
            {
                case "44.1":
                    waveFormatExt.nSamplesPerSec = 44100;
                    break;
                case "48":
                    waveFormatExt.nSamplesPerSec = 48000;
                    break;
                case "96":
                    waveFormatExt.nSamplesPerSec = 96000;
                    break;
                case "192":
                    waveFormatExt.nSamplesPerSec = 192000;
                    break;
            }

            // Each layout label sets a channel mask and count as a pair; an unknown label falls
            // back to the same pair as "Stereo".
            switch (audioConfig)
            {
                case "7.1":
                    waveFormatExt.dwChannelMask = 1599;
                    waveFormatExt.nChannels = 8;
                    break;
                case "5.1":
                    waveFormatExt.dwChannelMask = 63;
                    waveFormatExt.nChannels = 6;
                    break;
                case "Quadri":
                    waveFormatExt.dwChannelMask = 51;
                    waveFormatExt.nChannels = 4;
                    break;
                case "Stereo":
                    waveFormatExt.dwChannelMask = 3;
                    waveFormatExt.nChannels = 2;
                    break;
                default:
                    waveFormatExt.dwChannelMask = 3;
                    waveFormatExt.nChannels = 2;
                    break;
            }
            
            // Worked example for 5.1 at 24 bits and 48 kHz: nBlockAlign = 6 * 24 / 8 = 18 bytes
            // per frame, and nAvgBytesPerSec = 48000 * 18 = 864000.
            waveFormatExt.nBlockAlign = (ushort)(waveFormatExt.nChannels * waveFormatExt.wBitsPerSample / 8);
            waveFormatExt.nAvgBytesPerSec = waveFormatExt.nSamplesPerSec * waveFormatExt.nBlockAlign;
            waveFormatExt.wFormatTag = (ushort)NAudio.Wave.WaveFormatEncoding.Extensible;

            waveFormatExt.SubFormat = MEDIASUBTYPE_PCM;

            // Bugaware: Feb 12 2014, Changing audio configuration twice triggered before Dolby detection
            if (selectedDevice.MixerFormat.nSamplesPerSec != waveFormatExt.nSamplesPerSec ||
                selectedDevice.MixerFormat.nChannels != waveFormatExt.nChannels ||
                selectedDevice.MixerFormat.wBitsPerSample != waveFormatExt.wBitsPerSample )
            {
                // Reached only on a real difference. COM failures are logged through
                // ComExceptionLoger, and the rest of the handler still runs.
                AudioDeviceManagerCOM audioDevManagerAPI = new AudioDeviceManagerCOM();
                try
                {
                    audioDevManagerAPI.SetAudioFormat(selectedDevice.ID, ref waveFormatExt);
                }
                catch (COMException cEx)
                {
                    NhBaseConfig.NhBaseConfig.ComExceptionLoger(cEx.ToString());
                }
            }

            // An open channel mixer window receives the same layout label string the switch above
            // used.
            if (m_wChannelMixerWindow != null)
                m_wChannelMixerWindow.SetAudioConfig(audioConfig);

            if (advPanelBorderUC != null)
            {
                // UpdateVirtualSurroundPanel reads the device's MixerFormat, while
                // ModifyVisibleSpeaker receives the channel count just requested.
                UpdateVirtualSurroundPanel();
                advPanelBorderUC.ModifyVisibleSpeaker(waveFormatExt.nChannels);
            }
        }

        /// <summary>
        /// Shared click handler for both mixer buttons, dispatched on the sender button's Name; a
        /// click whose source isn't a Button is ignored. Each window is created once, then shown
        /// and brought forward by setting Topmost to true and back to false around Activate.
        /// </summary>
        private void ConfigMixer(object sender, RoutedEventArgs e)
        {
            if (e.Source is Button)
            {
                switch (((Button)sender).Name)
                {
                    case "ButtonConfigPlaybackVolume":
                        {
                            if (m_wChannelMixerWindow == null)
                            {
                                m_wChannelMixerWindow = new ChannelMixerWindow();
                                m_wChannelMixerWindow.Unloaded += this.ChannelMixerWindowUnloaded;
                            }
                            m_wChannelMixerWindow.Show();
                            m_wChannelMixerWindow.Topmost = true;
                            m_wChannelMixerWindow.Activate();
                            m_wChannelMixerWindow.WindowState = WindowState.Normal;
                            m_wChannelMixerWindow.Topmost = false;
                            // Passes the label currently selected in AudioConfig, the same string
                            // AudioConfig_SelectionChanged forwards on later changes.
                            m_wChannelMixerWindow.SetAudioConfig(((ListBoxItem)AudioConfig.SelectedItem).Content.ToString());
                            break;
                        }
                    case "ButtonConfigRecordVolume":
                        {
                            if (m_wRecordMixerWindow == null)
                            {
                                m_wRecordMixerWindow = new RecordMixerWindow();
                                m_wRecordMixerWindow.Unloaded += this.RecordMixerWindowUnloaded;
                            }
                            // The record mixer receives the current CaptureDevices set on every
                            // opening, so it sees the latest filtered list.
                            m_wRecordMixerWindow.SetAudioDeviceList(CaptureDevices);
                            m_wRecordMixerWindow.Show();
                            m_wRecordMixerWindow.Topmost = true;
                            m_wRecordMixerWindow.Activate();
                            m_wRecordMixerWindow.WindowState = WindowState.Normal;
                            m_wRecordMixerWindow.Topmost = false;
                            break;
                        }
                }
            }
        }

        private void ChannelMixerWindowUnloaded(object sender, RoutedEventArgs e)
        {
            m_wChannelMixerWindow = null;
        }

        private void RecordMixerWindowUnloaded(object sender, RoutedEventArgs e)
        {
            m_wRecordMixerWindow = null;
        }

        private void SonicMapperButton_Click(object sender, RoutedEventArgs e)
        {
            NhLauncher.OpenSonicMapperConfig();
        }

        /// <summary>
        /// Notifies NhLauncher first, then stores the state in the settings and enables the
        /// configuration button.
        /// </summary>
        private void SonicMapperCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            NhLauncher.SetSonicMapperState(true);

            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.RT_SETTING_SONICMAPPERSTATUS, true);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            
            SonicMapperButton.IsEnabled = true;
        }

        /// <summary>
        /// Mirror of the Checked handler with false; it also disables the configuration button.
        /// </summary>
        private void SonicMapperCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.SetSonicMapperState(false);

            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.RT_SETTING_SONICMAPPERSTATUS, false);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            SonicMapperButton.IsEnabled = false;
        }

        /// <summary>
        /// Follows the same single-instance pattern as the About window and is cleared by
        /// _beamWindow_Unloaded.
        /// </summary>
        private BeamFormingWindow _beamWindow = null;

        private void BeamFormingButton_Click(object sender, RoutedEventArgs e)
        {
            if (_beamWindow == null)
            {
                _beamWindow = new BeamFormingWindow();
                _beamWindow.Unloaded += _beamWindow_Unloaded;
            }
            _beamWindow.Show();
            _beamWindow.Activate();
            _beamWindow.WindowState = WindowState.Normal;
        }

        void _beamWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _beamWindow = null;
        }

        /// <summary>
        /// Turning beam forming on stores the flag and switches mic effects off on the advanced
        /// panel.
        /// </summary>
        private void BeamFormingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting( ENahimicSetting.RT_SETTING_BEAMFORMING_CTRLSTATUS, true );
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            if ( advPanelBorderUC != null )
            {
                advPanelBorderUC.EnableMICEffect(false);
            }
            BeamFormingButton.IsEnabled = true;
        }

        /// <summary>
        /// Turning it off stores the flag and closes any open beam-forming window. Mic effects come
        /// back on only if the selected capture device is a microphone, as recorded in
        /// bSupportBeamForming.
        /// </summary>
        private void BeamFormingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting( ENahimicSetting.RT_SETTING_BEAMFORMING_CTRLSTATUS, false );
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            if (_beamWindow != null)
            {
                _beamWindow.Close();
            }
            if (advPanelBorderUC != null)
            {
                advPanelBorderUC.EnableMICEffect(bSupportBeamForming);
            }
            BeamFormingButton.IsEnabled = false;
        }

        /// <summary>
        /// Any exception from launching, such as a missing executable, is shown in a message box
        /// instead of propagating to the dispatcher.
        /// </summary>
        private void DolbyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenDolby();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks the 32-bit program files folder when the process is 64-bit (8-byte pointers), or
        /// when it is a 32-bit process on a 64-bit system, where PROCESSOR_ARCHITEW6432 is set;
        /// otherwise it uses ProgramFiles. The executable path is appended under that folder.
        /// </summary>
        private void OpenDolby()
        {
            string programFilesLocation = "";
            if((8 == System.IntPtr.Size) || (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))) 
            {
                programFilesLocation = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
                programFilesLocation = Environment.GetEnvironmentVariable("ProgramFiles");
            System.Diagnostics.Process.Start(programFilesLocation + @"\Dolby Home Theater v4\pcee4e.exe");
        }

        /// <summary>
        /// Checking enables the launch button, turns the state on through dolbyAPI, and disables
        /// enhancement, tuning and preset selection. This matches the rule in
        /// RenderDeviceListBox_SelectionChanged that effects need DolbyCheckBox unchecked.
        /// </summary>
        private void DolbyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            DolbyButton.IsEnabled = true;

            dolbyAPI.SetDolbyState(true);
            if (advPanelBorderUC != null)
            {
                advPanelBorderUC.EnableAudioEnhancement(false);
                advPanelBorderUC.EnableTuning(false);
            }

            UserPresetControl.IsEnabled = false;
        }

        /// <summary>
        /// Unchecking turns the state off and restores enhancement and tuning only when a render
        /// device is selected. The preset control is re-enabled whenever advPanelBorderUC exists.
        /// </summary>
        private void DolbyCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            DolbyButton.IsEnabled = false;
            
            dolbyAPI.SetDolbyState(false);
            if (advPanelBorderUC != null)
            {
                AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

                var bIsSelected = audioDevice != null;
                if (bIsSelected)
                {
                    advPanelBorderUC.EnableAudioEnhancement(true);
                    advPanelBorderUC.EnableTuning(true);
                }

                UserPresetControl.IsEnabled = true;
            }
        }

        /// <summary>
        /// Callback registered in Initialize. On a state change it re-reads the state from dolbyAPI
        /// rather than relying on the event alone, so the checkbox follows changes made outside
        /// this window; other events are ignored.
        /// </summary>
        public void OnDolbyEvent(EDolbyAPIEvents @event)
        {
            switch(@event)
            {
            case EDolbyAPIEvents.DOLBY_API_EVENT_STATECHANGED:
                {
                    bool bDolbyState = false;
                    dolbyAPI.GetDolbyState(out bDolbyState);
                    DolbyCheckBox.IsChecked = bDolbyState;
                    break;
                }
            }
        }

        /// <summary>
        /// Before leaving a modified non-default preset, offers to save it into the preset being
        /// left (e.RemovedItems[0]). Declining discards the edits, and the change flag is reset
        /// either way. Leaving a default preset never prompts.
        /// </summary>
        private void UserPresetControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                NSPreset item = (NSPreset)e.RemovedItems[0];
                if (advPanelBorderUC != null && item != null)
                {
                    if (item.IsDefault == false && advPanelBorderUC.bIsAnyValueChange == true)
                    {
                        MessageBoxResult result = MessageBox.Show(
                            "The current profile is not saved.\nIf you select another profile, your current settings would be lost.\nWould you like to save the current settings?", 
                            "Save profile?",
                            MessageBoxButton.YesNo, 
                            MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                            UserPresetControl.SavePreset(item);
                    }
                    advPanelBorderUC.bIsAnyValueChange = false;
                }
            }
        }

        /// <summary>
        /// Once a preset has loaded, the panel's reverb selection is refreshed.
        /// </summary>
        private void UserPresetControl_PresetLoaded(object sender, NahimicSettingsUserPresetManager.PresetEventArgs e)
        {
            advPanelBorderUC.UpdateReverbSelection();
        }

        /// <summary>
        /// A save leaves nothing pending, so the unsaved-change flag is cleared.
        /// </summary>
        private void UserPresetControl_PresetSaved(object sender, NahimicSettingsUserPresetManager.PresetEventArgs e)
        {
            if( advPanelBorderUC != null )
                advPanelBorderUC.bIsAnyValueChange = false;
        }

        /// <summary>
        /// Returns early while the capture list hasn't been built, e.g. when IsChecked changes
        /// before Initialize. Otherwise it enables loopback for the selected capture device,
        /// ignoring COM failures so the checkbox stays as set.
        /// </summary>
        private void MicLoopbackCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (CaptureDevices == null || CaptureDeviceListBox == null)
                return;

            AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (audioDevice != null)
            {
                string deviceID = audioDevice.ID;
                try
                {
                    AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOM();
                    audioDeviceManager.SetCaptureLoopbackState(deviceID, true);
                }
                catch (COMException)
                {
                }
            }
        }

        /// <summary>
        /// Uses the same guards as MicLoopbackCheckbox_Checked, but disables loopback.
        /// </summary>
        private void MicLoopbackCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CaptureDevices == null || CaptureDeviceListBox == null)
                return;

            AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (audioDevice != null)
            {
                string deviceID = audioDevice.ID;
                try
                {
                    AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOM();
                    audioDeviceManager.SetCaptureLoopbackState(deviceID, false);
                }
                catch (COMException)
                {
                }
            }
        }

        private void Listbox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Disable default ListBox's right mouse down handling
            e.Handled = true;
        }

        /// <summary>
        /// Shows the mic/line-in popup only when at least 2 capture devices exist, hiding it
        /// otherwise, and refreshes nothing if it is already visible. When shown, the popup buttons
        /// take the names of the line-level and microphone devices, and the device flagged
        /// IsDefault gets its button checked. With several devices of one type, the last one
        /// enumerated supplies the name; with one mic as default and one line-in, only the mic
        /// button is checked.
        /// </summary>
        public void SelectMicLineIn()
        {
            // Feb 03 2014, propose to select Mic/Linein only when at least 2 devices are available
            if (CaptureDevices == null || CaptureDevices.Count < 2)
            {
                PopupSelectMicLineIn.Visibility = Visibility.Hidden;
                return;
            }
            else if (PopupSelectMicLineIn.Visibility == Visibility.Visible)
            {
                return;
            }
            else
            {
                PopupSelectMicLineIn.Visibility = Visibility.Visible;
            }

            foreach (AudioDevice audioDevice in CaptureDevices.ToList())
            {
                if (audioDevice.Type == EAudioDeviceType.LineLevel)
                {
                    if (audioDevice.IsDefault)
                    {
                        PopUpLineInButton.IsChecked = true;
                    }
                    PopUpLineInButton.Content = audioDevice.Name;
                }
                else if (audioDevice.Type == EAudioDeviceType.Microphone)
                {
                    if (audioDevice.IsDefault)
                    {
                        PopUpMicButton.IsChecked = true;
                    }
                    PopUpMicButton.Content = audioDevice.Name;
                }
            }
        }

        /// <summary>
        /// Cancel only hides the popup; no device state is changed.
        /// </summary>
        private void PopupSelectMicLineInCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupSelectMicLineIn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Makes microphones the active input. Each microphone in a snapshot of CaptureDevices is
        /// enabled and set as default in turn, so the last one enumerated ends up as default, and
        /// every line-level device is disabled. Devices of other types are left alone.
        /// </summary>
        private void PopUpMicButton_Checked(object sender, RoutedEventArgs e)
        {
            if (CaptureDevices == null)
                return;

            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOM();
            foreach (AudioDevice audioDevice in CaptureDevices.ToList())
            {
                if (audioDevice.Type == EAudioDeviceType.Microphone)
                {
                    audioDeviceManager.SetDeviceState(audioDevice.ID, true);
                    audioDeviceManager.SetAsDefaultDevice(audioDevice.DataFlow, audioDevice.ID);
                }
                else if (audioDevice.Type == EAudioDeviceType.LineLevel)
                {
                    audioDeviceManager.SetDeviceState(audioDevice.ID, false);
                }
            }
        }

        /// <summary>
        /// Mirror of PopUpMicButton_Checked: line-level devices are enabled and set as default, and
        /// microphones are disabled.
        /// </summary>
        private void PopUpLineInButton_Checked(object sender, RoutedEventArgs e)
        {
            if (CaptureDevices == null)
                return;

            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOM();
            foreach (AudioDevice audioDevice in CaptureDevices.ToList())
            {
                if (audioDevice.Type == EAudioDeviceType.LineLevel)
                {
                    audioDeviceManager.SetDeviceState(audioDevice.ID, true);
                    audioDeviceManager.SetAsDefaultDevice(audioDevice.DataFlow, audioDevice.ID);
                }
                else if (audioDevice.Type == EAudioDeviceType.Microphone)
                {
                    audioDeviceManager.SetDeviceState(audioDevice.ID, false);
                }
            }
        }
    }
}
