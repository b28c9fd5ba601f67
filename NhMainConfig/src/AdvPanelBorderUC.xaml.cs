using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using NahimicSettingsIPCLib;
using ZaldeNix;

namespace NhMainConfig
{
    /// <summary>
    /// The right panel: virtual surround, audio enhancement, the speakers' tuning and the
    /// microphone effect, each control showing and setting one setting of the settings service.
    /// MainWindow switches each group on and off.
    /// </summary>
    public partial class AdvPanelBorderUC : NahimicSettingsBaseControl
    {
        public bool bNahimicSupport = false;

        /// <summary>
        /// Set when the user changes a setting in the panel; MainWindow clears it once the preset
        /// is saved or left.
        /// </summary>
        public bool bIsAnyValueChange = false;

        // Set while the reverb list follows the settings, so that it writes nothing back.
        private bool _bUpdatingReverb = false;

        public AdvPanelBorderUC()
        {
            InitializeComponent();
            IsAcceptAllSettings = true;
        }

        /// <summary>
        /// Follows the settings from now on and shows their current values.
        /// </summary>
        public void Initialize()
        {
            SubscribeToNSetting();
            UpdateSettings();
        }

        /// <summary>
        /// Any setting that changes, a preset load included, is shown again. The shown layout's
        /// speakers are read again too: ObnenexSettings3DSpeakers moves only the first speaker of
        /// a setting, and each layout has its own.
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            UpdateSettings();
            Speakers3D.NSAudioMask = Speakers3D.NSAudioMask;
        }

        private void UpdateSettings()
        {
            UseNahimicSettings();
            foreach (CheckBox checkBox in new CheckBox[] { VirtualSurroundCheckBox, BassCheckBox, VoiceCheckBox, MicNoiseReductionCheckBox })
            {
                bool bState = false;
                s_NahimicSettings.GetBoolSetting((ENahimicSetting)checkBox.Tag, out bState);
                checkBox.IsChecked = bState;
            }
            ReleaseNahimicSettings();
            UpdateReverbSelection();
        }

        /// <summary>
        /// Selects the reverb whose value the settings hold; a value of none clears the selection.
        /// </summary>
        public void UpdateReverbSelection()
        {
            float fReverb = 0f;
            UseNahimicSettings();
            s_NahimicSettings.GetFloatSetting(ENahimicSetting.RT_SETTING_REVERB_TYPE, out fReverb);
            ReleaseNahimicSettings();

            _bUpdatingReverb = true;
            ReverbListBox.SelectedItem = ReverbListBox.Items.Cast<Reverb>().FirstOrDefault(reverb => reverb.Value == fReverb);
            _bUpdatingReverb = false;
        }

        public void EnableVirtualSurround(bool bEnable)
        {
            VirtualSurroundGroup.IsEnabled = bEnable;
        }

        public void EnableAudioEnhancement(bool bEnable)
        {
            AudioEnhancementGroup.IsEnabled = bEnable;
        }

        public void EnableTuning(bool bEnable)
        {
            TuningGroup.IsEnabled = bEnable;
        }

        public void EnableMICEffect(bool bEnable)
        {
            MICEffectGroup.IsEnabled = bEnable;
        }

        /// <summary>
        /// Shows the speakers of the layout with this many channels; another count keeps the
        /// layout shown.
        /// </summary>
        public void ModifyVisibleSpeaker(int nChannels)
        {
            switch (nChannels)
            {
                case 2:
                    Speakers3D.NSAudioMask = EAudioMask.EAudioMask_Speaker_20;
                    break;
                case 4:
                    Speakers3D.NSAudioMask = EAudioMask.EAudioMask_Speaker_40;
                    break;
                case 6:
                    Speakers3D.NSAudioMask = EAudioMask.EAudioMask_Speaker_51;
                    break;
                case 8:
                    Speakers3D.NSAudioMask = EAudioMask.EAudioMask_Speaker_51_88;
                    break;
            }
        }

        private void SettingCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            UseNahimicSettings();
            s_NahimicSettings.SetBoolSetting((ENahimicSetting)checkBox.Tag, checkBox.IsChecked == true);
            ReleaseNahimicSettings();
            bIsAnyValueChange = true;
        }

        private void ReverbListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Reverb reverb = (Reverb)ReverbListBox.SelectedItem;
            if (_bUpdatingReverb || reverb == null)
                return;

            UseNahimicSettings();
            s_NahimicSettings.SetFloatSetting(ENahimicSetting.RT_SETTING_REVERB_TYPE, reverb.Value);
            ReleaseNahimicSettings();
            bIsAnyValueChange = true;
        }

        /// <summary>
        /// This tunnels down before the speaker's own handler ends the drag, so a speaker that is
        /// still movable here has just been dragged to a new angle.
        /// </summary>
        private void Speakers3D_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Speakers3D.NSSpeakers.Any(speaker => speaker.NSSpeakerButton != null && speaker.NSSpeakerButton.IsMovable))
                bIsAnyValueChange = true;
        }
    }
}
