// Stand-in for the cloud reporting server: a small HttpListener program, not the real service.
// It answers /rest/keepalive with {"state":"ENABLE_REPORTING","uuid":...} and /rest/send_message
// with the state, and prints each request; for send_message it also prints whether the checksum
// is SHA-256 of sn + data + imei, with the imei that sn's keepalive gave.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace CloudServer
{
    /// <summary>
    /// Handles one request at a time in an endless loop. The uuid for each sn is generated once and
    /// then reused. For send_message, the checksum is taken over the raw text between the data and
    /// checksum keys, and an sn with no earlier keepalive never matches. Unparsable bodies get 400,
    /// and unknown paths get 404.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
            Dictionary<string, string> imeiOf = new Dictionary<string, string>();
            Dictionary<string, string> uuidOf = new Dictionary<string, string>();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Console.WriteLine("Cloud server stand-in listening on " + address);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                Console.WriteLine("{0:u} {1} {2}", DateTime.Now, path, body);
                string reply;
                try
                {
                    JObject request = JObject.Parse(body);
                    string sn = (string)request["sn"] ?? "";
                    if (path == "/rest/keepalive")
                    {
                        imeiOf[sn] = (string)request["imei"] ?? "";
                        if (!uuidOf.ContainsKey(sn))
                            uuidOf[sn] = Guid.NewGuid().ToString();
                        reply = new JObject { ["state"] = "ENABLE_REPORTING", ["uuid"] = uuidOf[sn] }.ToString();
                    }
                    else if (path == "/rest/send_message")
                    {
                        int start = body.IndexOf(",\"data\":") + 8, end = body.LastIndexOf(",\"checksum\":");
                        string data = start >= 8 && end > start ? body.Substring(start, end - start) : "";
                        imeiOf.TryGetValue(sn, out string imei);
                        bool match = imei != null && Sha256(sn + data + imei) == (string)request["checksum"];
                        Console.WriteLine("send_message from {0}: checksum {1}", sn, match ? "matches" : "does not match");
                        reply = new JObject { ["state"] = "ENABLE_REPORTING" }.ToString();
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                        reply = "";
                    }
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 400;
                    reply = e.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Sha256(string text)
        {
            using (SHA256 sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
