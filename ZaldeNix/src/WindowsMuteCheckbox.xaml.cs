/*
 * A WPF checkbox that mirrors the mute flag of one audio endpoint, chosen by MMDeviceID or, when
 * UseDefaultDevice is set, the default multimedia endpoint for DataFlow. Loaded builds an
 * enumerator, resolves the device, enables the control only for an active device, syncs the
 * checkbox, and subscribes to volume and endpoint notifications; Unloaded undoes this. Toggling
 * the checkbox writes Mute to the endpoint, and endpoint notifications return through Update onto
 * the UI thread. IsUpdating blocks the resulting echo, and IsBlind ignores outside updates from
 * mouse-down until 300 ms after mouse-up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Input;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_WMuteCheckbox", Type = typeof(CheckBox))]
    public partial class WindowsMuteCheckbox : UserControl, IMMDeviceControl
    {
        MMDeviceEnumerator m_deviceEnum;
        MMDevice m_audioDevice;
        string m_MMDeviceID;
        AudioEndpointVolume m_audioDeviceVolume;
        /// <summary>
        /// Set while this code itself changes the checkbox or the endpoint mute, so that Checked,
        /// Unchecked and Update do not feed back into each other.
        /// </summary>
        bool IsUpdating;
        bool IsBlind;
        MMDeviceMuteNotification m_deviceNotification;
        DataFlow m_dataFlow;

        public WindowsMuteCheckbox()
        {
            InitializeComponent();
            IsUpdating = false;
            IsBlind = false;
        }
        
        /// <summary>
        /// The device id and flow are copied into fields once at load; a new enumerator is created
        /// each time.
        /// </summary>
        private void WindowsMuteCheckbox_Loaded(object sender, RoutedEventArgs e)
        {
            m_MMDeviceID = MMDeviceID;
            m_dataFlow = DataFlow;
            m_deviceEnum = new MMDeviceEnumerator();
            LoadMMDevice();
            // Disabled when no device was found or the device is not Active; in that case no
            // volume object or subscription is taken.
            this.IsEnabled = (m_audioDevice != null) && (m_audioDevice.State == DeviceState.Active);
            if (this.IsEnabled)
            {
                m_audioDeviceVolume = m_audioDevice.AudioEndpointVolume;
                this.State = m_audioDeviceVolume.Mute;
                this.PART_WMuteCheckbox.IsChecked = this.State;
                m_audioDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(Update);
            }
            m_deviceNotification = new MMDeviceMuteNotification(this);
            m_deviceEnum.RegisterEndpointNotificationCallback(m_deviceNotification);
        }

        /// <summary>
        /// Update is unhooked before the volume object is disposed, and the endpoint callback is
        /// unregistered before the enumerator is disposed.
        /// </summary>
        private void WindowsMuteCheckbox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_audioDeviceVolume != null)
            {
                m_audioDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(Update);
                m_audioDeviceVolume.Dispose();
                m_audioDeviceVolume = null;
            }
            m_audioDevice = null;
            m_deviceEnum.UnregisterEndpointNotificationCallback(m_deviceNotification);
            m_deviceNotification = null;
            // Loaded creates a new enumerator each time.
            m_deviceEnum.Dispose();
        }

        /// <summary>
        /// Three cases: an id is set, so GetDevice is used; there is no id and UseDefaultDevice is
        /// set, so the default endpoint for m_dataFlow in the Multimedia role is used; otherwise
        /// the device is null. Lookup exceptions also produce null.
        /// </summary>
        private void LoadMMDevice()
        {
            if (m_MMDeviceID == null)
            {
                if (this.UseDefaultDevice)
                {
                    try
                    {
                        m_audioDevice = m_deviceEnum.GetDefaultAudioEndpoint(m_dataFlow, Role.Multimedia);
                    }
                    catch
                    {
                        m_audioDevice = null;
                    }
                }
                else
                {
                    m_audioDevice = null;
                    return;
                }
            }
            else
            {
                try
                {
                    m_audioDevice = m_deviceEnum.GetDevice(m_MMDeviceID);
                }
                catch
                {
                    m_audioDevice = null;
                }	            
            }
        }

        /// <summary>
        /// Queued with BeginInvoke, so callers off the UI thread return at once. The old volume
        /// subscription is dropped before the new one is taken, so Update is never attached twice.
        /// </summary>
        public void updateAudioDevice()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
            (Action)(() =>
            {
                LoadMMDevice();

                if (m_audioDevice != null)
                {
                    if (m_audioDeviceVolume != null)
                    {
                        m_audioDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(Update);
                        m_audioDeviceVolume.Dispose();
                        m_audioDeviceVolume = null;
                    }

                    this.IsEnabled = (m_audioDevice != null) && (m_audioDevice.State == DeviceState.Active);

                    if (this.IsEnabled)
                    {
                        m_audioDeviceVolume = m_audioDevice.AudioEndpointVolume;
                        this.State = m_audioDeviceVolume.Mute;
                        this.PART_WMuteCheckbox.IsChecked = this.State;
                        m_audioDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(Update);
                    }
                }
                else
                    this.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Defaults to false through its metadata, so without an id the control has no device
        /// unless this is set.
        /// </summary>
        public bool UseDefaultDevice
        {
            get { return (bool)GetValue(UseDefaultDeviceProperty); }
            set { SetValue(UseDefaultDeviceProperty, value); }
        }

        public bool State
        {
            get
            {
                return (bool)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        public string MMDeviceID
        {
            get
            {
                return (string)GetValue(MMDeviceIDProperty);
            }
            set
            {
                // Besides storing the dependency value, the setter updates the cached id and
                // queues a device reload.
                SetValue(MMDeviceIDProperty, value);
                m_MMDeviceID = value;
                updateAudioDevice();
            }
        }

        public DataFlow DataFlow
        {
            get { return (DataFlow)GetValue(DataFlowProperty); }
            set { SetValue(DataFlowProperty, value); }
        }
                
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(bool), typeof(WindowsMuteCheckbox));
        public static readonly DependencyProperty DataFlowProperty =
            DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(WindowsMuteCheckbox));
        public static readonly DependencyProperty MMDeviceIDProperty =
            DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsMuteCheckbox));
        public static readonly DependencyProperty UseDefaultDeviceProperty =
            DependencyProperty.Register("UseDefaultDevice", typeof(bool), typeof(WindowsMuteCheckbox), new UIPropertyMetadata(false));

        /// <summary>
        /// Handles both Checked and Unchecked and copies IsChecked into the endpoint's Mute.
        /// </summary>
        private void WMuteCheckbox_Update(object sender, RoutedEventArgs e)
        {
            if(IsUpdating)
            {
                return;
            }
            IsUpdating = true;
            CheckBox checkbox = sender as CheckBox;

            if ((this.m_audioDevice != null) && (this.m_audioDevice.AudioEndpointVolume != null))
            {
                this.m_audioDevice.AudioEndpointVolume.Mute = checkbox.IsChecked.Value;
            }

            IsUpdating = false;
        }

        private void WindowsVolumeBaseControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void WMuteCheckbox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsBlind = true;
        }

        /// <summary>
        /// A background thread waits 300 ms and then clears IsBlind on the UI thread, so mute
        /// notifications produced by the click cannot overwrite the checkbox while the click is
        /// settling.
        /// </summary>
        private void WMuteCheckbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Thread thrd = new Thread(
                new ThreadStart(() =>
                {
                    if (this != null)
                    {
                        Thread.Sleep(300);
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                        {
                            IsBlind = false;
                        }));
                    }
                }));
            thrd.Start();
        }

        /// <summary>
        /// Runs on NAudio's notification thread. Invoke runs on a new thread, so the callback
        /// returns without waiting for the UI thread.
        /// </summary>
        public void Update(AudioVolumeNotificationData data)
        {
            Thread thrd = new Thread(delegate()
            {
                if (this != null)
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                {
                    if (IsUpdating || IsBlind) { return; }
                    IsUpdating = true;
                    this.State = data.Muted;
                    this.PART_WMuteCheckbox.IsChecked = this.State;
                    IsUpdating = false;
                }));
            });
            // Turns off eager cleanup of runtime callable wrappers for the new thread.
            thrd.DisableComObjectEagerCleanup();
            thrd.Start();
        }

        /// <summary>
        /// Replaces PART_WMuteCheckbox with the template child when one is found and wires its mute
        /// and mouse handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            CheckBox chbox = this.GetTemplateChild("PART_WMuteCheckbox") as CheckBox;
            if (chbox != null)
            {
                this.PART_WMuteCheckbox = chbox;
                this.PART_WMuteCheckbox.Checked += WMuteCheckbox_Update;
                this.PART_WMuteCheckbox.Unchecked += WMuteCheckbox_Update;
                this.PART_WMuteCheckbox.PreviewMouseUp += WMuteCheckbox_MouseUp;
                this.PART_WMuteCheckbox.PreviewMouseDown += WMuteCheckbox_MouseDown;
            }
        }
    }
}
