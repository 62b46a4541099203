/*
 * Reads the activation state and profile name of one Mobile Broadband connection and, when it is
 * activated, finds when its final connectivity interval began. The constructor calls Reflash. For
 * an activated connection it then blocks while Windows lists WWAN connection profiles, keeps the
 * one whose adapter and name match, and starts an asynchronous interval query on it. Results go
 * into the shared _resp field, which Reflash updates and returns by value. The start time written
 * by the interval handler therefore appears only in later Reflash results.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using NLog;
using System.Threading;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using System.Windows;

namespace RenbeLia.MBN
{
    public class MbnGetConnectState
    {
        private string InterfaceID;
        private MbnApi.MbnConnectionManager m_mbnConnectMgr;

        /// <summary>
        /// resp struct
        /// </summary>
        public struct MbnResp
        {
            /// <summary>
            /// error
            /// </summary>
            public ENUM_ERROR_REASON status;
            /// <summary>
            /// Connection state
            /// </summary>
            public MbnApi.MBN_ACTIVATION_STATE eConnectState;
            /// <summary>
            /// Profile name reported by GetConnectionState. It is also used to pick the matching
            /// Windows connection profile.
            /// </summary>
            public string strProfileName;
            /// <summary>
            /// Start of the final connectivity interval found for the profile. It stays
            /// DateTimeOffset.MinValue until the interval query completes with data.
            /// </summary>
            public DateTimeOffset duration_start_time;
        }

        /// <summary>
        /// Connection profile
        /// </summary>
        private Windows.Networking.Connectivity.ConnectionProfile _connectionprofile;
        /// <summary>
        /// Response
        /// </summary>
        private MbnResp _resp;

        /// <summary>
        /// Call GetNetworkProfiles flag
        /// </summary>
        private uint _flag_get_profiles;

        /// <summary>
        /// Get Profile Name
        /// </summary>
        /// <param name="asyncInfo">async info</param>
        /// <param name="asyncStatus">async info status</param>
        private void _GetNetworkProfiles(IAsyncOperation<IReadOnlyList<ConnectionProfile>> asyncInfo, AsyncStatus asyncStatus)
        {
            // Only a completed operation is scanned. On any other status the scan is skipped, but
            // the flag is still cleared below, so the waiting constructor resumes once this
            // handler runs.
            if (asyncStatus == AsyncStatus.Completed)
            {
                IReadOnlyList<ConnectionProfile> profiles = asyncInfo.GetResults();
                if (profiles.Count == 0)
                {
                    _flag_get_profiles = 0;
                    return;
                }

                foreach (var profile in profiles)
                {
                    // A profile matches when its adapter GUID, formatted with braces and
                    // upper-cased, equals InterfaceID upper-cased, and its name equals the
                    // connection's profile name ignoring case. InterfaceID must therefore include
                    // the braces to match. The first match is kept.
                    if (profile.NetworkAdapter != null && (string.Compare(profile.NetworkAdapter.NetworkAdapterId.ToString("B").ToUpper(), InterfaceID.ToUpper()) == 0) && (string.Compare(profile.ProfileName?.ToUpper(), _resp.strProfileName?.ToUpper()) == 0))
                    {
                        _connectionprofile = profile;
                        break;
                    }
                }
            }
            _flag_get_profiles = 0;
        }

        public MbnGetConnectState(MbnApi.MbnConnectionManager _m_mbnConnectMgr, string _InterfaceID)
        {
            m_mbnConnectMgr = _m_mbnConnectMgr;
            InterfaceID = _InterfaceID;
            // Defaults for the fields that Reflash leaves untouched when it fails early.
            _resp.eConnectState = MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_NONE;
            _resp.strProfileName = "";
            _resp.duration_start_time = DateTimeOffset.MinValue;
            // Reflash fills _resp in place and returns a copy, so this assignment stores the same
            // values back.
            _resp = Reflash();

            if (_resp.eConnectState == MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
            {
                ConnectionProfileFilter filter = new ConnectionProfileFilter();
                // Restricting the search to WWAN profiles keeps other adapters' profiles out of
                // the match.
                filter.IsWwanConnectionProfile = true;
                _flag_get_profiles = 1;
                NetworkInformation.FindConnectionProfilesAsync(filter).Completed = this._GetNetworkProfiles;
                // Polls every 50 ms until _GetNetworkProfiles clears the flag, so the code below
                // does not run before _connectionprofile is settled.
                while( _flag_get_profiles == 1)
                {
                    System.Threading.Thread.Sleep(50);
                }

                if (_connectionprofile != null)
                {
                    logger.Info("Connection Manager: profile {0} in used", _connectionprofile.ProfileName);
                    NetworkUsageStates usageStates = new NetworkUsageStates();
                    usageStates.Roaming = TriStates.DoNotCare;
                    usageStates.Shared = TriStates.DoNotCare;
                    // Asks for intervals from midnight 62 days before today up to now, with
                    // roaming and sharing not filtering anything. The handler runs later, possibly
                    // after the constructor has returned.
                    _connectionprofile.GetConnectivityIntervalsAsync(DateTime.Today.AddDays(-62), DateTime.Now, usageStates).Completed=GetConnectivityIntervalsAsyncHandler;
                }
                else
                {
                    logger.Error("Connection Manager: No profile found!");
                }
            }
        }

        /// <summary>
        /// Reflash
        /// </summary>
        /// <returns>result</returns>
        public MbnResp Reflash()
        {
            // Status is reset on every call. State, profile name and start time carry over from
            // earlier calls unless they are overwritten.
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                MbnApi.IMbnConnectionManager imbnConnMgr = m_mbnConnectMgr;
                if (imbnConnMgr == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // If no connection matches this interface, the previous state values are returned
                // with ERR_NULL_POINT.
                MbnApi.IMbnConnection imbnConnection = getimbnConnection(imbnConnMgr);
                if (imbnConnection == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // The out arguments write straight into the _resp fields.
                imbnConnection.GetConnectionState(out _resp.eConnectState,out _resp.strProfileName);
                String strResp;
                strResp = "";
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("ConnectState: {0}", _resp.eConnectState.ToString()) + Environment.NewLine;
                strResp = strResp + String.Format("ProfileName: {0}", _resp.strProfileName) + Environment.NewLine;

                imbnConnection = null;
                imbnConnMgr = null;
            }
            catch (Exception ex)
            {
                Marshal.GetHRForException(ex);
                _resp.status = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }

            return _resp;
        }

        /// <summary>
        /// get imbnConnection point
        /// </summary>
        /// <param name="imbnConnMgr">imbnConnMgr</param>
        /// <returns>imbnConnection point</returns>
        private MbnApi.IMbnConnection getimbnConnection(MbnApi.IMbnConnectionManager imbnConnMgr)
        {
            MbnApi.IMbnConnection imbnConnection = null;

            try
            {
                // The connection array comes back untyped. If it is not an IMbnConnection array,
                // the cast yields null and no connection is returned.
                MbnApi.IMbnConnection[] arrImbnConn = imbnConnMgr.GetConnections() as MbnApi.IMbnConnection[];
                if (arrImbnConn == null)
                {
                    return imbnConnection;
                }

                foreach (MbnApi.IMbnConnection iColMbnConnection in arrImbnConn)
                {
                    // Takes the first connection whose InterfaceID compares equal to this
                    // object's. If none matches, the result stays null.
                    if (iColMbnConnection.InterfaceID.CompareTo(this.InterfaceID) != 0)
                    {
                        continue;
                    }
                    else
                    {
                        imbnConnection = iColMbnConnection;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Marshal.GetHRForException(ex);
                // Exceptions during enumeration are swallowed and reach Reflash as a null
                // connection.
                return imbnConnection;
            }

            return imbnConnection;
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Async profile connection usage
        /// </summary>
        /// <param name="asyncInfo">async info</param>
        /// <param name="asyncStatus">Async info status</param>
        private void GetConnectivityIntervalsAsyncHandler(IAsyncOperation<IReadOnlyList<ConnectivityInterval>> asyncInfo, AsyncStatus asyncStatus)
        {
            if (asyncStatus == AsyncStatus.Completed)
            {
                try
                {
                    IReadOnlyList<ConnectivityInterval> intervalsList = asyncInfo.GetResults();
                    if (intervalsList==null)
                    {
                        return;
                    }

                    // Takes the last element of the list. An empty list makes the index -1, which
                    // throws and is swallowed by the empty catch, leaving the start time
                    // unchanged.
                    ConnectivityInterval lastConnectivityInterval = intervalsList[intervalsList.Count - 1];
                    _resp.duration_start_time = lastConnectivityInterval.StartTime;
                }
                catch
                {

                }
            }
        }
    }
}
