using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ChromaAlerts.APIs;
using ChromaAlerts.APIs.Services;
using ChromaAlerts.APIs.Services.StreamLabs;
using ChromaAlerts.APIs.Services.Twitch;
using ChromaAlerts.Effects;
using ChromaAlerts.Models;
using ChromaAlerts.Properties;
using Corale.Colore.Core;
using Newtonsoft.Json;
using Prism.Mvvm;
using Color = System.Windows.Media.Color;

namespace ChromaAlerts.Services
{
    /// <summary>
    /// Joins the services, the settings and the effects: alerts and chat messages from the
    /// services, and the prompter's notification, become effects on the Chroma devices. Effects
    /// play one after another on a background worker, in the order they come.
    /// </summary>
    public class TwitchAlertsBackend : BindableBase
    {
        private readonly AlertsSettings settings;
        private readonly BlockingCollection<IEffect> effects = new BlockingCollection<IEffect>();
        // The log is bound to the window, so it changes only on the thread that created it.
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private AnimationTask<TestEffect> testEffect;
        private ServiceState streamLabsState;
        private ServiceState twitchChatState;

        public StreamLabs StreamLabs { get; } = new StreamLabs();
        public TwitchChat TwitchChat { get; } = new TwitchChat();
        public ObservableCollection<string> Log { get; } = new ObservableCollection<string>();

        public ServiceState StreamLabsState { get => streamLabsState; set => SetProperty(ref streamLabsState, value); }
        public ServiceState TwitchChatState { get => twitchChatState; set => SetProperty(ref twitchChatState, value); }

        public TwitchAlertsBackend(AlertsSettings settings)
        {
            this.settings = settings;
            new Thread(PlayEffects) { IsBackground = true }.Start();

            StreamLabs.StateChanged += (sender, state) => StreamLabsState = state;
            TwitchChat.StateChanged += (sender, state) => TwitchChatState = state;
            Listen(StreamLabs, AppSettings.Default.StreamLabsToken, token => AppSettings.Default.StreamLabsToken = token);
            Listen(TwitchChat, AppSettings.Default.TwitchToken, token => AppSettings.Default.TwitchToken = token);
        }

        /// <summary>
        /// Joins one service to the effects and the log, then resumes it from its stored token; an
        /// empty token leaves it Disabled until Connect.
        /// </summary>
        private void Listen(IStreamEventApi service, string storedToken, Action<string> storeToken)
        {
            service.Follow += (sender, e) => Alert("Follow", e.Name, null, settings.FollowReaction, settings.FollowWave, settings.FollowColor);
            service.Subscribe += (sender, e) => Alert("Subscription", e.Name, null, settings.SubReaction, settings.SubWave, settings.SubColor);
            service.Donation += (sender, e) => Alert("Donation", e.UserName, e.Amount, settings.DonationReaction, settings.DonationWave, settings.DonationColor);
            service.Host += (sender, e) => Alert("Host", e.Source, null, settings.HostReaction, settings.HostWave, settings.HostColor);
            service.Bit += (sender, e) => Alert("Bits", e.UserName, e.Amount, settings.BitsReaction, settings.BitsWave, settings.BitsColor);
            service.ChatMessage += Service_ChatMessage;
            service.Log += (sender, text) => WriteLog(text);
            service.StoreToken += (sender, token) =>
            {
                storeToken(JsonConvert.SerializeObject(token));
                AppSettings.Default.Save();
            };

            Task.Run(() => service.Init(new OAuthToken(storedToken)));
        }

        private void Alert(string kind, string name, int? amount, bool reaction, bool wave, Color color)
        {
            WriteLog(kind + ": " + name + (amount.HasValue ? " (" + amount + ")" : ""));
            if (reaction)
                Play(wave, color, settings.FlashSpeed, settings.FlashTimes);
        }

        private void Service_ChatMessage(object sender, IRCPrivMessage message)
        {
            if (!settings.ChatReaction)
                return;

            // Every source is asked, as ChatMessageLines counts each line it sees.
            foreach (var source in settings.EffectSource.ToList())
            {
                if (source.Matches(message))
                    Play(false, source.Color, settings.FlashSpeed, settings.FlashTimes);
            }
        }

        public void TriggerVoiceNotification()
        {
            WriteLog("Prompter: no voice for " + settings.VoiceTime + " seconds.");
            Play(settings.VoiceWave, settings.VoiceColor, settings.VoiceFlashSpeed, settings.VoiceFlashTimes);
        }

        /// <summary>
        /// Queues the wave, or a flash of the colour; a wave lasts as long as the flash would, each
        /// flash being off and on for speed ms.
        /// </summary>
        private void Play(bool wave, Color color, int speed, int times)
        {
            effects.Add(wave ? (IEffect)new RealWaveEffect(times * 2 * speed) : new FlashEffect(color, speed, times));
        }

        private void PlayEffects()
        {
            foreach (var effect in effects.GetConsumingEnumerable())
                effect.Play(Chroma.Instance);
        }

        public void WriteLog(string text)
        {
            var line = DateTime.Now.ToLongTimeString() + " " + text;
            dispatcher.BeginInvoke(new Action(() => Log.Add(line)));
        }

        /// <summary>
        /// Plays the test effect of the text over and over until StopTestEffect.
        /// </summary>
        public void StartTestEffect(string text)
        {
            StopTestEffect();
            try
            {
                testEffect = new AnimationTask<TestEffect>(new TestEffect(text), Chroma.Instance);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                WriteLog("Test effect \"" + text + "\": " + ex.Message);
                return;
            }
            testEffect.Start();
        }

        public void StopTestEffect()
        {
            testEffect?.Stop();
            testEffect = null;
        }
    }
}
