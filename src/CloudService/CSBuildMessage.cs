/*
 * Collects modem measurements on timers and exchanges JSON with the report server over HTTP POST.
 * The constructor wires four System.Timers.Timer handlers. These run on thread-pool threads, so
 * SampleWanQuality and RecordPerformance append to lists guarded by their own
 * ReaderWriterLockSlim, and SendMessage later drains them. Keepalive replies pass through
 * RecvDecode, which sets current_state and UUID; those two fields decide whether SendMessage posts
 * and which uuid it carries. Nothing is sampled or sent until Start is called.
 */
using MbnApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RenbeLia.CloudService {
/// <summary>
/// Reports the modem to the cloud server: a keepalive every 30 s whose reply enables or disables
/// reporting, a WAN-quality sample every 10 s, a throughput record every minute, and every 90 s
/// one packet of all that (SendMessage).
/// </summary>
public partial class CSBuildMessage {
    /// <summary>
    /// Serialized whole as the send_message body. info is a dynamic ExpandoObject so that keys such
    /// as uuid can be left out, and checksum must be set before serialization for it to be
    /// included.
    /// </summary>
    public class SendMSGPacket
    {
        public dynamic info;
        public string sn;
        public DataTable data;
        public string checksum;
    }

    /// <summary>Throughput of one minute, in kbps.</summary>
    public class performance_record
    {
        public double tput_tx;
        public double tput_rx;
        public DateTime time;
    }

    public class wan_quality_scc
    {
        public string cband;
        public int rssi;
        public int rsrp;
        public double rsrq;
        public double sinr;
    }

    public class wan_quality_collection
    {
        /// <summary>
        /// ts holds Unix seconds in UTC, taken when the sample is recorded.
        /// </summary>
        public ulong ts;
        /// <summary>
        /// SendMessage emits lms only when it is positive, and rat only when it is non-empty.
        /// </summary>
        public int lms;
        public string rat;
        public ulong lcid;
        public ulong cid;
        public double rsrq;
        public ulong tac;
        public string mcc;
        public string bearer;
        public double sinr;
        public ulong plmn;
        public uint sigbar;
        public string mnc;
        public string cband;
        public int rssi;
        public int rsrp;
        /// <summary>
        /// scc is null unless carrier aggregation was reported; SendMessage adds the nested scc
        /// table only when scc is non-null.
        /// </summary>
        public wan_quality_scc scc;
        public wan_quality_scc scc2;
    }

    public class _wan_quality_wan
    {
        /// <summary>
        /// This field name is a placeholder that SendMessage rewrites to the key "1" in the JSON
        /// text.
        /// </summary>
        public _wan_adaptor_info _adaptor_1_adaptor_;
    }

    public class _wan_adaptor_info
    {
        public string type;
        public string name;
    }

    /// <summary>
    /// Parsed by name from the reply's "state" string. Reporting starts disabled, so nothing is
    /// posted by SendMessage until a reply enables it.
    /// </summary>
    public enum STATE_CLOUD
    {
        DISABLE_REPORTING,
        ENABLE_REPORTING,
    }

    private static Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// UUID stays empty until a reply supplies a non-empty uuid, and an empty uuid in a later reply
    /// does not clear it.
    /// </summary>
    private string UUID = "";
    private readonly string SN;
    private readonly string IMEI;
    private readonly string DEV_BANDWIDTH_HIST = "dev_bandwidth_hist";
    private readonly string DEV_USAGE = "dev_usage";
    private readonly string WAN_QUALITY = "wan_quality";

    /// <summary>
    /// Each lock guards one list, because timer callbacks on different pool threads add to and
    /// drain the lists concurrently.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock_performace = new ReaderWriterLockSlim();
    private readonly ReaderWriterLockSlim _lock_wan_monitoring = new ReaderWriterLockSlim();
    private readonly List<performance_record> last_performace_record_per_minute = new List<performance_record>();
    private readonly List<wan_quality_collection> last_90s_wan_monitoring = new List<wan_quality_collection>();

    private readonly MonitorCard monitor_card;
    private STATE_CLOUD current_state = STATE_CLOUD.DISABLE_REPORTING;

    private readonly System.Timers.Timer CS_KEEPALIVE_TIMER = new System.Timers.Timer(30000);
    private readonly System.Timers.Timer CS_WAN_QUALITY_TIMER = new System.Timers.Timer(10000);
    private readonly System.Timers.Timer CS_PERFORMANCE_TIMER = new System.Timers.Timer(60000);
    private readonly System.Timers.Timer CS_SEND_MESSAGE_TIMER = new System.Timers.Timer(90000);

    private readonly string server_address;
    private readonly QMI_TASK qmi_task;
    private readonly MbnGetRegisterState register_state;
    private readonly MbnGetCurrentDataClass data_class;
    private readonly MbnGetSignalStrength signal_strength;

    public CSBuildMessage(string serverAddress, string sn, MbnInterfaceManager mbnInterfaceMgr, string interfaceId, QMI_TASK qmiTask)
    {
        // Trimming the trailing '/' keeps paths that start with '/' from producing a double slash,
        // as in "...//rest/keepalive".
        server_address = serverAddress.TrimEnd('/');
        SN = sn;
        qmi_task = qmiTask;
        // A null device id becomes "", so keepalive sends an empty string rather than null and the
        // checksum input still ends with a string.
        IMEI = new MbnGetInterfaceCapability(mbnInterfaceMgr, interfaceId).Reflash().eInterfaceCap.deviceID ?? "";
        monitor_card = new MonitorCard(interfaceId);
        register_state = new MbnGetRegisterState(mbnInterfaceMgr, interfaceId);
        data_class = new MbnGetCurrentDataClass(mbnInterfaceMgr, interfaceId);
        signal_strength = new MbnGetSignalStrength(mbnInterfaceMgr, interfaceId);

        // Elapsed handlers run on the thread pool, so SendMessage can overlap with sampling; the
        // list locks cover that overlap.
        CS_KEEPALIVE_TIMER.Elapsed += (s, e) => Keepalive();
        CS_WAN_QUALITY_TIMER.Elapsed += (s, e) => SampleWanQuality();
        CS_PERFORMANCE_TIMER.Elapsed += (s, e) => RecordPerformance();
        CS_SEND_MESSAGE_TIMER.Elapsed += (s, e) => SendMessage();
    }

    /// <summary>Starts the timers; the first keepalive goes out at once.</summary>
    public void Start()
    {
        CS_KEEPALIVE_TIMER.Start();
        CS_WAN_QUALITY_TIMER.Start();
        CS_PERFORMANCE_TIMER.Start();
        CS_SEND_MESSAGE_TIMER.Start();
        // Without this call, the first keepalive, and so the first chance to enable reporting,
        // would come only after 30 s; Task.Run keeps Start from blocking on the HTTP post.
        Task.Run(() => Keepalive());
    }

    public void Stop()
    {
        CS_KEEPALIVE_TIMER.Stop();
        CS_WAN_QUALITY_TIMER.Stop();
        CS_PERFORMANCE_TIMER.Stop();
        CS_SEND_MESSAGE_TIMER.Stop();
    }

    private void Keepalive()
    {
        // Produces {"sn": ..., "imei": ..., "uuid": ...}, with uuid empty until the server has
        // assigned one.
        string body = JsonConvert.SerializeObject(new { sn = SN, imei = IMEI, uuid = UUID });
        logger.Info("Keepalive:" + RecvDecode(PostToServer("/rest/keepalive", body, 5000)));
    }

    private void SampleWanQuality()
    {
        // When the QMI task reports no status, no sample is recorded for that 10 s tick.
        if (!qmi_task.status())
            return;
        wan_quality_collection sample = new wan_quality_collection();
        sample.ts = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // If the cell id does not parse, TryParse leaves cid at 0.
        ulong.TryParse(qmi_task.getcellid(true), out sample.cid);
        // lcid keeps the low 8 bits of cid: 0x1A2B3C gives 0x3C, which is 60.
        sample.lcid = sample.cid & 0xFF;
        sample.tac = qmi_task.gettac(false);
        sample.cband = qmi_task.getPCCband(true);
        // Falls back to the general band query when no primary-carrier band is reported.
        if (string.IsNullOrEmpty(sample.cband))
            sample.cband = qmi_task.getBand(true);
        sample.rsrp = ToInt(qmi_task.getPCCrsrp(true));
        sample.rsrq = ToDouble(qmi_task.getPCCrsrq(false));
        sample.rssi = ToInt(qmi_task.getPCCrssi(false));
        sample.sinr = ToDouble(qmi_task.getPCCsnr(false));
        if (qmi_task.getCA(false))
        {
            sample.scc = new wan_quality_scc
            {
                cband = qmi_task.getSCCband(false),
                rsrp = ToInt(qmi_task.getSCC1rsrp(true)),
                rsrq = ToDouble(qmi_task.getSCC1rsrq(false)),
                rssi = ToInt(qmi_task.getSCC1rssi(false)),
                sinr = ToDouble(qmi_task.getSCC1snr(false)),
            };
        }

        // The registered provider id is the PLMN: a three-digit MCC, then the MNC.
        string provider = register_state.Reflash().strGetProviderID ?? "";
        // Provider "12345" gives mcc "123", mnc "45" and plmn 12345. A provider of three
        // characters or fewer becomes the whole mcc with an empty mnc, and a non-numeric provider
        // leaves plmn at 0.
        sample.mcc = provider.Length > 3 ? provider.Substring(0, 3) : provider;
        sample.mnc = provider.Length > 3 ? provider.Substring(3) : "";
        ulong.TryParse(provider, out sample.plmn);
        // A data class whose text is MBN_DATA_CLASS_X is sent as X.
        sample.bearer = data_class.Reflash().strCurrentDataClass.ToString().Replace("MBN_DATA_CLASS_", "");
        // Integer arithmetic scales the strength to 0–5 bars: 31 gives 5 and 15 gives 2, because
        // 75/31 truncates.
        sample.sigbar = signal_strength.Reflash().SignalStrength * 5 / 31;

        // If the lock is not obtained within 2 s, the sample is dropped without logging.
        if (_lock_wan_monitoring.TryEnterWriteLock(2000))
        {
            try
            {
                last_90s_wan_monitoring.Add(sample);
            }
            finally
            {
                _lock_wan_monitoring.ExitWriteLock();
            }
        }
    }

    private void RecordPerformance()
    {
        DateTime now = DateTime.Now;
        DailyDataUsage usage = monitor_card.GetUsage(now.AddMinutes(-1), now);
        // Average kbps over the last minute: 750000 bytes gives 750000*8/1000/60 = 100 kbps.
        performance_record record = new performance_record
        {
            tput_tx = usage.ByteSent * 8.0 / 1000 / 60,
            tput_rx = usage.ByteRecv * 8.0 / 1000 / 60,
            time = now,
        };
        // A record that cannot get the lock within 2 s is dropped, like a WAN sample.
        if (_lock_performace.TryEnterWriteLock(2000))
        {
            try
            {
                last_performace_record_per_minute.Add(record);
            }
            finally
            {
                _lock_performace.ExitWriteLock();
            }
        }
    }

    private static int ToInt(string value)
    {
        // Math.Round rounds half to even, so "-95.5" gives -96 and "2.5" gives 2; unparsable text
        // gives 0.
        return (int)Math.Round(ToDouble(value));
    }

    private static double ToDouble(string value)
    {
        // Parsing uses the current culture, so the decimal separator must match the machine's
        // locale; on failure, result stays 0.
        double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double result);
        return result;
    }

    private string get_software_version()
    {
        return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    private static string ComputeSha256Hash(string rawData)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));
            StringBuilder builder = new StringBuilder();
            // Each byte becomes two lowercase hex digits, giving 64 characters for the 32-byte
            // digest.
            foreach (byte b in bytes)
                builder.Append(b.ToString("x2"));
            return builder.ToString();
        }
    }

    private static string TransformFn(string data, string sn, string imei)
    {
        return sn + data + imei;
    }

    /// <summary>POSTs the JSON body to the server; the reply's text, or "" when it failed.</summary>
    private string PostToServer(string path, string body, int timeout_ms)
    {
        try
        {
            // A non-success HTTP status makes GetResponse throw WebException, which lands in the
            // catch below and returns "".
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server_address + path);
            request.Method = "POST";
            request.ContentType = "application/json";
            // Timeout applies to obtaining the request stream and the response, so a server that
            // does not answer within timeout_ms yields "".
            request.Timeout = timeout_ms;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
        catch (Exception e) when (e is WebException || e is IOException)
        {
            logger.Error("Post to {0}{1} failed: {2}", server_address, path, e.Message);
            return "";
        }
    }

    /// <summary>
    /// Applies the state and uuid of the server's reply {"state": ..., "uuid": ...}; an empty or
    /// unreadable reply changes nothing.
    /// </summary>
    private string RecvDecode(string reply)
    {
        // The returned text only feeds the log lines; the effect of this method is the update to
        // current_state and UUID.
        if (string.IsNullOrEmpty(reply))
            return "no reply";
        try
        {
            JObject answer = JObject.Parse(reply);
            // Enum.TryParse also accepts numeric strings, so a value such as "7" parses; IsDefined
            // then rejects it, leaving the state unchanged. A missing "state" key also leaves it
            // unchanged.
            if (Enum.TryParse((string)answer["state"], out STATE_CLOUD state) && Enum.IsDefined(typeof(STATE_CLOUD), state))
                current_state = state;
            if (!string.IsNullOrEmpty((string)answer["uuid"]))
                UUID = (string)answer["uuid"];
            return string.Format("state {0}, uuid {1}", current_state, UUID);
        }
        catch (JsonException e)
        {
            // JObject.Parse throws a JsonException subtype for text that is not a JSON object, so
            // neither field changes.
            return "unreadable reply: " + e.Message;
        }
    }
}
}
