/*
 * Covers manual network selection and the COM event sink classes. MbnManualNetwork's Scan and
 * SetRegisterMode start asynchronous modem operations and mark the object busy. It becomes free
 * again only when its completion handler is called, so each test first attaches a sink with Invoke
 * and routes the sink's completion callback back into the network object. getStatus reports 0
 * after a successful completion and -1 after a failed one or for an unknown interface. The last
 * test checks that each events class attaches once per manager and forwards notifications to the
 * callbacks it holds.
 */
using MbnApi;
using RenbeLia.MBN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace RenbeLia.Tests
{
    public class MbnNetworkTests
    {
        [Fact]
        public void ScanIsExclusiveUntilItsCompletionArrives()
        {
            StandIn.Fresh();
            MbnInterfaceManager mgr = new MbnInterfaceManager();
            MbnManualNetwork network = new MbnManualNetwork(mgr, StandIn.Id);
            MbnInterfaceEvents events = new MbnInterfaceEvents();
            Assert.Equal(0, events.Invoke(mgr));
            // Without this route the scan never completes and the network object stays busy.
            events.SetScanNetworkCompleteCallback((i, id, status) => network.OnScanNetworkComplete(id, status));

            Assert.Equal(ENUM_ERROR_REASON.NONE, network.Scan());
            // A second Scan while the first is pending is refused with ERR_RUNNING.
            // GetVisibleProviders still answers meanwhile, with a single entry.
            Assert.Equal(ENUM_ERROR_REASON.ERR_RUNNING, network.Scan());
            Assert.Single(network.GetVisibleProviders(out uint busyAge));
            Assert.True(StandIn.WaitFor(() => network.getStatus() == 0));

            // After completion the list starts with one automatic-mode entry, then one manual
            // entry per provider, with technologies joined as "LTE, 3G". The reported age stays
            // between 0 and 10 right after the scan.
            List<ScanResult> found = network.GetVisibleProviders(out uint age);
            Assert.InRange(age, 0u, 10u);
            Assert.Equal(MBN_REGISTER_MODE.MBN_REGISTER_MODE_AUTOMATIC, found[0].RegisterMode);
            Assert.Equal(new[] { "310410:LTE, 3G", "310260:LTE", "311480:3G" },
                         found.Skip(1).Select(r => r.provider.providerID + ":" + r.technology));
            Assert.All(found.Skip(1), r => Assert.Equal(MBN_REGISTER_MODE.MBN_REGISTER_MODE_MANUAL, r.RegisterMode));
        }

        [Fact]
        public void RegisterModeManualThenAutomatic()
        {
            StandIn.Fresh();
            MbnInterfaceManager mgr = new MbnInterfaceManager();
            MbnManualNetwork network = new MbnManualNetwork(mgr, StandIn.Id);
            MbnRegistrationEvents events = new MbnRegistrationEvents();
            Assert.Equal(0, events.Invoke(mgr));
            // Passing null first shows that clearing the callback is accepted before the real one
            // is set.
            events.setOnSetRegisterModeComplete(null);
            events.setOnSetRegisterModeComplete(network.OnSetRegisterModeComplete);
            MbnGetRegisterState reg = new MbnGetRegisterState(mgr, StandIn.Id);
            // Native vtable slots, IUnknown's three first: GetCurrentDataClass is 9, SetRegisterMode 12.
            Assert.Equal(new[] { 9, 12 }, new[] { "GetCurrentDataClass", "SetRegisterMode" }.Select(m => Marshal.GetComSlotForMethodInfo(typeof(IMbnRegistration).GetMethod(m))));

            // Registering on a listed manual provider also makes the object busy, so a Scan
            // started meanwhile gets ERR_RUNNING. After completion the registration reports manual
            // mode on 310260.
            ScanResult other = network.GetVisibleProviders(out uint _).Single(r => r.provider.providerID == "310260");
            Assert.Equal(ENUM_ERROR_REASON.NONE, network.SetRegisterMode(other));
            Assert.Equal(ENUM_ERROR_REASON.ERR_RUNNING, network.Scan());
            Assert.True(StandIn.WaitFor(() => network.getStatus() == 0));
            Assert.Equal(MBN_REGISTER_MODE.MBN_REGISTER_MODE_MANUAL, reg.Reflash().strRegistermode);
            Assert.Equal("310260", reg.Reflash().strGetProviderID);

            // Entry 0 is the automatic choice; selecting it returns the modem to automatic mode on
            // its home provider 310410.
            Assert.Equal(ENUM_ERROR_REASON.NONE, network.SetRegisterMode(network.GetVisibleProviders(out uint _)[0]));
            Assert.True(StandIn.WaitFor(() => network.getStatus() == 0));
            Assert.Equal(MBN_REGISTER_MODE.MBN_REGISTER_MODE_AUTOMATIC, reg.Reflash().strRegistermode);
            Assert.Equal("310410", reg.Reflash().strGetProviderID);

            // The return value is not checked here; the completion for a provider the modem does
            // not know sets status to -1.
            ScanResult unknown = new ScanResult(new MBN_PROVIDER { providerID = "999999" }, MBN_REGISTER_MODE.MBN_REGISTER_MODE_MANUAL, "LTE");
            network.SetRegisterMode(unknown);
            Assert.True(StandIn.WaitFor(() => network.getStatus() == -1));

            // An interface id that matches no modem interface makes both operations return
            // ERR_NULL_POINT, and status stays at -1.
            MbnManualNetwork absent = new MbnManualNetwork(mgr, "{00000000-0000-0000-0000-000000000000}");
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, absent.Scan());
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, absent.SetRegisterMode(unknown));
            Assert.Equal(-1, absent.getStatus());
        }

        [Fact]
        public void EventClassesForwardTheirCallbacks()
        {
            StandInModem modem = StandIn.Fresh();
            MbnInterfaceManager mgr = new MbnInterfaceManager();
            MbnConnectionManager conn = new MbnConnectionManager();
            List<string> seen = new List<string>();
            // Callbacks arrive on other threads, so every add takes the lock on the list.
            Action<string> note = s => { lock (seen) seen.Add(s); };

            MbnConnectionEvents connEvents = new MbnConnectionEvents();
            Assert.Equal(0, connEvents.Invoke(conn));
            // A second Invoke on the same manager returns ERR_HAS_ALREADY_EXISTED as an int, so
            // each sink attaches only once.
            Assert.Equal((int)ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED, connEvents.Invoke(conn));
            connEvents.SetConnectCompleteCallback(null);
            connEvents.SetConnectCompleteCallback(c => note("connect"));
            connEvents.SetDisconnectCompleteCallback(c => note("disconnect"));
            connEvents.setConnectStateChangeCallback(c => note("state"));

            MbnInterfaceManagerEvents mgrEvents = new MbnInterfaceManagerEvents();
            Assert.Equal(0, mgrEvents.Invoke(mgr));
            Assert.Equal((int)ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED, mgrEvents.Invoke(mgr));
            mgrEvents.SetModuleInsertCallback(null);
            mgrEvents.SetModuleRemoveCallback(null);
            mgrEvents.SetModuleInsertCallback(i => note("insert"));
            mgrEvents.SetModuleRemoveCallback(i => note("remove"));
            // triggertestCBK is expected to call the test callback directly, with no modem event
            // involved; the final assertion checks that it was heard.
            mgrEvents.settestCallback(n => note("test"));
            mgrEvents.triggertestCBK();

            MbnInterfaceEvents ifEvents = new MbnInterfaceEvents();
            Assert.Equal(0, ifEvents.Invoke(mgr));
            ifEvents.SetOnReadyStateChangeCallback(i => note("ready:" + i.GetReadyState()));
            MbnRadioEvents radioEvents = new MbnRadioEvents();
            Assert.Equal(0, radioEvents.Invoke(mgr));
            Assert.Equal((int)ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED, radioEvents.Invoke(mgr));

            // Connecting through the raw IMbnConnection, not through a manager class, must still
            // reach the sink's connect and state callbacks.
            IMbnConnection connection = ((IMbnConnection[])conn.GetConnections())[0];
            connection.Connect(MBN_CONNECTION_MODE.MBN_CONNECTION_MODE_PROFILE, "Work APN", out uint _);
            Assert.True(StandIn.WaitFor(() => seen.Contains("connect") && seen.Contains("state")));
            connection.Disconnect(out uint _);
            Assert.True(StandIn.WaitFor(() => seen.Contains("disconnect")));
            // Unplugging must raise the remove callback and leave GetInterfaces empty. Plugging
            // back in raises insert and a ready-state change to MBN_READY_STATE_INITIALIZED.
            modem.Unplug();
            Assert.True(StandIn.WaitFor(() => seen.Contains("remove")));
            Assert.Empty((IMbnInterface[])mgr.GetInterfaces());
            modem.PlugIn();
            Assert.True(StandIn.WaitFor(() => seen.Contains("insert") && seen.Contains("ready:MBN_READY_STATE_INITIALIZED")));
            Assert.Contains("test", seen);
        }
    }
}
