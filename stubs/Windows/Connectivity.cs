// Stand-in for the WinRT connectivity API (Windows.Foundation, Windows.Foundation.Collections,
// Windows.Networking.Connectivity): only the types and members the project uses. Its WWAN
// connection profiles, data plan, connected intervals and usage come from the simulated modem of
// stubs/MbnApi (StandInModem).
using MbnApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3,
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    /// <summary>An operation whose result is ready; setting Completed calls the handler at once.</summary>
    public class CompletedOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult result;
        private AsyncOperationCompletedHandler<TResult> completed;

        public CompletedOperation(TResult result)
        {
            this.result = result;
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return completed; }
            // WinRT lets Completed be assigned only once and fails a second assignment; this stub
            // accepts every assignment and calls each new handler at once.
            set
            {
                completed = value;
                completed?.Invoke(this, AsyncStatus.Completed);
            }
        }

        public TResult GetResults() => result;
    }
}

namespace Windows.Foundation.Collections
{
    /// <summary>The read-only list the WinRT calls hand back.</summary>
    public class VectorView<T> : ReadOnlyCollection<T>
    {
        public VectorView(IList<T> items) : base(items)
        {
        }
    }
}

namespace Windows.Networking.Connectivity
{
    using Windows.Foundation;
    using Windows.Foundation.Collections;

    public enum TriStates
    {
        DoNotCare = 0,
        No = 1,
        Yes = 2,
    }

    public enum DataUsageGranularity
    {
        PerMinute = 0,
        PerHour = 1,
        PerDay = 2,
        Total = 3,
    }

    public struct NetworkUsageStates
    {
        public TriStates Roaming;
        public TriStates Shared;
    }

    public class ConnectionProfileFilter
    {
        public bool IsWwanConnectionProfile { get; set; }
    }

    public class NetworkAdapter
    {
        public Guid NetworkAdapterId { get; set; }
    }

    public class DataPlanStatus
    {
        public uint? DataLimitInMegabytes { get; set; }
        public DateTimeOffset? NextBillingCycle { get; set; }
    }

    public class ConnectivityInterval
    {
        public DateTimeOffset StartTime { get; set; }
        public TimeSpan ConnectionDuration { get; set; }
    }

    public class NetworkUsage
    {
        public ulong BytesSent { get; set; }
        public ulong BytesReceived { get; set; }
        public TimeSpan ConnectionDuration { get; set; }
    }

    public static class NetworkInformation
    {
        /// <summary>One WWAN profile per profile of the modem, on the modem's adapter.</summary>
        public static IAsyncOperation<IReadOnlyList<ConnectionProfile>> FindConnectionProfilesAsync(ConnectionProfileFilter pProfileFilter)
        {
            StandInModem modem = StandInModem.Current;
            List<ConnectionProfile> found = new List<ConnectionProfile>();
            lock (modem)
            {
                if (pProfileFilter.IsWwanConnectionProfile && modem.present)
                    found.AddRange(modem.profiles.Select(p => new ConnectionProfile(modem, StandInModem.ProfileName(p))));
            }
            return new CompletedOperation<IReadOnlyList<ConnectionProfile>>(new VectorView<ConnectionProfile>(found));
        }
    }

    public class ConnectionProfile
    {
        private readonly StandInModem modem;

        public ConnectionProfile(StandInModem modem, string name)
        {
            this.modem = modem;
            ProfileName = name;
            NetworkAdapter = new NetworkAdapter { NetworkAdapterId = Guid.Parse(modem.interfaceId) };
        }

        public string ProfileName { get; }

        public NetworkAdapter NetworkAdapter { get; }

        public DataPlanStatus GetDataPlanStatus()
        {
            return new DataPlanStatus { DataLimitInMegabytes = modem.dataLimitMB, NextBillingCycle = modem.nextBillingCycle };
        }

        public IAsyncOperation<IReadOnlyList<ConnectivityInterval>> GetConnectivityIntervalsAsync(DateTimeOffset startTime, DateTimeOffset endTime, NetworkUsageStates states)
        {
            List<ConnectivityInterval> intervals = new List<ConnectivityInterval>();
            lock (modem)
            {
                foreach (StandInModem.Session s in modem.sessions.Where(x => x.profile == ProfileName))
                {
                    DateTime end = s.end ?? DateTime.Now;
                    if (end > startTime && s.start < endTime)
                        intervals.Add(new ConnectivityInterval { StartTime = s.start, ConnectionDuration = end - s.start });
                }
            }
            return new CompletedOperation<IReadOnlyList<ConnectivityInterval>>(new VectorView<ConnectivityInterval>(intervals));
        }

        /// <summary>The modem's traffic rates over this profile's connected time in the window.</summary>
        public IAsyncOperation<IReadOnlyList<NetworkUsage>> GetNetworkUsageAsync(DateTimeOffset startTime, DateTimeOffset endTime, DataUsageGranularity granularity, NetworkUsageStates states)
        {
            modem.Usage(ProfileName, startTime.LocalDateTime, endTime.LocalDateTime, out ulong sent, out ulong received);
            NetworkUsage usage = new NetworkUsage { BytesSent = sent, BytesReceived = received, ConnectionDuration = endTime - startTime };
            return new CompletedOperation<IReadOnlyList<NetworkUsage>>(new VectorView<NetworkUsage>(new[] { usage }));
        }
    }
}
