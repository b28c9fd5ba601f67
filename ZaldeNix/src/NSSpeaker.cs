using System;
using System.Collections.Generic;
using System.Windows.Controls;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// Speaker layouts that ObnenexSettings3DSpeakers can show. The first one, the default, is the
    /// seven-speaker layout that the control's default speakers fill.
    /// </summary>
    public enum EAudioMask
    {
        EAudioMask_Speaker_51_88,
        EAudioMask_Speaker_51,
        EAudioMask_Speaker_40,
        EAudioMask_Speaker_20,
    }

    public class NSSpeakerList : List<NSSpeaker>
    {
    }

    /// <summary>
    /// One virtual speaker: its layout, the setting that holds its angle in degrees, its angle in
    /// radians and the endpoint on whose channel its test tone sounds.
    /// </summary>
    public class NSSpeaker
    {
        WasapiOut m_output;

        public NSSpeaker()
        {
            NSMinimumAngle = -Math.PI;
            NSMaximumAngle = Math.PI;
        }

        public EAudioMask NSAudioMask { get; set; }
        public ENahimicSetting NSAudioChannelSetting { get; set; }
        public double NSAngle { get; set; }
        public double NSMinimumAngle { get; set; }
        public double NSMaximumAngle { get; set; }
        /// <summary>
        /// The endpoint to sound on; null means the default render endpoint.
        /// </summary>
        public string MMDeviceId { get; set; }
        public ObnenexSettingsSpeakerButton NSSpeakerButton { get; set; }

        public void SetSpeakerAngleSetting(double radians)
        {
            NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(NSAudioChannelSetting, (float)(radians * 180 / Math.PI));
        }

        /// <summary>
        /// Sounds a short test tone on this speaker's channel.
        /// </summary>
        public void Play()
        {
            StartTone(TimeSpan.FromMilliseconds(500));
        }

        public void StartLoopAudio()
        {
            StartTone(null);
        }

        public void StopLoopAudio()
        {
            if (m_output != null)
            {
                m_output.Dispose();
                m_output = null;
            }
        }

        /// <summary>
        /// The channel of this speaker in the endpoint's channel order (front left, front right,
        /// centre, LFE, back left, back right, side left, side right; 4.0 has no centre or LFE).
        /// </summary>
        int ChannelIndex()
        {
            switch (NSAudioChannelSetting)
            {
                case ENahimicSetting.EObnenexSetting_ListenSpeakers_FR_Angle:
                    return 1;
                case ENahimicSetting.EObnenexSetting_ListenSpeakers_FC_Angle:
                    return 2;
                case ENahimicSetting.EObnenexSetting_ListenSpeakers_RL_Angle:
                    return NSAudioMask == EAudioMask.EAudioMask_Speaker_40 ? 2 : 4;
                case ENahimicSetting.EObnenexSetting_ListenSpeakers_RR_Angle:
                    return NSAudioMask == EAudioMask.EAudioMask_Speaker_40 ? 3 : 5;
                case ENahimicSetting.EObnenexSetting_ListenSpeakers_SL_Angle:
                    return 6;
                case ENahimicSetting.EObnenexSetting_ListenSpeakers_SR_Angle:
                    return 7;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A null duration sounds until StopLoopAudio. An endpoint without this channel stays
        /// silent.
        /// </summary>
        void StartTone(TimeSpan? duration)
        {
            StopLoopAudio();
            MMDevice device = NahimicAudioPlayer.GetRenderDevice(MMDeviceId);
            WaveFormat mixFormat = device.AudioClient.MixFormat;
            int channel = ChannelIndex();
            if (channel >= mixFormat.Channels)
            {
                return;
            }
            ISampleProvider tone = new SignalGenerator(mixFormat.SampleRate, 1) { Type = SignalGeneratorType.Sin, Frequency = 440, Gain = 0.25 };
            if (duration.HasValue)
            {
                tone = tone.Take(duration.Value);
            }
            MultiplexingSampleProvider speakerChannel = new MultiplexingSampleProvider(new ISampleProvider[] { tone }, mixFormat.Channels);
            speakerChannel.ConnectInputToOutput(0, channel);
            m_output = NahimicAudioPlayer.StartOutput(device, speakerChannel.ToWaveProvider());
        }
    }

    /// <summary>
    /// The button of one speaker. IsDragging and IsMovable are plain fields, since a worker thread
    /// sets IsDragging.
    /// </summary>
    public class ObnenexSettingsSpeakerButton : Button
    {
        public NSSpeaker Speaker { get; set; }
        public bool IsDragging { get; set; }
        public bool IsMovable { get; set; }
    }
}
