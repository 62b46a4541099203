/*
 * Wires the console program together in a fixed order. It creates the three managers and picks the
 * first modem's interface id. It builds the QMI task and routes the device-service completion
 * events to it, and registers logging callbacks for connection, arrival, ready-state and radio
 * events. Then it starts the QMI task, the connection and the cloud reporter. After waiting up to
 * fifteen seconds for the QMI task to report ready, it prints one status snapshot and blocks on
 * console input; on exit it stops the reporter and returns 0.
 */
using MbnApi;
using NLog;
using RenbeLia.CloudService;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using System.Configuration;
using System.Threading;

namespace RenbeLia
{
    /// <summary>
    /// Starts the connection manager on the first modem: the event sinks, the QMI task, the
    /// connection and the cloud reporter; prints the modem's status once, then runs until Enter or
    /// the end of input.
    /// </summary>
    public static class Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static int Main(string[] args)
        {
            // These manager objects are shared: the event sinks, the queries in PrintStatus and
            // the reporter all receive the same instances.
            MbnInterfaceManager interfaceMgr = new MbnInterfaceManager();
            MbnConnectionManager connectionMgr = new MbnConnectionManager();
            MbnDeviceServicesManager deviceServicesMgr = new MbnDeviceServicesManager();

            // GetInterfaces returns an untyped Array, hence the cast; with no modem the program
            // exits with code 1 before any sink is registered.
            IMbnInterface[] interfaces = (IMbnInterface[])interfaceMgr.GetInterfaces();
            if (interfaces.Length == 0)
            {
                Console.WriteLine("No mobile-broadband modem found.");
                return 1;
            }
            // Only the first modem is used; every object created below is bound to this id.
            string interfaceId = interfaces[0].InterfaceID;

            // The QMI task must exist before the sink below, because the callbacks capture it;
            // they forward only status, data and request id, dropping the service argument.
            QMI_TASK qmiTask = new QMI_TASK(deviceServicesMgr, interfaceId);
            MbnDeviceServicesEvents deviceServicesEvents = new MbnDeviceServicesEvents();
            deviceServicesEvents.Invoke(deviceServicesMgr);
            deviceServicesEvents.SetOnOpenCommandSessionCompleteCallback((service, status, requestID) => qmiTask.OnOpenCommandSessionCompleteEvent(status, requestID));
            deviceServicesEvents.SetOnSetCommandCompleteCallback((service, responseID, data, status, requestID) => qmiTask.OnSetCommandCompleteEvent(responseID, data, status, requestID));

            MbnConnectionEvents connectionEvents = new MbnConnectionEvents();
            connectionEvents.Invoke(connectionMgr);
            connectionEvents.SetConnectCompleteCallback(c => logger.Info("Connect complete on {0}", c.InterfaceID));
            connectionEvents.SetDisconnectCompleteCallback(c => logger.Info("Disconnect complete on {0}", c.InterfaceID));
            connectionEvents.setConnectStateChangeCallback(c =>
            {
                c.GetConnectionState(out MBN_ACTIVATION_STATE state, out string profile);
                logger.Info("Connection state {0} ({1})", state, profile);
            });
            MbnInterfaceManagerEvents interfaceManagerEvents = new MbnInterfaceManagerEvents();
            interfaceManagerEvents.Invoke(interfaceMgr);
            interfaceManagerEvents.SetModuleInsertCallback(i => logger.Info("Modem arrived: {0}", i.InterfaceID));
            interfaceManagerEvents.SetModuleRemoveCallback(i => logger.Info("Modem removed: {0}", i.InterfaceID));
            MbnInterfaceEvents interfaceEvents = new MbnInterfaceEvents();
            // Interface and radio events are subscribed through the interface manager, like modem
            // arrival; no callback is set on the radio sink.
            interfaceEvents.Invoke(interfaceMgr);
            interfaceEvents.SetOnReadyStateChangeCallback(i => logger.Info("Ready state {0}", i.GetReadyState()));
            new MbnRadioEvents().Invoke(interfaceMgr);

            // The QMI task is started only after the device-service callbacks above are in place,
            // since completions reach it only through them.
            qmiTask.invoke("");
            MBN_CONNECTION_MANAGER connectionManager = new MBN_CONNECTION_MANAGER(interfaceId);
            connectionManager.Connect();

            // A key missing from the application settings is passed to the reporter as null.
            CSBuildMessage reporter = new CSBuildMessage(ConfigurationManager.AppSettings["CloudServer"], ConfigurationManager.AppSettings["SerialNumber"], interfaceMgr, interfaceId, qmiTask);
            reporter.Start();

            // Polls every 100 ms until the QMI task reports ready, giving up after 150 sleeps
            // (15000 ms); the status is printed either way, and PrintStatus then prints "QMI: not
            // ready".
            for (int waited = 0; !qmiTask.status() && waited < 15000; waited += 100)
                Thread.Sleep(100);
            PrintStatus(interfaceMgr, connectionMgr, interfaceId, connectionManager, qmiTask);

            Console.WriteLine("Running; press Enter to stop.");
            // ReadLine also returns null when input ends, so end of input stops the program just
            // like Enter.
            Console.ReadLine();
            reporter.Stop();
            return 0;
        }

        /// <summary>
        /// Each query object is created for this call only and read once through Reflash, so the
        /// output is one snapshot taken at call time.
        /// </summary>
        private static void PrintStatus(MbnInterfaceManager interfaceMgr, MbnConnectionManager connectionMgr, string interfaceId, MBN_CONNECTION_MANAGER connectionManager, QMI_TASK qmi)
        {
            MbnGetReadyState.MbnResp ready = new MbnGetReadyState(interfaceMgr, interfaceId).Reflash();
            MBN_INTERFACE_CAPS caps = new MbnGetInterfaceCapability(interfaceMgr, interfaceId).Reflash().eInterfaceCap;
            MbnGetSubscriberInformation.MbnResp subscriber = new MbnGetSubscriberInformation(interfaceMgr, interfaceId).Reflash();
            MBN_PROVIDER home = new MbnGetHomeProvider(interfaceMgr, interfaceId).Reflash().sHomeProvider;
            MbnGetRegisterState.MbnResp register = new MbnGetRegisterState(interfaceMgr, interfaceId).Reflash();
            MbnGetSignalStrength.MbnResp signal = new MbnGetSignalStrength(interfaceMgr, interfaceId).Reflash();
            MbnGetConnectState.MbnResp connection = new MbnGetConnectState(connectionMgr, interfaceId).Reflash();
            DataPlanSetting plan = connectionManager.getDataPlanLimit();

            Console.WriteLine("Modem {0}", interfaceId);
            Console.WriteLine("  Ready state: {0}, hardware radio {1}, software radio {2}", ready.eReadyState, ready.HWRadio, ready.SWRadio);
            Console.WriteLine("  Device: {0} {1}, firmware {2}, device id {3}", caps.manufacturer, caps.model, caps.firmwareInfo, caps.deviceID);
            // The null-conditional reads print blanks when no subscriber information object is
            // returned.
            Console.WriteLine("  Subscriber: IMSI {0}, ICCID {1}, number {2}", subscriber.imbnSubInfo?.SubscriberID, subscriber.imbnSubInfo?.SimIccID, subscriber.strPhoneNumber);
            Console.WriteLine("  Home provider: {0} ({1})", home.providerName, home.providerID);
            Console.WriteLine("  Registration: {0}, mode {1}, provider {2}", register.strRegisterState, register.strRegistermode, register.strGetProviderID);
            Console.WriteLine("  Data class: {0}", new MbnGetCurrentDataClass(interfaceMgr, interfaceId).Reflash().strCurrentDataClass);
            Console.WriteLine("  Signal: {0} ({1} dBm)", signal.SignalStrength, signal.SignalStrengthdBm);
            Console.WriteLine("  Connection: {0}, profile {1}, since {2}", connection.eConnectState, connection.strProfileName, connection.duration_start_time);
            // The profile line appears only when ReadProfileInUse returns true.
            if (connectionManager.ReadProfileInUse(out CONNECTION_PROFILES profile))
                Console.WriteLine("  Profile in use: {0} ({1}), APN {2}, user {3}, auth {4}", profile.name, profile.description, profile.apn, profile.username, profile.auth);
            Console.WriteLine("  Data plan: {0} MB, next billing cycle {1}", plan.DataPlaninMB, plan.NextBillingCycle);
            Console.WriteLine("  Roaming enabled: {0}, auto-connect enabled: {1}", connectionManager.GetRoamingEnabledStat(), connectionManager.GetAutoConnectEnabledStat());
            // QMI values are read only when the task reports ready; otherwise the method stops
            // after this note.
            if (!qmi.status())
            {
                Console.WriteLine("  QMI: not ready");
                return;
            }
            Console.WriteLine("  QMI: module {0}, hardware {1}, ESN {2}, MEID {3}", qmi.getModuleName(true), qmi.getHW_rev(true), qmi.getESN(true), qmi.getMEID(false));
            Console.WriteLine("  QMI: cell {0}, TAC {1}, band {2}, SIM slot {3}", qmi.getcellid(true), qmi.gettac(false), qmi.getBand(true), qmi.getUIMslot(true));
            Console.WriteLine("  QMI: PCC {0} rsrp {1} rsrq {2} rssi {3} snr {4}", qmi.getPCCband(true), qmi.getPCCrsrp(true), qmi.getPCCrsrq(false), qmi.getPCCrssi(false), qmi.getPCCsnr(false));
            // The SCC line is printed only when getCA(false) returns true; otherwise those values
            // are not read.
            if (qmi.getCA(false))
                Console.WriteLine("  QMI: SCC {0} rsrp {1} rsrq {2} rssi {3} snr {4}", qmi.getSCCband(false), qmi.getSCC1rsrp(true), qmi.getSCC1rsrq(false), qmi.getSCC1rssi(false), qmi.getSCC1snr(false));
        }
    }
}
