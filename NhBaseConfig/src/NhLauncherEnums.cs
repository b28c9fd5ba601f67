using System.Windows;
using System.Windows.Threading;
using System.Reflection;

using Microsoft.Win32;

using SolroRix;
using RalvoTo;

namespace NhBaseConfig
{
    /// <summary>
    /// These numbers travel in dwData, so existing values must not be renumbered or reused. As sent
    /// by NhLauncher, booleans go as a 4-byte 1 or 0, and opacities go as a 4-byte float.
    /// </summary>
    public enum ENhLauncherCommand
    {
        /// <summary>
        /// wParam : WM_COPYDATA
        /// lParam : NULL
        /// </summary>
        kNhL_ResetWindowTitle = 0,
        /// <summary>
        /// dwData : NULL
        /// lpData : NULL
        /// cbData : 0
        /// </summary>
        kNhL_Load = 1,
        /// <summary>
        /// dwData : NULL
        /// lpData : NULL
        /// cbData : 0
        /// </summary>
        kNhL_UpdateLocalization = 2,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on an EEnhancer enumeration
        /// cbData : 4 (a pointer on a EEnhancer)
        /// </summary>
        kNhL_DisplayEnhancer = 3,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on a boolean
        /// cbData : 4 (the bool state value)
        /// </summary>
        kNhL_DisplayAudioEnhancerState = 4,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on a bool
        /// cbData : 4 (the bool state value)
        /// </summary>
        kNhL_SetSMState = 5,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on a bool
        /// cbData : 4 (the bool state value)
        /// </summary>
        kNhL_SetSMProcessingState = 6,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on a string
        /// cbData : the length of the string
        /// </summary>
        kNhL_SetGame = 7,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on a float
        /// cbData : 4 (the float value)
        /// </summary>
        kNhL_SetSMOpacity = 8,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on an array containing the x/y coordinates
        /// cbData : 8 (the two float values)
        /// </summary>
        kNhL_SetSMPosition = 9,
        /// <summary>
        /// dwData : NULL
        /// lpData : a pointer on a float
        /// cbData : 4 (the float value)
        /// </summary>
        kNhL_SetSMSize = 10,
        /// <summary>
        /// dwData : NULL
        /// lpData : NULL
        /// cbData : 0
        /// </summary>
        kNhL_SetSMNextEnhancer = 11,
        /// <summary>
        /// dwData : NULL
        /// lpData : NULL
        /// cbData : 0
        /// </summary>
        kNhL_SetSMToggleAudioEnhancerState = 12,
        /// <summary>
        /// dwData : NULL
        /// lpData : NULL
        /// cbData : 0
        /// </summary>
        kNhL_StartCaptureKey = 13,
        /// <summary>
        /// dwData : NULL
        /// lpData : NULL
        /// cbData : 0
        /// </summary>
        kNhL_StopCaptureKey = 14,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMHideKey = 15,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMMoveKey = 16,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMOpacityPlusKey = 17,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMOpacityMinusKey = 18,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMSizePlusKey = 19,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMSizeMinusKey = 20,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMSwitchOverlayPosKey = 21,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMAdjustOverlaySizeKey = 22,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMSwitchEnhancerKey = 23,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on a key code ID array
        /// cbData : sizeof(int) * nKeyCodeCount
        /// </summary>
        kNhL_SetSMActivateAudiodFilteringKey = 24,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on uint
        /// cbData : sizeof(int)
        /// </summary>
        kNhL_SetBarModel = 25,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on float
        /// cbData : sizeof(int)
        /// </summary>
        kNhL_SetBarOpacity = 26,
        /// <summary>
        /// dwData : NULL
        /// lpData : Pointer on RGB int array
        /// cbData : sizeof(int) * nColorComponent
        /// </summary>
        kNhL_SetBarColor = 27,
        /// <summary>
        /// dwData : NULL
        /// lpData : NULL
        /// cbData : 0
        /// </summary>
        kNhL_OpenSMConfig = 28,
        /// <summary>
        /// wParam : 0
        /// lParam : NULL
        /// </summary>
        kNhL_JackPlugged = 29,
        /// <summary>
        /// wParam : 0
        /// lParam : NULL
        /// </summary>
        kNhL_JackUnplugged = 30,

        // Names that the config windows' message hooks use. An alias keeps the number of the
        // member whose meaning and payload it shares.
        ENH_CMD_RESET_TITLE = kNhL_ResetWindowTitle,
        ENH_CMD_RELOAD_CONFIG = kNhL_Load,
        ENH_CMD_CHANGE_LOCALIZATION = kNhL_UpdateLocalization,
        CHANGE_LANGUAGE = kNhL_UpdateLocalization,
        SWITCH_SONICMAPPER = kNhL_SetSMState,
        ENH_CMD_SWITCH_APDETECTED = kNhL_SetGame,
        ENH_CMD_SWITCH_OPACITY = kNhL_SetSMOpacity,
        ENH_CMD_SWITCH_POSITION = kNhL_SetSMPosition,
        ENH_CMD_SWITCH_SIZE = kNhL_SetSMSize,
        ENH_CMD_SWITCH_ENHANCER = kNhL_SetSMNextEnhancer,
        ENH_CMD_SWITCH_AUDIO_FILTERING_ENHANCER = kNhL_SetSMToggleAudioEnhancerState,
        ENH_CMD_UPDATE_HIDE_SHORTCUT = kNhL_SetSMHideKey,
        ENH_CMD_UPDATE_PLUS_OPACITY_SHORTCUT = kNhL_SetSMOpacityPlusKey,
        ENH_CMD_UPDATE_MINUS_OPACITY_SHORTCUT = kNhL_SetSMOpacityMinusKey,
        ENH_CMD_UPDATE_POSITION_SHORTCUT = kNhL_SetSMSwitchOverlayPosKey,
        ENH_CMD_UPDATE_RESIZE_SHORTCUT = kNhL_SetSMAdjustOverlaySizeKey,
        ENH_CMD_UPDATE_ENHANCER_SHORTCUT = kNhL_SetSMSwitchEnhancerKey,
        /// <summary>
        /// lpData : a pointer on the captured key, four ints
        /// cbData : 16
        /// </summary>
        ENH_CMD_SET_SHORTCUT = 31,
        /// <summary>
        /// lpData : a pointer on a bool
        /// cbData : 4 (the bool state value)
        /// </summary>
        ENH_CMD_SWITCH_AUDIO_FILTERING = 32,
        /// <summary>
        /// lpData : a pointer on a bool
        /// cbData : 4 (the bool state value)
        /// </summary>
        ENH_CMD_ACTIVATE_AUDIO_FILTERING = 33,
    }

    /// <summary>
    /// Values run from 0 to 9 in declaration order and are sent as numbers by DisplayEnhancer, so
    /// inserting a member shifts every later value. kEnh_NumEnhancers is the count, 10, and not an
    /// enhancer.
    /// </summary>
    public enum EEnhancer
    {
        kEnh_FullRange = 0,
        kEnh_LowRange,
        kEnh_MidRange,
        kEnh_HighRange,
        kEnh_Pathfinder,
        kEnh_Sentinel,
        kEnh_Gun,
        kEnh_Bomb,
        kEnh_Voice,
        kEnh_AllThreats,
        kEnh_NumEnhancers
    }

    /// <summary>
    /// GetCurrentLanguage returns these values from the registry without checking them against this
    /// list.
    /// </summary>
    public enum ELanguage
    {
        /// <summary>
        /// Language codes step by 100. They are the numbers stored under the registry value "lang".
        /// </summary>
        kLang_en = 1000,    // english
        kLang_fr = 1100,    // french
        kLang_de = 1200,    // german
        kLang_zhS = 1300,    // chinese simplified
        kLang_zhT = 1400,    // chinese traditional
        kLang_it = 1500,    // italian
        kLang_ja = 1600,    // japanese
        kLang_ko = 1700,    // korean
        kLang_ru = 1800,    // russian
        kLang_da = 1900,    // danish
        kLang_nl = 2000,    // dutch
        kLang_hu = 2100,    // hungarian
        kLang_pl = 2200,    // polish
        kLang_pt = 2300,    // portugese
        kLang_ro = 2400,    // romanian
        kLang_sl = 2500,    // slovene
        kLang_es = 2600,    // spanish
        kLang_sv = 2700,    // swedish
        kLang_tr = 2800,    // turkey
        kLang_uk = 2900,    // ukraine

        /// <summary>
        /// This is the count of languages, not a language code. It lies outside the code range, so
        /// GetLocXAML maps it to en-US.
        /// </summary>
        kLang_Num = 20,
    }
}
