/*
 * Drives the cloud reporter CSBuildMessage and MonitorCard against the simulated modem and checks
 * what they post and count. A small HttpListener server on a free loopback port records the path
 * and body of each request and answers every one with a fixed JSON reply, so each test chooses the
 * reporting state and uuid the reporter receives. The tests call the reporter's steps by name
 * through reflection, in the order each test needs, and read its non-public buffer fields the same
 * way. Each test starts from StandIn.Fresh() and edits the returned modem's sessions where it
 * needs a connection left open or ended at a set time.
 */
using MbnApi;
using Newtonsoft.Json.Linq;
using RenbeLia.CloudService;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace RenbeLia.Tests
{
    public class CloudTests
    {
        /// <summary>A local HTTP server that keeps each request and answers with a reply.</summary>
        private class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Path and body of each request in arrival order; Serve adds under a lock because it
            /// runs on a listener callback thread.
            /// </summary>
            public readonly List<KeyValuePair<string, string>> Requests = new List<KeyValuePair<string, string>>();
            public readonly string Address;

            public Server(string reply)
            {
                // The trailing slash is needed because HttpListener only accepts prefixes that end
                // in '/'.
                Address = "http://127.0.0.1:" + FreePort() + "/";
                listener.Prefixes.Add(Address);
                listener.Start();
                // The reply travels as the async state, so every later Serve call re-arms with it
                // and answers with the same text.
                listener.BeginGetContext(Serve, reply);
            }

            private void Serve(IAsyncResult result)
            {
                HttpListenerContext context;
                // EndGetContext throws once Dispose has closed the listener; the callback then
                // returns without re-arming, which ends the loop.
                try { context = listener.EndGetContext(result); } catch (Exception) { return; }
                // Re-arming before handling lets the next request be accepted while this one is
                // read and answered.
                listener.BeginGetContext(Serve, result.AsyncState);
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    lock (Requests) Requests.Add(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath, reader.ReadToEnd()));
                byte[] bytes = Encoding.UTF8.GetBytes((string)result.AsyncState);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            public void Dispose() => listener.Close();
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free loopback port; the probe is stopped so the
            // Server or a reporter can use that number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static object Call(object target, string method, params object[] args)
        {
            // GetMethod looks up by name alone, so the name must be unique on the type, and the
            // method may be public or not.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        private static object Field(object target, string name)
        {
            // Reaches only non-public instance fields; a public field name would give null from
            // GetField and fail here.
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static string Sha256(string text)
        {
            using (SHA256 sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static CSBuildMessage Reporter(string address, QMI_TASK task)
        {
            return new CSBuildMessage(address, "SN-0001", new MbnInterfaceManager(), StandIn.Id, task);
        }

        [Fact]
        public void ReportCarriesBandwidthUsageAndWanQuality()
        {
            StandInModem modem = StandIn.Fresh();
            // A null end keeps the first session open, so the modem counts it as connected up to
            // now.
            modem.sessions[0].end = null;
            QMI_TASK task = QmiTaskTests.StartTask();
            using (Server server = new Server("{\"state\":\"ENABLE_REPORTING\",\"uuid\":\"u-42\"}"))
            {
                CSBuildMessage reporter = Reporter(server.Address, task);
                Call(reporter, "Keepalive");
                // The keepalive goes out before any reply is decoded, so its uuid is still empty;
                // the reply's uuid u-42 only shows in the later packet.
                Assert.Equal("{\"sn\":\"SN-0001\",\"imei\":\"356938035643809\",\"uuid\":\"\"}", server.Requests.Single().Value);
                Call(reporter, "RecordPerformance");
                Call(reporter, "SampleWanQuality");
                Call(reporter, "SendMessage");

                KeyValuePair<string, string> post = server.Requests.Last();
                Assert.Equal("/rest/send_message", post.Key);
                JObject packet = JObject.Parse(post.Value);
                Assert.Equal("SN-0001", (string)packet["sn"]);
                Assert.Equal("u-42", (string)packet["info"]["uuid"]);
                // Cuts the raw text between ",\"data\":" (8 characters) and ",\"checksum\":", so
                // the checksum is checked over the data exactly as serialized, not as JObject
                // would reformat it.
                int start = post.Value.IndexOf(",\"data\":") + 8, end = post.Value.LastIndexOf(",\"checksum\":");
                // The checksum covers the serial, then the data text, then the IMEI, joined with
                // nothing between them.
                Assert.Equal(Sha256("SN-0001" + post.Value.Substring(start, end - start) + "356938035643809"), (string)packet["checksum"]);

                JToken bandwidth = packet["data"].Single(r => (string)r["type"] == "dev_bandwidth_hist")["data"]["bw_list"].Single();
                Assert.Equal(new[] { 16, 131 }, new[] { (int)bandwidth["dtx"], (int)bandwidth["drx"] });

                JToken[] usage = packet["data"].Single(r => (string)r["type"] == "dev_usage")["data"]["usage_list"].ToArray();
                // Two all_wan entries come first, then two Cellular ones.
                Assert.Equal(new[] { "all_wan", "all_wan", "Cellular", "Cellular" }, usage.Select(u => (string)u["wan_name"]));
                // 7200 equals 60 minutes at the 120 per minute used by the current-hour bound
                // below.
                Assert.Equal(new[] { 7200, 57600 }, new[] { (int)usage[1]["tx"], (int)usage[1]["rx"] });
                // The first Cellular entry must match the first all_wan entry except for its name
                // and an id of 1 in place of 0.
                Assert.Equal(usage[0].ToString(), usage[2].ToString().Replace("Cellular", "all_wan").Replace("\"id\": 1", "\"id\": 0"));
                double minutes = (DateTime.Now - DateTime.Now.Date.AddHours(DateTime.Now.Hour)).TotalMinutes;
                // Minutes since the top of the hour times 120, within 240 either way; at 20
                // minutes past, tx must lie between 2160 and 2640.
                Assert.InRange((int)usage[0]["tx"], (int)(minutes * 120) - 240, (int)(minutes * 120) + 240);

                JToken wan = packet["data"].Single(r => (string)r["type"] == "wan_quality")["data"];
                Assert.Equal("cellular", (string)wan["wan"]["1"]["type"]);
                JToken sample = wan["stat"].Single()["wan"].Single();
                Assert.Equal(27440068, (long)sample["cid"]);
                Assert.Equal(0xC4, (long)sample["lcid"]);
                Assert.Equal(new object[] { 4660L, "B3", -95L, -9.0, -65L, 12.5, "310", "410", 310410L, "LTE", 3L },
                             new object[] { (long)sample["tac"], (string)sample["cband"], (long)sample["rsrp"], (double)sample["rsrq"], (long)sample["rssi"], (double)sample["sinr"],
                                            (string)sample["mcc"], (string)sample["mnc"], (long)sample["plmn"], (string)sample["bearer"], (long)sample["sigbar"] });
                JToken scc = sample["scc"].Single();
                Assert.Equal(new object[] { "B7", -101L, -10.5, -72L, 9.0 },
                             new object[] { (string)scc["cband"], (long)scc["rsrp"], (double)scc["rsrq"], (long)scc["rssi"], (double)scc["sinr"] });

                // After a send that got its reply, both buffers are empty again.
                Assert.Empty((ICollection)Field(reporter, "last_performace_record_per_minute"));
                Assert.Empty((ICollection)Field(reporter, "last_90s_wan_monitoring"));
            }
        }

        [Fact]
        public void NothingIsPostedWhileDisabledOrUnanswered()
        {
            StandIn.Fresh();
            QMI_TASK task = QmiTaskTests.StartTask();
            using (Server server = new Server("{\"state\":\"DISABLE_REPORTING\"}"))
            {
                CSBuildMessage reporter = Reporter(server.Address, task);
                Call(reporter, "Keepalive");
                Call(reporter, "RecordPerformance");
                Call(reporter, "SampleWanQuality");
                Call(reporter, "SendMessage");
                // Under DISABLE_REPORTING only the keepalive reaches the server, and both buffers
                // still end empty.
                Assert.Equal(new[] { "/rest/keepalive" }, server.Requests.Select(r => r.Key));
                Assert.Empty((ICollection)Field(reporter, "last_performace_record_per_minute"));
                Assert.Empty((ICollection)Field(reporter, "last_90s_wan_monitoring"));
            }

            // Nothing listens on this free port, so every request the reporter makes goes
            // unanswered.
            CSBuildMessage unanswered = Reporter("http://127.0.0.1:" + FreePort(), task);
            // With no keepalive reply to read, reporting is switched on by decoding the reply text
            // directly.
            Call(unanswered, "RecvDecode", "{\"state\":\"ENABLE_REPORTING\"}");
            Call(unanswered, "RecordPerformance");
            Call(unanswered, "SendMessage");
            // After the send fails, the per-minute buffer is still empty.
            Assert.Empty((ICollection)Field(unanswered, "last_performace_record_per_minute"));
        }

        [Fact]
        public void RecvDecodeAppliesStateAndUuid()
        {
            StandIn.Fresh();
            // Port 1 is never contacted, because this test only calls RecvDecode.
            CSBuildMessage reporter = Reporter("http://127.0.0.1:1", new QMI_TASK(new MbnDeviceServicesManager(), StandIn.Id));
            Call(reporter, "RecvDecode", "{\"state\":\"ENABLE_REPORTING\",\"uuid\":\"first\"}");
            Assert.Equal("ENABLE_REPORTING", Field(reporter, "current_state").ToString());
            Assert.Equal("first", Field(reporter, "UUID"));
            // Empty text and text that is not JSON both leave the state and the uuid unchanged.
            Call(reporter, "RecvDecode", "");
            Call(reporter, "RecvDecode", "not json");
            Assert.Equal("ENABLE_REPORTING", Field(reporter, "current_state").ToString());
            Assert.Equal("first", Field(reporter, "UUID"));
            // A reply without a uuid changes the state but keeps the earlier uuid.
            Call(reporter, "RecvDecode", "{\"state\":\"DISABLE_REPORTING\"}");
            Assert.Equal("DISABLE_REPORTING", Field(reporter, "current_state").ToString());
            Assert.Equal("first", Field(reporter, "UUID"));
        }

        [Fact]
        public void MonitorCardCountsTheConnectedTime()
        {
            StandInModem modem = StandIn.Fresh();
            MonitorCard card = new MonitorCard(StandIn.Id);
            DateTime hour = DateTime.Now.Date.AddHours(DateTime.Now.Hour);
            // The session ends 30 minutes before the current hour began, so the last hour holds 30
            // connected minutes: 30 × 60 × 2048 = 3,686,400 bytes sent, and nothing in the current
            // hour.
            modem.sessions[0].end = hour.AddMinutes(-30);
            DailyDataUsage last = card.GetDevLastHourUsage();
            Assert.Equal(hour.AddHours(-1), last.date);
            Assert.Equal(30 * 60 * 2048UL, last.ByteSent);
            Assert.Equal(30 * 60 * 16384UL, last.ByteRecv);
            DailyDataUsage current = card.GetDevCurrentHourUsage();
            Assert.Equal(hour, current.date);
            Assert.Equal(0UL, current.ByteSent);
            // An id other than the modem's interface id gives zero bytes for any window.
            Assert.Equal(0UL, new MonitorCard("{00000000-0000-0000-0000-000000000000}").GetUsage(hour.AddHours(-2), hour).ByteSent);
        }

        [Fact]
        public void StartPostsAKeepaliveByItself()
        {
            StandIn.Fresh();
            using (Server server = new Server("{\"state\":\"ENABLE_REPORTING\",\"uuid\":\"u-1\"}"))
            {
                CSBuildMessage reporter = Reporter(server.Address, new QMI_TASK(new MbnDeviceServicesManager(), StandIn.Id));
                reporter.Start();
                // Start posts on its own, so the test polls until the server has seen a request,
                // then stops the reporter before checking that request's path.
                Assert.True(StandIn.WaitFor(() => server.Requests.Count > 0));
                reporter.Stop();
                Assert.Equal("/rest/keepalive", server.Requests[0].Key);
            }
        }
    }
}
