/*
 * Exercises MBN_CONNECTION_MANAGER against the modem object returned by StandIn.Fresh. It covers
 * which profile the manager selects, how its custom profile is created, rewritten and deleted, how
 * Connect and Disconnect follow the activation state, and how the roaming and auto-connect flags
 * are read from HKLM. Each test gets the modem before it constructs the manager, because the
 * manager has a profile selected straight after construction. The selection cases replace the
 * modem's profile list wholesale and refresh, so each Pick call sees only the profiles passed to
 * it.
 */
using MbnApi;
using Microsoft.Win32;
using RenbeLia.MBN;
using System.Collections.Generic;
using Xunit;

namespace RenbeLia.Tests
{
    public class ConnectionManagerTests
    {
        private const string Custom = MBN_CONNECTION_MANAGER.CUSTOM_PROFILE_NAME;

        /// <summary>
        /// Replaces the modem's whole profile list and refreshes the manager, so the selection is
        /// recomputed from just these profiles; the result is whatever getProfileName reports
        /// afterwards.
        /// </summary>
        private static string Pick(StandInModem modem, MBN_CONNECTION_MANAGER cm, params string[] profiles)
        {
            modem.profiles = new List<string>(profiles);
            cm.update_profile_info();
            return cm.getProfileName();
        }

        [Fact]
        public void RefreshPicksTheProfileByItsRules()
        {
            StandInModem modem = StandIn.Fresh();
            MBN_CONNECTION_MANAGER cm = new MBN_CONNECTION_MANAGER(StandIn.Id);
            // With the modem's initial profiles, the manager settles on the provisioned internet
            // profile for the current ICCID, whose APN is broadband, and getAllProfiles must not
            // list a profile described as Other SIM.
            string internet = "!!##MBIMModemProvisionedContextInternetProfile##" + StandIn.ICCID;
            Assert.Equal(internet, cm.getProfileName());
            Assert.Equal("broadband", cm.getAPNName());
            Assert.DoesNotContain("Other SIM", cm.getAllProfiles());

            // Read in order, these cases require a precedence. The custom profile named with this
            // ICCID beats one whose description only starts with the custom name, and that one
            // beats the internet profile. The internet profile beats Carrier. Carrier beats Work,
            // and Foreign, whose ICCID differs, is never chosen. Between Work and Home the first
            // listed wins.
            string exact = Custom + "##" + StandIn.ICCID;
            Assert.Equal(exact, Pick(modem, cm,
                StandIn.Profile("Branch", Custom + "_branch", true, "UserProvisioned"),
                StandIn.Profile(exact, Custom, true, "UserProvisioned")));
            Assert.Equal("Branch", Pick(modem, cm,
                StandIn.Profile(internet, "Internet", false, "DeviceProvisioned"),
                StandIn.Profile("Branch", Custom + "_branch", true, "UserProvisioned")));
            Assert.Equal(internet, Pick(modem, cm,
                StandIn.Profile("Carrier", "Carrier", true, "DeviceProvisioned"),
                StandIn.Profile(internet, "Internet", false, "DeviceProvisioned")));
            Assert.Equal("Carrier", Pick(modem, cm,
                StandIn.Profile("Work", "Work", false, "UserProvisioned"),
                StandIn.Profile("Carrier", "Carrier", true, "DeviceProvisioned"),
                StandIn.Profile("Foreign", "Foreign", true, "DeviceProvisioned", "89000000000000000000")));
            Assert.Equal("Work", Pick(modem, cm,
                StandIn.Profile("Foreign", "Foreign", true, "DeviceProvisioned", "89000000000000000000"),
                StandIn.Profile("Work", "Work", false, "UserProvisioned"),
                StandIn.Profile("Home", "Home", false, "UserProvisioned")));
            // A profile XML carrying only Name and SimIccID is still accepted and selected.
            Assert.Equal("Bare", Pick(modem, cm, "<MBNProfile><Name>Bare</Name><SimIccID>" + StandIn.ICCID + "</SimIccID></MBNProfile>"));
        }

        [Fact]
        public void CustomProfileIsCreatedUpdatedAndDeleted()
        {
            StandInModem modem = StandIn.Fresh();
            // A custom profile under a stale suffix is removed from the modem when the manager is
            // constructed, so it is neither found afterwards nor selected.
            modem.profiles.Add(StandIn.Profile(Custom + "##old", Custom, true, "UserProvisioned"));
            MBN_CONNECTION_MANAGER cm = new MBN_CONNECTION_MANAGER(StandIn.Id);
            Assert.True(modem.FindProfile(Custom + "##old") < 0);
            Assert.NotEqual(Custom + "##old", cm.getProfileName());

            // ProfileUpdate creates the custom profile under the name Custom##ICCID. A user name
            // containing an ampersand is read back unchanged, and the profile in use reports the
            // custom description.
            Assert.True(cm.ProfileUpdate(Custom, "custom.apn", "bob & co", "<pw>", "ENABLE", "PAP", "true"));
            Assert.Equal(Custom + "##" + StandIn.ICCID, cm.getProfileName());
            Assert.Equal("custom.apn", cm.getAPNName());
            Assert.Equal("bob & co", cm.getUserName());
            Assert.Equal("PAP", cm.getAuthType());
            Assert.True(cm.ReadProfileInUse(out CONNECTION_PROFILES inUse));
            Assert.Equal(Custom, inUse.description);
            int count = modem.profiles.Count;

            // A second update with empty credentials rewrites the same profile rather than adding
            // one, so the modem's profile count is unchanged and only the APN differs.
            Assert.True(cm.ProfileUpdate(Custom, "second.apn", "", "", "", "", "true"));
            Assert.Equal(count, modem.profiles.Count);
            Assert.Equal("second.apn", cm.getAPNName());

            // These lists hold descriptions. The custom profile comes last and counts as
            // auto-provisioned, while Work APN is the only user-provisioned entry.
            Assert.Equal(new[] { "Internet", "Carrier Default", "Work APN", Custom }, cm.getAllProfiles());
            Assert.Equal(new[] { "Internet", "Carrier Default", Custom }, cm.getAutoProvisionedProfiles());
            Assert.Equal(new[] { "Work APN" }, cm.getUserProvisionedProfiles());

            // ProfileDelete takes the description, removes the ICCID-suffixed profile from the
            // modem, and returns false when no profile matches.
            Assert.True(cm.ProfileDelete(Custom));
            Assert.True(modem.FindProfile(Custom + "##" + StandIn.ICCID) < 0);
            Assert.False(cm.ProfileDelete("No Such Profile"));
        }

        [Fact]
        public void ConnectAndDisconnectFollowTheState()
        {
            StandInModem modem = StandIn.Fresh();
            MBN_CONNECTION_MANAGER cm = new MBN_CONNECTION_MANAGER(StandIn.Id);
            Assert.Equal(MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_DEACTIVATED, cm.GetConnectionState(out string _, out IMbnConnection _));
            // Connect returns a nonzero request id when it starts an activation and 0 when already
            // activated. Activation is asynchronous, hence the WaitFor polling before the second
            // call.
            Assert.NotEqual(0u, cm.Connect());
            Assert.True(StandIn.WaitFor(() => cm.GetConnectionState(out string _, out IMbnConnection _) == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED));
            Assert.Equal(0u, cm.Connect());
            cm.GetConnectionState(out string description, out IMbnConnection _);
            Assert.Equal("Internet", description);

            // getDataPlanLimit reports the modem's limit in MB and a billing date; when the modem
            // has no limit it reports 0 rather than failing.
            DataPlanSetting plan = cm.getDataPlanLimit();
            Assert.Equal(10240u, plan.DataPlaninMB);
            Assert.Contains("2027", plan.NextBillingCycle);
            modem.dataLimitMB = null;
            Assert.Equal(0u, cm.getDataPlanLimit().DataPlaninMB);

            // Disconnect mirrors Connect: nonzero while it starts a deactivation, 0 once already
            // deactivated.
            Assert.NotEqual(0u, cm.Disconnect());
            Assert.True(StandIn.WaitFor(() => cm.GetConnectionState(out string _, out IMbnConnection _) == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_DEACTIVATED));
            Assert.Equal(0u, cm.Disconnect());
        }

        [Fact]
        public void RoamingAndAutoConnectAreReadFromTheRegistry()
        {
            StandIn.Fresh();
            MBN_CONNECTION_MANAGER cm = new MBN_CONNECTION_MANAGER(StandIn.Id);
            // Both keys are under HKLM, so the test needs write access there. They are deleted
            // before the test and again in finally, so leftovers from any run do not change the
            // readings.
            string roaming = @"SOFTWARE\Microsoft\WwanSvc\RoamingPolicyForPhone\" + StandIn.Id;
            string auto = @"SOFTWARE\Microsoft\WwanSvc\DisallowAutoConnectByClient";
            Registry.LocalMachine.DeleteSubKeyTree(roaming, false);
            Registry.LocalMachine.DeleteSubKeyTree(auto, false);
            try
            {
                // With both keys absent, both readers report false.
                Assert.False(cm.GetRoamingEnabledStat());
                Assert.False(cm.GetAutoConnectEnabledStat());
                // Roaming is read from the InternetAlwaysOn value: 98306 reads as enabled, and
                // 98305 later reads as disabled.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(roaming))
                    key.SetValue("InternetAlwaysOn", 98306);
                // The auto-connect value is named by the interface id; 0 reads as enabled and 1 as
                // disabled.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(auto))
                    key.SetValue(StandIn.Id, 0);
                Assert.True(cm.GetRoamingEnabledStat());
                Assert.True(cm.GetAutoConnectEnabledStat());
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(roaming))
                    key.SetValue("InternetAlwaysOn", 98305);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(auto))
                    key.SetValue(StandIn.Id, 1);
                Assert.False(cm.GetRoamingEnabledStat());
                Assert.False(cm.GetAutoConnectEnabledStat());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(roaming, false);
                Registry.LocalMachine.DeleteSubKeyTree(auto, false);
            }
        }
    }
}
