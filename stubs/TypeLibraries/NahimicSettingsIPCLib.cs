// Stand-in for the type library of the audio settings service (NahimicSettingsIPCLib), whose COM
// server does not run here. Each value is kept per setting and stored in one XML file,
// %LOCALAPPDATA%\nhBriveriaU7Camo\Settings.xml, in the form of the .nsx preset files, so a value
// that one process sets is the one that the next process reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace NahimicSettingsIPCLib
{
    public enum ENahimicSetting
    {
        NSETTING_UseCurrentPresetSaved = 0,
        NSETTING_CurrentPresetName,
        eNSI_IsPresetModified = NSETTING_UseCurrentPresetSaved,
        eNSI_CurrentPreset = NSETTING_CurrentPresetName,
        EObnenexSetting_ListenSpeakers_FL_Angle,
        EObnenexSetting_ListenSpeakers_FR_Angle,
        EObnenexSetting_ListenSpeakers_FC_Angle,
        EObnenexSetting_ListenSpeakers_RL_Angle,
        EObnenexSetting_ListenSpeakers_RR_Angle,
        EObnenexSetting_ListenSpeakers_SL_Angle,
        EObnenexSetting_ListenSpeakers_SR_Angle,
        EEnhancer1_BlockState,
        EEnhancer1_ColdFreq,
        EEnhancer1_HotFreq,
        EEnhancer1_MindB,
        EEnhancer1_MaxdB,
        EEnhancer1_RefdB,
        EEnhancer1_RefVal,
        EEnhancer1_SmoothTime,
        EEnhancer1_DiscrLvl,
        EEnhancer1_BiquadCoef,
        EEnhancer2_BlockState,
        EEnhancer2_ColdFreq,
        EEnhancer2_HotFreq,
        EEnhancer2_MindB,
        EEnhancer2_MaxdB,
        EEnhancer2_RefdB,
        EEnhancer2_RefVal,
        EEnhancer2_SmoothTime,
        EEnhancer2_DiscrLvl,
        EEnhancer2_BiquadCoef,
        EEnhancer3_BlockState,
        EEnhancer3_ColdFreq,
        EEnhancer3_HotFreq,
        EEnhancer3_MindB,
        EEnhancer3_MaxdB,
        EEnhancer3_RefdB,
        EEnhancer3_RefVal,
        EEnhancer3_SmoothTime,
        EEnhancer3_DiscrLvl,
        EEnhancer3_BiquadCoef,
        EEnhancer4_BlockState,
        EEnhancer4_ColdFreq,
        EEnhancer4_HotFreq,
        EEnhancer4_MindB,
        EEnhancer4_MaxdB,
        EEnhancer4_RefdB,
        EEnhancer4_RefVal,
        EEnhancer4_SmoothTime,
        EEnhancer4_DiscrLvl,
        EEnhancer4_BiquadCoef,
        ESettingsGainState,
        ESettingsGainBiquadCoef,
        enumSetting_SonicMapper_State,
        enumSetting_SonicMapper_Processing,
        ENS_AUDIO_FILTERING,
        ENS_AUDIO_FILTERING_ACTIVATE,
        RT_SETTING_BEAMFORMING_CTRLSTATUS,
        // The settings that NhMainConfig's right panel edits.
        RT_SETTING_VIRTUALSURROUND_STATUS,
        RT_SETTING_BASS_STATUS,
        RT_SETTING_VOICE_STATUS,
        RT_SETTING_REVERB_TYPE,
        RT_SETTING_MIC_NOISEREDUCTION_STATUS,
        // NhMainConfig's name for the sonic mapper state that NhSMConfig /smstate sets.
        RT_SETTING_SONICMAPPERSTATUS = enumSetting_SonicMapper_State,
    }

    public struct FltArray
    {
        public int nCount;
        public float[] afArray;
    }

    public interface IObnenexSettingsManagedObserver
    {
        void Notify(ENahimicSetting eSetting);
        void NotifyStreamListChange();
    }

    public interface INahimicSettingsCOMCtrl
    {
        void GetBoolSetting(ENahimicSetting eSetting, out bool bValue);
        void SetBoolSetting(ENahimicSetting eSetting, bool bValue);
        void GetStringSetting(ENahimicSetting eSetting, out string strValue);
        void SetStringSetting(ENahimicSetting eSetting, string strValue);
        void GetFloatSetting(ENahimicSetting eSetting, out float fValue);
        void SetFloatSetting(ENahimicSetting eSetting, float fValue);
        void SetLongSetting(ENahimicSetting eSetting, int nValue);
        void SetFltArraySetting(ENahimicSetting eSetting, FltArray fltArray);
        void GetFloatTraits(ENahimicSetting eSetting, out float fMin, out float fDefault, out float fMax);
        void BeginBatchWrite();
        void EndBatchWrite();
        void SerializeOnWrite(bool bSerialize);
        void LoadParameters(string strFileName, ENahimicSetting[] aSettings);
        void SaveParameters(string strFileName, ENahimicSetting[] aSettings);
        void StartMonitoring();
        void StopMonitoring();
        void SubscribeManaged(ref IObnenexSettingsManagedObserver observer);
        void UnsubscribeManaged(ref IObnenexSettingsManagedObserver observer);
        void GetObnenexSettingsDeviceCount(out int nCount);
        void GetDeviceCodeName(int nId, out string strCodeName);
        void SetObnenexDeviceId(int nId);
    }

    public interface NahimicSettingsCOMCtrl : INahimicSettingsCOMCtrl
    {
    }

    public class NahimicSettingsCOMCtrlClass : NahimicSettingsCOMCtrl
    {
        const int E_INVALIDARG = unchecked((int)0x80070057);
        static readonly string[] s_DeviceCodeNames = { "nhBriveriaU7Camo" };
        // Min, default and max of the float settings whose traits are read.
        static readonly Dictionary<ENahimicSetting, float[]> s_FloatTraits = new Dictionary<ENahimicSetting, float[]>
        {
            { ENahimicSetting.EEnhancer1_SmoothTime, new float[] { 0.0f, 0.2f, 1.0f } },
            { ENahimicSetting.EEnhancer2_SmoothTime, new float[] { 0.0f, 0.2f, 1.0f } },
            { ENahimicSetting.EEnhancer3_SmoothTime, new float[] { 0.0f, 0.2f, 1.0f } },
            { ENahimicSetting.EEnhancer4_SmoothTime, new float[] { 0.0f, 0.2f, 1.0f } },
        };

        readonly string m_FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "nhBriveriaU7Camo", "Settings.xml");
        readonly object m_Lock = new object();
        Dictionary<string, string> m_Values;
        // Settings written here and not stored yet, and settings changed in the running batch.
        readonly HashSet<string> m_Unsaved = new HashSet<string>();
        readonly List<ENahimicSetting> m_BatchChanges = new List<ENahimicSetting>();
        readonly List<IObnenexSettingsManagedObserver> m_Observers = new List<IObnenexSettingsManagedObserver>();
        bool m_bSerializeOnWrite = true;
        bool m_bInBatch;
        bool m_bMonitoring;

        public NahimicSettingsCOMCtrlClass()
        {
            m_Values = ReadSettingsFile(m_FileName);
        }

        public void GetBoolSetting(ENahimicSetting eSetting, out bool bValue)
        {
            string s = GetValue(eSetting);
            bValue = s != null && bool.Parse(s);
        }

        public void SetBoolSetting(ENahimicSetting eSetting, bool bValue)
        {
            SetValue(eSetting, bValue ? "true" : "false");
        }

        public void GetStringSetting(ENahimicSetting eSetting, out string strValue)
        {
            strValue = GetValue(eSetting);
        }

        public void SetStringSetting(ENahimicSetting eSetting, string strValue)
        {
            SetValue(eSetting, strValue ?? "");
        }

        public void GetFloatSetting(ENahimicSetting eSetting, out float fValue)
        {
            string s = GetValue(eSetting);
            fValue = s == null ? 0f : float.Parse(s, CultureInfo.InvariantCulture);
        }

        public void SetFloatSetting(ENahimicSetting eSetting, float fValue)
        {
            SetValue(eSetting, fValue.ToString("R", CultureInfo.InvariantCulture));
        }

        public void SetLongSetting(ENahimicSetting eSetting, int nValue)
        {
            SetValue(eSetting, nValue.ToString(CultureInfo.InvariantCulture));
        }

        public void SetFltArraySetting(ENahimicSetting eSetting, FltArray fltArray)
        {
            SetValue(eSetting, string.Join(" ", fltArray.afArray.Take(fltArray.nCount).Select(f => f.ToString("R", CultureInfo.InvariantCulture))));
        }

        public void GetFloatTraits(ENahimicSetting eSetting, out float fMin, out float fDefault, out float fMax)
        {
            float[] traits;
            if (!s_FloatTraits.TryGetValue(eSetting, out traits))
            {
                throw new COMException("No traits for " + eSetting, E_INVALIDARG);
            }
            fMin = traits[0];
            fDefault = traits[1];
            fMax = traits[2];
        }

        public void BeginBatchWrite()
        {
            lock (m_Lock)
            {
                m_bInBatch = true;
            }
        }

        /// <summary>
        /// Stores the batch once and then notifies each setting that it changed.
        /// </summary>
        public void EndBatchWrite()
        {
            ENahimicSetting[] changes;
            lock (m_Lock)
            {
                m_bInBatch = false;
                changes = m_BatchChanges.Distinct().ToArray();
                m_BatchChanges.Clear();
                StoreIfSerializing();
            }
            foreach (ENahimicSetting eSetting in changes)
            {
                NotifyObservers(eSetting);
            }
        }

        /// <summary>
        /// While off, writes stay in memory; switching it back on stores them.
        /// </summary>
        public void SerializeOnWrite(bool bSerialize)
        {
            lock (m_Lock)
            {
                m_bSerializeOnWrite = bSerialize;
                StoreIfSerializing();
            }
        }

        /// <summary>
        /// Sets each listed setting to its value in the file; a listed setting that the file lacks
        /// goes back to its default, as the file was saved while it was unset.
        /// </summary>
        public void LoadParameters(string strFileName, ENahimicSetting[] aSettings)
        {
            Dictionary<string, string> preset = ReadSettingsFile(strFileName);
            BeginBatchWrite();
            foreach (ENahimicSetting eSetting in aSettings)
            {
                string s;
                preset.TryGetValue(eSetting.ToString(), out s);
                SetValue(eSetting, s);
            }
            EndBatchWrite();
        }

        public void SaveParameters(string strFileName, ENahimicSetting[] aSettings)
        {
            Dictionary<string, string> preset = ReadSettingsFile(strFileName);
            foreach (ENahimicSetting eSetting in aSettings)
            {
                string s = GetValue(eSetting);
                if (s == null)
                {
                    preset.Remove(eSetting.ToString());
                }
                else
                {
                    preset[eSetting.ToString()] = s;
                }
            }
            WriteSettingsFile(strFileName, preset);
        }

        public void StartMonitoring()
        {
            lock (m_Lock)
            {
                m_bMonitoring = true;
            }
        }

        public void StopMonitoring()
        {
            lock (m_Lock)
            {
                m_bMonitoring = false;
            }
        }

        public void SubscribeManaged(ref IObnenexSettingsManagedObserver observer)
        {
            lock (m_Lock)
            {
                m_Observers.Add(observer);
            }
        }

        public void UnsubscribeManaged(ref IObnenexSettingsManagedObserver observer)
        {
            lock (m_Lock)
            {
                m_Observers.Remove(observer);
            }
        }

        public void GetObnenexSettingsDeviceCount(out int nCount)
        {
            nCount = s_DeviceCodeNames.Length;
        }

        public void GetDeviceCodeName(int nId, out string strCodeName)
        {
            CheckDeviceId(nId);
            strCodeName = s_DeviceCodeNames[nId];
        }

        /// <summary>
        /// The list holds one device, so selecting a listed id changes nothing else.
        /// </summary>
        public void SetObnenexDeviceId(int nId)
        {
            CheckDeviceId(nId);
        }

        static void CheckDeviceId(int nId)
        {
            if (nId < 0 || nId >= s_DeviceCodeNames.Length)
            {
                throw new COMException("No device " + nId, E_INVALIDARG);
            }
        }

        string GetValue(ENahimicSetting eSetting)
        {
            lock (m_Lock)
            {
                string s;
                m_Values.TryGetValue(eSetting.ToString(), out s);
                return s;
            }
        }

        /// <summary>
        /// A null value unsets the setting. Only a change of value is stored and notified.
        /// </summary>
        void SetValue(ENahimicSetting eSetting, string strValue)
        {
            string key = eSetting.ToString();
            lock (m_Lock)
            {
                string old;
                m_Values.TryGetValue(key, out old);
                if (old == strValue)
                {
                    return;
                }
                if (strValue == null)
                {
                    m_Values.Remove(key);
                }
                else
                {
                    m_Values[key] = strValue;
                }
                m_Unsaved.Add(key);
                if (m_bInBatch)
                {
                    m_BatchChanges.Add(eSetting);
                    return;
                }
                StoreIfSerializing();
            }
            NotifyObservers(eSetting);
        }

        /// <summary>
        /// Merges the unsaved settings into the file as it is now, so the values that other
        /// processes stored meanwhile are kept, and takes those values in too.
        /// </summary>
        void StoreIfSerializing()
        {
            if (!m_bSerializeOnWrite || m_bInBatch || m_Unsaved.Count == 0)
            {
                return;
            }
            Dictionary<string, string> stored = ReadSettingsFile(m_FileName);
            foreach (string key in m_Unsaved)
            {
                string s;
                if (m_Values.TryGetValue(key, out s))
                {
                    stored[key] = s;
                }
                else
                {
                    stored.Remove(key);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
            WriteSettingsFile(m_FileName, stored);
            m_Values = stored;
            m_Unsaved.Clear();
        }

        void NotifyObservers(ENahimicSetting eSetting)
        {
            IObnenexSettingsManagedObserver[] observers;
            lock (m_Lock)
            {
                if (!m_bMonitoring)
                {
                    return;
                }
                observers = m_Observers.ToArray();
            }
            foreach (IObnenexSettingsManagedObserver observer in observers)
            {
                observer.Notify(eSetting);
            }
        }

        /// <summary>
        /// Reads &lt;nhBriveriaU7Settings&gt;&lt;Settings&gt;&lt;Name&gt;value&lt;/Name&gt;...; a missing file
        /// holds no values.
        /// </summary>
        static Dictionary<string, string> ReadSettingsFile(string strFileName)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(strFileName))
            {
                XElement settings = XDocument.Load(strFileName).Root.Element("Settings");
                if (settings != null)
                {
                    foreach (XElement e in settings.Elements())
                    {
                        values[e.Name.LocalName] = e.Value;
                    }
                }
            }
            return values;
        }

        static void WriteSettingsFile(string strFileName, Dictionary<string, string> values)
        {
            XElement settings = new XElement("Settings", values.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => new XElement(v.Key, v.Value)));
            new XDocument(new XElement("nhBriveriaU7Settings", settings)).Save(strFileName);
        }
    }
}
