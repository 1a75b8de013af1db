using System.Configuration;
using System.Windows.Media;

namespace ChromaAlerts.Properties
{
    /// <summary>
    /// User-scoped store of the alert reactions, as the settings designer writes it; AlertsSettings
    /// loads, saves and resets it.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so that several threads can use its property
        /// store at once.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Each indexer key must equal its property name, because settings are stored and looked up
        /// under that name. When no stored value exists, the default string is converted to the
        /// property's type.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Yellow")]
        public Color FollowColor { get => (Color)this["FollowColor"]; set => this["FollowColor"] = value; }

        /// <summary>
        /// Read as #AARRGGBB, so the alpha is FF and the color is fully opaque.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("#FF6441A5")]
        public Color SubColor { get => (Color)this["SubColor"]; set => this["SubColor"] = value; }

        [UserScopedSetting, DefaultSettingValue("Red")]
        public Color DonationColor { get => (Color)this["DonationColor"]; set => this["DonationColor"] = value; }

        [UserScopedSetting, DefaultSettingValue("Blue")]
        public Color HostColor { get => (Color)this["HostColor"]; set => this["HostColor"] = value; }

        [UserScopedSetting, DefaultSettingValue("White")]
        public Color BitsColor { get => (Color)this["BitsColor"]; set => this["BitsColor"] = value; }

        /// <summary>
        /// Every event kind reacts by default except chat, and all the Wave switches start off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FollowReaction { get => (bool)this["FollowReaction"]; set => this["FollowReaction"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool SubReaction { get => (bool)this["SubReaction"]; set => this["SubReaction"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DonationReaction { get => (bool)this["DonationReaction"]; set => this["DonationReaction"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool HostReaction { get => (bool)this["HostReaction"]; set => this["HostReaction"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool BitsReaction { get => (bool)this["BitsReaction"]; set => this["BitsReaction"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ChatReaction { get => (bool)this["ChatReaction"]; set => this["ChatReaction"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FollowWave { get => (bool)this["FollowWave"]; set => this["FollowWave"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SubWave { get => (bool)this["SubWave"]; set => this["SubWave"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DonationWave { get => (bool)this["DonationWave"]; set => this["DonationWave"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool HostWave { get => (bool)this["HostWave"]; set => this["HostWave"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool BitsWave { get => (bool)this["BitsWave"]; set => this["BitsWave"] = value; }

        /// <summary>
        /// FlashSpeed and FlashTimes drive the alert flashes; the prompter keeps its own pair in
        /// VoiceSettings.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("300")]
        public int FlashSpeed { get => (int)this["FlashSpeed"]; set => this["FlashSpeed"] = value; }

        [UserScopedSetting, DefaultSettingValue("5")]
        public int FlashTimes { get => (int)this["FlashTimes"]; set => this["FlashTimes"] = value; }

        /// <summary>
        /// The chat effect sources as one XML string; empty, AlertsSettings uses its built-in ones.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ChatEffectSources { get => (string)this["ChatEffectSources"]; set => this["ChatEffectSources"] = value; }
    }
}
