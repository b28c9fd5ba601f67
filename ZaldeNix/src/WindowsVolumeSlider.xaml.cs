using System;
using System.Windows;
using System.Windows.Controls;
using NAudio.CoreAudioApi;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Input;

namespace ZaldeNix
{
    /// <summary>
    /// Mirrors the Windows master volume (0 to 1) of the audio endpoint MMDeviceID, and writes the
    /// user's moves back to it.
    /// </summary>
    public partial class WindowsVolumeSlider : UserControl, IMMDeviceControl
    {
        MMDeviceEnumerator m_deviceEnum;
        MMDevice m_audioDevice;
        AudioEndpointVolume m_audioDeviceVolume;
        // As in WindowsMuteCheckbox: IsUpdating keeps the slider and the device from echoing each
        // other, IsBlind ignores the device while the user moves the slider.
        bool IsUpdating;
        bool IsBlind;
        MMDeviceMuteNotification m_deviceNotification;

        public WindowsVolumeSlider()
        {
            InitializeComponent();
            IsUpdating = false;
            IsBlind = false;
        }

        private void WindowsVolumeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            m_deviceEnum = new MMDeviceEnumerator();
            LoadAudioDeviceVolume();
            m_deviceNotification = new MMDeviceMuteNotification(this);
            m_deviceEnum.RegisterEndpointNotificationCallback(m_deviceNotification);
        }

        private void WindowsVolumeSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            ReleaseAudioDeviceVolume();
            m_audioDevice = null;
            m_deviceEnum.UnregisterEndpointNotificationCallback(m_deviceNotification);
            m_deviceNotification = null;
            // Loaded creates a new enumerator each time.
            m_deviceEnum.Dispose();
        }

        /// <summary>
        /// A missing id, a lookup failure or an inactive device disables the control.
        /// </summary>
        private void LoadAudioDeviceVolume()
        {
            ReleaseAudioDeviceVolume();
            try
            {
                m_audioDevice = (MMDeviceID == null) ? null : m_deviceEnum.GetDevice(MMDeviceID);
            }
            catch
            {
                m_audioDevice = null;
            }
            this.IsEnabled = (m_audioDevice != null) && (m_audioDevice.State == DeviceState.Active);
            if (this.IsEnabled)
            {
                m_audioDeviceVolume = m_audioDevice.AudioEndpointVolume;
                IsUpdating = true;
                this.PART_WVolumeSlider.Value = m_audioDeviceVolume.MasterVolumeLevelScalar;
                IsUpdating = false;
                m_audioDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(Update);
            }
        }

        private void ReleaseAudioDeviceVolume()
        {
            if (m_audioDeviceVolume != null)
            {
                m_audioDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(Update);
                m_audioDeviceVolume.Dispose();
                m_audioDeviceVolume = null;
            }
        }

        /// <summary>
        /// Device callbacks arrive on other threads, so the work is queued on the UI thread.
        /// </summary>
        public void updateAudioDevice()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() =>
            {
                // Before Loaded there is no enumerator yet; Loaded reads the device then.
                if (m_deviceEnum != null)
                {
                    LoadAudioDeviceVolume();
                }
            }));
        }

        public string MMDeviceID
        {
            get
            {
                return (string)GetValue(MMDeviceIDProperty);
            }
            set
            {
                SetValue(MMDeviceIDProperty, value);
                updateAudioDevice();
            }
        }

        public static readonly DependencyProperty MMDeviceIDProperty =
            DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsVolumeSlider));

        private void WVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsUpdating || m_audioDeviceVolume == null)
            {
                return;
            }
            IsUpdating = true;
            // Writes to the device; the notification that comes back is ignored while IsBlind or
            // IsUpdating is true.
            m_audioDeviceVolume.MasterVolumeLevelScalar = (float)e.NewValue;
            IsUpdating = false;
        }

        private void WVolumeSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsBlind = true;
        }

        private void WVolumeSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The 300 ms delay covers the device echo of the user's own move.
            Task.Delay(300).ContinueWith(t => this.Dispatcher.BeginInvoke((Action)(() => { IsBlind = false; })));
        }

        /// <summary>
        /// Runs on the audio notification thread; the slider is set on the UI thread.
        /// </summary>
        public void Update(AudioVolumeNotificationData data)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() =>
            {
                if (IsUpdating || IsBlind) { return; }
                IsUpdating = true;
                this.PART_WVolumeSlider.Value = data.MasterVolume;
                IsUpdating = false;
            }));
        }
    }
}
