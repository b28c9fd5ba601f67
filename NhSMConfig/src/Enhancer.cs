/*
 * Holds the tuning values for one enhancer slot and pushes them, together with the setting keys
 * they belong to, to the shared settings object NahimicSettingsBaseControl.s_NahimicSettings. The
 * constructor chooses a key set from the slot number, callers fill the public value fields, and
 * UpdateVisual or UpdateGain then writes them. Biquad coefficients are stored as 4 rows of up to
 * four 6-float filters and are flattened into one FltArray before writing. The gain keys do not
 * depend on the slot number, so every instance writes the same gain settings.
 */
using NahimicSettingsIPCLib;
using ZaldeNix;
using NhBaseConfig;

namespace NhSMConfig
{
    public class Enhancer
    {
        /// <summary>
        /// Only numbers 1 to 4 change the keys; any other number keeps the field initialisers, so
        /// the instance silently targets enhancer 1's settings.
        /// </summary>
        public Enhancer(int number)
        {
            if (number == 1)
            {
                settingBlocState = ENahimicSetting.EEnhancer1_BlockState;
                settingColdFreq = ENahimicSetting.EEnhancer1_ColdFreq;
                settingHotFreq = ENahimicSetting.EEnhancer1_HotFreq;
                settingMindB = ENahimicSetting.EEnhancer1_MindB;
                settingMaxdB = ENahimicSetting.EEnhancer1_MaxdB;
                settingRefdB = ENahimicSetting.EEnhancer1_RefdB;
                settingRefVal = ENahimicSetting.EEnhancer1_RefVal;
                settingSmoothTime = ENahimicSetting.EEnhancer1_SmoothTime;
                settingdiscrLvl = ENahimicSetting.EEnhancer1_DiscrLvl;
                settingBiquadCoef = ENahimicSetting.EEnhancer1_BiquadCoef;
            }
            if (number == 2)
            {
                settingBlocState = ENahimicSetting.EEnhancer2_BlockState;
                settingColdFreq = ENahimicSetting.EEnhancer2_ColdFreq;
                settingHotFreq = ENahimicSetting.EEnhancer2_HotFreq;
                settingMindB = ENahimicSetting.EEnhancer2_MindB;
                settingMaxdB = ENahimicSetting.EEnhancer2_MaxdB;
                settingRefdB = ENahimicSetting.EEnhancer2_RefdB;
                settingRefVal = ENahimicSetting.EEnhancer2_RefVal;
                settingSmoothTime = ENahimicSetting.EEnhancer2_SmoothTime;
                settingdiscrLvl = ENahimicSetting.EEnhancer2_DiscrLvl;
                settingBiquadCoef = ENahimicSetting.EEnhancer2_BiquadCoef;
            }
            if (number == 3)
            {
                settingBlocState = ENahimicSetting.EEnhancer3_BlockState;
                settingColdFreq = ENahimicSetting.EEnhancer3_ColdFreq;
                settingHotFreq = ENahimicSetting.EEnhancer3_HotFreq;
                settingMindB = ENahimicSetting.EEnhancer3_MindB;
                settingMaxdB = ENahimicSetting.EEnhancer3_MaxdB;
                settingRefdB = ENahimicSetting.EEnhancer3_RefdB;
                settingRefVal = ENahimicSetting.EEnhancer3_RefVal;
                settingSmoothTime = ENahimicSetting.EEnhancer3_SmoothTime;
                settingdiscrLvl = ENahimicSetting.EEnhancer3_DiscrLvl;
                settingBiquadCoef = ENahimicSetting.EEnhancer3_BiquadCoef;

            }
            if (number == 4)
            {
                settingBlocState = ENahimicSetting.EEnhancer4_BlockState;
                settingColdFreq = ENahimicSetting.EEnhancer4_ColdFreq;
                settingHotFreq = ENahimicSetting.EEnhancer4_HotFreq;
                settingMindB = ENahimicSetting.EEnhancer4_MindB;
                settingMaxdB = ENahimicSetting.EEnhancer4_MaxdB;
                settingRefdB = ENahimicSetting.EEnhancer4_RefdB;
                settingRefVal = ENahimicSetting.EEnhancer4_RefVal;
                settingSmoothTime = ENahimicSetting.EEnhancer4_SmoothTime;
                settingdiscrLvl = ENahimicSetting.EEnhancer4_DiscrLvl;
                settingBiquadCoef = ENahimicSetting.EEnhancer4_BiquadCoef;
            }
        }

        /// <summary>
        /// Leaves every key at its enhancer 1 default; callers that need another slot's keys must
        /// use the numbered constructor or assign the setting fields themselves.
        /// </summary>
        public Enhancer()
        {

        }

        public string Name = null;
        public string ImageName = null;
        /// <summary>
        /// Passed to NhLauncher.DisplayEnhancer by Preset when this enhancer is the active one.
        /// </summary>
        public NhBaseConfig.EEnhancer EnhancerID;
        /// <summary>
        /// Each setting* field is the key that the value field declared just after it is written
        /// under.
        /// </summary>
        public ENahimicSetting settingBlocState = ENahimicSetting.EEnhancer1_BlockState;
        public bool State = true;
        public ENahimicSetting settingColdFreq = ENahimicSetting.EEnhancer1_ColdFreq;
        public int ColdFreq = 0;
        public ENahimicSetting settingHotFreq = ENahimicSetting.EEnhancer1_HotFreq;
        public int HotFreq = 0;
        public ENahimicSetting settingMindB = ENahimicSetting.EEnhancer1_MindB;
        public float MindB = 0;
        public ENahimicSetting settingMaxdB = ENahimicSetting.EEnhancer1_MaxdB;
        public float MaxdB = 0;
        public ENahimicSetting settingRefdB = ENahimicSetting.EEnhancer1_RefdB;
        public float RefdB = 0;
        public ENahimicSetting settingRefVal = ENahimicSetting.EEnhancer1_RefVal;
        public float RefVal = 0;
        public ENahimicSetting settingSmoothTime = ENahimicSetting.EEnhancer1_SmoothTime;
        public float SmoothTime = 0;
        public ENahimicSetting settingdiscrLvl = ENahimicSetting.EEnhancer1_DiscrLvl;
        public int discrLvl = 0;
        public ENahimicSetting settingBiquadCoef = ENahimicSetting.EEnhancer1_BiquadCoef;
        /// <summary>
        /// How many of Biquad1 to Biquad4 are written; it also sets the flattened array length, 6 *
        /// BiquadNumber * 4.
        /// </summary>
        public int BiquadNumber = 0;
        /// <summary>
        /// Only the 4 outer slots are allocated here; each row must be assigned an array of at
        /// least 6 floats before UpdateVisual runs, or the fill throws.
        /// </summary>
        public float[][] Biquad1 = new float[4][];
        public float[][] Biquad2 = new float[4][];
        public float[][] Biquad3 = new float[4][];
        public float[][] Biquad4 = new float[4][];
        // Audio enhancer
        public ENahimicSetting settingGainState = ENahimicSetting.ESettingsGainState;
        /// <summary>
        /// Shared gain key, not tied to the slot number; Preset keeps at most one enhancer writing
        /// it at a time.
        /// </summary>
        public bool GainState = false;
        public ENahimicSetting settingGainBiquadCoef = ENahimicSetting.ESettingsGainBiquadCoef;
        public int GainBiquadNumber = 0;
        public float[][] GainBiquad1 = new float[4][];
        public float[][] GainBiquad2 = new float[4][];
        public float[][] GainBiquad3 = new float[4][];
        public float[][] GainBiquad4 = new float[4][];
        

        /// <summary>
        /// Writes the dB, smoothing, level, coefficient and block-state settings as one batch. It
        /// goes through s_NahimicSettings directly without calling UseNahimicSettings or
        /// ReleaseNahimicSettings, unlike UpdateGain, so the caller must have that object ready.
        /// </summary>
        public void UpdateVisual()
        {
            NahimicSettingsBaseControl.s_NahimicSettings.BeginBatchWrite();
            NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(this.settingMindB, this.MindB);
            NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(this.settingMaxdB, this.MaxdB);
            NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(this.settingRefdB, this.RefdB);
            NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(this.settingRefVal, this.RefVal);
            NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(this.settingSmoothTime, this.SmoothTime);
            NahimicSettingsBaseControl.s_NahimicSettings.SetLongSetting(this.settingdiscrLvl, this.discrLvl);
            // Example: BiquadNumber 2 gives 6 * 2 * 4 = 48 floats; 0 gives an empty array with
            // nCount 0, and a negative value makes the array allocation throw.
            int totalArrayLength = 6 * BiquadNumber * 4;
            NahimicSettingsIPCLib.FltArray newArray = new NahimicSettingsIPCLib.FltArray();
            float[] newFltArray = new float[totalArrayLength];
            fillFloatArray(newFltArray);
            newArray.nCount = totalArrayLength;
            newArray.afArray = newFltArray;
            NahimicSettingsBaseControl.s_NahimicSettings.SetFltArraySetting(settingBiquadCoef, newArray);
            // The block state is written last, after the coefficients it switches on, but still
            // inside the same batch.
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(settingBlocState, State);
            NahimicSettingsBaseControl.s_NahimicSettings.EndBatchWrite();
        }

        /// <summary>
        /// Same flattening as UpdateVisual but for the gain biquads; this method brackets its own
        /// batch with UseNahimicSettings and ReleaseNahimicSettings.
        /// </summary>
        public void UpdateGain()
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.BeginBatchWrite();
            int totalArrayLength = 6 * GainBiquadNumber * 4;
            NahimicSettingsIPCLib.FltArray newArray = new NahimicSettingsIPCLib.FltArray();
            float[] newFltArray = new float[totalArrayLength];
            fillGainFltArray(newFltArray);
            newArray.nCount = totalArrayLength;
            newArray.afArray = newFltArray;
            NahimicSettingsBaseControl.s_NahimicSettings.SetFltArraySetting(settingGainBiquadCoef, newArray);
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(settingGainState, GainState);
            NahimicSettingsBaseControl.s_NahimicSettings.EndBatchWrite();
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        /// <summary>
        /// Row-major layout: for each of the 4 rows it appends 6 floats from each enabled gain
        /// biquad in order 1 to 4, so row 0 of every enabled filter comes before row 1 of any.
        /// </summary>
        private void fillGainFltArray(float[] fltArray)
        {
            int index = 0;
            int arrayIndex = 0;
            // With GainBiquadNumber above 4, only 4 filters are copied and the rest of the larger
            // array stays zero.
            for (index = 0; index < 4; index++)
            {
                if (GainBiquadNumber > 0)
                {
                    fltArray[arrayIndex++] = GainBiquad1[index][0];
                    fltArray[arrayIndex++] = GainBiquad1[index][1];
                    fltArray[arrayIndex++] = GainBiquad1[index][2];
                    fltArray[arrayIndex++] = GainBiquad1[index][3];
                    fltArray[arrayIndex++] = GainBiquad1[index][4];
                    fltArray[arrayIndex++] = GainBiquad1[index][5];
                }
                if (GainBiquadNumber > 1)
                {
                    fltArray[arrayIndex++] = GainBiquad2[index][0];
                    fltArray[arrayIndex++] = GainBiquad2[index][1];
                    fltArray[arrayIndex++] = GainBiquad2[index][2];
                    fltArray[arrayIndex++] = GainBiquad2[index][3];
                    fltArray[arrayIndex++] = GainBiquad2[index][4];
                    fltArray[arrayIndex++] = GainBiquad2[index][5];
                }
                if (GainBiquadNumber > 2)
                {
                    fltArray[arrayIndex++] = GainBiquad3[index][0];
                    fltArray[arrayIndex++] = GainBiquad3[index][1];
                    fltArray[arrayIndex++] = GainBiquad3[index][2];
                    fltArray[arrayIndex++] = GainBiquad3[index][3];
                    fltArray[arrayIndex++] = GainBiquad3[index][4];
                    fltArray[arrayIndex++] = GainBiquad3[index][5];
                }
                if (GainBiquadNumber > 3)
                {
                    fltArray[arrayIndex++] = GainBiquad4[index][0];
                    fltArray[arrayIndex++] = GainBiquad4[index][1];
                    fltArray[arrayIndex++] = GainBiquad4[index][2];
                    fltArray[arrayIndex++] = GainBiquad4[index][3];
                    fltArray[arrayIndex++] = GainBiquad4[index][4];
                    fltArray[arrayIndex++] = GainBiquad4[index][5];
                }
            }
        }

        /// <summary>
        /// Example with BiquadNumber 2: Biquad1[0][0..5] fills 0-5, Biquad2[0][0..5] fills 6-11,
        /// Biquad1[1] fills 12-17, and so on up to index 47.
        /// </summary>
        private void fillFloatArray(float[] fltArray)
        {
            int index = 0;
            int arrayIndex = 0;
            for (index = 0; index < 4; index++)
            {
                // The counts are cumulative, so BiquadNumber 3 includes Biquad1, Biquad2 and
                // Biquad3 in every row.
                if (BiquadNumber > 0)
                {
                    fltArray[arrayIndex++] = Biquad1[index][0];
                    fltArray[arrayIndex++] = Biquad1[index][1];
                    fltArray[arrayIndex++] = Biquad1[index][2];
                    fltArray[arrayIndex++] = Biquad1[index][3];
                    fltArray[arrayIndex++] = Biquad1[index][4];
                    fltArray[arrayIndex++] = Biquad1[index][5];
                }
                if (BiquadNumber > 1)
                {
                    fltArray[arrayIndex++] = Biquad2[index][0];
                    fltArray[arrayIndex++] = Biquad2[index][1];
                    fltArray[arrayIndex++] = Biquad2[index][2];
                    fltArray[arrayIndex++] = Biquad2[index][3];
                    fltArray[arrayIndex++] = Biquad2[index][4];
                    fltArray[arrayIndex++] = Biquad2[index][5];
                }
                if (BiquadNumber > 2)
                {
                    fltArray[arrayIndex++] = Biquad3[index][0];
                    fltArray[arrayIndex++] = Biquad3[index][1];
                    fltArray[arrayIndex++] = Biquad3[index][2];
                    fltArray[arrayIndex++] = Biquad3[index][3];
                    fltArray[arrayIndex++] = Biquad3[index][4];
                    fltArray[arrayIndex++] = Biquad3[index][5];
                }
                if (BiquadNumber > 3)
                {
                    fltArray[arrayIndex++] = Biquad4[index][0];
                    fltArray[arrayIndex++] = Biquad4[index][1];
                    fltArray[arrayIndex++] = Biquad4[index][2];
                    fltArray[arrayIndex++] = Biquad4[index][3];
                    fltArray[arrayIndex++] = Biquad4[index][4];
                    fltArray[arrayIndex++] = Biquad4[index][5];
                }
            }
        } 

        /// <summary>
        /// Writes only the stored SmoothTime, so SetSmoothness must run first for a new value to
        /// reach the settings.
        /// </summary>
        public void ActiveSmoothness()
        {
            NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(this.settingSmoothTime, this.SmoothTime);
        }

        /// <summary>
        /// Maps a fraction onto the range from the default to the maximum for the smoothing setting
        /// and stores it; nothing is written to the settings here.
        /// </summary>
        public void SetSmoothness(double smoothness)
        {
            float min = 0.0f, def = 0.0f, max = 0.0f;
            // The bounds come from the settings object for this slot's smoothing key, so they
            // follow whichever key the constructor chose.
            NahimicSettingsBaseControl.s_NahimicSettings.GetFloatTraits(this.settingSmoothTime, out min, out def, out max);
            // Example: def 10, max 50, smoothness 0.5 gives 0.5 * 40 + 10 = 30; 0 yields def, 1
            // yields max, and values outside 0 to 1 go beyond that range.
            this.SmoothTime = (float)smoothness * (max - def) + def;
        }
    }
}
