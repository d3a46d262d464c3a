/*
 * Tracks whether the TestFlow server answers on its status route and when the jobs last synced,
 * through one shared instance whose property changes are announced through PropertyChanged.
 * Initialize sets the address, starts the timer on its first call only, and checks at once; the
 * timer then repeats the check every three seconds on a thread-pool thread. Both properties raise
 * the event only when their value actually changes.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;

namespace Ralsanex.TestFlow.Utility.Network
{
    /// <summary>
    /// Whether the TestFlow server answers (checked every few seconds once initialised) and when the
    /// jobs were last in sync with it.
    /// </summary>
    public class SynchronizationService : INotifyPropertyChanged
    {
        public static readonly string PropertyOnline = nameof(Online);
        public static readonly string PropertyLastSyncedDateTime = nameof(LastSyncedDateTime);

        /// <summary>
        /// In milliseconds; used for both the first timer delay and the period.
        /// </summary>
        private const int CheckPeriod = 3000;

        /// <summary>
        /// A short timeout, so a server that never answers counts as offline within five seconds
        /// instead of holding up a check.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        private readonly object syncRoot = new object();
        private string tfsServerAddress;
        private Timer timer;
        private bool online;
        private DateTime? lastSyncedDateTime;

        public static SynchronizationService Instance { get; } = new SynchronizationService();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Online
        {
            get { return online; }
            private set
            {
                if (online == value)
                    return;
                online = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyOnline));
            }
        }

        public DateTime? LastSyncedDateTime
        {
            get { return lastSyncedDateTime; }
            private set
            {
                if (lastSyncedDateTime == value)
                    return;
                lastSyncedDateTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyLastSyncedDateTime));
            }
        }

        public void Initialize(string tfsServerAddress)
        {
            lock (syncRoot)
            {
                this.tfsServerAddress = tfsServerAddress;
                // Later calls only change the address; the running timer uses it from its next
                // tick.
                if (timer == null)
                    timer = new Timer(_ => RefreshOnlineStatus(), null, CheckPeriod, CheckPeriod);
            }
            RefreshOnlineStatus();
        }

        /// <summary>
        /// Asks the TestFlow server at once whether it answers.
        /// </summary>
        public void RefreshOnlineStatus()
        {
            // Read once into a local, so a concurrent Initialize cannot change the address in the
            // middle of a check.
            var address = tfsServerAddress;
            var answered = false;
            // With no address, the service counts as offline and no request is sent.
            if (!string.IsNullOrEmpty(address))
            {
                try
                {
                    using (var response = Client.GetAsync(address.TrimEnd('/') + "/jobmanager/v1/status").GetAwaiter().GetResult())
                        answered = response.IsSuccessStatusCode;
                }
                catch (Exception)
                {
                    // Any failure, a timeout included, counts as offline.
                    answered = false;
                }
            }
            Online = answered;
        }

        public void ResetLastSyncedDateTime()
        {
            LastSyncedDateTime = null;
        }

        public void SetLastSyncedDateTime()
        {
            // Stored as UTC.
            LastSyncedDateTime = DateTime.UtcNow;
        }
    }
}
