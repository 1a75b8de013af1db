/*
 * Contract for an alert service. Consumers subscribe to the five alert events and the log, chat,
 * state and token events, then call Init with a saved token or Start, and call Stop to end.
 */
using ChromaAlerts.APIs.Common;
using System;
using System.Threading.Tasks;

namespace ChromaAlerts.APIs.Services
{

    public interface IStreamEventApi
    {
        event EventHandler<StreamFollow> Follow;
        event EventHandler<StreamHost> Host;
        event EventHandler<StreamBit> Bit;
        event EventHandler<StreamDonation> Donation;
        event EventHandler<StreamSubscribe> Subscribe;

        event EventHandler<string> Log;
        event EventHandler<IRCPrivMessage> ChatMessage;
        event EventHandler<ServiceState> StateChanged;
        event EventHandler<OAuthToken> StoreToken;

        bool isAuthenticated { get; set; }
        ServiceState State { get; set; }
        Task Login();
        Task Start();
        void Stop();
        Task Init(OAuthToken token);
    }

    /// <summary>
    /// StreamLabs sets Disabled when a saved token fails and Authenticated once Start gets past
    /// login.
    /// </summary>
    public enum ServiceState
    {
        Disabled,
        Unauthenticated,
        Authenticated
    }
}
