// Stand-in for the type library of the Dolby Home Theater add-on (DolbyHomeTheaterCOMDllLib), the
// COM server that switches the add-on's processing. It does not run here: this one keeps the state
// it is told (off at first) and tells its observers each time that state changes.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DolbyHomeTheaterCOMDllLib
{
    public enum EDolbyAPIEvents
    {
        DOLBY_API_EVENT_STATECHANGED = 0,
    }

    public interface IDolbyHomeTheaterObserver
    {
        void OnDolbyEvent(EDolbyAPIEvents @event);
    }

    public interface IDolbyHomeTheaterCOM
    {
        void GetDolbyState(out bool bState);
        void SetDolbyState(bool bState);
        void RegisterObserver(ref IDolbyHomeTheaterObserver observer);
    }

    [ComImport, Guid("addbce63-1c32-4d29-8355-a659c098cfe3"), CoClass(typeof(DolbyHomeTheaterCOMClass))]
    public interface DolbyHomeTheaterCOM : IDolbyHomeTheaterCOM
    {
    }

    public class DolbyHomeTheaterCOMClass : DolbyHomeTheaterCOM
    {
        bool m_bState;
        readonly List<IDolbyHomeTheaterObserver> m_Observers = new List<IDolbyHomeTheaterObserver>();

        public void GetDolbyState(out bool bState)
        {
            bState = m_bState;
        }

        /// <summary>
        /// Only a change of state is told to the observers, on the caller's thread.
        /// </summary>
        public void SetDolbyState(bool bState)
        {
            if (m_bState == bState)
            {
                return;
            }
            m_bState = bState;
            foreach (IDolbyHomeTheaterObserver observer in m_Observers.ToArray())
            {
                observer.OnDolbyEvent(EDolbyAPIEvents.DOLBY_API_EVENT_STATECHANGED);
            }
        }

        public void RegisterObserver(ref IDolbyHomeTheaterObserver observer)
        {
            m_Observers.Add(observer);
        }
    }
}
