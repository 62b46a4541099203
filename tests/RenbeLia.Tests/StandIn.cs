using MbnApi;
using System;
using System.Threading;

namespace RenbeLia.Tests
{
    /// <summary>Test helpers: a fresh stand-in modem and waiting for its asynchronous work.</summary>
    public static class StandIn
    {
        public const string ICCID = "89014103211118510720";

        public static StandInModem Fresh()
        {
            Environment.SetEnvironmentVariable("MBN_STANDIN_FILE", null);
            StandInModem.Reload();
            return StandInModem.Current;
        }

        public static string Id => StandInModem.Current.interfaceId;

        public static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            // Checks the condition every 20 ms until the deadline, so ms = 5000 gives about 250
            // checks.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
            {
                if (condition())
                    return true;
            }
            // One last check after the deadline, so a condition that became true during the final
            // sleep still counts.
            return condition();
        }

        public static string Profile(string name, string description, bool isDefault, string type, string iccid = ICCID, string apn = "apn")
        {
            // Values are concatenated as given, without escaping, and isDefault becomes lowercase
            // true or false.
            return "<MBNProfile xmlns='http://www.microsoft.com/networking/WWAN/profile/v1'><Name>" + name + "</Name><Description>" + description +
                   "</Description><IsDefault>" + (isDefault ? "true" : "false") + "</IsDefault><ProfileCreationType>" + type +
                   "</ProfileCreationType><SimIccID>" + iccid + "</SimIccID><Context><AccessString>" + apn + "</AccessString></Context></MBNProfile>";
        }
    }
}
