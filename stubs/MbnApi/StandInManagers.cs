// Stand-in for the creatable classes of Windows' mobile-broadband (MBN) service: facades over the
// one simulated modem of StandInModem, with the connection points that deliver its events.
using System;
using System.Linq;

namespace MbnApi
{
    public class StandInConnectionPoint : IConnectionPoint
    {
        private readonly Guid riid;

        public StandInConnectionPoint(Guid riid)
        {
            this.riid = riid;
        }

        public void Advise(object pUnkSink, out uint pdwCookie)
        {
            pdwCookie = StandInModem.Current.Advise(riid, pUnkSink);
        }
    }

    /// <summary>Connection points for the sink interfaces a manager serves.</summary>
    public abstract class StandInEventSource : IConnectionPointContainer
    {
        protected abstract Type[] SinkTypes { get; }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            Guid wanted = riid;
            if (!SinkTypes.Any(t => t.GUID == wanted))
                throw StandInModem.Failure("No connection point for " + wanted, 0x80040200);
            ppCP = new StandInConnectionPoint(wanted);
        }
    }

    public class MbnInterfaceManagerClass : StandInEventSource, MbnInterfaceManager
    {
        protected override Type[] SinkTypes => new[] { typeof(IMbnInterfaceEvents), typeof(IMbnInterfaceManagerEvents), typeof(IMbnRadioEvents), typeof(IMbnRegistrationEvents) };

        public IMbnInterface GetInterface(string InterfaceID)
        {
            StandInModem modem = StandInModem.Current;
            if (!modem.present || !string.Equals(InterfaceID, modem.interfaceId, StringComparison.OrdinalIgnoreCase))
                return null;
            return new StandInInterface(modem);
        }

        public Array GetInterfaces()
        {
            StandInModem modem = StandInModem.Current;
            return modem.present ? new IMbnInterface[] { new StandInInterface(modem) } : new IMbnInterface[0];
        }
    }

    public class MbnConnectionManagerClass : StandInEventSource, MbnConnectionManager
    {
        protected override Type[] SinkTypes => new[] { typeof(IMbnConnectionEvents) };

        public Array GetConnections()
        {
            StandInModem modem = StandInModem.Current;
            return modem.present ? new IMbnConnection[] { new StandInConnection(modem) } : new IMbnConnection[0];
        }
    }

    public class MbnConnectionProfileManagerClass : MbnConnectionProfileManager
    {
        /// <summary>
        /// mbnInterface is ignored: every profile of the one simulated modem is returned, whereas
        /// the MBN service lists the profiles of the interface it is given.
        /// </summary>
        public Array GetConnectionProfiles(IMbnInterface mbnInterface)
        {
            StandInModem modem = StandInModem.Current;
            lock (modem)
            {
                return modem.profiles.Select(p => (IMbnConnectionProfile)new StandInProfile(modem, StandInModem.ProfileName(p))).ToArray();
            }
        }

        public IMbnConnectionProfile GetConnectionProfile(IMbnInterface mbnInterface, string ProfileName)
        {
            StandInModem modem = StandInModem.Current;
            lock (modem)
            {
                if (modem.FindProfile(ProfileName) < 0)
                    throw StandInModem.Failure("Element not found: " + ProfileName, 0x80070490);
                return new StandInProfile(modem, ProfileName);
            }
        }

        public void CreateConnectionProfile(string xmlProfile)
        {
            StandInModem modem = StandInModem.Current;
            lock (modem)
            {
                if (modem.FindProfile(StandInModem.ProfileName(xmlProfile)) >= 0)
                    throw StandInModem.Failure("Profile already exists", 0x800700B7);
                modem.profiles.Add(xmlProfile);
            }
        }
    }

    public class MbnDeviceServicesManagerClass : StandInEventSource, MbnDeviceServicesManager
    {
        protected override Type[] SinkTypes => new[] { typeof(IMbnDeviceServicesEvents) };

        public IMbnDeviceServicesContext GetDeviceServicesContext(string networkInterfaceID)
        {
            StandInModem modem = StandInModem.Current;
            if (!modem.present || !string.Equals(networkInterfaceID, modem.interfaceId, StringComparison.OrdinalIgnoreCase))
                return null;
            return new StandInDeviceServicesContext(modem);
        }
    }
}
