using System;
using System.Runtime.InteropServices;

using NAudio.CoreAudioApi;
using AudioDeviceManagerLib;

namespace NhMainConfig
{
    /// <summary>
    /// An audio endpoint as the device lists show it. Two devices are equal when their IDs are, so
    /// a rebuilt list finds its selected and default devices again.
    /// </summary>
    public class AudioDevice
    {
        private MMDevice _mmDevice;

        public AudioDevice(MMDevice mmDevice)
        {
            _mmDevice = mmDevice;
            ID = mmDevice.ID;
            Name = mmDevice.FriendlyName;
            State = mmDevice.State;
            DataFlow = (EDataFlow)mmDevice.DataFlow;

            Type = EAudioDeviceType.UnknownFormFactor;
            PropertyStoreProperty formFactor = mmDevice.Properties[PropertyKeys.PKEY_AudioEndpoint_FormFactor];
            if (formFactor != null)
                Type = (EAudioDeviceType)Convert.ToInt32(formFactor.Value);

            // The endpoint's connector leads to the KS filter of the adapter that serves it. An
            // endpoint whose topology can't be read, such as an unplugged one, keeps a null
            // FilterName, which the device filters reject.
            try
            {
                FilterName = mmDevice.DeviceTopology.GetConnector(0).ConnectedToDeviceId;
            }
            catch
            {
            }
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public DeviceState State { get; private set; }

        public EDataFlow DataFlow { get; private set; }

        public bool IsDefault { get; set; }

        public EAudioDeviceType Type { get; private set; }

        public string FilterName { get; private set; }

        /// <summary>
        /// The format the audio engine mixes in, read anew on each call so that it follows the
        /// changes made through SetAudioFormat. A plain WAVEFORMATEX reads with zeros in the
        /// extensible part.
        /// </summary>
        public WAVEFORMATEXTENSIBLE MixerFormat
        {
            get
            {
                WAVEFORMATEXTENSIBLE waveFormatExt = new WAVEFORMATEXTENSIBLE();
                _mmDevice.GetPropertyInformation();
                PropertyStoreProperty deviceFormat = _mmDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat];
                if (deviceFormat != null)
                {
                    byte[] format = (byte[])deviceFormat.Value;
                    Array.Resize(ref format, Marshal.SizeOf(typeof(WAVEFORMATEXTENSIBLE)));
                    GCHandle handle = GCHandle.Alloc(format, GCHandleType.Pinned);
                    waveFormatExt = (WAVEFORMATEXTENSIBLE)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(WAVEFORMATEXTENSIBLE));
                    handle.Free();
                }
                return waveFormatExt;
            }
        }

        // The record mixer's list box shows the devices by this text.
        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            AudioDevice audioDevice = obj as AudioDevice;
            return audioDevice != null && audioDevice.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
