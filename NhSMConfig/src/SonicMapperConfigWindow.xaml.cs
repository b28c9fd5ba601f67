/*
 * Runs the main configuration window. It loads the parameters from XML and starts a native display
 * whose frames a timer copies into a bitmap every 80 ms. It also handles WM_COPYDATA commands sent
 * by the launcher process, and it keeps the preset and enhancer radio buttons in step with the
 * preset objects. The shared state is appParameters plus the UpdatingDisplay flag, which stops
 * radio handlers from writing back into presets while the display is being redrawn. The order is:
 * constructor, then WindowLoaded (hook, parameters, settings, display, timer), then Window_Closing
 * (close child windows, release settings, save XML, stop display and timer). In no-UI mode the
 * window stays hidden, tells the launcher it has loaded, and closes itself at the end of
 * WindowLoaded, which still saves the parameters.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


using System.Windows.Interop;
using System.Runtime.InteropServices;


namespace NhSMConfig
{
    /// <summary>
    /// Classe de la fenêtre de configuration
    /// </summary>
    public partial class SonicMapperConfigWindow : Window
    {
        #region "Attribut"

        /// <summary>
        /// Application parameters
        /// </summary>
        private Parameters appParameters = null;
        /// <summary>
        /// Have Windows already been loaded
        /// </summary>
        private bool windowsHasBeenLoaded = false;

        /// <summary>
        /// Nahimic settings controle
        /// </summary>
        private bool nahimicSettingsUsed = false;

        /// <summary>
        /// Currently updating the display
        /// </summary>
        private bool UpdatingDisplay = false;

        #endregion

        #region "Interface"
        /// <summary>
        /// Template parts looked up by name in WindowLoaded; each stays null when the template has
        /// no element of that name, and the wiring code checks for that.
        /// </summary>
        private Button _close;
        private Button _minimize;
        private FrameworkElement _title;
        /// <summary>
        /// Keeps the title set by InitializeComponent so ResetTitle can put it back after the
        /// constructor swaps in a fixed string.
        /// </summary>
        private string _titleBackup = "";

        /// <summary>
        /// Retrieve about window
        /// </summary>
        private SonicMapperAboutWindow _aboutWindow = null;

        /// <summary>
        /// Retrieve advanced window
        /// </summary>
        private SonicMapperAdvanceWindow _advanceWindow = null;

        /// <summary>
        /// Retrieve game list window 1
        /// </summary>
        private PresetLinkWindow _presetLinkingWindow1 = null;

        /// <summary>
        /// Retrieve game list window 2
        /// </summary>
        private PresetLinkWindow _presetLinkingWindow2 = null;

        /// <summary>
        /// Retrieve game list window 3
        /// </summary>
        private PresetLinkWindow _presetLinkingWindow3 = null;

        /// <summary>
        /// Retrieve game list window 4
        /// </summary>
        private PresetLinkWindow _presetLinkingWindow4 = null;

        /// <summary>
        /// Retrieve current grain buttn
        /// </summary>
        private RadioButton _currentGainButton = null;

        /// <summary>
        /// Public handles for the native display host; WindowLoaded gets the target window handle
        /// from the image's PresentationSource instead.
        /// </summary>
        public SonicMapperDisplay sonicMapperDisplayHost;
        public IntPtr hwndSonicMapperDisplayHost;
        /// <summary>
        /// Bitmap sized from SonicMapperDisplayBorder at load time and refilled on each timer tick;
        /// Bgra32 means four bytes per pixel, which sets the stride used in WritePixels.
        /// </summary>
        private WriteableBitmap _smDisplayImage;
        /// <summary>
        /// Created only on the UI branch of WindowLoaded, so it stays null in no-UI mode;
        /// Window_Closing checks for null before stopping it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_updateSonicMapperDisplayTimer = null;
		#endregion

        #region "Constructors"

        /// <summary>
        /// Constructor
        /// </summary>
        public SonicMapperConfigWindow()
        {
            // Software rendering mode
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            // Initialize component
            InitializeComponent();
            // Must run after InitializeComponent, otherwise the XAML title would not be set yet
            // and the backup would be the default.
            _titleBackup = this.Title;
            // The window keeps this fixed title until the launcher sends ENH_CMD_RESET_TITLE,
            // which WndProc turns into a ResetTitle call.
            this.Title = "nhBriveriaU7Camo.NhSMConfig";

            // In no-UI mode the window is kept out of the taskbar, not activated and minimized
            // before it is ever shown, and WindowLoaded then hides it.
            if (App.Noui)
            {
                this.ShowInTaskbar = false;
                this.ShowActivated = false;
                this.WindowState = WindowState.Minimized;
            }

            // Matches each highlight element to its radio's check state from the XAML, because the
            // Checked handlers have not fired yet at this point.
            UpdateHighlightEnhancer(1);
            UpdateHighlightEnhancer(2);
            UpdateHighlightEnhancer(3);
            UpdateHighlightEnhancer(4);
        }
        #endregion
        /// <summary>
        /// Called from WndProc on ENH_CMD_RESET_TITLE to restore the title saved in the
        /// constructor.
        /// </summary>
        public void ResetTitle()
        {
            Title = _titleBackup;
        }
        /// <summary>
        /// Forwards to the advanced window, so callers must first check IsAdvancedWindowOpened, as
        /// the ENH_CMD_SWITCH_OPACITY case does; the field is null while that window is closed.
        /// </summary>
        public void SetOpacity(double opacity)
        {
            this._advanceWindow.SetOpacity(opacity);
        }
        /// <summary>
        /// True while the advanced window exists; the field is set in ButtonOpenAdvance_Click and
        /// cleared again when that window unloads.
        /// </summary>
        public bool IsAdvancedWindowOpened()
        {
            return (this._advanceWindow != null);
        }

        #region "Events"

        /// <summary>
        /// Window loaded
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Routed event args</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Hidden as early as possible in no-UI mode; the Show call near the end of this method
            // then makes the window exist without it being seen.
            if (App.Noui)
                this.Visibility = System.Windows.Visibility.Hidden;

            // The hook needs a real window handle, so it can only be attached once the window is
            // loaded; from then on every message to this window also passes through WndProc.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));

            // Get Parameters
            this.appParameters = App.DeserializeFromXML();

            // The settings are acquired once for the window's lifetime; the flag below lets
            // Window_Closing release them only if this call was reached.
            ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
            this.nahimicSettingsUsed = true;

            // Lets the launcher know the hidden instance has finished loading, so it can start
            // sending commands.
            if (App.Noui)
            {
                NhBaseConfig.NhLauncher.SendLoaded();
            }

            // Everything in this branch needs a visible, laid-out window: ActualWidth and
            // ActualHeight are zero before layout.
            if (!App.Noui)
            {
                // Initialize tooltip and checkbox
                this.ShowInTaskbar = true;
                this.ShowActivated = true;
                this.Visibility = System.Windows.Visibility.Visible;

                // The native display is initialised, pointed at the HwndSource that hosts the
                // image (the whole WPF window shares one handle) with the image's current pixel
                // size, and then started, in that order.
                SonicMapperDisplay.SMDisplayInit();
                var imageHost = (HwndSource)PresentationSource.FromVisual(this.SonicMapperDisplayImage);
                SonicMapperDisplay.SMDisplaySetTarget(imageHost.Handle, IntPtr.Zero, (int)this.SonicMapperDisplayImage.ActualWidth, (int)this.SonicMapperDisplayImage.ActualHeight);
                SonicMapperDisplay.SMDisplayStart();
				// The bitmap takes its size from the border rather than the image, at 96 DPI so
				// one bitmap pixel maps to one device-independent unit.
				_smDisplayImage = new WriteableBitmap((int)this.SonicMapperDisplayBorder.ActualWidth, (int)this.SonicMapperDisplayBorder.ActualHeight, 96, 96, PixelFormats.Bgra32, null);
				SonicMapperDisplayImage.Source = _smDisplayImage;

				// Forces a layout and redraw so the new Source shows before the first timer tick.
				this.SonicMapperDisplayImage.UpdateLayout();
				this.SonicMapperDisplayImage.InvalidateVisual();

				this.m_updateSonicMapperDisplayTimer = new System.Windows.Threading.DispatcherTimer();
				this.m_updateSonicMapperDisplayTimer.Tick += new EventHandler(updateSonicMapperDisplayTimer_Tick);
				// An 80 ms interval gives about 12.5 frame pulls per second; the DispatcherTimer
				// runs on the UI thread, so the tick can write to the bitmap directly.
				this.m_updateSonicMapperDisplayTimer.Interval = new TimeSpan(0, 0, 0, 0, 80);
				this.m_updateSonicMapperDisplayTimer.Start();
				// Setting IsChecked here fires ApplicationDetection_Checked or _Unchecked, which
				// only write when the value differs, so loading the saved value leaves the
				// parameters unchanged.
				this.ApplicationDetection.IsChecked = appParameters.GameDetectionActivated;

                
                // Preset names are used as resource keys; SetResourceReference makes a dynamic
                // reference, so labels and tooltips follow when the language dictionary is
                // replaced on ENH_CMD_CHANGE_LOCALIZATION.
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    if (this.appParameters.PresetManager.Preset1 != null)
                    {
                        this.ToolTipTextBoxPreset1.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset1.Name);
                        this.Preset1.SetResourceReference(RadioButton.ContentProperty, appParameters.PresetManager.Preset1.Name);
                    }
                    if (this.appParameters.PresetManager.Preset2 != null)
                    {
                        this.ToolTipTextBoxPreset2.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset2.Name);
                        this.Preset2.SetResourceReference(RadioButton.ContentProperty, appParameters.PresetManager.Preset2.Name);
                    }
                    if (this.appParameters.PresetManager.Preset3 != null)
                    {
                        this.ToolTipTextBoxPreset3.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset3.Name);
                        this.Preset3.SetResourceReference(RadioButton.ContentProperty, appParameters.PresetManager.Preset3.Name);
                    }
                    if (this.appParameters.PresetManager.Preset4 != null)
                    {
                        this.ToolTipTextBoxPreset4.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset4.Name);
                        this.Preset4.SetResourceReference(RadioButton.ContentProperty, appParameters.PresetManager.Preset4.Name);
                    }
                }

                // Activate gamer option
                this.appParameters.ActiveSmoothness(this.appParameters.Smoothness);
                // Update preset selection
                this.UpdatePresetSelection();
                // Update Enhancer display
                this.UpdateEnhancerDisplay();
            }

            // Template parts are wired only when the template provides them; a missing part leaves
            // that feature off without an error.
            _close = (Button)this.Template.FindName("PART_Close", this);
            if (_close != null)
            {
                // With IsCancel set, pressing Escape clicks this button, so Escape closes the
                // window.
                _close.IsCancel = true;

                _close.Click += new RoutedEventHandler(_close_Click);
            }

            // attach to the Click event of the Minimize Button
            _minimize = (Button)this.Template.FindName("PART_Minimize", this);
            if (_minimize != null)
            {
                // Cleared so Escape stays bound to the close button only.
                _minimize.IsCancel = false;

                _minimize.Click += new RoutedEventHandler(_minimize_Click);
            }

            // attach to the MouseLeftButtonDown event of the Title
            _title = (FrameworkElement)this.Template.FindName("PART_Title", this);
            if (_title != null)
            {
                // Pressing the left mouse button on the title area starts a window drag.
                _title.MouseLeftButtonDown += new MouseButtonEventHandler(title_MouseLeftButtonDown);
            }

            // Window_Closing saves parameters and stops the display only when this flag is set, so
            // a window that never finished loading does not overwrite the saved XML.
            this.windowsHasBeenLoaded = true;

            // Setting Topmost and then clearing it brings the window in front of others once,
            // without leaving it pinned above them.
            this.Topmost = true;
            this.Show();
            this.Activate();
            this.Topmost = false;
            // The no-UI instance closes right after loading; Window_Closing then releases the
            // settings and saves the parameters it read.
            if (App.Noui)
                this.Close();
        }

		/// <summary>
		/// Pulls one frame from the native display. It first asks for the frame's byte size,
		/// allocates unmanaged memory of that size, lets the native side fill it and report width
		/// and height, then copies it into the bitmap.
		/// </summary>
		private void updateSonicMapperDisplayTimer_Tick(object sender, EventArgs e)
		{
			int currentImageSize = 0;
			int currentImageWidth = 0;
			int currentImageHeight = 0;
			SonicMapperDisplay.SMDisplayGetCurrentImageBytes(ref currentImageSize);
			// A size of zero means no frame is ready, and the bitmap keeps its last contents.
			if (currentImageSize > 0)
			{
				byte[] image_data = new byte[currentImageSize];

				int length;

				// Each byte element has a marshaled size of 1, so length equals currentImageSize;
				// for example a 200 by 100 frame gives 80000 bytes.
				length = Marshal.SizeOf(image_data[0]) * image_data.Length;
				IntPtr imagePtr = Marshal.AllocHGlobal(length);
				SonicMapperDisplay.SMDisplayGetCurrentImage(ref currentImageWidth, ref currentImageHeight, imagePtr);

				// The stride is width * 4 because of Bgra32; with the 200 by 100 example it is 800
				// bytes per row, and 800 * 100 matches the 80000-byte buffer size.
				_smDisplayImage.WritePixels(new Int32Rect(0, 0, currentImageWidth, currentImageHeight), imagePtr, currentImageSize, currentImageWidth * 4, 0, 0);

				// WritePixels has already copied the pixels into the bitmap, so the unmanaged
				// buffer can be freed straight after the call.
				Marshal.FreeHGlobal(imagePtr);
				// Reassigning the same bitmap keeps the image bound to it after each write.
				SonicMapperDisplayImage.Source = _smDisplayImage;
			}
		}
		/// <summary>
		/// Checks a WM_COPYDATA payload before reading it: the pointer must be non-null and cbData
		/// at least size bytes. For four ints, size is 16, so a 12-byte payload is refused. With
		/// size 0 only the pointer is checked.
		/// </summary>
		private static bool HasData(NhBaseConfig.Win32API.COPYDATASTRUCT dataStruct, long size)
		{
			return dataStruct.lpData != IntPtr.Zero && (long)dataStruct.cbData >= size;
		}
		/// <summary>
		/// Marks every message as not handled and returns zero, so any message passed to it goes on
		/// to default processing.
		/// </summary>
		private IntPtr ControlMsgFilter(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            return IntPtr.Zero;
        }
        /// <summary>
        /// The hook is static, so it finds the window through Application.Current.MainWindow. Only
        /// WM_COPYDATA is acted on; every other message is left unhandled. HwndSource hooks run on
        /// the window's dispatcher thread, so the cases can touch UI elements directly.
        /// </summary>
        private static unsafe IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            SonicMapperConfigWindow nhConfigWindow = Application.Current.MainWindow as SonicMapperConfigWindow;
            handled = false;
            switch (msg)
            {
                case NhBaseConfig.Win32API.WM_COPYDATA:  
                    NhBaseConfig.Win32API.COPYDATASTRUCT dataStruct = new NhBaseConfig.Win32API.COPYDATASTRUCT();
                    // lParam of WM_COPYDATA points to a COPYDATASTRUCT owned by the sender; it is
                    // copied into a managed struct before any field is read.
                    dataStruct = (NhBaseConfig.Win32API.COPYDATASTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(NhBaseConfig.Win32API.COPYDATASTRUCT));

                    // Marked handled before the command runs, so even an unknown command or one
                    // that throws is not passed on to default processing.
                    handled = true;

                    try
                    {
                        // dwData carries the launcher command code; lpData and cbData carry its
                        // optional payload.
                        NhBaseConfig.ENhLauncherCommand command = (NhBaseConfig.ENhLauncherCommand)(Int32)dataStruct.dwData;

                        switch(command)
                        {
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_RESET_TITLE:
                                {
                                    nhConfigWindow.ResetTitle();
                                }break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_RELOAD_CONFIG:
                                {
                                    Preset preset = null;
                                    // The reload pushes every stored overlay setting back to the
                                    // launcher: opacity, position, size, the hotkeys and the bar
                                    // model.
                                    NhBaseConfig.NhLauncher.SetOpacity(nhConfigWindow.appParameters.Opacity);
                                    NhBaseConfig.NhLauncher.SetPosition(nhConfigWindow.appParameters.Position);
                                    NhBaseConfig.NhLauncher.SetSize(nhConfigWindow.appParameters.Size);
                                    nhConfigWindow.appParameters.ActiveSmoothness(nhConfigWindow.appParameters.Smoothness);
                                    NhBaseConfig.NhLauncher.SetHideKey(nhConfigWindow.appParameters.HideKey);
                                    NhBaseConfig.NhLauncher.SetOpacityMinusKey(nhConfigWindow.appParameters.OpacityMinusKey);
                                    NhBaseConfig.NhLauncher.SetOpacityPlusKey(nhConfigWindow.appParameters.OpacityPlusKey);
                                    NhBaseConfig.NhLauncher.SetSwitchOverlayPosKey(nhConfigWindow.appParameters.SwitchOverlayPosKey);
                                    NhBaseConfig.NhLauncher.SetAdjustOverlaySizeKey(nhConfigWindow.appParameters.AdjustOverlaySizeKey);
                                    NhBaseConfig.NhLauncher.SetSwitchEnhancerKey(nhConfigWindow.appParameters.SwitchEnhancerKey);
                                    NhBaseConfig.NhLauncher.SetActivateAudiodFilteringKey(nhConfigWindow.appParameters.ActivateAudiodFilteringKey);
                                    NhBaseConfig.NhLauncher.SetBarModel((uint)nhConfigWindow.appParameters.BarModel);
                                    // Bar opacity and colour are sent only when a bar model is
                                    // chosen.
                                    if (nhConfigWindow.appParameters.BarModel != EModel.kModel_None)
                                    {
                                        NhBaseConfig.NhLauncher.SetBarOpacity(nhConfigWindow.appParameters.BarOpacity);
                                        // With UseEnhancerColor set, the colour comes from the
                                        // first active enhancer, checked in order 1 to 4. If
                                        // enhancer 2 and enhancer 3 are both on, enhancer 2's
                                        // colour is sent. If none is on, no colour is sent.
                                        if (nhConfigWindow.appParameters.UseEnhancerColor)
                                        {
                                            preset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                                            if (preset != null && preset.Enhancer1 != null && preset.Enhancer1.State)
                                                NhBaseConfig.NhLauncher.SetBarColor(preset.Enhancer1BarRGBColor);
                                            else if(preset != null && preset.Enhancer2 != null && preset.Enhancer2.State)
                                                NhBaseConfig.NhLauncher.SetBarColor(preset.Enhancer2BarRGBColor);
                                            else if (preset != null && preset.Enhancer3 != null && preset.Enhancer3.State)
                                                NhBaseConfig.NhLauncher.SetBarColor(preset.Enhancer3BarRGBColor);
                                            else if (preset != null && preset.Enhancer4 != null && preset.Enhancer4.State)
                                                NhBaseConfig.NhLauncher.SetBarColor(preset.Enhancer4BarRGBColor);
                                        }
                                        else
                                        {
                                            NhBaseConfig.NhLauncher.SetBarColor(nhConfigWindow.appParameters.BarRGBColor);
                                        }
                                    }
                                    // preset is still null here when the bar model is none or
                                    // enhancer colour is off, so the active preset is looked up
                                    // again before it is reapplied.
                                    if (preset == null && nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.PresetManager != null)
                                    {
                                        preset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                                    }
                                    if (preset != null && nhConfigWindow.appParameters != null)
                                    {
                                        preset.UpdateAll(nhConfigWindow.appParameters.UseEnhancerColor);
                                    }

                                    // Closing runs Window_Closing, which saves the parameters and
                                    // stops the display.
                                    nhConfigWindow.Close();
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SET_SHORTCUT:
                                {
                                    // A shortcut payload is four ints, which is 16 bytes, copied
                                    // in order into the array.
                                    int[] shortcuts = new Int32[4];
                                    if (!HasData(dataStruct, shortcuts.Length * sizeof(int)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, shortcuts, 0, shortcuts.Length);
                                    // The shortcut goes straight to the advanced window, which is
                                    // the only consumer of this command here.
                                    nhConfigWindow._advanceWindow.SetCurrentShortcut(shortcuts);
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SWITCH_AUDIO_FILTERING:
                                {
                                    // The payload is one int: zero means false and any other value
                                    // means true.
                                    if (!HasData(dataStruct, sizeof(int)))
                                        break;
                                    int payload = System.Runtime.InteropServices.Marshal.ReadInt32(dataStruct.lpData);
                                    Boolean audioFilteringCheckValue = (payload == 0) ? false : true;
                                    // The setting is acquired, written and released again around
                                    // this single write.
                                    ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                                    ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.ENS_AUDIO_FILTERING, audioFilteringCheckValue);
                                    ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_ACTIVATE_AUDIO_FILTERING:
                                {
                                    if (!HasData(dataStruct, sizeof(int)))
                                        break;
                                    int payload = System.Runtime.InteropServices.Marshal.ReadInt32(dataStruct.lpData);
                                    Boolean activateAudioFilteringCheckValue = (payload == 0) ? false : true;
                                    ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                                    ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(NahimicSettingsIPCLib.ENahimicSetting.ENS_AUDIO_FILTERING_ACTIVATE, activateAudioFilteringCheckValue);
                                    ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SWITCH_APDETECTED:
                                {
                                    if (!HasData(dataStruct, 0))
                                        break;
                                    // cbData counts bytes and UTF-16 chars take two bytes each, so
                                    // 8 bytes gives 4 chars. The Min keeps the count within int
                                    // range.
                                    int maxChars = (int)Math.Min((long)dataStruct.cbData / sizeof(char), (long)Int32.MaxValue);
                                    string gameName = System.Runtime.InteropServices.Marshal.PtrToStringUni(dataStruct.lpData, maxChars);
                                    // The string is cut at the first NUL. For example, bytes for
                                    // "abc" plus a terminator give 4 chars, and the result is
                                    // "abc".
                                    int terminator = gameName.IndexOf('\0');
                                    if (terminator >= 0)
                                        gameName = gameName.Substring(0, terminator);
                                    if (nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.GamesManager != null)
                                    {
                                        // AddGame returns the game entry for this name. If it is
                                        // linked to a preset (PresetID of 0 or more) and game
                                        // detection is on, that preset becomes active and the
                                        // radios are redrawn.
                                        Game game = nhConfigWindow.appParameters.GamesManager.AddGame(gameName);
                                        if (game != null && game.PresetID >= 0 && nhConfigWindow.appParameters.GameDetectionActivated)
                                        {
                                            nhConfigWindow.appParameters.ActivePresetID = game.PresetID;
                                            nhConfigWindow.UpdatePresetDisplay();
                                        }
                                    }
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SWITCH_OPACITY:
                                {
                                    if (!HasData(dataStruct, sizeof(float)))
                                        break;
                                    // The payload is read as one raw float straight from the
                                    // sender's buffer.
                                    float opacity = *(float*)dataStruct.lpData.ToPointer();
                                    // When the advanced window is open, the value goes through it;
                                    // otherwise it is written straight into the parameters.
                                    if (nhConfigWindow.IsAdvancedWindowOpened() == true)
                                        nhConfigWindow.SetOpacity(opacity);
                                    else
                                        nhConfigWindow.appParameters.Opacity = opacity;
                                }break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SWITCH_POSITION:
                                {
                                    // The payload is two floats, x then y, which is 8 bytes in
                                    // all.
                                    float[] xy = new float[2];
                                    if (!HasData(dataStruct, xy.Length * sizeof(float)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, xy, 0, xy.Length);
                                    Point newPos = new Point(xy[0], xy[1]);
                                    nhConfigWindow.appParameters.Position = newPos;

                                    if (nhConfigWindow._advanceWindow != null)
                                    {
                                        // The advanced window, if open, moves its thumb to the
                                        // same point so both views agree.
                                        nhConfigWindow._advanceWindow.SetSMThumbPosition(newPos);
                                    }
                                }break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SWITCH_SIZE:
                                {
                                    if (!HasData(dataStruct, sizeof(float)))
                                        break;
                                    // The payload is one raw float, stored as the overlay size.
                                    float size = *(float*)dataStruct.lpData.ToPointer();
                                    nhConfigWindow.appParameters.Size = size;
                                }
                                break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SWITCH_ENHANCER:
                                {
                                // The work is queued on the window's dispatcher at Normal
                                // priority, so it runs after WndProc returns. Exceptions thrown
                                // inside the delegate therefore are not caught by the catch below.
                                nhConfigWindow.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                new Action(
                                delegate()
                                {
                                    if (nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.PresetManager != null)
                                    {
                                        Preset preset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                                        // Moves the active preset on to its next enhancer and then
                                        // redraws the radio buttons from the preset's state, so
                                        // the UI shows whatever the preset chose. Nothing happens
                                        // when the active id matches no preset.
                                        if (preset != null)
                                        {
                                            preset.ActiveNextEnhancer(nhConfigWindow.appParameters.UseEnhancerColor);
                                            nhConfigWindow.UpdatePresetDisplay();
                                        }
                                    }
                                })
                                );
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_SWITCH_AUDIO_FILTERING_ENHANCER:
                                {
                                // Queued the same way as ENH_CMD_SWITCH_ENHANCER, so it runs after
                                // the message returns.
                                nhConfigWindow.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                new Action(
                                delegate()
                                {
                                    if (nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.PresetManager != null)
                                    {
                                        Preset preset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                                        // The global audio filtering flag and the active preset's
                                        // audio enhancer state are flipped together, keeping the
                                        // two in step on every toggle. Neither changes when the
                                        // active id matches no preset.
                                        if (preset != null)
                                        {
                                            nhConfigWindow.appParameters.EnableAudioFiltering = !nhConfigWindow.appParameters.EnableAudioFiltering;
                                            preset.ToggleAudioEnhancerState();
                                            nhConfigWindow.UpdatePresetDisplay();
                                        }
                                    }
                                })
                                );
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_UPDATE_HIDE_SHORTCUT:
                                {
                                    // Four ints, which is 16 bytes, become the new hide hotkey in
                                    // the parameters; it is saved when the window closes.
                                    int[] shortcut = new Int32[4];
                                    if (!HasData(dataStruct, shortcut.Length * sizeof(int)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, shortcut, 0, shortcut.Length);
                                    nhConfigWindow.appParameters.HideKey = shortcut;
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_UPDATE_ENHANCER_SHORTCUT:
                                {
                                    // Same four-int payload check and copy as the other shortcut
                                    // commands.
                                    int[] shortcut = new Int32[4];
                                    if (!HasData(dataStruct, shortcut.Length * sizeof(int)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, shortcut, 0, shortcut.Length);
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_UPDATE_PLUS_OPACITY_SHORTCUT:
                                {
                                    int[] shortcut = new Int32[4];
                                    if (!HasData(dataStruct, shortcut.Length * sizeof(int)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, shortcut, 0, shortcut.Length);
                                    // Stored as the hotkey that raises opacity.
                                    nhConfigWindow.appParameters.OpacityPlusKey = shortcut;
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_UPDATE_MINUS_OPACITY_SHORTCUT:
                                {
                                    int[] shortcut = new Int32[4];
                                    if (!HasData(dataStruct, shortcut.Length * sizeof(int)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, shortcut, 0, shortcut.Length);
                                    // Stored as the hotkey that lowers opacity.
                                    nhConfigWindow.appParameters.OpacityMinusKey = shortcut;
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_UPDATE_POSITION_SHORTCUT:
                                {
                                    // Same four-int payload check and copy as the other shortcut
                                    // commands.
                                    int[] shortcut = new Int32[4];
                                    if (!HasData(dataStruct, shortcut.Length * sizeof(int)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, shortcut, 0, shortcut.Length);
                                } break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_UPDATE_RESIZE_SHORTCUT:
                                {
                                    // Same four-int payload check and copy as the other shortcut
                                    // commands.
                                    int[] shortcut = new Int32[4];
                                    if (!HasData(dataStruct, shortcut.Length * sizeof(int)))
                                        break;
                                    System.Runtime.InteropServices.Marshal.Copy(dataStruct.lpData, shortcut, 0, shortcut.Length);
                                }break;
                            case NhBaseConfig.ENhLauncherCommand.ENH_CMD_CHANGE_LOCALIZATION:
                                {
                                    // The language is read back from the launcher and its
                                    // dictionary applied; the dynamic resource references set in
                                    // WindowLoaded and UpdateEnhancerDisplay then pick up the new
                                    // texts.
                                    NhBaseConfig.ELanguage language = NhBaseConfig.NhLauncher.GetCurrentLanguage();
                                    NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(language);
                                } break;
                        }
                    
                        
                    }
                    catch(Exception ex)
                    {
                        // Any failure in a command is logged with its numeric code and message,
                        // and the window keeps running; the message still counts as handled.
                        App.LogToFile("Unknown Error on command " + dataStruct.dwData + ": " + ex.Message);
                    }
                    break;
                default:
                    break;
            }
            // Zero is returned for every message, whether or not it was handled.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Window unloaded
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Routed event args</param>
        private void WindowUnloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Window closing
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Cancel event args</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Close about window
            if (this._aboutWindow != null)
                this._aboutWindow.Close();

            // Close preset link 1 window
            if (this._presetLinkingWindow1 != null)
                this._presetLinkingWindow1.Close();

            // Close preset link 2 window
            if (this._presetLinkingWindow2 != null)
                this._presetLinkingWindow2.Close();

            // Close preset link 3 window
            if (this._presetLinkingWindow3 != null)
                this._presetLinkingWindow3.Close();

            // Close preset link 4 window
            if (this._presetLinkingWindow4 != null)
                this._presetLinkingWindow4.Close();
            
            // Close advance window
            if (this._advanceWindow != null)
                this._advanceWindow.Close();

            // The settings acquired in WindowLoaded are released only if that acquisition was
            // reached.
            if (this.nahimicSettingsUsed)
            {
                ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
            }

            // The parameters are saved, and the display and timer stopped, only after a complete
            // WindowLoaded, so an early close does not save parameters that were never loaded.
            if (this.windowsHasBeenLoaded)
            {
                // Save parameters
                App.SerializeToXML(this.appParameters);

				// Stopping the native display first means a tick that runs before the timer stops
				// finds no new frame data to pull.
				SonicMapperDisplay.SMDisplayStop();
				if (this.m_updateSonicMapperDisplayTimer != null)
					this.m_updateSonicMapperDisplayTimer.Stop();
			}
		}

        /// <summary>
        /// Minimize for the template's PART_Minimize button.
        /// </summary>
        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Close for the template's PART_Close button, which also answers Escape; it goes through
        /// Window_Closing.
        /// </summary>
        private void _close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Dragging by the template's title part moves the whole window.
        /// </summary>
        private void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// Shows the advanced grid when it is hidden, or collapses it when it is visible.
        /// </summary>
        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.AdvancedSonicMapperGrid.Visibility == Visibility.Visible)
            {
                this.AdvancedSonicMapperGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.AdvancedSonicMapperGrid.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Clearing the reference makes the next About click create a new window instead of reusing
        /// one that has closed.
        /// </summary>
        private void _aboutWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            this._aboutWindow = null;
        }

        /// <summary>
        /// Creates the advanced window on first use and reuses it while it exists. Setting
        /// WindowState to Normal restores it if it was minimized.
        /// </summary>
        private void ButtonOpenAdvance_Click(object sender, RoutedEventArgs e)
        {
            if (this._advanceWindow == null)
            {
                // The advanced window gets the same Parameters object, so its edits land in what
                // Window_Closing saves.
                this._advanceWindow = new SonicMapperAdvanceWindow(this.appParameters);
                this._advanceWindow.Unloaded += new RoutedEventHandler(_advanceWindow_Unloaded);
            }

            this._advanceWindow.Show();
            this._advanceWindow.Activate();
            this._advanceWindow.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Clearing the field makes IsAdvancedWindowOpened return false and lets the next click
        /// build a fresh window.
        /// </summary>
        private void _advanceWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            this._advanceWindow = null;
        }

        /// <summary>
        /// Opens the game link window for preset 1 with the shared games list, and reuses it while
        /// it is open.
        /// </summary>
        private void ButtonOpenAppDetection_Click1(object sender, RoutedEventArgs e)
        {
            if (this._presetLinkingWindow1 == null)
            {
                // Init
                this._presetLinkingWindow1 = new PresetLinkWindow(this.appParameters.PresetManager.Preset1, this.appParameters.GamesManager);
                // Clears the reference when that window unloads, so a later click builds a new
                // one.
                this._presetLinkingWindow1.Unloaded += new RoutedEventHandler(this._presetLinkingWindow_Unloaded1);
            }

            this._presetLinkingWindow1.Show();
            this._presetLinkingWindow1.Activate();
        }

        private void _presetLinkingWindow_Unloaded1(object sender, RoutedEventArgs e)
        {
            this._presetLinkingWindow1 = null;
        }

        /// <summary>
        /// Same as the preset 1 link window, for preset 2.
        /// </summary>
        private void ButtonOpenAppDetection_Click2(object sender, RoutedEventArgs e)
        {
            if (this._presetLinkingWindow2 == null)
            {
                // Init
                this._presetLinkingWindow2 = new PresetLinkWindow(this.appParameters.PresetManager.Preset2, this.appParameters.GamesManager);
                this._presetLinkingWindow2.Unloaded += new RoutedEventHandler(this._presetLinkingWindow_Unloaded2);
            }

            this._presetLinkingWindow2.Show();
            this._presetLinkingWindow2.Activate();
        }

        private void _presetLinkingWindow_Unloaded2(object sender, RoutedEventArgs e)
        {
            this._presetLinkingWindow2 = null;
        }

        /// <summary>
        /// Same as the preset 1 link window, for preset 3.
        /// </summary>
        private void ButtonOpenAppDetection_Click3(object sender, RoutedEventArgs e)
        {
            if (this._presetLinkingWindow3 == null)
            {
                // Init
                this._presetLinkingWindow3 = new PresetLinkWindow(this.appParameters.PresetManager.Preset3, this.appParameters.GamesManager);
                this._presetLinkingWindow3.Unloaded += new RoutedEventHandler(this._presetLinkingWindow_Unloaded3);
            }

            this._presetLinkingWindow3.Show();
            this._presetLinkingWindow3.Activate();
        }

        private void _presetLinkingWindow_Unloaded3(object sender, RoutedEventArgs e)
        {
            this._presetLinkingWindow3 = null;
        }

        /// <summary>
        /// Same as the preset 1 link window, for preset 4.
        /// </summary>
        private void ButtonOpenAppDetection_Click4(object sender, RoutedEventArgs e)
        {
            if (this._presetLinkingWindow4 == null)
            {
                // Init
                this._presetLinkingWindow4 = new PresetLinkWindow(this.appParameters.PresetManager.Preset4, this.appParameters.GamesManager);
                this._presetLinkingWindow4.Unloaded += new RoutedEventHandler(this._presetLinkingWindow_Unloaded4);
            }

            this._presetLinkingWindow4.Show();
            this._presetLinkingWindow4.Activate();
        }

        private void _presetLinkingWindow_Unloaded4(object sender, RoutedEventArgs e)
        {
            this._presetLinkingWindow4 = null;
        }


        /// <summary>
        /// The order matters. The id is set first so UpdateEnhancerDisplay draws this preset's
        /// enhancers under the UpdatingDisplay guard. Then Enhancer1Radio is checked outside the
        /// guard, so its Checked handler enables enhancer 1 and applies the preset. Last,
        /// ActivateActivePreset applies the preset again.
        /// </summary>
        private void Preset1_Checked(object sender, RoutedEventArgs e)
        {
            this.appParameters.ActivePresetID = this.appParameters.PresetManager.Preset1.ID;
            this.UpdateEnhancerDisplay();
            // Start with first enhancer enabled
            this.Enhancer1Radio.IsChecked = true;
            this.ActivateActivePreset();
        }

        /// <summary>
        /// Same sequence as Preset1_Checked, for preset 2.
        /// </summary>
        private void Preset2_Checked(object sender, RoutedEventArgs e)
        {
            this.appParameters.ActivePresetID = this.appParameters.PresetManager.Preset2.ID;
            this.UpdateEnhancerDisplay();
            // Start with first enhancer enabled
            this.Enhancer1Radio.IsChecked = true;
            this.ActivateActivePreset();
        }

        /// <summary>
        /// Same sequence as Preset1_Checked, for preset 3.
        /// </summary>
        private void Preset3_Checked(object sender, RoutedEventArgs e)
        {
            this.appParameters.ActivePresetID = this.appParameters.PresetManager.Preset3.ID;
            this.UpdateEnhancerDisplay();
            // Start with first enhancer enabled
            this.Enhancer1Radio.IsChecked = true;
            this.ActivateActivePreset();
        }

        /// <summary>
        /// Same sequence as Preset1_Checked, for preset 4.
        /// </summary>
        private void Preset4_Checked(object sender, RoutedEventArgs e)
        {
            this.appParameters.ActivePresetID = this.appParameters.PresetManager.Preset4.ID;
            this.UpdateEnhancerDisplay();
            // Start with first enhancer enabled
            this.Enhancer1Radio.IsChecked = true;
            this.ActivateActivePreset();
        }

        /// <summary>
        /// Outside a redraw, this turns enhancer 1 off in the active preset and reapplies the
        /// preset. The highlight is refreshed in every case.
        /// </summary>
        private void Enhancer1_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer1 != null)
                    {
                        cPreset.Enhancer1.State = false;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(1);
        }

        /// <summary>
        /// Same as Enhancer1_Unchecked, for enhancer 2.
        /// </summary>
        private void Enhancer2_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer2 != null)
                    {
                        cPreset.Enhancer2.State = false;
                    }
                }

                this.ActivateActivePreset();
            }

            this.UpdateHighlightEnhancer(2);
        }

        /// <summary>
        /// Same as Enhancer1_Unchecked, for enhancer 3.
        /// </summary>
        private void Enhancer3_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer3 != null)
                    {
                        cPreset.Enhancer3.State = false;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(3);
        }

        /// <summary>
        /// Same as Enhancer1_Unchecked, for enhancer 4.
        /// </summary>
        private void Enhancer4_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer4 != null)
                    {
                        cPreset.Enhancer4.State = false;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(4);
        }

        /// <summary>
        /// Outside a redraw, this clears enhancer 1's gain flag and pushes it with UpdateGain,
        /// without reapplying the whole preset.
        /// </summary>
        private void Enhancer1Gain_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer1 != null)
                    {
                        cPreset.Enhancer1.GainState = false;
                        cPreset.Enhancer1.UpdateGain();
                    }
                }
            }
            this.UpdateHighlightEnhancer(1);
        }

        /// <summary>
        /// Same as Enhancer1Gain_Unchecked, for enhancer 2.
        /// </summary>
        private void Enhancer2Gain_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer2 != null)
                    {
                        cPreset.Enhancer2.GainState = false;
                        cPreset.Enhancer2.UpdateGain();
                    }
                }
            }
            this.UpdateHighlightEnhancer(2);
        }

        /// <summary>
        /// Sets enhancer 3's gain flag and pushes it with UpdateGain; this is skipped during a
        /// redraw.
        /// </summary>
        private void Enhancer3Gain_Checked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer3 != null)
                    {
                        cPreset.Enhancer3.GainState = true;
                        cPreset.Enhancer3.UpdateGain();
                    }
                }
            }
            this.UpdateHighlightEnhancer(3);
        }

        /// <summary>
        /// Clears enhancer 3's gain flag and pushes it; this is skipped during a redraw.
        /// </summary>
        private void Enhancer3Gain_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer3 != null)
                    {
                        cPreset.Enhancer3.GainState = false;
                        cPreset.Enhancer3.UpdateGain();
                    }
                }
            }
            this.UpdateHighlightEnhancer(3);
        }

        /// <summary>
        /// Sets enhancer 4's gain flag and pushes it with UpdateGain; this is skipped during a
        /// redraw.
        /// </summary>
        private void Enhancer4Gain_Checked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer4 != null)
                    {
                        cPreset.Enhancer4.GainState = true;
                        cPreset.Enhancer4.UpdateGain();
                    }
                }
            }
            this.UpdateHighlightEnhancer(4);
        }

        /// <summary>
        /// Clears enhancer 4's gain flag and pushes it; this is skipped during a redraw.
        /// </summary>
        private void Enhancer4Gain_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer4 != null)
                    {
                        cPreset.Enhancer4.GainState = false;
                        cPreset.Enhancer4.UpdateGain();
                    }
                }
            }
            this.UpdateHighlightEnhancer(4);
        }

        /// <summary>
        /// Applies the active preset's enhancer settings, passing the enhancer-colour flag. Nothing
        /// happens when the parameters are missing or the active id matches no preset.
        /// </summary>
        private void ActivateActivePreset()
        {
            if (this.appParameters != null && this.appParameters.PresetManager != null)
            {
                Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                if (cPreset != null)
                {
                    cPreset.UpdateEnhancer(this.appParameters.UseEnhancerColor);
                }
            }
        }

        /// <summary>
        /// Writes only when the value differs, so setting the checkbox from the saved value in
        /// WindowLoaded changes nothing.
        /// </summary>
        private void ApplicationDetection_Checked(object sender, RoutedEventArgs e)
        {
            if (this.appParameters.GameDetectionActivated == false)
            {
                this.appParameters.GameDetectionActivated = true;
            }
        }

        /// <summary>
        /// The mirror of ApplicationDetection_Checked: writes false only when detection is
        /// currently on.
        /// </summary>
        private void ApplicationDetection_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.appParameters.GameDetectionActivated == true)
            {
                this.appParameters.GameDetectionActivated = false;
            }
        }

        /// <summary>
        /// Update preset selection
        /// </summary>
        private void UpdatePresetSelection()
        {
            // Checks the radio of whichever preset has the active id, which fires that preset's
            // Checked handler. If no preset matches, no radio is checked and nothing is applied.
            if (this.appParameters != null && this.appParameters.PresetManager != null)
            {
                if (this.appParameters.PresetManager.Preset1 != null && this.appParameters.PresetManager.Preset1.ID == this.appParameters.ActivePresetID)
                    this.Preset1.IsChecked = true;
                if (this.appParameters.PresetManager.Preset2 != null && this.appParameters.PresetManager.Preset2.ID == this.appParameters.ActivePresetID)
                    this.Preset2.IsChecked = true;
                if (this.appParameters.PresetManager.Preset3 != null && this.appParameters.PresetManager.Preset3.ID == this.appParameters.ActivePresetID)
                    this.Preset3.IsChecked = true;
                if (this.appParameters.PresetManager.Preset4 != null && this.appParameters.PresetManager.Preset4.ID == this.appParameters.ActivePresetID)
                    this.Preset4.IsChecked = true;
            }
        }


        /// <summary>
        /// Used after the active preset changes outside the radios, for example from game detection
        /// or launcher commands. It checks the matching preset radio and then always redraws the
        /// enhancers, because an already checked radio fires no Checked event.
        /// </summary>
        private void UpdatePresetDisplay()
        {
            if (this.appParameters != null && this.appParameters.PresetManager != null)
            {
                Preset preset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                if (preset != null)
                {
                    if (preset.ID == this.appParameters.PresetManager.Preset1.ID)
                        this.Preset1.IsChecked = true;
                    if (preset.ID == this.appParameters.PresetManager.Preset2.ID)
                        this.Preset2.IsChecked = true;
                    if (preset.ID == this.appParameters.PresetManager.Preset3.ID)
                        this.Preset3.IsChecked = true;
                    if (preset.ID == this.appParameters.PresetManager.Preset4.ID)
                        this.Preset4.IsChecked = true;
                    this.UpdateEnhancerDisplay();
                }
            }
        }
        /// <summary>
        /// Update Enhancer display
        /// </summary>
        private void UpdateEnhancerDisplay()
        {
            // Setting IsChecked below fires the enhancer Checked and Unchecked handlers. This flag
            // makes them skip writing back into the preset, so that only their highlight refresh
            // runs.
            this.UpdatingDisplay = true;

            if (this.appParameters != null && this.appParameters.PresetManager != null)
            {
                Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                if (cPreset != null)
                {
                    // A preset without a fourth enhancer hides its radio; Hidden, unlike
                    // Collapsed, keeps the radio's layout space, so the other radios do not shift.
                    if (cPreset.Enhancer4 == null)
                    {
                        this.Enhancer4Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.Enhancer4Radio.Visibility = Visibility.Visible;
                        this.Enhancer4Radio.IsChecked = cPreset.Enhancer4.State;
                        // Name and ImageName are resource keys, so the tooltip and background are
                        // looked up dynamically and follow dictionary changes.
                        this.Enhancer4Radio.SetResourceReference(Button.ToolTipProperty, cPreset.Enhancer4.Name);
                        this.Enhancer4Radio.SetResourceReference(Control.BackgroundProperty, cPreset.Enhancer4.ImageName);
                    }

                    if (cPreset.Enhancer3 == null)
                    {
                        this.Enhancer3Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.Enhancer3Radio.Visibility = Visibility.Visible;
                        this.Enhancer3Radio.IsChecked = cPreset.Enhancer3.State;
                        this.Enhancer3Radio.SetResourceReference(Button.ToolTipProperty, cPreset.Enhancer3.Name);
                        this.Enhancer3Radio.SetResourceReference(Control.BackgroundProperty, cPreset.Enhancer3.ImageName);
                    }

                   if (cPreset.Enhancer2 == null)
                    {
                        this.Enhancer2Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.Enhancer2Radio.Visibility = Visibility.Visible;
                        this.Enhancer2Radio.IsChecked = cPreset.Enhancer2.State;
                        this.Enhancer2Radio.SetResourceReference(Button.ToolTipProperty, cPreset.Enhancer2.Name);
                        this.Enhancer2Radio.SetResourceReference(Control.BackgroundProperty, cPreset.Enhancer2.ImageName);
                    }

                    if (cPreset.Enhancer1 == null)
                    {
                        this.Enhancer1Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.Enhancer1Radio.Visibility = Visibility.Visible;
                        this.Enhancer1Radio.IsChecked = cPreset.Enhancer1.State;
                        this.Enhancer1Radio.SetResourceReference(Button.ToolTipProperty, cPreset.Enhancer1.Name);
                        this.Enhancer1Radio.SetResourceReference(Control.BackgroundProperty, cPreset.Enhancer1.ImageName);
                    }
                }
            }
            // Cleared only after all four radios are set, so none of their handlers write to the
            // preset during the redraw.
            this.UpdatingDisplay = false;
        }


        /// <summary>
        /// Lets a radio button be turned off by clicking it a second time. The first click records
        /// the button. A second click on the same button unchecks it and forgets it. A click on a
        /// different button records that one instead.
        /// </summary>
        private void EnhancerBoostGainRB_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb == this._currentGainButton)
            {
                rb.IsChecked = false;
                this._currentGainButton = null;
            }
            else
            {
                this._currentGainButton = (RadioButton)sender;
            }
        }
        #endregion

        /// <summary>
        /// Dragging the header moves the window.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Creates the About window on first use, reuses it while open, and restores it from
        /// minimized before showing and activating it.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._aboutWindow == null)
            {
                this._aboutWindow = new SonicMapperAboutWindow();
                this._aboutWindow.Unloaded += new RoutedEventHandler(_aboutWindow_Unloaded);
            }

            this._aboutWindow.WindowState = WindowState.Normal;
            this._aboutWindow.Show();
            this._aboutWindow.Activate();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Shows an enhancer's highlight while its radio is checked and collapses it otherwise. An
        /// id outside 1 to 4 keeps the defaults, so the enhancer 1 highlight is collapsed: for id
        /// 5, enabled stays false and Enhancer1Highlist ends up Collapsed.
        /// </summary>
        private void UpdateHighlightEnhancer(int id)
        {
            bool enabled = false;
            UIElement highlighter = this.Enhancer1Highlist;
            switch (id)
            {
                case 1:
                    enabled = this.Enhancer1Radio.IsChecked.Value;
                    highlighter = this.Enhancer1Highlist;
                    break;
                case 2:
                    enabled = this.Enhancer2Radio.IsChecked.Value;
                    highlighter = this.Enhancer2Highlist;
                    break;
                case 3:
                    enabled = this.Enhancer3Radio.IsChecked.Value;
                    highlighter = this.Enhancer3Highlist;
                    break;
                case 4:
                    enabled = this.Enhancer4Radio.IsChecked.Value;
                    highlighter = this.Enhancer4Highlist;
                    break;
            }
            if(enabled == true)
                highlighter.Visibility = Visibility.Visible;
            else
                highlighter.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Outside a redraw, this turns enhancer 1 on in the active preset with its gain following
        /// the global audio filtering flag, then reapplies the preset. The highlight is refreshed
        /// in every case.
        /// </summary>
        private void Enhancer1Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer1 != null)
                    {
                        cPreset.Enhancer1.State = true;
                        cPreset.Enhancer1.GainState = this.appParameters.EnableAudioFiltering;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(1);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Checked, for enhancer 2.
        /// </summary>
        private void Enhancer2Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer2 != null)
                    {
                        cPreset.Enhancer2.State = true;
                        cPreset.Enhancer2.GainState = this.appParameters.EnableAudioFiltering;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(2);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Checked, for enhancer 3.
        /// </summary>
        private void Enhancer3Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer3 != null)
                    {
                        cPreset.Enhancer3.State = true;
                        cPreset.Enhancer3.GainState = this.appParameters.EnableAudioFiltering;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(3);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Checked, for enhancer 4.
        /// </summary>
        private void Enhancer4Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer4 != null)
                    {
                        cPreset.Enhancer4.State = true;
                        cPreset.Enhancer4.GainState = this.appParameters.EnableAudioFiltering;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(4);
        }

        /// <summary>
        /// Outside a redraw, this turns enhancer 1 and its gain off together, then reapplies the
        /// preset. The highlight is refreshed in every case.
        /// </summary>
        private void Enhancer1Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer1 != null)
                    {
                        cPreset.Enhancer1.State = false;
                        cPreset.Enhancer1.GainState = false;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(1);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Unchecked, for enhancer 2.
        /// </summary>
        private void Enhancer2Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer2 != null)
                    {
                        cPreset.Enhancer2.State = false;
                        cPreset.Enhancer2.GainState = false;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(2);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Unchecked, for enhancer 3.
        /// </summary>
        private void Enhancer3Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer3 != null)
                    {
                        cPreset.Enhancer3.State = false;
                        cPreset.Enhancer3.GainState = false;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(3);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Unchecked, for enhancer 4.
        /// </summary>
        private void Enhancer4Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDisplay == false)
            {
                if (this.appParameters != null && this.appParameters.PresetManager != null)
                {
                    Preset cPreset = this.appParameters.PresetManager.GetPresetFromID(this.appParameters.ActivePresetID);
                    if (cPreset != null && cPreset.Enhancer4 != null)
                    {
                        cPreset.Enhancer4.State = false;
                        cPreset.Enhancer4.GainState = false;
                    }
                }

                this.ActivateActivePreset();
            }
            this.UpdateHighlightEnhancer(4);
        }
        /// <summary>
        /// The handler body is empty, so checking this radio changes no state here.
        /// </summary>
        private void EnhancerAudioFilteringRadio_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The handler body is empty, so unchecking this radio changes no state here.
        /// </summary>
        private void EnhancerAudioFilteringRadio_Unchecked(object sender, RoutedEventArgs e)
        {
        }

    }
}
