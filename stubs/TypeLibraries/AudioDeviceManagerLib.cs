// Stand-in for the type library of the audio device manager (AudioDeviceManagerLib), the COM
// server that switches Windows audio endpoints (state, default device, format, capture loopback)
// and finds the driver's KS filters. It does not run here: this one keeps what it is told, for
// the life of the process, and changes no real endpoint.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AudioDeviceManagerLib
{
    public enum EDataFlow
    {
        eRender = 0,
        eCapture,
        eAll,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WAVEFORMATEXTENSIBLE
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
        public ushort wValidBitsPerSample;
        public uint dwChannelMask;
        public Guid SubFormat;
    }

    public interface IAudioDeviceManagerCOM
    {
        void GetCaptureLoopbackState(string strDeviceId, out bool bState);
        void SetCaptureLoopbackState(string strDeviceId, bool bState);
        void GetFilterPath(string strFilterName, string strHardwareId, out string strFilterPath);
        void SetAsDefaultDevice(EDataFlow eDataFlow, string strDeviceId);
        void SetAudioFormat(string strDeviceId, ref WAVEFORMATEXTENSIBLE format);
        void SetDeviceState(string strDeviceId, bool bEnabled);
    }

    [ComImport, Guid("c319a1ed-6fd1-452c-8072-ff82379c2471"), CoClass(typeof(AudioDeviceManagerCOMClass))]
    public interface AudioDeviceManagerCOM : IAudioDeviceManagerCOM
    {
    }

    public class AudioDeviceManagerCOMClass : AudioDeviceManagerCOM
    {
        // Static, as the server's state is the machine's and not one object's.
        static readonly Dictionary<string, bool> s_CaptureLoopbackStates = new Dictionary<string, bool>();
        static readonly Dictionary<EDataFlow, string> s_DefaultDevices = new Dictionary<EDataFlow, string>();
        static readonly Dictionary<string, WAVEFORMATEXTENSIBLE> s_AudioFormats = new Dictionary<string, WAVEFORMATEXTENSIBLE>();
        static readonly Dictionary<string, bool> s_DeviceStates = new Dictionary<string, bool>();

        /// <summary>
        /// A device never set reads as off.
        /// </summary>
        public void GetCaptureLoopbackState(string strDeviceId, out bool bState)
        {
            s_CaptureLoopbackStates.TryGetValue(strDeviceId, out bState);
        }

        public void SetCaptureLoopbackState(string strDeviceId, bool bState)
        {
            s_CaptureLoopbackStates[strDeviceId] = bState;
        }

        /// <summary>
        /// The path of the filter named strFilterName on the hardware strHardwareId.
        /// </summary>
        public void GetFilterPath(string strFilterName, string strHardwareId, out string strFilterPath)
        {
            strFilterPath = @"\\?\" + strHardwareId + @"\" + strFilterName;
        }

        public void SetAsDefaultDevice(EDataFlow eDataFlow, string strDeviceId)
        {
            s_DefaultDevices[eDataFlow] = strDeviceId;
        }

        public void SetAudioFormat(string strDeviceId, ref WAVEFORMATEXTENSIBLE format)
        {
            s_AudioFormats[strDeviceId] = format;
        }

        public void SetDeviceState(string strDeviceId, bool bEnabled)
        {
            s_DeviceStates[strDeviceId] = bEnabled;
        }
    }
}
