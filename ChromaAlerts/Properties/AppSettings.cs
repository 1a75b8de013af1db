using System.Configuration;

namespace ChromaAlerts.Properties
{
    /// <summary>
    /// User-scoped store of the window option and of the services' tokens, kept apart from the
    /// alert settings so that resetting those leaves it as it is.
    /// </summary>
    internal sealed class AppSettings : ApplicationSettingsBase
    {
        public static AppSettings Default { get; } = (AppSettings)Synchronized(new AppSettings());

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool MinimizeToTray { get => (bool)this["MinimizeToTray"]; set => this["MinimizeToTray"] = value; }

        /// <summary>The StreamLabs OAuth token as JSON, read back with new OAuthToken(json).</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string StreamLabsToken { get => (string)this["StreamLabsToken"]; set => this["StreamLabsToken"] = value; }

        /// <summary>The Twitch OAuth token as JSON, read back with new OAuthToken(json).</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string TwitchToken { get => (string)this["TwitchToken"]; set => this["TwitchToken"] = value; }
    }
}
