using NhBaseConfig;

namespace NhSMConfig
{
    /// <summary>
    /// The four presets, saved with Parameters. The constructor builds the defaults; XmlSerializer
    /// then replaces them with the saved ones.
    /// </summary>
    public class PresetManager
    {
        public Preset Preset1 = null;
        public Preset Preset2 = null;
        public Preset Preset3 = null;
        public Preset Preset4 = null;

        /// <summary>
        /// Each enhancer is used by one slot, in EEnhancer's order across the presets. Names are
        /// resource keys of the localization dictionaries, image names keys of BRIVERIATheme.xaml.
        /// </summary>
        public PresetManager()
        {
            Preset1 = NewPreset(1, EEnhancer.kEnh_FullRange, EEnhancer.kEnh_LowRange, EEnhancer.kEnh_MidRange, EEnhancer.kEnh_HighRange);
            Preset2 = NewPreset(2, EEnhancer.kEnh_Pathfinder, EEnhancer.kEnh_Sentinel);
            Preset3 = NewPreset(3, EEnhancer.kEnh_Gun, EEnhancer.kEnh_Bomb);
            Preset4 = NewPreset(4, EEnhancer.kEnh_Voice, EEnhancer.kEnh_AllThreats);
        }

        /// <summary>
        /// The preset with that ID, or null when none has it.
        /// </summary>
        public Preset GetPresetFromID(int id)
        {
            if (Preset1 != null && Preset1.ID == id)
                return Preset1;
            if (Preset2 != null && Preset2.ID == id)
                return Preset2;
            if (Preset3 != null && Preset3.ID == id)
                return Preset3;
            if (Preset4 != null && Preset4.ID == id)
                return Preset4;
            return null;
        }

        /// <summary>
        /// Slot 1 starts active, the others off. No filter coefficients ship, so BiquadNumber and
        /// GainBiquadNumber stay 0.
        /// </summary>
        private static Preset NewPreset(int id, params EEnhancer[] enhancerIDs)
        {
            Preset preset = new Preset("SMPreset" + id + "Name");
            preset.ID = id;
            Enhancer[] slots = new Enhancer[4];
            for (int i = 0; i < enhancerIDs.Length; i++)
            {
                slots[i] = new Enhancer(i + 1);
                slots[i].EnhancerID = enhancerIDs[i];
                slots[i].Name = enhancerIDs[i].ToString();
                slots[i].ImageName = enhancerIDs[i].ToString() + "Image";
                slots[i].State = (i == 0);
            }
            preset.Enhancer1 = slots[0];
            preset.Enhancer2 = slots[1];
            preset.Enhancer3 = slots[2];
            preset.Enhancer4 = slots[3];
            return preset;
        }
    }
}
