// Stand-in for Windows' mobile-broadband (MBN) service with one simulated modem. It is not the
// Windows service: the modem's state is read from modem.json (next to the program) or from the
// file named by MBN_STANDIN_FILE, and every manager class of this folder works on that one state.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

namespace MbnApi
{
    /// <summary>
    /// The simulated modem: its state, the advised event sinks, and the asynchronous completions.
    /// </summary>
    public class StandInModem
    {
        private static StandInModem current;
        private static readonly object loadLock = new object();

        public string interfaceId;
        public bool present = true;
        public MBN_READY_STATE readyState;
        public MBN_RADIO hardwareRadio;
        public MBN_RADIO softwareRadio;
        public MBN_INTERFACE_CAPS capability;
        public string subscriberID;
        public string simIccID;
        public string[] telephoneNumbers = new string[0];
        public MBN_PROVIDER homeProvider;
        public MBN_REGISTER_STATE registerState;
        public MBN_REGISTER_MODE registerMode;
        public string providerID;
        public uint currentDataClass;
        public uint signalStrength;
        public MBN_PROVIDER[] visibleProviders = new MBN_PROVIDER[0];
        public List<string> profiles = new List<string>();
        public MBN_ACTIVATION_STATE connectionState;
        public string connectedProfile = "";
        public List<Session> sessions = new List<Session>();
        public uint? dataLimitMB;
        public DateTimeOffset nextBillingCycle;
        public double txBytesPerSecond;
        public double rxBytesPerSecond;
        public QmiValues qmi = new QmiValues();
        /// <summary>Completions come before the call that asked for them returns, as from a device that outruns its caller.</summary>
        public bool answersAtOnce;

        [JsonIgnore] public DateTime lastScan = DateTime.MinValue;
        [JsonIgnore] public bool commandSessionOpen;
        private readonly List<KeyValuePair<Guid, object>> sinks = new List<KeyValuePair<Guid, object>>();
        private uint lastRequestId;
        private uint lastCookie;

        /// <summary>A connected period of one profile; end is null while it lasts.</summary>
        public class Session
        {
            public string profile;
            public double startMinutesAgo;
            public double? endMinutesAgo;
            [JsonIgnore] public DateTime start;
            [JsonIgnore] public DateTime? end;
        }

        /// <summary>The values the modem's QMI services answer with.</summary>
        public class QmiValues
        {
            public string modelId = "";
            public string hardwareRev = "";
            public string esn = "";
            public string imei = "";
            public string meid = "";
            public string imeisvSvn = "";
            public uint cellId;
            public ushort tac;
            public ushort band;
            public ushort pccBand;
            public ushort sccBand;
            public bool carrierAggregation;
            public sbyte rssi;
            public sbyte rsrq;
            public short rsrp;
            public short snrTenths;
            public int sccRsrqTenths;
            public ushort sccSnr;
            public int sccRxPowerTenths;
            public int sccRsrpTenths;
            public Slot[] slots = new Slot[0];
            public int activeSlot = 1;
            [JsonIgnore] public Dictionary<byte, byte> lastClientId = new Dictionary<byte, byte>();
        }

        public class Slot
        {
            public uint cardState;
            public string iccid = "";
        }

        /// <summary>The modem every manager of the stand-in works on.</summary>
        public static StandInModem Current
        {
            get
            {
                lock (loadLock)
                {
                    if (current == null)
                        current = Load();
                    return current;
                }
            }
        }

        /// <summary>Reads the state file again, as if the modem were new.</summary>
        public static void Reload()
        {
            lock (loadLock)
            {
                current = Load();
            }
        }

        private static StandInModem Load()
        {
            string path = Environment.GetEnvironmentVariable("MBN_STANDIN_FILE");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modem.json");
            StandInModem modem = JsonConvert.DeserializeObject<StandInModem>(File.ReadAllText(path));
            DateTime now = DateTime.Now;
            foreach (Session s in modem.sessions)
            {
                s.start = now.AddMinutes(-s.startMinutesAgo);
                s.end = s.endMinutesAgo.HasValue ? now.AddMinutes(-s.endMinutesAgo.Value) : (DateTime?)null;
            }
            return modem;
        }

        public uint NextRequestId()
        {
            lock (sinks)
            {
                return ++lastRequestId;
            }
        }

        public uint Advise(Guid riid, object sink)
        {
            lock (sinks)
            {
                sinks.Add(new KeyValuePair<Guid, object>(riid, sink));
                return ++lastCookie;
            }
        }

        /// <summary>
        /// Runs the change on another thread a little after the call that asked for it has
        /// returned (at once when answersAtOnce), then gives the event to every sink advised for T,
        /// as a device does.
        /// </summary>
        public void Later<T>(Action change, Action<T> raise) where T : class
        {
            if (answersAtOnce)
            {
                lock (this)
                {
                    change?.Invoke();
                }
                Raise(raise);
                return;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(150);
                lock (this)
                {
                    change?.Invoke();
                }
                Raise(raise);
            });
        }

        public void Raise<T>(Action<T> raise) where T : class
        {
            List<T> targets;
            lock (sinks)
            {
                targets = sinks.Where(s => s.Key == typeof(T).GUID).Select(s => s.Value as T).Where(s => s != null).ToList();
            }
            foreach (T sink in targets)
                raise(sink);
        }

        /// <summary>Takes the modem away, as when it is unplugged.</summary>
        public void Unplug()
        {
            IMbnInterface gone = new StandInInterface(this);
            Later<IMbnInterfaceManagerEvents>(() => present = false, s => s.OnInterfaceRemoval(gone));
        }

        /// <summary>Brings the modem back; it arrives and reports its ready state.</summary>
        public void PlugIn()
        {
            IMbnInterface back = new StandInInterface(this);
            Later<IMbnInterfaceManagerEvents>(() => present = true, s => s.OnInterfaceArrival(back));
            Later<IMbnInterfaceEvents>(null, s => s.OnReadyStateChange(back));
        }

        public static string ProfileName(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.GetElementsByTagName("Name")[0].InnerText;
        }

        public int FindProfile(string name)
        {
            return profiles.FindIndex(p => ProfileName(p) == name);
        }

        /// <summary>Bytes sent and received by a profile's sessions within the window.</summary>
        public void Usage(string profile, DateTime from, DateTime to, out ulong sent, out ulong received)
        {
            double seconds = 0;
            lock (this)
            {
                foreach (Session s in sessions.Where(x => x.profile == profile))
                {
                    DateTime start = s.start > from ? s.start : from;
                    DateTime end = (s.end ?? DateTime.Now) < to ? (s.end ?? DateTime.Now) : to;
                    if (end > start)
                        seconds += (end - start).TotalSeconds;
                }
            }
            sent = (ulong)(seconds * txBytesPerSecond);
            received = (ulong)(seconds * rxBytesPerSecond);
        }

        public static COMException Failure(string message, uint hresult)
        {
            return new COMException(message, unchecked((int)hresult));
        }
    }
}
