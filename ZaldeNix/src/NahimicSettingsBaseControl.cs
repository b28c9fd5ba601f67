/*
 * Shares one settings COM object and one observer handler among all users through a lock-guarded
 * reference count: UseNahimicSettings creates both on the first call, and ReleaseNahimicSettings
 * disposes and releases them when the count returns to zero. A control joins by calling
 * SubscribeToNSetting, which takes a reference, subscribes to the handler and hooks dispatcher
 * shutdown so that it unsubscribes and runs Shutdown before the UI thread ends. Change calls are
 * marshalled onto the control's dispatcher and pass through the IsBlind, NSetting and
 * IsAcceptAllSettings filters before reaching the virtual Notify hooks. Two static helpers wrap
 * and rescale numbers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using NahimicSettingsObserverHandler = ZaldeNix.ObnenexSettingsObserverHandler;

namespace ZaldeNix
{

    public class NahimicSettingsBaseControl : UserControl, INahimicSettingsObserver
    {
        /// <summary>
        /// Backs NSetting, the one setting id that SettingChanged accepts while IsAcceptAllSettings
        /// is false.
        /// </summary>
        public static readonly DependencyProperty NSettingProperty =
            DependencyProperty.Register("NSetting", typeof(NahimicSettingsIPCLib.ENahimicSetting), typeof(NahimicSettingsBaseControl));
        /// <summary>
        /// Non-null only while s_Instances is above zero; shared by every control and by any other
        /// caller of UseNahimicSettings.
        /// </summary>
        public static NahimicSettingsIPCLib.NahimicSettingsCOMCtrl s_NahimicSettings = null;
        public static NahimicSettingsObserverHandler s_NahimicSettingsObserverHandler = null;

        /// <summary>
        /// Serializes changes to s_Instances with the creation and teardown of the two shared
        /// statics.
        /// </summary>
        private static object s_Lock = new object();
        /// <summary>
        /// Each UseNahimicSettings adds one and each ReleaseNahimicSettings removes one, so calls
        /// must pair; the shared objects are freed only when the count reaches zero.
        /// </summary>
        private static int s_Instances = 0;
        /// <summary>
        /// Makes UnsubscribeFromNSetting and the shutdown handler act once per subscription, so the
        /// reference taken in SubscribeToNSetting is released once.
        /// </summary>
        private bool _subscribeToNSettingDone;

        /// <summary>
        /// While true, SettingChanged and StreamListChanged drop incoming calls without notifying.
        /// </summary>
        public virtual bool IsBlind { get; set; }
        public virtual bool IsMuted { get; set; }

        protected virtual void Shutdown()
        {
        }

        /// <summary>
        /// When true, every changed setting reaches Notify, not only the one in NSetting.
        /// </summary>
        public bool IsAcceptAllSettings { get; protected set; }
        public bool IsAcceptUpdateStreamListChange { get; protected set; }

        public NahimicSettingsBaseControl()
        {
            IsBlind = false;
            IsMuted = false;
            IsAcceptAllSettings = false;
            IsAcceptUpdateStreamListChange = false;
        }

        ~NahimicSettingsBaseControl()
        {
        }

        public NahimicSettingsIPCLib.ENahimicSetting NSetting
        {
            get
            {
                return (NahimicSettingsIPCLib.ENahimicSetting)GetValue(NSettingProperty);
            }
            set
            {
                SetValue(NSettingProperty, value);
            }
        }

        public virtual void Notify(NahimicSettingsIPCLib.ENahimicSetting eSetting)
        {            
        }

        public virtual void NotifyStreamListChange()
        {
        }


        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the lambda has run on the control's thread at
        /// SystemIdle, the lowest working priority. Example: NSetting is A, value is B and
        /// IsAcceptAllSettings is false, so Notify is skipped.
        /// </summary>
        public void SettingChanged(NahimicSettingsIPCLib.ENahimicSetting value)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
            new System.Action(() =>
            {
                lock (this)
                {
                    if (!IsBlind)
                    {
                        if (value == this.NSetting || IsAcceptAllSettings)
                        {
                            Notify(value);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Uses the same dispatch as SettingChanged, but passes only when
        /// IsAcceptUpdateStreamListChange is set and the control is not blind.
        /// </summary>
        public void StreamListChanged()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
            new System.Action(() =>
            {
                lock (this)
                {
                    if (!IsBlind && IsAcceptUpdateStreamListChange)
                    {
                        NotifyStreamListChange();
                    }
                }
            }));
        }

        /// <summary>
        /// UseNahimicSettings must run first, because it creates the handler that Subscribe is
        /// called on.
        /// </summary>
        public void SubscribeToNSetting()
        {
            UseNahimicSettings();
            s_NahimicSettingsObserverHandler.Subscribe(this);
            
            this.Dispatcher.ShutdownStarted += new System.EventHandler(Dispatcher_ShutdownStarted);
            _subscribeToNSettingDone = true;
        }

        /// <summary>
        /// Unsubscribes before releasing, since the release can dispose the handler and set it to
        /// null.
        /// </summary>
        public void UnsubscribeFromNSetting()
        {
            if (_subscribeToNSettingDone)
            {
                this.Dispatcher.ShutdownStarted -= new System.EventHandler(Dispatcher_ShutdownStarted);
                s_NahimicSettingsObserverHandler.Unsubscribe(this);
                ReleaseNahimicSettings();
                _subscribeToNSettingDone = false;
            }
        }

        /// <summary>
        /// Runs when the UI dispatcher begins shutting down. It drops the subscription and then
        /// calls the virtual Shutdown hook.
        /// </summary>
        private void Dispatcher_ShutdownStarted(object sender, System.EventArgs e)
        {
            if (_subscribeToNSettingDone)
            {
                UnsubscribeFromNSetting();
                Shutdown();
            }
        }

        /// <summary>
        /// Only the first call with no live object builds the COM object and handler; later calls
        /// just raise the count.
        /// </summary>
        public static void UseNahimicSettings()
        {
            lock (s_Lock)
            {
                s_Instances++;
                if (s_NahimicSettings == null)
                {
                    s_NahimicSettings = new NahimicSettingsIPCLib.NahimicSettingsCOMCtrlClass();
                    s_NahimicSettingsObserverHandler = new NahimicSettingsObserverHandler();
                }
            }
        }

        /// <summary>
        /// At zero it disposes the handler under the handler's own lock, releases the runtime
        /// callable wrapper if the object is a COM object, and nulls both so that the next
        /// UseNahimicSettings builds new ones.
        /// </summary>
        public static void ReleaseNahimicSettings()
        {
            lock (s_Lock)
            {
                s_Instances--;
                if (s_Instances == 0 && s_NahimicSettings != null && s_NahimicSettingsObserverHandler != null)
                {
                    lock (s_NahimicSettingsObserverHandler)
                    {
                        s_NahimicSettingsObserverHandler.Dispose();
                        if (Marshal.IsComObject(s_NahimicSettings))
                        {
                            Marshal.ReleaseComObject(s_NahimicSettings);
                        }
                        s_NahimicSettingsObserverHandler = null;
                        s_NahimicSettings = null;
                    }

                }
            }
        }

        public static double MathMod(double a, double b)
        {
            // Wraps a into [0,b) for b>0, even when a is negative; for example, MathMod(-1, 360) =
            // (-1 % 360 + 360) % 360 = 359.
            return (a % b + b) % b;
        }

        /// <summary>
        /// Maps [MinValue, MaxValue] linearly onto [MinScaledValue, MaxScaledValue]. Example:
        /// Scale(5, 0, 10, 100, 200) gives base01 = 0.5 and returns 150. Equal bounds divide by
        /// zero, which yields infinity or NaN in double arithmetic.
        /// </summary>
        public static double Scale(double value, double MinValue, double MaxValue, double MinScaledValue, double MaxScaledValue)
        {
            double base01 = (value - MinValue) / (MaxValue - MinValue);
            return base01 * (MaxScaledValue - MinScaledValue) + MinScaledValue;
        }
    }


}
