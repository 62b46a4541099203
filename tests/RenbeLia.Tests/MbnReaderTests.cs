/*
 * Checks the reader classes, each built from a manager and an interface id, whose Reflash queries
 * the modem and returns an MbnResp holding a status and the values read. The expected values come
 * from the modem returned by StandIn.Fresh. An unknown interface gives ERR_NULL_POINT in status
 * rather than an exception, and a failure inside a query is caught and reported as
 * ERR_TRY_CATCH_EXCEPTION. The file also checks switching the software radio and a Crypto round
 * trip.
 */
using MbnApi;
using RenbeLia.MBN;
using System;
using Xunit;

namespace RenbeLia.Tests
{
    public class MbnReaderTests
    {
        [Fact]
        public void ReadersReturnTheModemState()
        {
            StandIn.Fresh();
            MbnInterfaceManager mgr = new MbnInterfaceManager();
            // The id is taken from the manager's first interface rather than StandIn.Id, so the
            // readers are fed the id the manager itself reports.
            string id = ((IMbnInterface[])mgr.GetInterfaces())[0].InterfaceID;

            MbnGetReadyState.MbnResp ready = new MbnGetReadyState(mgr, id).Reflash();
            Assert.Equal(ENUM_ERROR_REASON.NONE, ready.status);
            Assert.Equal(MBN_READY_STATE.MBN_READY_STATE_INITIALIZED, ready.eReadyState);
            Assert.Equal(MBN_RADIO.MBN_RADIO_ON, ready.HWRadio);
            Assert.Equal(MBN_RADIO.MBN_RADIO_ON, ready.SWRadio);

            MbnGetInterfaceCapability.MbnResp caps = new MbnGetInterfaceCapability(mgr, id).Reflash();
            Assert.Equal("356938035643809", caps.eInterfaceCap.deviceID);
            Assert.Equal("WM-7400", caps.eInterfaceCap.model);
            Assert.Equal(63u, caps.eInterfaceCap.dataClass);

            MbnGetSubscriberInformation.MbnResp sub = new MbnGetSubscriberInformation(mgr, id).Reflash();
            Assert.Equal(ENUM_ERROR_REASON.NONE, sub.status);
            Assert.Equal(StandIn.ICCID, sub.imbnSubInfo.SimIccID);
            Assert.Equal("310410123456789", sub.imbnSubInfo.SubscriberID);
            Assert.Equal("15555550100", sub.strPhoneNumber);

            MbnGetHomeProvider.MbnResp home = new MbnGetHomeProvider(mgr, id).Reflash();
            Assert.Equal("Example Mobile", home.sHomeProvider.providerName);
            Assert.Equal("310410", home.sHomeProvider.providerID);

            MbnGetRegisterState.MbnResp reg = new MbnGetRegisterState(mgr, id).Reflash();
            Assert.Equal(MBN_REGISTER_STATE.MBN_REGISTER_STATE_HOME, reg.strRegisterState);
            Assert.Equal(MBN_REGISTER_MODE.MBN_REGISTER_MODE_AUTOMATIC, reg.strRegistermode);
            Assert.Equal("310410", reg.strGetProviderID);

            Assert.Equal(MBN_DATA_CLASS.MBN_DATA_CLASS_LTE, new MbnGetCurrentDataClass(mgr, id).Reflash().strCurrentDataClass);

            MbnGetSignalStrength.MbnResp signal = new MbnGetSignalStrength(mgr, id).Reflash();
            // A strength of 20 is reported as -73 dBm, which is consistent with -113 + 2 × 20.
            Assert.Equal(20u, signal.SignalStrength);
            Assert.Equal(-73, signal.SignalStrengthdBm);
        }

        [Fact]
        public void ConnectStateGivesProfileAndStartTimeOnceActivated()
        {
            StandInModem modem = StandIn.Fresh();
            MbnConnectionManager conn = new MbnConnectionManager();
            // Before any connection the state is deactivated and duration_start_time stays at
            // DateTimeOffset.MinValue.
            MbnGetConnectState.MbnResp before = new MbnGetConnectState(conn, StandIn.Id).Reflash();
            Assert.Equal(MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_DEACTIVATED, before.eConnectState);
            Assert.Equal(DateTimeOffset.MinValue, before.duration_start_time);

            ((IMbnConnection[])conn.GetConnections())[0].Connect(MBN_CONNECTION_MODE.MBN_CONNECTION_MODE_PROFILE, "Work APN", out uint _);
            // The wait is on the modem's own state, not the reader. The reader must then report
            // the profile, and a start time within ten seconds of now.
            Assert.True(StandIn.WaitFor(() => modem.connectionState == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED));
            MbnGetConnectState.MbnResp after = new MbnGetConnectState(conn, StandIn.Id).Reflash();
            Assert.Equal(ENUM_ERROR_REASON.NONE, after.status);
            Assert.Equal("Work APN", after.strProfileName);
            Assert.InRange((DateTimeOffset.Now - after.duration_start_time).TotalSeconds, 0, 10);
            // Once the modem's connected profile is cleared, strProfileName comes back null.
            modem.connectedProfile = null;
            Assert.Null(new MbnGetConnectState(conn, StandIn.Id).Reflash().strProfileName);
        }

        [Fact]
        public void UnknownInterfaceAndBadSignalCodeAreReported()
        {
            StandInModem modem = StandIn.Fresh();
            MbnInterfaceManager mgr = new MbnInterfaceManager();
            const string unknown = "{00000000-0000-0000-0000-000000000000}";
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, new MbnGetReadyState(mgr, unknown).Reflash().status);
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, new MbnGetRegisterState(mgr, unknown).Reflash().status);
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, new MbnGetSignalStrength(mgr, unknown).Reflash().status);
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, new MbnGetConnectState(new MbnConnectionManager(), unknown).Reflash().status);

            // A raw strength of 40 makes the reading fail inside Reflash, which catches it and
            // reports ERR_TRY_CATCH_EXCEPTION.
            modem.signalStrength = 40;
            Assert.Equal(ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION, new MbnGetSignalStrength(mgr, StandIn.Id).Reflash().status);
        }

        [Fact]
        public void SoftwareRadioTurnsOffAndOn()
        {
            StandIn.Fresh();
            MbnInterfaceManager mgr = new MbnInterfaceManager();
            MbnGetReadyState ready = new MbnGetReadyState(mgr, StandIn.Id);
            // MbnSetSoftwareRadioState only starts the change and returns NONE, so the radio state
            // is polled until Reflash shows it.
            Assert.Equal(ENUM_ERROR_REASON.NONE, ready.MbnSetSoftwareRadioState(MBN_RADIO.MBN_RADIO_OFF));
            Assert.True(StandIn.WaitFor(() => ready.Reflash().SWRadio == MBN_RADIO.MBN_RADIO_OFF));
            Assert.Equal(ENUM_ERROR_REASON.NONE, ready.MbnSetSoftwareRadioState(MBN_RADIO.MBN_RADIO_ON));
            Assert.True(StandIn.WaitFor(() => ready.Reflash().SWRadio == MBN_RADIO.MBN_RADIO_ON));
        }

        [Fact]
        public void CryptoRoundTrips()
        {
            // Encrypt must change the text and Decrypt must restore it; Decrypt of empty input
            // returns empty rather than failing.
            string cipher = Crypto.Encrypt("apn-password");
            Assert.NotEqual("apn-password", cipher);
            Assert.Equal("apn-password", Crypto.Decrypt(cipher));
            Assert.Equal("", Crypto.Decrypt(""));
        }
    }
}
