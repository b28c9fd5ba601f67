/*
 * Fans settings-change callbacks from the shared settings service out to subscribed observers. The
 * first Subscribe starts monitoring and registers this handler with the service, and the
 * Unsubscribe that empties the list stops monitoring and unregisters it. On each callback,
 * observers whose IsBlind is false are collected under the lock and marked muted. They are then
 * notified on a new thread and unmuted once all have been called.
 */
using NahimicSettingsIPCLib;
using ObnenexSettingsIPCLib = NahimicSettingsIPCLib;
using EObnenexSetting = NahimicSettingsIPCLib.ENahimicSetting;
using IObnenexSettingsObserver = ZaldeNix.INahimicSettingsObserver;
using ObnenexSettingsBaseControl = ZaldeNix.NahimicSettingsBaseControl;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZaldeNix
{
    public class ObnenexSettingsObserverHandler : IObnenexSettingsManagedObserver, IDisposable
    {
        public ObnenexSettingsObserverHandler()
        {
            m_Observers = new List<IObnenexSettingsObserver>();
        }

        ~ObnenexSettingsObserverHandler()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dropping the list makes later Notify calls return at once; it does not unregister from
        /// the service.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                m_Observers = null;
            }
            GC.SuppressFinalize(this);
        }

        public void Subscribe(IObnenexSettingsObserver observer)
        {
            lock (this)
            {
                if (m_bRegistered == false)
                {
                    ObnenexSettingsBaseControl.s_NahimicSettings.StartMonitoring();
                    // A ref argument cannot be this, so the handler is passed through a local of
                    // the interface type.
                    ObnenexSettingsIPCLib.IObnenexSettingsManagedObserver thisCopy = this;
                    ObnenexSettingsBaseControl.s_NahimicSettings.SubscribeManaged(ref thisCopy);
                    m_bRegistered = true;
                }
                // Duplicates are not checked, so an observer added twice is notified twice and
                // needs two Unsubscribe calls before monitoring can stop.
                m_Observers.Add(observer);
            }
        }
        public void Unsubscribe(IObnenexSettingsObserver observer)
        {
            lock (this)
            {
                // Removing an observer that is not in the list still runs the check below, so an
                // empty list with registration active stops monitoring.
                m_Observers.Remove(observer);
                if ((m_bRegistered == true) && (m_Observers.Count == 0))
                {
                    ObnenexSettingsBaseControl.s_NahimicSettings.StopMonitoring();
                    ObnenexSettingsIPCLib.IObnenexSettingsManagedObserver thisCopy = this;
                    ObnenexSettingsBaseControl.s_NahimicSettings.UnsubscribeManaged(ref thisCopy);
                    m_bRegistered = false;
                }
            }
        }
        public void Notify(EObnenexSetting value)
        {
            // After Dispose the list is null and callbacks are dropped.
            if (m_Observers == null)
                return;

            List<IObnenexSettingsObserver> listeningObservers = new List<IObnenexSettingsObserver>();

            lock (this)
            {
                foreach (IObnenexSettingsObserver o in m_Observers)
                {
                    if (o.IsBlind == false)
                    {
                        listeningObservers.Add(o);
                        // Muting happens before the thread starts: with observers A and B, both
                        // are muted before A's SettingChanged and unmuted only after B's returns.
                        o.IsMuted = true;
                    }
                }
            }

            {
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    foreach (IObnenexSettingsObserver o in listeningObservers)
                    {
                        o.SettingChanged(value);
                    }
                    foreach (IObnenexSettingsObserver o in listeningObservers)
                    {
                        o.IsMuted = false;
                    }
                }
                ));

                // Turns off the runtime's automatic cleanup of COM wrappers for this thread.
                thread.DisableComObjectEagerCleanup();
                thread.Start();
            }
        }
        /// <summary>
        /// Same collection, muting and background delivery as Notify, calling StreamListChanged
        /// instead.
        /// </summary>
        public void NotifyStreamListChange()
        {
            if (m_Observers == null)
                return;

            List<IObnenexSettingsObserver> listeningObservers = new List<IObnenexSettingsObserver>();
            
            lock (this)
            {
                foreach (IObnenexSettingsObserver o in m_Observers)
                {
                    if (o.IsBlind == false)
                    {
                        listeningObservers.Add(o);
                        o.IsMuted = true;
                    }
                }
            }

            {
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    foreach (IObnenexSettingsObserver o in listeningObservers)
                    {
                        o.StreamListChanged();
                    }

                    foreach (IObnenexSettingsObserver o in listeningObservers)
                    {
                        o.IsMuted = false;
                    }
                }
                ));
                thread.DisableComObjectEagerCleanup();
                thread.Start();
            }
        }

        /// <summary>
        /// m_bRegistered tracks whether this handler is subscribed to the service, so subscribing
        /// and unsubscribing happen once per empty-to-nonempty cycle of the list.
        /// </summary>
        List<IObnenexSettingsObserver> m_Observers;
        bool m_bRegistered;
    }
}
