using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Windows.Threading;

namespace ZaldeNix
{
    /// <summary>
    /// Passes endpoint changes on to the checkbox, which reloads its device.
    /// </summary>
    public class MMDeviceMuteNotification : IMMNotificationClient
    {
        private IMMDeviceControl windowsVolumeCheckbox;

        public MMDeviceMuteNotification(IMMDeviceControl windowsVolumeCheckbox)
        {
            this.windowsVolumeCheckbox = windowsVolumeCheckbox;
        }
        
        /// <summary>
        /// This runs for every flow and role, not only the ones the checkbox watches.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            this.windowsVolumeCheckbox.updateAudioDevice();
        }
        
        public void OnDeviceAdded(string pwstrDeviceId)
        {

        }

        public void OnDeviceRemoved(string deviceId)
        {

        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            this.windowsVolumeCheckbox.updateAudioDevice();
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {

        }
    }

    /// <summary>
    /// A control that reloads its endpoint when Windows reports a device change.
    /// </summary>
    public interface IMMDeviceControl
    {
        void updateAudioDevice();
    }
}
