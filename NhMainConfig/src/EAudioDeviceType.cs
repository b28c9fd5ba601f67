namespace NhMainConfig
{
    /// <summary>
    /// The endpoint's form factor, as Windows stores it in PKEY_AudioEndpoint_FormFactor; the
    /// values are Windows' own.
    /// </summary>
    public enum EAudioDeviceType
    {
        RemoteNetworkDevice = 0,
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4,
        Headset = 5,
        Handset = 6,
        UnknownDigitalPassthrough = 7,
        SPDIF = 8,
        DigitalAudioDisplayDevice = 9,
        UnknownFormFactor = 10,
    }
}
