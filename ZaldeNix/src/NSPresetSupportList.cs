/*
 * Holds a list of preset support entries, each wrapping one settings enum value. Equals and
 * GetHashCode both use only that value, so lookups such as Contains or IndexOf match entries by
 * setting rather than by instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using EObnenexSetting = NahimicSettingsIPCLib.ENahimicSetting;
using System.Windows;
using System.Xaml;
using System.Windows.Markup;

namespace ZaldeNix
{
    public class NSPresetSupportList : List<NSPresetSupportEntry>
    {
        public NSPresetSupportList()
            : base() 
        {
        }
    }

    public class NSPresetSupportEntry
    {
        public EObnenexSetting NSetting
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            NSPresetSupportEntry entry = (NSPresetSupportEntry)obj;
            return entry.NSetting.Equals(this.NSetting);
        }

        public override int GetHashCode()
        {
            return this.NSetting.GetHashCode();
        }
    }
}
