namespace ZaldeNix
{
    /// <summary>
    /// A view that ObnenexSettingsObserverHandler passes the settings service's notices to; a blind
    /// observer is skipped, and IsMuted is held while a notice is being delivered.
    /// </summary>
    public interface INahimicSettingsObserver
    {
        bool IsBlind { get; set; }
        bool IsMuted { get; set; }
        void SettingChanged(NahimicSettingsIPCLib.ENahimicSetting value);
        void StreamListChanged();
    }
}
