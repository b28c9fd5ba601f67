using System;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace ZaldeNix
{
    /// <summary>
    /// Plays a wave file on the default render endpoint. AudioStopped is raised when the playback
    /// ends by itself, not on Stop.
    /// </summary>
    public class NahimicAudioPlayer
    {
        public event EventHandler AudioStopped;

        WaveFileReader m_reader;
        WasapiOut m_output;

        public void Load(string path)
        {
            Stop();
            m_reader = new WaveFileReader(path);
        }

        public void Play()
        {
            m_output = StartOutput(GetRenderDevice(null), m_reader);
            m_output.PlaybackStopped += Output_PlaybackStopped;
        }

        public void Stop()
        {
            if (m_output != null)
            {
                m_output.PlaybackStopped -= Output_PlaybackStopped;
                m_output.Dispose();
                m_output = null;
            }
            if (m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }
        }

        /// <summary>
        /// WasapiOut raises this on the thread that created it, the UI thread here.
        /// </summary>
        void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            Stop();
            if (AudioStopped != null)
            {
                AudioStopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The endpoint with this id, or the default render endpoint when the id is null.
        /// </summary>
        internal static MMDevice GetRenderDevice(string mmDeviceId)
        {
            MMDeviceEnumerator deviceEnum = new MMDeviceEnumerator();
            if (mmDeviceId == null)
            {
                return deviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
            return deviceEnum.GetDevice(mmDeviceId);
        }

        /// <summary>
        /// Starts playing the source on the endpoint in shared mode; disposing the output stops it.
        /// </summary>
        internal static WasapiOut StartOutput(MMDevice device, IWaveProvider source)
        {
            WasapiOut output = new WasapiOut(device, AudioClientShareMode.Shared, true, 100);
            output.Init(source);
            output.Play();
            return output;
        }
    }
}
