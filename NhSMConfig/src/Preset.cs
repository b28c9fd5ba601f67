/*
 * Groups up to four Enhancer slots under one name and ID, then drives the settings object and the
 * launcher display from them. Update methods write every present slot, and turn off the block
 * state of empty ones. Selection methods treat the first slot in order 1 to 4 whose State is true
 * as the current enhancer, and ActiveNextEnhancer moves that role to the next present slot,
 * wrapping around. The gain setting is shared, so the gain methods keep at most one slot's gain
 * written, and fall back to writing the gain off.
 */
using ZaldeNix;
using NhBaseConfig;
using NahimicSettingsIPCLib;

namespace NhSMConfig
{
    /// <summary>
    /// Any of Enhancer1 to Enhancer4 may be null; every method checks each slot before using it.
    /// </summary>
    public class Preset
    {
        public Preset()
        {
            this.Name = "";
        }

        /// <summary>
        /// Only the name is set; ID keeps 0 and all four slots stay null until assigned.
        /// </summary>
        public Preset(string Name)
        {
            this.Name = Name;
        }

        public string Name = null;
        public int ID = 0;
        public Enhancer Enhancer1 = null;
        public Enhancer Enhancer2 = null;
        public Enhancer Enhancer3 = null;
        public Enhancer Enhancer4 = null;
        /// <summary>
        /// RGB triplets handed to NhLauncher.SetBarColor when the matching slot is the current
        /// enhancer.
        /// </summary>
        public int[] Enhancer1BarRGBColor = { 129, 0, 0 };
        public int[] Enhancer2BarRGBColor = { 0, 33, 73 };
        public int[] Enhancer3BarRGBColor = { 168, 145, 16 };
        public int[] Enhancer4BarRGBColor = { 0, 129, 9 };

        /// <summary>
        /// Each slot is handled on its own, so several slots may be written. Empty slots get their
        /// block state set to false through s_NahimicSettings, outside any batch and without
        /// UseNahimicSettings, so that object must already be ready.
        /// </summary>
        public void UpdateVisual()
        {
            if (Enhancer1 != null)
                Enhancer1.UpdateVisual();
            else
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.EEnhancer1_BlockState, false);

            if (Enhancer2 != null)
                Enhancer2.UpdateVisual();
            else
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.EEnhancer2_BlockState, false);

            if (Enhancer3 != null)
                Enhancer3.UpdateVisual();
            else
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.EEnhancer3_BlockState, false);

            if (Enhancer4 != null)
                Enhancer4.UpdateVisual();
            else
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.EEnhancer4_BlockState, false);
        }

        /// <summary>
        /// Only the first slot with GainState true writes its gain, because every slot would write
        /// the same shared gain keys. If none has it, the shared gain state is written false with
        /// its own Use and Release pair.
        /// </summary>
        public void UpdateGain()
        {
            if (Enhancer1 != null && Enhancer1.GainState)
                Enhancer1.UpdateGain();
            else if (Enhancer2 != null && Enhancer2.GainState)
                Enhancer2.UpdateGain();
            else if (Enhancer3 != null && Enhancer3.GainState)
                Enhancer3.UpdateGain();
            else if (Enhancer4 != null && Enhancer4.GainState)
                Enhancer4.UpdateGain();
            else
            {
                NahimicSettingsBaseControl.UseNahimicSettings();
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.ESettingsGainState, false);
                NahimicSettingsBaseControl.ReleaseNahimicSettings();
            }

        }

        /// <summary>
        /// Shows the first active slot; if no slot is active, the launcher is not called.
        /// </summary>
        public void DisplayCurrentEnhancer()
        {
            if (Enhancer1 != null && Enhancer1.State)
                NhLauncher.DisplayEnhancer(Enhancer1.EnhancerID);
            else if (Enhancer2 != null && Enhancer2.State)
                NhLauncher.DisplayEnhancer(Enhancer2.EnhancerID);
            else if (Enhancer3 != null && Enhancer3.State)
                NhLauncher.DisplayEnhancer(Enhancer3.EnhancerID);
            else if (Enhancer4 != null && Enhancer4.State)
                NhLauncher.DisplayEnhancer(Enhancer4.EnhancerID);
        }

        /// <summary>
        /// Reads the gain state back from the settings rather than from the slots, so the display
        /// shows what was actually written.
        /// </summary>
        public void DisplayAudioEnhancerState()
        {
            bool audioEnhancerState = false;
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.GetBoolSetting(ENahimicSetting.ESettingsGainState, out audioEnhancerState);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            NhLauncher.DisplayAudioEnhancerState(audioEnhancerState);
        }

        /// <summary>
        /// Full refresh: writes coefficients and block states first, then the shared gain, then
        /// updates the launcher display and bar colour from the slots' State flags.
        /// </summary>
        public void UpdateAll(bool useEnhancerColor)
        {
            UpdateVisual();
            UpdateGain();
            DisplayCurrentEnhancer();
            ChangeBarColor(useEnhancerColor);

        }

        /// <summary>
        /// Same as UpdateAll minus UpdateVisual, so coefficients are not rewritten; used after only
        /// State or GainState changed.
        /// </summary>
        public void UpdateEnhancer(bool useEnhancerColor)
        {
            UpdateGain();
            DisplayCurrentEnhancer();
            ChangeBarColor(useEnhancerColor);
        }

        /// <summary>
        /// Does nothing when the flag is false or no slot is active; otherwise the colour follows
        /// the same first-active order as DisplayCurrentEnhancer.
        /// </summary>
        public void ChangeBarColor(bool useEnhancerColor)
        {
            if (useEnhancerColor)
            {
                if (Enhancer1 != null && Enhancer1.State)
                    NhLauncher.SetBarColor(Enhancer1BarRGBColor);
                else if (Enhancer2 != null && Enhancer2.State)
                    NhLauncher.SetBarColor(Enhancer2BarRGBColor);
                else if (Enhancer3 != null && Enhancer3.State)
                    NhLauncher.SetBarColor(Enhancer3BarRGBColor);
                else if (Enhancer4 != null && Enhancer4.State)
                    NhLauncher.SetBarColor(Enhancer4BarRGBColor);
            }

        }

        /// <summary>
        /// Stores the mapped value in every present slot; call ActiveSmoothness afterwards to write
        /// it.
        /// </summary>
        public void SetSmoothness(double smoothness)
        {
            if(Enhancer1 != null)
                Enhancer1.SetSmoothness(smoothness);
            if(Enhancer2 != null)
                Enhancer2.SetSmoothness(smoothness);
            if(Enhancer3 != null)
                Enhancer3.SetSmoothness(smoothness);
            if(Enhancer4 != null)
                Enhancer4.SetSmoothness(smoothness);
        }

        /// <summary>
        /// Writes each present slot's SmoothTime directly through s_NahimicSettings without Use or
        /// Release calls.
        /// </summary>
        public void ActiveSmoothness()
        {
            if(Enhancer1 != null)
                Enhancer1.ActiveSmoothness();
            if(Enhancer2 != null)
                Enhancer2.ActiveSmoothness();
            if(Enhancer3 != null)
                Enhancer3.ActiveSmoothness();
            if(Enhancer4 != null)
                Enhancer4.ActiveSmoothness();
        }

        /// <summary>
        /// Rotates the active role in the cycle 1, 2, 3, 4, 1, skipping null slots, and moves the
        /// gain flag with it. Example: slots 1 and 3 present with 3 active; 4 is null, so slot 1
        /// becomes active. If no slot is active, no flag changes but the display is still
        /// refreshed.
        /// </summary>
        public void ActiveNextEnhancer(bool useEnhancerColor)
        {
            if (Enhancer1 != null && Enhancer1.State)
            {
                // The gain flag is saved before it is cleared so the next slot inherits it and
                // only one slot keeps gain on.
                bool gainState = Enhancer1.GainState;

                Enhancer1.State = false;
                Enhancer1.GainState = false;

                // Take the next enhancer that exists
                if (Enhancer2 != null)
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = gainState;
                }
                else if (Enhancer3 != null)
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = gainState;
                }
                else if (Enhancer4 != null)
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = gainState;
                }
                else
                {
                    // No other slot exists, so the same slot is switched back on with its gain
                    // flag restored.
                    Enhancer1.State = true;
                    Enhancer1.GainState = gainState;
                }
            }
            else if (Enhancer2 != null && Enhancer2.State)
            {
                bool gainState = Enhancer2.GainState;

                Enhancer2.State = false;
                Enhancer2.GainState = false;

                if (Enhancer3 != null)
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = gainState;
                }
                else if (Enhancer4 != null)
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = gainState;
                }
                else if (Enhancer1 != null)
                {
                    Enhancer1.State = true;
                    Enhancer1.GainState = gainState;
                }
                else
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = gainState;
                }
            }
            else if (Enhancer3 != null && Enhancer3.State)
            {
                bool gainState = Enhancer3.GainState;

                Enhancer3.State = false;
                Enhancer3.GainState = false;

                if (Enhancer4 != null)
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = gainState;
                }
                else if (Enhancer1 != null)
                {
                    Enhancer1.State = true;
                    Enhancer1.GainState = gainState;
                }
                else if (Enhancer2 != null)
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = gainState;
                }
                else
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = gainState;
                }
            }
            else if (Enhancer4 != null && Enhancer4.State)
            {
                bool gainState = Enhancer4.GainState;

                Enhancer4.State = false;
                Enhancer4.GainState = false;

                if (Enhancer1 != null)
                {
                    Enhancer1.State = true;
                    Enhancer1.GainState = gainState;
                }
                else if (Enhancer2 != null)
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = gainState;
                }
                else if (Enhancer3 != null)
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = gainState;
                }
                else
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = gainState;
                }
            }

            // Flags are only changed above; this call writes the gain and refreshes display and
            // bar colour.
            UpdateEnhancer(useEnhancerColor);
        }

        /// <summary>
        /// Flips the gain flag on the first active slot and clears it on every other present slot,
        /// so afterwards at most one slot has gain on. With no active slot nothing changes, but
        /// gain is still written and displayed.
        /// </summary>
        public void ToggleAudioEnhancerState()
        {
            if (Enhancer1 != null && Enhancer1.State)
            {
                // Clearing the other slots matters because UpdateGain picks the first slot with
                // gain on, not the active one.
                Enhancer1.GainState = !Enhancer1.GainState;
                if (Enhancer2 != null)
                    Enhancer2.GainState = false;
                if (Enhancer3 != null)
                    Enhancer3.GainState = false;
                if (Enhancer4 != null)
                    Enhancer4.GainState = false;
            }
            else if (Enhancer2 != null && Enhancer2.State)
            {
                Enhancer2.GainState = !Enhancer2.GainState;
                if (Enhancer1 != null)
                    Enhancer1.GainState = false;
                if (Enhancer3 != null)
                    Enhancer3.GainState = false;
                if (Enhancer4 != null)
                    Enhancer4.GainState = false;
            }
            else if (Enhancer3 != null && Enhancer3.State)
            {
                Enhancer3.GainState = !Enhancer3.GainState;
                if (Enhancer1 != null)
                    Enhancer1.GainState = false;
                if (Enhancer2 != null)
                    Enhancer2.GainState = false;
                if (Enhancer4 != null)
                    Enhancer4.GainState = false;
            }
            else if (Enhancer4 != null && Enhancer4.State)
            {
                Enhancer4.GainState = !Enhancer4.GainState;
                if (Enhancer1 != null)
                    Enhancer1.GainState = false;
                if (Enhancer2 != null)
                    Enhancer2.GainState = false;
                if (Enhancer3 != null)
                    Enhancer3.GainState = false;
            }

            UpdateGain();
            DisplayAudioEnhancerState();
        }

        /// <summary>
        /// Sets the flag on the first non-null slot whether or not that slot is active, and leaves
        /// the other slots' flags untouched.
        /// </summary>
        public void SetAudioEnhancerState(bool state)
        {
            if (Enhancer1 != null)
                Enhancer1.GainState = state;
            else if (Enhancer2 != null)
                Enhancer2.GainState = state;
            else if (Enhancer3 != null)
                Enhancer3.GainState = state;
            else if (Enhancer4 != null)
                Enhancer4.GainState = state;

            // If a lower slot still has gain on, UpdateGain may write that slot's gain rather than
            // the one just set.
            UpdateGain();
        }
    }
}
