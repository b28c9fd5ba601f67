/*
 * Holds every setting saved to the parameter file. XmlSerializer writes the public fields and
 * builds new objects through the parameterless constructor, so the initializers are the values of
 * a new object. ActiveSmoothness pushes one smoothness value into each preset and then activates
 * it on the preset chosen by ActivePresetID.
 */
using System;
using System.Windows;

namespace NhSMConfig
{
    public class Parameters
    {
        /// <summary>
        /// Replaced by Preset1's ID when DeserializeFromXML builds a default set.
        /// </summary>
        public int ActivePresetID = 1;

        public bool GameDetectionActivated = false;

        public bool EnableAudioFiltering = false;
        public double Smoothness = 0.1;
        public double Opacity = 0.8;
        public Single Size = 0.16f;

        public Point Position = new Point(0.5, 0.7);

        /// <summary>
        /// Each hotkey is four ints handed unchanged to the launcher. The last four hotkeys start
        /// as all zeros.
        /// </summary>
        public int[] HideKey = new int[4] { 163, 0, 0, 96 };
        public int[] OpacityPlusKey = new int[4] { 162, 164, 0, 109 };
        public int[] OpacityMinusKey = new int[4] { 162, 164, 0, 107 };
        public int[] SwitchOverlayPosKey = new int[4];
        public int[] AdjustOverlaySizeKey = new int[4];
        public int[] SwitchEnhancerKey = new int[4];
        public int[] ActivateAudiodFilteringKey = new int[4];

        public EModel GeometricShape = EModel.kModel_Diamond;

        public double BarOpacity = 0.8;
        public bool UseEnhancerColor = true;
        public int[] BarRGBColor = new int[] { 255, 255, 255 };

        public GamesManager GamesManager;
        public PresetManager PresetManager;
        /// <summary>
        /// Has no initializer, so a new object holds the enum's zero value.
        /// </summary>
        public EModel BarModel;

        /// <summary>
        /// Each non-null preset stores the value first. Then the preset looked up by ActivePresetID
        /// applies it.
        /// </summary>
        public void ActiveSmoothness(double smoothness)
        {
            if (this.PresetManager != null)
            {
                if (this.PresetManager.Preset1 != null)
                {
                    this.PresetManager.Preset1.SetSmoothness(smoothness);
                }
                if (this.PresetManager.Preset2 != null)
                {
                    this.PresetManager.Preset2.SetSmoothness(smoothness);
                }
                if (this.PresetManager.Preset3 != null)
                {
                    this.PresetManager.Preset3.SetSmoothness(smoothness);
                }
                if (this.PresetManager.Preset4 != null)
                {
                    this.PresetManager.Preset4.SetSmoothness(smoothness);
                }
                this.PresetManager.GetPresetFromID(this.ActivePresetID).ActiveSmoothness();
            }
        }
    }
}
