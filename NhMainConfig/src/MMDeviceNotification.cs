using System;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace NhMainConfig
{
    /// <summary>
    /// Passes endpoint changes on to the main window, which rebuilds its device lists.
    /// </summary>
    public class MMDeviceNotification : IMMNotificationClient
    {
        private MainWindow mainWindow;

        public MMDeviceNotification(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        /// <summary>
        /// Windows calls from its own thread and must not be held up, so the rebuild is queued on
        /// the window's thread: the lists, their default devices, then the selected devices' data.
        /// </summary>
        private void updateAudioDevices()
        {
            this.mainWindow.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.mainWindow.UpdateRenderAudioDeviceList();
                this.mainWindow.UpdateCaptureAudioDeviceList();
                this.mainWindow.UpdateAudioDeviceData(DataFlow.Render);
                this.mainWindow.UpdateAudioDeviceData(DataFlow.Capture);
            }));
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            updateAudioDevices();
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            updateAudioDevices();
        }

        public void OnDeviceRemoved(string deviceId)
        {
            updateAudioDevices();
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            updateAudioDevices();
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {

        }
    }
}
