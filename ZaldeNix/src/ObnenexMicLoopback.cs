/*
 * Routes live microphone capture to a playback device through WASAPI, and rebuilds or tears down
 * that path when Windows reports endpoint changes. SetMMDevice picks the render and capture
 * endpoints, taking an explicit ID or the system default when the ID is null. Init creates both
 * devices and wires capture into playback, and Play starts them; Stop and Uninit undo these steps.
 * The object registers for endpoint notifications on construction and unregisters on Dispose.
 * Handlers do their work on new threads, mostly under a lock on this instance, so they share the
 * device fields with the public calls.
 */
using System;
using Microsoft.Win32;
using System.Threading;
using NAudio.Wave;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;
using System.Runtime.InteropServices;

namespace ZaldeNix
{
    public class ObnenexMicLoopback : IDisposable, IMMNotificationClient
    {
        IWavePlayer playbackDevice;
        IWaveIn captureDevice;
        public event EventHandler LoopbackStopped;
        public event EventHandler LoopbackStarted;

        /// <summary>
        /// The ID fields keep what was passed to SetMMDevice, with null meaning default. The
        /// Default flags record which case applied, and Reconfigure and the default-change handlers
        /// branch on them.
        /// </summary>
        String _MMDeviceMicId;
        MMDevice _MMDeviceMic;
        bool bIsMMDeviceMicDefault;
        String _MMDeviceId;
        MMDevice _MMDevice;
        bool bIsMMDeviceDefault;
        MMDeviceEnumerator _MMDeviceEnum;
        /// <summary>
        /// _isPlaying is set by Play and cleared by Stop or by the playback-stopped event; _isInit
        /// marks that Init has wired the devices together.
        /// </summary>
        bool _isPlaying;
        bool _isInit;

        public bool IsPlaying
        {
            get { return _isPlaying; }
        }

        public ObnenexMicLoopback()
        {
            _isPlaying = false;
            _isInit = false;
            _MMDeviceEnum = new MMDeviceEnumerator();
            // While registered, this object receives the On... callbacks below for every endpoint
            // in the system, until Dispose unregisters it.
            _MMDeviceEnum.RegisterEndpointNotificationCallback(this);
        }

        ~ObnenexMicLoopback()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs from both Dispose and the finalizer; bDisposing is not checked, so the same stop,
        /// release and unregister steps run in both cases.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            Stop();
            Uninit();
            _MMDeviceEnum.UnregisterEndpointNotificationCallback(this);
        }

        /// <summary>
        /// Without a prior SetMMDevice the WASAPI default devices are used. The capture device is
        /// wrapped as a wave provider, so playback reads whatever has been recorded.
        /// </summary>
        public void Init()
        {
            lock (this)
            {
                EnsureDeviceCreated();
                WaveInProvider waveInProvider = new WaveInProvider(captureDevice);
                playbackDevice.Init(waveInProvider);
                playbackDevice.PlaybackStopped += playbackDevice_PlaybackStopped;
                _isInit = true;
            }
        }
        /// <summary>
        /// Clears the playing flag, so a later Stop skips its work, then forwards the event to
        /// LoopbackStopped subscribers.
        /// </summary>
        private void playbackDevice_PlaybackStopped(object sender, EventArgs e)
        {
            _isPlaying = false;

            if (LoopbackStopped != null)
                LoopbackStopped(this, e);
        }
        public void Uninit()
        {
            lock (this)
            {
                // Also checks the device fields, so devices created by an Init that threw before
                // setting _isInit are still released.
                if (_isInit || (playbackDevice != null) || (captureDevice != null))
                {
                    DisposeDevices();
                    _isInit = false;
                }
            }
        }
        public void SetMMDevice(String mmDeviceId, String mmDeviceMicId)
        {
            lock (this)
            {
                // A short-lived enumerator is used here; the one held in _MMDeviceEnum stays
                // registered for notifications.
                MMDeviceEnumerator mmDeviceEnum = new MMDeviceEnumerator();
                if (mmDeviceId != null)
                {
                    _MMDevice = mmDeviceEnum.GetDevice(mmDeviceId);
                    bIsMMDeviceDefault = false;
                }
                else
                {
                    _MMDevice = mmDeviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    bIsMMDeviceDefault = true;
                }

                if (mmDeviceMicId != null)
                {
                    _MMDeviceMic = mmDeviceEnum.GetDevice(mmDeviceMicId);
                    bIsMMDeviceMicDefault = false;
                }
                else
                {
                    // The default microphone is looked up for the Communications role, the role
                    // whose default-change events move it.
                    _MMDeviceMic = mmDeviceEnum.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications);
                    bIsMMDeviceMicDefault = true;
                }
                _MMDeviceId = mmDeviceId;
                _MMDeviceMicId = mmDeviceMicId;
                mmDeviceEnum.Dispose();
            }
        }

        private void EnsureDeviceCreated()
        {
            if (playbackDevice == null)
                CreateRenderDevice();

            if (captureDevice == null)
                CreateCaptureDevice();
        }
        private void CreateRenderDevice()
        {
            // Shared mode, no event sync and 1 ms latency; with no endpoint chosen, WasapiOut
            // opens the default render device.
            if (_MMDevice != null)
                playbackDevice = new NAudio.Wave.WasapiOut(_MMDevice, NAudio.CoreAudioApi.AudioClientShareMode.Shared, false, 1);
            else
                playbackDevice = new NAudio.Wave.WasapiOut(NAudio.CoreAudioApi.AudioClientShareMode.Shared, false, 1);
        }

        private void CreateCaptureDevice()
        {
            // Without a chosen microphone, WasapiCapture opens the default capture device.
            if (_MMDeviceMic != null)
                captureDevice = new NAudio.CoreAudioApi.WasapiCapture(_MMDeviceMic);
            else
                captureDevice = new NAudio.CoreAudioApi.WasapiCapture();
        }

        private void DisposeDevices()
        {
            // An exception while disposing is written to the console and swallowed, so Uninit
            // still goes on to clear _isInit.
            try
            {
                if (captureDevice != null)
                {
                    captureDevice.Dispose();
                    captureDevice = null;
                }
                if (playbackDevice != null)
                {
                    playbackDevice.Dispose();
                    playbackDevice = null;
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message);
            }
        }

        public bool Play()
        {
            lock (this)
            {
                // Acts only when Init has created both devices and playback is not already
                // running. Otherwise the returned flag just reports the earlier state, e.g. false
                // after Uninit.
                if ((playbackDevice != null) && (captureDevice != null) && (playbackDevice.PlaybackState != NAudio.Wave.PlaybackState.Playing))
                {
                    captureDevice.StartRecording();
                    playbackDevice.Play();
                    _isPlaying = true;

                    if (LoopbackStarted != null)
                        LoopbackStarted(this, null);
                }
            }

            return _isPlaying;
        }
        public void Stop()
        {
            lock (this)
            {
                // Errors from stopping either device are ignored, and the flag is cleared anyway.
                if (_isPlaying == true)
                {
                    try
                    {
                        if (playbackDevice != null)
                            playbackDevice.Stop();

                        if (captureDevice != null)
                            captureDevice.StopRecording();
                    }
                    catch
                    {

                    }
                    _isPlaying = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the devices for the current endpoint choice. While playing, the whole chain is
        /// redone: default endpoints are looked up again because a null ID is passed, explicit ones
        /// are reused by ID, and then Init and Play run. When only initialized, the devices are
        /// recreated from the fields as they stand. COM and cast failures raise LoopbackStopped and
        /// end in a full Uninit.
        /// </summary>
        private void Reconfigure()
        {
            try
            {
                if (_isPlaying == true)
                {
                    Stop();
                    Uninit();

                    String mmDeviceId = null;
                    String mmDeviceMicId = null;

                    if (bIsMMDeviceDefault == false)
                        mmDeviceId = _MMDeviceId;
                    if (bIsMMDeviceMicDefault == false)
                        mmDeviceMicId = _MMDeviceMicId;

                    SetMMDevice(mmDeviceId, mmDeviceMicId);
                    Init();
                    Play();
                }
                else if (_isInit == true)
                {
                    Uninit();
                    Init();
                }
            }
            catch (COMException e)
            {
                if (LoopbackStopped != null)
                    LoopbackStopped(this, null);
                Console.Out.WriteLine(e.Message);
                Uninit();
            }
            catch(InvalidCastException e)
            {
                if (LoopbackStopped != null)
                    LoopbackStopped(this, null);
                Console.Out.WriteLine(e.Message);
                Uninit();
            }
        }

        /// <summary>
        /// Only the multimedia render role and the communications capture role are handled, and
        /// events for other roles are ignored. The work moves to a new thread and waits on the
        /// instance lock.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            if ((flow == DataFlow.Render) && (role == Role.Multimedia))
            {
                Thread rstThread = new Thread(() => {
                    lock (this)
                    {
                        // A loopback bound to an explicit render device does not follow the new
                        // default; it is stopped and released instead.
                        if (bIsMMDeviceDefault == false) 
                        {
                            Stop();
                            Uninit();
                            return;
                        }

                        // With no default left the device is cleared; Reconfigure's own lookup of the
                        // default then fails inside its try.
                        try
                        {
                            // When only initialized, Reconfigure recreates the devices from this
                            // stored value; when playing, its SetMMDevice looks the default up
                            // again.
                            _MMDevice = _MMDeviceEnum.GetDefaultAudioEndpoint(flow, role);
                        }
                        catch (COMException)
                        {
                            _MMDevice = null;
                        }
                        Reconfigure();

                    }
                });
                rstThread.Start();
            }
            if ((flow == DataFlow.Capture) && (role == Role.Communications))
            {
                Thread rstThread = new Thread(() => {
                    lock (this)
                    {
                        // Same steps as the render branch above, applied to the microphone.
                        if (bIsMMDeviceMicDefault == false)
                        {
                            Stop();
                            Uninit();
                            return;
                        }

                        try
                        {
                            _MMDeviceMic = _MMDeviceEnum.GetDefaultAudioEndpoint(flow, role);
                        }
                        catch (COMException)
                        {
                            _MMDeviceMic = null;
                        }
                        Reconfigure();
                    }
                });
                rstThread.Start();
            }
        }
        public void OnDeviceAdded(string pwstrDeviceId)
        {

        }
        /// <summary>
        /// Stop runs on the notifying thread, while releasing the devices is left to a new thread
        /// that does not take the lock itself.
        /// </summary>
        public void OnDeviceRemoved(string deviceId)
        {
            // Compares against the live device's ID, so this matches whether the endpoint was
            // chosen explicitly or as default.
            if ((_MMDeviceMic != null) && (_MMDeviceMic.ID == deviceId))
            {
                Stop();
                Thread rstThread = new Thread(() => {
                    Uninit();
                });
                rstThread.Start();
            }
            if ((_MMDevice != null) && (_MMDevice.ID == deviceId))
            {
                Stop();
                Thread rstThread = new Thread(() => {

                    Uninit();
                });
                rstThread.Start();
            }
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {

            // These checks compare the stored IDs, which are null for default endpoints, so only
            // explicitly chosen devices match here. For the microphone both Stop and Uninit run on
            // the new thread; for the render device Stop runs first on the notifying thread.
            if ((_MMDeviceMic != null) && (_MMDeviceMicId == deviceId))
            {
                if ((newState == DeviceState.Unplugged) || (newState == DeviceState.Disabled) || (newState == DeviceState.NotPresent))
                {
                    Thread rstThread = new Thread(() => {
                        Stop();
                        Uninit();
                    });
                    rstThread.Start();
                }
            }
            if ((_MMDevice != null) && (_MMDeviceId == deviceId))
            {
                if ((newState == DeviceState.Unplugged) || (newState == DeviceState.Disabled) || (newState == DeviceState.NotPresent))
                {
                    Stop();
                    Thread rstThread = new Thread(() => {

                        Uninit();
                    });
                    rstThread.Start();
                }
            }
        }

        /// <summary>
        /// Rebuilds the devices when a property changes on the current default render device or on
        /// the selected microphone, but only while initialized. Both lookups sit in try blocks, so
        /// a missing default or a null _MMDeviceMic just leaves that flag false.
        /// </summary>
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            // Captured by the thread below and set only there.
            bool bIsRenderDevice = false;
            bool bIsCaptureDevice = false;
            
            Thread rstThread = new Thread(() => {
                lock (this)
                {

                    MMDevice currentRenderDevice;
                    try
                    {
                        currentRenderDevice = _MMDeviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                        bIsRenderDevice = currentRenderDevice.ID.Equals(pwstrDeviceId);
                    }
                    catch
                    {
                    }
                    try
                    {
                        bIsCaptureDevice = _MMDeviceMic.ID.Equals(pwstrDeviceId);
                    }
                    catch
                    {
                    }

                    if (_isInit == true)
                    {
                        if ((bIsRenderDevice == true) || (bIsCaptureDevice == true))
                        {
                            Reconfigure();
                        }
                    }
                }
            });
            rstThread.Start();
        }
    }
}
