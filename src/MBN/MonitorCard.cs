using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Foundation;
using Windows.Networking.Connectivity;

namespace RenbeLia.MBN
{
    /// <summary>
    /// Data usage of one modem interface, summed over its WWAN connection profiles from the
    /// WinRT network usage records.
    /// </summary>
    public class MonitorCard
    {
        private readonly string interface_id;

        public MonitorCard(string interfaceId)
        {
            interface_id = interfaceId;
        }

        /// <summary>Usage from the start of this hour until now.</summary>
        public DailyDataUsage GetDevCurrentHourUsage()
        {
            DateTime now = DateTime.Now;
            return GetUsage(now.Date.AddHours(now.Hour), now);
        }

        /// <summary>Usage of the whole hour before this one.</summary>
        public DailyDataUsage GetDevLastHourUsage()
        {
            DateTime hour = DateTime.Now.Date.AddHours(DateTime.Now.Hour);
            return GetUsage(hour.AddHours(-1), hour);
        }

        /// <summary>Usage within the window; its date is the window's start.</summary>
        public DailyDataUsage GetUsage(DateTime start, DateTime end)
        {
            DailyDataUsage usage = new DailyDataUsage { date = start };
            NetworkUsageStates states = new NetworkUsageStates { Roaming = TriStates.DoNotCare, Shared = TriStates.DoNotCare };
            IReadOnlyList<ConnectionProfile> profiles = Wait(NetworkInformation.FindConnectionProfilesAsync(new ConnectionProfileFilter { IsWwanConnectionProfile = true }));
            foreach (ConnectionProfile profile in profiles ?? new ConnectionProfile[0])
            {
                if (!string.Equals(profile.NetworkAdapter.NetworkAdapterId.ToString("B"), interface_id, StringComparison.OrdinalIgnoreCase))
                    continue;
                IReadOnlyList<NetworkUsage> records = Wait(profile.GetNetworkUsageAsync(start, end, DataUsageGranularity.Total, states));
                foreach (NetworkUsage record in records ?? new NetworkUsage[0])
                {
                    usage.ByteSent += record.BytesSent;
                    usage.ByteRecv += record.BytesReceived;
                }
            }
            return usage;
        }

        /// <summary>The operation's results, or null when it did not complete within 10 s.</summary>
        private static T Wait<T>(IAsyncOperation<T> operation) where T : class
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                AsyncStatus status = AsyncStatus.Started;
                operation.Completed = (info, s) => { status = s; done.Set(); };
                done.WaitOne(10000);
                return status == AsyncStatus.Completed ? operation.GetResults() : null;
            }
        }
    }
}
