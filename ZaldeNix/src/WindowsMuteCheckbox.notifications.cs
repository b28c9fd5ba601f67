/*
 * Forwards Windows endpoint notifications from NAudio to an IMMDeviceControl: default-device
 * changes and device-state changes call updateAudioDevice, and additions, removals and property
 * changes are ignored.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Windows.Threading;

namespace ZaldeNix
{
    public class MMDeviceMuteNotification : IMMNotificationClient
    {
        private IMMDeviceControl deviceControl;

        public MMDeviceMuteNotification(IMMDeviceControl deviceControl)
        {
            this.deviceControl = deviceControl;
        }
        
        /// <summary>
        /// Fires for every flow and role, so the control reloads even for a default change in the
        /// other data flow.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            this.deviceControl.updateAudioDevice();
        }
        
        public void OnDeviceAdded(string pwstrDeviceId)
        {

        }

        public void OnDeviceRemoved(string deviceId)
        {

        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            this.deviceControl.updateAudioDevice();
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
