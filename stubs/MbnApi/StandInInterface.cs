// Stand-in for the objects Windows' mobile-broadband (MBN) service hands out: the modem's
// interface (with registration, radio and signal), its connection, subscriber and profiles.
// Each reads and changes the one simulated modem of StandInModem.
using System;
using System.Linq;

namespace MbnApi
{
    public class StandInInterface : IMbnInterface, IMbnRegistration, IMbnRadio, IMbnSignal
    {
        private readonly StandInModem modem;

        public StandInInterface(StandInModem modem)
        {
            this.modem = modem;
        }

        public string InterfaceID => modem.interfaceId;

        public MBN_INTERFACE_CAPS GetInterfaceCapability() => modem.capability;

        public IMbnSubscriberInformation GetSubscriberInformation() => new StandInSubscriber(modem);

        public MBN_READY_STATE GetReadyState() => modem.readyState;

        public MBN_PROVIDER GetHomeProvider() => modem.homeProvider;

        public Array GetVisibleProviders(out uint age)
        {
            age = modem.lastScan == DateTime.MinValue ? uint.MaxValue : (uint)(DateTime.Now - modem.lastScan).TotalSeconds;
            return modem.visibleProviders.ToArray();
        }

        public void ScanNetwork(out uint requestID)
        {
            uint id = requestID = modem.NextRequestId();
            Later<IMbnInterfaceEvents>(() => modem.lastScan = DateTime.Now, s => s.OnScanNetworkComplete(this, id, 0));
        }

        public MBN_REGISTER_STATE GetRegisterState() => modem.registerState;

        public MBN_REGISTER_MODE GetRegisterMode() => modem.registerMode;

        public string GetProviderID() => modem.providerID;

        public uint GetCurrentDataClass() => modem.currentDataClass;

        /// <summary>
        /// Manual mode registers on a visible provider (an unknown one fails); automatic mode on
        /// the home provider.
        /// </summary>
        public void SetRegisterMode(MBN_REGISTER_MODE registerMode, string providerID, uint dataClass, out uint requestID)
        {
            uint id = requestID = modem.NextRequestId();
            int status = 0;
            Later<IMbnRegistrationEvents>(() =>
            {
                if (registerMode == MBN_REGISTER_MODE.MBN_REGISTER_MODE_MANUAL && !modem.visibleProviders.Any(p => p.providerID == providerID))
                {
                    status = unchecked((int)0x80004005);
                    return;
                }
                modem.registerMode = registerMode;
                modem.providerID = registerMode == MBN_REGISTER_MODE.MBN_REGISTER_MODE_MANUAL ? providerID : modem.homeProvider.providerID;
                modem.registerState = modem.providerID == modem.homeProvider.providerID ? MBN_REGISTER_STATE.MBN_REGISTER_STATE_HOME : MBN_REGISTER_STATE.MBN_REGISTER_STATE_ROAMING;
            }, s => s.OnSetRegisterModeComplete(this, id, status));
        }

        // Slots of the registration methods the project does not declare: nothing calls them.
        void IMbnRegistration._VtblGap1_1() => throw new NotSupportedException();

        void IMbnRegistration._VtblGap2_1() => throw new NotSupportedException();

        void IMbnRegistration._VtblGap3_1() => throw new NotSupportedException();

        void IMbnRegistration._VtblGap4_1() => throw new NotSupportedException();

        void IMbnRegistration._VtblGap5_1() => throw new NotSupportedException();

        public MBN_RADIO SoftwareRadioState => modem.softwareRadio;

        public MBN_RADIO HardwareRadioState => modem.hardwareRadio;

        public void SetSoftwareRadioState(MBN_RADIO radioState, out uint requestID)
        {
            uint id = requestID = modem.NextRequestId();
            Later<IMbnRadioEvents>(() => modem.softwareRadio = radioState, s => s.OnSetSoftwareRadioStateComplete(this, id, 0));
        }

        public uint GetSignalStrength() => modem.signalStrength;

        private void Later<T>(Action change, Action<T> raise) where T : class
        {
            modem.Later(change, raise);
        }
    }

    public class StandInSubscriber : IMbnSubscriberInformation
    {
        private readonly StandInModem modem;

        public StandInSubscriber(StandInModem modem)
        {
            this.modem = modem;
        }

        public string SubscriberID => modem.subscriberID;

        public string SimIccID => modem.simIccID;

        public Array TelephoneNumbers => modem.telephoneNumbers.ToArray();
    }

    /// <summary>
    /// Connect activates a profile of the modem (an unknown name fails); Disconnect ends the
    /// session. Both complete through IMbnConnectionEvents.
    /// </summary>
    public class StandInConnection : IMbnConnection
    {
        private readonly StandInModem modem;

        public StandInConnection(StandInModem modem)
        {
            this.modem = modem;
        }

        public string InterfaceID => modem.interfaceId;

        /// <summary>
        /// connectionMode is ignored here: strProfile is always looked up as a profile name,
        /// whereas the MBN service, in MBN_CONNECTION_MODE_TMP_PROFILE mode, reads strProfile as
        /// the profile XML itself.
        /// </summary>
        public void Connect(MBN_CONNECTION_MODE connectionMode, string strProfile, out uint requestID)
        {
            uint id = requestID = modem.NextRequestId();
            int status = 0;
            lock (modem)
            {
                modem.connectionState = MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATING;
            }
            modem.Later<IMbnConnectionEvents>(() =>
            {
                if (modem.FindProfile(strProfile) < 0)
                {
                    status = unchecked((int)0x80004005);
                    modem.connectionState = MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_DEACTIVATED;
                    return;
                }
                modem.connectionState = MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED;
                modem.connectedProfile = strProfile;
                modem.sessions.Add(new StandInModem.Session { profile = strProfile, start = DateTime.Now });
            }, s =>
            {
                s.OnConnectComplete(this, id, status);
                s.OnConnectStateChange(this);
            });
        }

        public void Disconnect(out uint requestID)
        {
            uint id = requestID = modem.NextRequestId();
            modem.Later<IMbnConnectionEvents>(() =>
            {
                modem.connectionState = MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_DEACTIVATED;
                foreach (StandInModem.Session open in modem.sessions.Where(x => x.end == null))
                    open.end = DateTime.Now;
            }, s =>
            {
                s.OnDisconnectComplete(this, id, 0);
                s.OnConnectStateChange(this);
            });
        }

        public void GetConnectionState(out MBN_ACTIVATION_STATE ConnectionState, out string ProfileName)
        {
            lock (modem)
            {
                ConnectionState = modem.connectionState;
                ProfileName = modem.connectedProfile;
            }
        }
    }

    public class StandInProfile : IMbnConnectionProfile
    {
        private readonly StandInModem modem;
        private string name;

        public StandInProfile(StandInModem modem, string name)
        {
            this.modem = modem;
            this.name = name;
        }

        public string GetProfileXmlData()
        {
            lock (modem)
            {
                return modem.profiles[Index()];
            }
        }

        public void UpdateProfile(string strProfile)
        {
            lock (modem)
            {
                modem.profiles[Index()] = strProfile;
                name = StandInModem.ProfileName(strProfile);
            }
        }

        public void Delete()
        {
            lock (modem)
            {
                modem.profiles.RemoveAt(Index());
            }
        }

        private int Index()
        {
            int idx = modem.FindProfile(name);
            if (idx < 0)
                throw StandInModem.Failure("Element not found: " + name, 0x80070490);
            return idx;
        }
    }
}
