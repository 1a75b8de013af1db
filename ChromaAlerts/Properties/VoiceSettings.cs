using System.Collections.Generic;
using System.Configuration;
using System.Windows.Input;
using System.Windows.Media;

namespace ChromaAlerts.Properties
{
    /// <summary>
    /// User-scoped store of the prompter's settings, as the settings designer writes it.
    /// </summary>
    internal sealed class VoiceSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so that several threads can use it.
        /// </summary>
        public static VoiceSettings Default { get; } = (VoiceSettings)Synchronized(new VoiceSettings());

        [UserScopedSetting, DefaultSettingValue("Red")]
        public Color VoiceColor { get => (Color)this["VoiceColor"]; set => this["VoiceColor"] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int VoiceThreshold { get => (int)this["VoiceThreshold"]; set => this["VoiceThreshold"] = value; }

        [UserScopedSetting, DefaultSettingValue("5")]
        public int VoiceTime { get => (int)this["VoiceTime"]; set => this["VoiceTime"] = value; }

        /// <summary>
        /// These are separate from the alert flash settings: 10 and 10 here, against 300 and 5
        /// there.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("10")]
        public int VoiceFlashSpeed { get => (int)this["VoiceFlashSpeed"]; set => this["VoiceFlashSpeed"] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int VoiceFlashTimes { get => (int)this["VoiceFlashTimes"]; set => this["VoiceFlashTimes"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool VoiceWave { get => (bool)this["VoiceWave"]; set => this["VoiceWave"] = value; }

        /// <summary>
        /// The prompter's reaction starts off, unlike most alert reactions.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool VoiceReaction { get => (bool)this["VoiceReaction"]; set => this["VoiceReaction"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool VoiceNotifyOnce { get => (bool)this["VoiceNotifyOnce"]; set => this["VoiceNotifyOnce"] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string VoiceDevice { get => (string)this["VoiceDevice"]; set => this["VoiceDevice"] = value; }

        /// <summary>No default: an unset hotkey reads as null.</summary>
        [UserScopedSetting]
        public List<Key> VoiceHotKey { get => (List<Key>)this["VoiceHotKey"]; set => this["VoiceHotKey"] = value; }
    }
}
