/*
 * Drives QMI_TASK, which reads module, cell, band, signal and SIM-slot details from the modem
 * through QMI messages carried over an MBN device-service command session. StartTask wires the
 * task up: it attaches the device-service events, routes their session-open and command-complete
 * callbacks into the task, and then calls invoke. The task is usable only once status() turns
 * true. The getters here are called with true for the first value of a group and false for the
 * rest, and they return empty strings, 0 or false before the task is ready.
 */
using MbnApi;
using RenbeLia.MBN;
using RenbeLia.QMI;
using Xunit;

namespace RenbeLia.Tests
{
    public class QmiTaskTests
    {
        /// <summary>QMI_TASK wired to the device service events as the program wires it.</summary>
        public static QMI_TASK StartTask()
        {
            MbnDeviceServicesManager devices = new MbnDeviceServicesManager();
            QMI_TASK task = new QMI_TASK(devices, StandIn.Id);
            MbnDeviceServicesEvents events = new MbnDeviceServicesEvents();
            Assert.Equal(0, events.Invoke(devices));
            // Without these two routes the task never sees the session open or any command reply,
            // so status() never turns true.
            events.SetOnOpenCommandSessionCompleteCallback((service, status, id) => task.OnOpenCommandSessionCompleteEvent(status, id));
            events.SetOnSetCommandCompleteCallback((service, response, data, status, id) => task.OnSetCommandCompleteEvent(response, data, status, id));
            task.invoke("");
            // The startup wait is longer than elsewhere because the task opens a session and
            // obtains a client id for each service before it reports ready.
            Assert.True(StandIn.WaitFor(task.status, 10000));
            return task;
        }

        [Fact]
        public void TaskReadsTheModemThroughQmi()
        {
            StandInModem modem = StandIn.Fresh();
            QMI_TASK task = StartTask();
            // The modem gave client id 1 to each of the three services.
            Assert.Equal(1, task.dms_cid);
            Assert.Equal(1, task.nas_cid);
            Assert.Equal(1, task.uim_cid);

            Assert.Equal("WM-7400", task.getModuleName(true));
            Assert.Equal("1.0", task.getHW_rev(true));
            Assert.Equal("80ABCDEF", task.getESN(true));
            Assert.Equal("A1000012345678", task.getMEID(false));
            Assert.Equal("27440068", task.getcellid(true));
            Assert.Equal("27440068", task.getcellid(false));
            Assert.Equal(4660u, task.gettac(false));
            Assert.Equal("B3", task.getBand(true));
            Assert.True(task.getCA(true));
            Assert.Equal("B3", task.getPCCband(false));
            Assert.Equal("B7", task.getSCCband(false));
            // Signal values come back as strings: fractions are kept where present (12.5, -101.2),
            // and whole numbers carry no decimal point.
            Assert.Equal(new[] { "-95", "-9", "-65", "12.5" }, new[] { task.getPCCrsrp(true), task.getPCCrsrq(false), task.getPCCrssi(false), task.getPCCsnr(false) });
            Assert.Equal(new[] { "-101.2", "-10.5", "-72.3", "9" }, new[] { task.getSCC1rsrp(true), task.getSCC1rsrq(false), task.getSCC1rssi(false), task.getSCC1snr(false) });

            Assert.Equal(1u, task.getUIMslot(true));
            // A switch to slot 2 shows on the next read. Slot 3 is refused with ERR_PARAMETER, and
            // once the modem's first-slot card state is 1, switching back gets ERR_QMI_ERROR.
            Assert.Equal(ENUM_ERROR_REASON.NONE, task.setUIMslot(2));
            Assert.Equal(2u, task.getUIMslot(true));
            Assert.Equal(ENUM_ERROR_REASON.ERR_PARAMETER, task.setUIMslot(3));
            modem.qmi.slots[0].cardState = 1;
            Assert.Equal(ENUM_ERROR_REASON.ERR_QMI_ERROR, task.setUIMslot(1));

            // The change to the modem's carrier-aggregation flag shows up on the next getCA(true)
            // call.
            modem.qmi.carrierAggregation = false;
            Assert.False(task.getCA(true));
        }

        [Fact]
        public void TaskTakesRepliesThatComeBeforeItWaits()
        {
            // With answersAtOnce set, replies can arrive before the task starts waiting; the task
            // must still pick them up and finish starting.
            StandIn.Fresh().answersAtOnce = true;
            QMI_TASK task = StartTask();
            Assert.Equal("WM-7400", task.getModuleName(true));
        }

        [Fact]
        public void TaskIsEmptyBeforeItIsReady()
        {
            StandIn.Fresh();
            // The task is constructed but never invoked, so status() is false. Every getter
            // returns its empty value and setUIMslot returns ERR_NOT_READY.
            QMI_TASK task = new QMI_TASK(new MbnDeviceServicesManager(), StandIn.Id);
            Assert.False(task.status());
            Assert.Equal("", task.getModuleName(true));
            Assert.Equal("", task.getcellid(true));
            Assert.Equal(0u, task.gettac(true));
            Assert.Equal("", task.getPCCband(true));
            Assert.False(task.getCA(true));
            Assert.Equal(0u, task.getUIMslot(true));
            Assert.Equal(ENUM_ERROR_REASON.ERR_NOT_READY, task.setUIMslot(1));
        }

        [Fact]
        public void CommandSessionOpensAndCloses()
        {
            StandInModem modem = StandIn.Fresh();
            MbnDeviceServicesManager devices = new MbnDeviceServicesManager();
            MbnDeviceServicesEvents events = new MbnDeviceServicesEvents();
            Assert.Equal(0, events.Invoke(devices));
            // A second Invoke on the same manager is rejected.
            Assert.Equal((int)ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED, events.Invoke(devices));
            uint opened = 0;
            events.SetOnOpenCommandSessionCompleteCallback(null);
            events.SetOnOpenCommandSessionCompleteCallback((service, status, id) => opened = id);

            MbnOpenCommandSession session = new MbnOpenCommandSession(devices, StandIn.Id);
            // Reflash opens the session and returns the request id and the device service; the
            // completion callback later receives that same id.
            MbnOpenCommandSession.MbnResp open = session.Reflash();
            Assert.Equal(ENUM_ERROR_REASON.NONE, open.status);
            Assert.True(StandIn.WaitFor(() => opened == open.nRequestID));
            Assert.Equal(1, open.m_mbnDeviceService.IsCommandSessionOpen);

            // After close, IsCommandSessionOpen drops to 0 and MbnSetCommand on that service
            // returns ERR_NULL_POINT. Opening a session on an interface id the modem does not have
            // also gives ERR_NULL_POINT.
            Assert.Equal(ENUM_ERROR_REASON.NONE, session.close().status);
            Assert.True(StandIn.WaitFor(() => open.m_mbnDeviceService.IsCommandSessionOpen == 0));
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, MbnSetCommand.invoke(open.m_mbnDeviceService, new byte[] { 1 }, out uint _));
            Assert.Equal(ENUM_ERROR_REASON.ERR_NULL_POINT, new MbnOpenCommandSession(devices, "{00000000-0000-0000-0000-000000000000}").Reflash().status);
        }
    }
}
