/*
 * Runs a device-service command session over QMI: startup closes earlier sessions, opens a new one
 * and obtains DMS, NAS and UIM client ids, after which getters read device and radio data. Each
 * request follows one cycle: a Req call issues it and writes the shared RequestID through its out
 * parameter, DoWait blocks until the matching completion arrives, and the response is taken out of
 * QMISetCommands and parsed. Completions arrive through the two public event handlers, which store
 * responses and set the shared waitHandle. Getters return defaults until startup sets isReady, and
 * requestLock keeps their requests one at a time.
 */
using MbnApi;
using NLog;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;

namespace RenbeLia.QMI
{
    public class QMI_TASK
    {
        static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        string InterfaceID;
        /// <summary>
        /// Completed responses stored by OnSetCommandCompleteEvent, each found by request id and
        /// removed by the method that awaited it; every access locks the list itself. A response
        /// that arrives after its wait timed out stays in the list.
        /// </summary>
        public List<QMISetCommand> QMISetCommands;
        private System.Timers.Timer _myTimer = null;
        /// <summary>
        /// Manual-reset event shared by session waits and request waits; DoWait resets it and the
        /// two completion handlers set it.
        /// </summary>
        private EventWaitHandle waitHandle;
        MbnDeviceServicesManager m_mbnDeviceServicesMgr;
        /// <summary>
        /// Id of the request currently awaited, written by each Req through its out parameter and
        /// compared by OnSetCommandCompleteEvent to decide whether to wake DoWait. Because there is
        /// one field, only one request can be awaited at a time.
        /// </summary>
        uint RequestID;
        /// <summary>
        /// Request id of the last session completion seen, or null; it lets DoWait accept a
        /// completion that came before the wait began, and DoWait clears it after every wait.
        /// </summary>
        uint? openedRequestID;
        /// <summary>
        /// Set only at the end of a startup whose open succeeded; while it is false all getters
        /// return defaults and setUIMslot returns ERR_NOT_READY.
        /// </summary>
        bool isReady;
        /// <summary>
        /// Client ids sent with DMS, NAS and UIM requests; they hold 0xFF until startup fills them
        /// from the client-id responses.
        /// </summary>
        public byte dms_cid = 0xFF;
        public byte nas_cid = 0xFF;
        public byte uim_cid = 0xFF;
        /// <summary>
        /// Response of the last close or Reflash call; after startup it is the Reflash response,
        /// whose m_mbnDeviceService carries every later request and whose nRequestID the
        /// session-complete handler matches.
        /// </summary>
        MbnOpenCommandSession.MbnResp OpenCommandSession_resp;
        MbnOpenCommandSession OpenCommandSession;

        /// <summary>
        /// Service numbers sent in the client-id requests, one for each service whose client id is
        /// kept.
        /// </summary>
        enum ENUM_QMI_SERVICE : int
        {
            QMI_CTL_SRV = 0,

            QMI_DMS_SRV = 2,
            QMI_NAS_SRV = 3,
            QMI_UIM_SRV = 11,
        }

        /// <summary>
        /// Last parsed responses; each starts with status -1 so none reads as a success before its
        /// first reply.
        /// </summary>
        QMICTLGetClientId.qmi_resp_value _QMICTLGetDMSClientId = new QMICTLGetClientId.qmi_resp_value { status = -1 };
        QMICTLGetClientId.qmi_resp_value _QMICTLGetNASClientId = new QMICTLGetClientId.qmi_resp_value { status = -1 };
        QMICTLGetClientId.qmi_resp_value _QMICTLGetUIMClientId = new QMICTLGetClientId.qmi_resp_value { status = -1 };

        QMIDMSGetDeviceSerialNumbers.qmi_resp_value _QMIDMSGetDeviceSerialNumbers = new QMIDMSGetDeviceSerialNumbers.qmi_resp_value { status = -1 };
        QMIDMSGetDeviceModelID.qmi_resp_value _QMIDMSGetDeviceModelID = new QMIDMSGetDeviceModelID.qmi_resp_value { status = -1 };
        QMIDMSGetDeviceHardwareRev.qmi_resp_value _QMIDMSGetDeviceHardwareRev = new QMIDMSGetDeviceHardwareRev.qmi_resp_value { status = -1 };
        QMINASGetSysInfo.qmi_resp_value _QMINASGetSysInfo = new QMINASGetSysInfo.qmi_resp_value { status = -1 };
        QMINASGetLTE_CPHY_CA_INFO.qmi_resp_value _QMINASGetLTE_CPHY_CA_INFO = new QMINASGetLTE_CPHY_CA_INFO.qmi_resp_value { status = -1 };
        QMI_NAS_GET_RF_BAND_INFO.qmi_resp_value _QMI_NAS_GET_RF_BAND_INFO = new QMI_NAS_GET_RF_BAND_INFO.qmi_resp_value { status = -1 };
        QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.qmi_resp_value _QMI_NAS_SWI_GET_LTE_SCC_RX_INFO = new QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.qmi_resp_value { status = -1 };
        QMI_UIM_GET_SLOTS_STATUS.qmi_resp_value _QMI_UIM_GET_SLOTS_STATUS = new QMI_UIM_GET_SLOTS_STATUS.qmi_resp_value { status = -1 };
        QMI_UIM_SWITCH_SLOT.qmi_resp_value _QMI_UIM_SWITCH_SLOT = new QMI_UIM_SWITCH_SLOT.qmi_resp_value { status = -1 };

        QMI_NAS_GET_SIG_INFO.qmi_resp_value _QMI_NAS_GET_SIG_INFO = new QMI_NAS_GET_SIG_INFO.qmi_resp_value { status = -1 };


        /// <summary>
        /// Taken by every getter-driven request so only one of them uses RequestID, waitHandle and
        /// the cached fields at a time; the startup client-id requests run before isReady and do
        /// not take it.
        /// </summary>
        object requestLock = new object();
        /// <summary>
        /// Cached results of the last refresh of each kind; a refresh clears its fields first, so a
        /// failed or timed-out request leaves empty strings or zeros instead of older values.
        /// </summary>
        string module_name = "";
        string cellid = "";
        string ESN = "";
        string IMEI = "";
        string MEID = "";
        string IMEISV = "";
        string HW_REV = "";
        UInt32 tac = 0;
        UInt32 CA = 0;
        Int32 PCC_band = 0;
        Int32 SCC_band = 0;
        string PCC_rsrq = "";
        string PCC_snr = "";
        string PCC_rxpower = "";
        string PCC_rsrp = "";
        string SCC1_rsrq = "";
        string SCC1_snr = "";
        string SCC1_rxpower = "";
        string SCC1_rsrp = "";
        Int32 band = 0;
        UInt32 UIMs = 0;
        DateTime dt1 = DateTime.Now;
        string old_interfaceID = "";


        /// <summary>
        /// Only stores its arguments and creates the session object; no device traffic happens
        /// until invoke.
        /// </summary>
        public QMI_TASK(MbnDeviceServicesManager _m_mbnDeviceServicesMgr, string _InterfaceID)
        {
            InterfaceID = _InterfaceID;
            waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            QMISetCommands = new List<QMISetCommand>();
            m_mbnDeviceServicesMgr = _m_mbnDeviceServicesMgr;
            OpenCommandSession = new MbnOpenCommandSession(m_mbnDeviceServicesMgr, InterfaceID);
        }

        #region "MbnOpenCommandSession"

        /// <summary>
        /// Names for the band codes held in PCC_band, SCC_band and band; getters format a code with
        /// ToString, so (BAND)122 gives "B3", while a code with no member, such as 90, comes back
        /// as its digits.
        /// </summary>
        enum BAND
        {
            WCDMA_B1 = 80,//WCDMA Band 1
            WCDMA_B2 = 81,
            WCDMA_B3 = 82,
            WCDMA_B4 = 83,
            WCDMA_B5 = 84,
            WCDMA_B6 = 85,
            WCDMA_B7 = 86,
            WCDMA_B8 = 87,
            WCDMA_B9 = 88,
            WCDMA_B11 = 89,
            WCDMA_B19 = 91,
            B1 = 120,
            B2 = 121,
            B3 = 122,
            B4 = 123,
            B5 = 124,
            B6 = 125,
            B7 = 126,
            B8 = 127,
            B9 = 128,
            B10 = 129,
            B11 = 130,
            B12 = 131,
            B13 = 132,
            B14 = 133,
            B17 = 134,
            B33 = 135,
            B34 = 136,
            B35 = 137,
            B36 = 138,
            B37 = 139,
            B38 = 140,
            B39 = 141,
            B40 = 142,
            B18 = 143,
            B19 = 144,
            B20 = 145,
            B21 = 146,
            B24 = 147,
            B25 = 148,
            B41 = 149,
            B42 = 150,
            B43 = 151,
            B23 = 152,
            B26 = 153,
            B32 = 154,
            B125 = 155,
            B126 = 156,
            B127 = 157,
            B28 = 158,
            B29 = 159,
            B30 = 160,
            B66 = 161,

            B250 = 162,
            B46 = 163,
            B27 = 164,
            B31 = 165,
            B71 = 166,
            B47 = 167,
            B48 = 168,
        }



        /// <summary>
        /// Starts startup without blocking the caller: a timer runs myTimer_run on a thread-pool
        /// thread after 100 ms. A non-empty _old_interfaceID names an earlier interface whose
        /// session is also closed.
        /// </summary>
        public void invoke(string _old_interfaceID)
        {
            old_interfaceID = _old_interfaceID;
            _myTimer = new System.Timers.Timer();
            _myTimer.Elapsed += new System.Timers.ElapsedEventHandler(myTimer_run);
            _myTimer.Interval = 100; // 1000 ms is one second
            // With AutoReset false the timer fires once; each call to invoke creates a new timer.
            _myTimer.AutoReset = false;
            _myTimer.Enabled = true;
        }

        /// <summary>
        /// Runs startup in a fixed order: close the current session, close the session of
        /// old_interfaceID, open a fresh one with Reflash, and only then request client ids. Each
        /// close is awaited only when it reports NONE, and a close that times out is logged while
        /// startup goes on; a failed or timed-out Reflash ends startup with isReady still false.
        /// </summary>
        void myTimer_run(object source, ElapsedEventArgs e)
        {
            OpenCommandSession_resp = OpenCommandSession.close();
            if (OpenCommandSession_resp.status == ENUM_ERROR_REASON.NONE)
            {
                if (!DoWait(1000, true))
                {
                    logger.Info("Force QMI close seesion");
                }
            }
            if (!string.IsNullOrEmpty(old_interfaceID))
            {
                logger.Info(string.Format("Force QMI close old seesion = {0}", old_interfaceID));
                OpenCommandSession_resp = OpenCommandSession.close(old_interfaceID);
                if (OpenCommandSession_resp.status == ENUM_ERROR_REASON.NONE)
                {
                    if (!DoWait(1000, true))
                    {
                        logger.Info("Force QMI close old seesion");
                    }
                }
            }
            // Its response is the last one stored in OpenCommandSession_resp, so its device
            // service and request id are the ones the later steps use.
            OpenCommandSession_resp = OpenCommandSession.Reflash();
            if (OpenCommandSession_resp.status != ENUM_ERROR_REASON.NONE)
            {
                logger.Info("QMI open seesion fail");
                return;
            }
            // Up to 10 s is allowed for the open to complete, against 1 s for each close and 3 s
            // for each later request.
            if (!DoWait(10000, true))
            {
                Console.WriteLine("OnOpenCommandSessionCompleteEvent : fail 10s");
                return;
            }
            //we got interface now
            QMI_get_dms_client_id();
            QMI_get_nas_client_id();
            QMI_get_uim_client_id();

            // Set even when a client-id request failed, since their return values are ignored; one
            // that timed out leaves its client id at 0xFF.
            isReady = true;
        }
        /// <summary>
        /// Returns true when the awaited completion is already recorded or arrives within timeout
        /// milliseconds. Session waits are matched through openedRequestID and request waits
        /// through a QMISetCommands entry for RequestID; leaveContext is passed to WaitOne as
        /// exitContext.
        /// </summary>
        private bool DoWait(int timeout, bool leaveContext)
        {
            // Resetting before the checks means a completion that lands between the checks and
            // WaitOne still leaves the handle set, so it is not missed.
            waitHandle.Reset();
            // A completion that came before this wait, or before its request id was known, is
            // taken from what the handlers recorded rather than waited for.
            bool done = getQMISetCommand(RequestID) != null || openedRequestID == OpenCommandSession_resp.nRequestID || waitHandle.WaitOne(timeout, leaveContext);
            // Cleared so a session completion seen during one wait cannot satisfy a later one.
            openedRequestID = null;
            return done;
        }
        #endregion
        #region QMICTLGetClientId

        /// <summary>
        /// Requests a DMS client id and stores it in dms_cid. A timeout or missing response returns
        /// ERR_NULL_POINT and leaves dms_cid unchanged.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_dms_client_id()
        {
            ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;
            ret = QMICTLGetClientId.Req(OpenCommandSession_resp.m_mbnDeviceService, (UInt16)ENUM_QMI_SERVICE.QMI_DMS_SRV, out RequestID);
            if (!DoWait(3000, true))
            {
                ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                return ret;
            }
            QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
            if (aQMISetCommand == null)
            {
                ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                return ret;
            }
            // Removed before parsing, so the list does not keep a response its requester has
            // already taken.
            deleteQMISetCommand(aQMISetCommand);
            _QMICTLGetDMSClientId = QMICTLGetClientId.Resp(aQMISetCommand);
            // client_id is copied first and replaced by 4 when the status is not QMI_SUCCESS, so
            // in that case the fallback wins over whatever the response held.
            dms_cid = _QMICTLGetDMSClientId.client_id;
            if (_QMICTLGetDMSClientId.status != QMIUtils.QMI_SUCCESS)
            {
                dms_cid = 4;
            }

            return ret;
        }

        /// <summary>
        /// Same cycle as QMI_get_dms_client_id for the NAS service, filling nas_cid, which every
        /// NAS request uses.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_nas_client_id()
        {
            ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

            ret = QMICTLGetClientId.Req(OpenCommandSession_resp.m_mbnDeviceService, (UInt16)ENUM_QMI_SERVICE.QMI_NAS_SRV, out RequestID);
            if (!DoWait(3000, true))
            {
                ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                return ret;
            }
            QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
            if (aQMISetCommand == null)
            {
                ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                return ret;
            }
            deleteQMISetCommand(aQMISetCommand);
            _QMICTLGetNASClientId = QMICTLGetClientId.Resp(aQMISetCommand);
            nas_cid = _QMICTLGetNASClientId.client_id;
            if (_QMICTLGetNASClientId.status != QMIUtils.QMI_SUCCESS)
            {
                nas_cid = 4;
            }


            return ret;
        }
        /// <summary>
        /// Same cycle for the UIM service, filling uim_cid, which the slot status and slot switch
        /// requests use.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_uim_client_id()
        {
            ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

            ret = QMICTLGetClientId.Req(OpenCommandSession_resp.m_mbnDeviceService, (UInt16)ENUM_QMI_SERVICE.QMI_UIM_SRV, out RequestID);
            if (!DoWait(3000, true))
            {
                ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                return ret;
            }
            QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
            if (aQMISetCommand == null)
            {
                ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                return ret;
            }
            deleteQMISetCommand(aQMISetCommand);
            _QMICTLGetUIMClientId = QMICTLGetClientId.Resp(aQMISetCommand);
            uim_cid = _QMICTLGetUIMClientId.client_id;
            if (_QMICTLGetUIMClientId.status != QMIUtils.QMI_SUCCESS)
            {
                uim_cid = 4;
            }

            return ret;
        }
        #endregion


        #region QMIDMSGetDeviceModelID
        /// <summary>
        /// Refreshes module_name from a DMS request sent with dms_cid; module_name stays empty
        /// unless the reply reports QMI_SUCCESS.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_device_model_id()
        {
            lock (requestLock)
            {
                module_name = "";
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;
                ret = QMIDMSGetDeviceModelID.Req(OpenCommandSession_resp.m_mbnDeviceService, dms_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMIDMSGetDeviceModelID = QMIDMSGetDeviceModelID.Resp(aQMISetCommand);

                if (_QMIDMSGetDeviceModelID.status == QMIUtils.QMI_SUCCESS)
                {
                    module_name = _QMIDMSGetDeviceModelID.device_model_id;
                }
                return ret;
            }
        }
        #endregion
        #region QMINASGetSysInfo
        /// <summary>
        /// One NAS request refreshes both cellid and tac, so getcellid and gettac with update each
        /// send it.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_cellid_tac()
        {
            lock (requestLock)
            {
                cellid = "";
                tac = 0;
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;
                ret = QMINASGetSysInfo.Req(OpenCommandSession_resp.m_mbnDeviceService, nas_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);
                _QMINASGetSysInfo = QMINASGetSysInfo.Resp(aQMISetCommand);
                if (_QMINASGetSysInfo.status == QMIUtils.QMI_SUCCESS)
                {
                    cellid = _QMINASGetSysInfo.cellid;
                    tac = _QMINASGetSysInfo.tac;

                }
                return ret;
            }
        }
        #endregion
        #region QMIDMSGetDeviceSerialNumbers
        /// <summary>
        /// One DMS request refreshes ESN, IMEI, MEID and IMEISV together; all four stay empty
        /// unless the reply succeeds.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_device_serial_number()
        {
            lock (requestLock)
            {
                ESN = "";
                IMEI = "";
                MEID = "";
                IMEISV = "";
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;
                ret = QMIDMSGetDeviceSerialNumbers.Req(OpenCommandSession_resp.m_mbnDeviceService, dms_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);


                _QMIDMSGetDeviceSerialNumbers = QMIDMSGetDeviceSerialNumbers.Resp(aQMISetCommand);

                if (_QMIDMSGetDeviceSerialNumbers.status == QMIUtils.QMI_SUCCESS)
                {
                    ESN = _QMIDMSGetDeviceSerialNumbers.esn;
                    IMEI = _QMIDMSGetDeviceSerialNumbers.imei;
                    MEID = _QMIDMSGetDeviceSerialNumbers.meid;
                    IMEISV = _QMIDMSGetDeviceSerialNumbers.imeisv_svn;

                }
                return ret;
            }
        }
        #endregion
        #region QMIDMSGetDeviceHardwareRev
        /// <summary>
        /// Refreshes HW_REV from a DMS request; it stays empty unless the reply succeeds.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_device_hardware_rev()
        {
            lock (requestLock)
            {
                HW_REV = "";
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;
                ret = QMIDMSGetDeviceHardwareRev.Req(OpenCommandSession_resp.m_mbnDeviceService, dms_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMIDMSGetDeviceHardwareRev = QMIDMSGetDeviceHardwareRev.Resp(aQMISetCommand);

                if (_QMIDMSGetDeviceHardwareRev.status == QMIUtils.QMI_SUCCESS)
                {
                    HW_REV = _QMIDMSGetDeviceHardwareRev.hardware_rev;

                }
                return ret;
            }
        }
        #endregion
        #region QMINASGetLTE_CPHY_CA_INFO
        /// <summary>
        /// Refreshes the aggregation status and the primary and first secondary band codes
        /// together; all three stay 0 on failure, which the getters report as false or empty text.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_pcc_scc_band()
        {
            lock (requestLock)
            {
                CA = 0;
                PCC_band = 0;
                SCC_band = 0;
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

                ret = QMINASGetLTE_CPHY_CA_INFO.Req(OpenCommandSession_resp.m_mbnDeviceService, nas_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMINASGetLTE_CPHY_CA_INFO = QMINASGetLTE_CPHY_CA_INFO.Resp(aQMISetCommand);

                if (_QMINASGetLTE_CPHY_CA_INFO.status == QMIUtils.QMI_SUCCESS)
                {
                    CA = _QMINASGetLTE_CPHY_CA_INFO.ca_status;
                    PCC_band = _QMINASGetLTE_CPHY_CA_INFO.PCC_Band;
                    SCC_band = _QMINASGetLTE_CPHY_CA_INFO.SCC1_Band;
                }
                return ret;
            }
        }
        #endregion
        #region QMI_NAS_GET_RF_BAND_INFO
        /// <summary>
        /// Refreshes band from its own NAS request; 0 after a failure makes getBand return empty
        /// text.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_band()
        {
            lock (requestLock)
            {
                band = 0;

                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

                ret = QMI_NAS_GET_RF_BAND_INFO.Req(OpenCommandSession_resp.m_mbnDeviceService, nas_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMI_NAS_GET_RF_BAND_INFO = QMI_NAS_GET_RF_BAND_INFO.Resp(aQMISetCommand);

                if (_QMI_NAS_GET_RF_BAND_INFO.status == QMIUtils.QMI_SUCCESS)
                {
                    band = _QMI_NAS_GET_RF_BAND_INFO.band;

                }
                return ret;
            }
        }
        #endregion
        #region QMI_NAS_GET_SIG_INFO
        /// <summary>
        /// Refreshes the four primary-cell signal strings from one reply, so each PCC signal getter
        /// with update sends the whole request.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_pcc_signal()
        {
            lock (requestLock)
            {
                PCC_rsrq = "";
                PCC_snr = "";
                PCC_rxpower = "";
                PCC_rsrp = "";
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

                ret = QMI_NAS_GET_SIG_INFO.Req(OpenCommandSession_resp.m_mbnDeviceService, nas_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMI_NAS_GET_SIG_INFO = QMI_NAS_GET_SIG_INFO.Resp(aQMISetCommand);

                if (_QMI_NAS_GET_SIG_INFO.status == QMIUtils.QMI_SUCCESS)
                {
                    PCC_rsrq = _QMI_NAS_GET_SIG_INFO.rsrq;
                    PCC_snr = _QMI_NAS_GET_SIG_INFO.snr;
                    PCC_rxpower = _QMI_NAS_GET_SIG_INFO.rxpower;
                    PCC_rsrp = _QMI_NAS_GET_SIG_INFO.rsrp;

                }
                return ret;
            }
        }
        #endregion
        #region QMI_NAS_SWI_GET_LTE_SCC_RX_INFO
        /// <summary>
        /// Same as QMI_get_pcc_signal for the first secondary cell, through a separate NAS request.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_scc1()
        {
            lock (requestLock)
            {
                SCC1_rsrq = "";
                SCC1_snr = "";
                SCC1_rxpower = "";
                SCC1_rsrp = "";
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

                ret = QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.Req(OpenCommandSession_resp.m_mbnDeviceService, nas_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMI_NAS_SWI_GET_LTE_SCC_RX_INFO = QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.Resp(aQMISetCommand);

                if (_QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.status == QMIUtils.QMI_SUCCESS)
                {
                    SCC1_rsrq = _QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.rsrq;
                    SCC1_snr = _QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.snr;
                    SCC1_rxpower = _QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.rxpower;
                    SCC1_rsrp = _QMI_NAS_SWI_GET_LTE_SCC_RX_INFO.rsrp;

                }
                return ret;
            }
        }
        #endregion
        #region QMI_UIM_GET_SLOTS_STATUS
        /// <summary>
        /// Derives UIMs from the slot statuses: 1 when slot 1 reports 0x01, 2 when slot 2 does, and
        /// 0 otherwise.
        /// </summary>
        private ENUM_ERROR_REASON QMI_get_uim_slot()
        {
            lock (requestLock)
            {
                UIMs = 0;
                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

                ret = QMI_UIM_GET_SLOTS_STATUS.Req(OpenCommandSession_resp.m_mbnDeviceService, uim_cid, out RequestID);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMI_UIM_GET_SLOTS_STATUS = QMI_UIM_GET_SLOTS_STATUS.Resp(aQMISetCommand);

                if (_QMI_UIM_GET_SLOTS_STATUS.status == QMIUtils.QMI_SUCCESS)
                {

                    if (_QMI_UIM_GET_SLOTS_STATUS.uim1_slot_status == 0x01)
                        UIMs = 1;
                    // Checked after slot 1, so when both slots report 0x01 the result is 2.
                    if (_QMI_UIM_GET_SLOTS_STATUS.uim2_slot_status == 0x01)
                        UIMs = 2;
                }
                return ret;
            }
        }
        #endregion
        #region QMI_UIM_SWITCH_SLOT
        /// <summary>
        /// Sends a slot switch for num on the UIM client. Unlike the getters, a reply whose status
        /// is not QMI_SUCCESS becomes ERR_QMI_ERROR.
        /// </summary>
        private ENUM_ERROR_REASON QMI_switch_sim(byte num)
        {
            lock (requestLock)
            {
                // Cleared so getUIMslot without update reports 0 after a switch until the slot
                // status is read again.
                UIMs = 0;

                ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.NONE;

                ret = QMI_UIM_SWITCH_SLOT.Req(OpenCommandSession_resp.m_mbnDeviceService, uim_cid, out RequestID, num);
                if (!DoWait(3000, true))
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                QMISetCommand aQMISetCommand = getQMISetCommand(RequestID);
                if (aQMISetCommand == null)
                {
                    ret = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ret;
                }
                deleteQMISetCommand(aQMISetCommand);

                _QMI_UIM_SWITCH_SLOT = QMI_UIM_SWITCH_SLOT.Resp(aQMISetCommand);
                if (_QMI_UIM_SWITCH_SLOT.status != QMIUtils.QMI_SUCCESS)
                {
                    ret = ENUM_ERROR_REASON.ERR_QMI_ERROR;
                }

                return ret;
            }
        }
        #endregion


        /// <summary>
        /// Records the request id before comparing, so a completion that comes before DoWait starts
        /// is still found through openedRequestID; only the id of the current session response
        /// wakes a waiter directly.
        /// </summary>
        public void OnOpenCommandSessionCompleteEvent(int status, uint _requestID)
        {
            Console.WriteLine("OnOpenCommandSessionCompleteEvent : QMItask");
            openedRequestID = _requestID;
            if (_requestID == OpenCommandSession_resp.nRequestID)
            {
                waitHandle.Set();
            }
        }

        /// <summary>
        /// Stores every set-command completion, awaited or not, and wakes DoWait only when
        /// _requestID is the RequestID currently awaited.
        /// </summary>
        public void OnSetCommandCompleteEvent(uint responseID, Array deviceServiceData, int status, uint _requestID)
        {
            QMISetCommand aQMISetCommand = new QMISetCommand();
            aQMISetCommand.nRequestID = _requestID;
            aQMISetCommand.filldata(deviceServiceData, status);
            // Added before the handle is set, so the woken requester finds the entry in
            // QMISetCommands.
            AddQMISetCommand(aQMISetCommand);
            if (_requestID == RequestID)
            {
                waitHandle.Set();
            }
        }

        public void AddQMISetCommand(QMISetCommand _aQMISetCommand)
        {
            lock (QMISetCommands)
            {
                QMISetCommands.Add(_aQMISetCommand);
            }
        }
        /// <summary>
        /// Returns the first entry whose request id matches, or null when none does.
        /// </summary>
        public QMISetCommand getQMISetCommand(UInt32 nRequestID)
        {
            QMISetCommand aQMISetCommand = null;
            lock (QMISetCommands)
            {
                aQMISetCommand = QMISetCommands.Find(
                delegate (QMISetCommand _aQMISetCommand)
                {
                    return _aQMISetCommand != null && _aQMISetCommand.nRequestID == nRequestID;
                });

            }
            return aQMISetCommand;
        }
        /// <summary>
        /// List.Remove compares through QMISetCommand.Equals, which looks only at the request id,
        /// so it removes the first entry with that id.
        /// </summary>
        public void deleteQMISetCommand(QMISetCommand _aQMISetCommand)
        {
            lock (QMISetCommands)
            {
                QMISetCommands.Remove(_aQMISetCommand);
            }
        }

        /// <summary>
        /// True once startup has finished; false before invoke, during startup and after a failed
        /// open.
        /// </summary>
        public bool status()
        {
            return isReady;
        }

        /// <summary>
        /// Each getter returns a default while not ready; with update true it first sends its
        /// refresh request, otherwise it returns the value cached by the last refresh. After a
        /// failed refresh it returns the cleared value.
        /// </summary>
        public string getModuleName(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_device_model_id();
            return module_name;
        }
        /// <summary>
        /// Converts the hex cell id string to decimal text, so "1A2B" becomes "6699"; text that
        /// does not parse as hex, including a value with a 0x prefix, is returned as stored.
        /// </summary>
        public string getcellid(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_cellid_tac();
            if (cellid != string.Empty)
            {
                uint value;
                if (uint.TryParse(cellid, System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return value.ToString();
                }
            }
            return cellid;
        }
        /// <summary>
        /// Shares QMI_get_cellid_tac with getcellid; calling both with update sends the request
        /// twice.
        /// </summary>
        public UInt32 gettac(bool update)
        {
            if (!isReady) return 0;
            if (update) QMI_get_cellid_tac();
            return tac;
        }
        /// <summary>
        /// MEID and ESN come from the same serial-number request, so each getter with update
        /// resends it.
        /// </summary>
        public string getMEID(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_device_serial_number();
            return MEID;
        }
        public string getESN(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_device_serial_number();
            return ESN;
        }
        public string getHW_rev(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_device_hardware_rev();
            return HW_REV;
        }
        /// <summary>
        /// True when the stored aggregation status is nonzero.
        /// </summary>
        public bool getCA(bool update)
        {
            if (!isReady) return false;
            if (update) QMI_get_pcc_scc_band();
            if (CA == 0) return false;
            return true;

        }
        /// <summary>
        /// Empty text for code 0, which is also the value left after a failed refresh; otherwise
        /// the BAND member name.
        /// </summary>
        public string getPCCband(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_pcc_scc_band();
            if (PCC_band == 0) return "";
            return ((BAND)PCC_band).ToString();
        }
        /// <summary>
        /// Each of the four PCC signal getters resends the full signal request when update is true;
        /// passing update on one and false on the rest reads all four from a single reply.
        /// </summary>
        public string getPCCrsrp(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_pcc_signal();
            return PCC_rsrp;
        }
        public string getPCCrsrq(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_pcc_signal();
            return PCC_rsrq;
        }
        public string getPCCrssi(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_pcc_signal();
            return PCC_rxpower;
        }
        public string getPCCsnr(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_pcc_signal();
            return PCC_snr;
        }
        /// <summary>
        /// Refreshes through the same request as getPCCband and getCA.
        /// </summary>
        public string getSCCband(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_pcc_scc_band();
            if (SCC_band == 0) return "";
            return ((BAND)SCC_band).ToString();
        }
        /// <summary>
        /// Like the PCC signal getters, each SCC1 getter with update resends the whole
        /// secondary-cell request.
        /// </summary>
        public string getSCC1rsrp(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_scc1();
            return SCC1_rsrp;
        }
        public string getSCC1rsrq(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_scc1();
            return SCC1_rsrq;
        }
        public string getSCC1rssi(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_scc1();
            return SCC1_rxpower;
        }
        public string getSCC1snr(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_scc1();
            return SCC1_snr;
        }
        /// <summary>
        /// band comes from its own RF band request, separate from the PCC and SCC band codes.
        /// </summary>
        public string getBand(bool update)
        {
            if (!isReady) return "";
            if (update) QMI_get_band();
            if (band == 0) return "";
            return ((BAND)band).ToString();
        }
        /// <summary>
        /// Returns 0, 1 or 2 as derived in QMI_get_uim_slot.
        /// </summary>
        public UInt32 getUIMslot(bool update)
        {
            if (!isReady) return 0;
            if (update) QMI_get_uim_slot();
            return UIMs;
        }

        /// <summary>
        /// Switches only to slot 1 or 2; any other value returns ERR_PARAMETER without sending a
        /// request.
        /// </summary>
        public ENUM_ERROR_REASON setUIMslot(byte slot)
        {

            ENUM_ERROR_REASON ret = ENUM_ERROR_REASON.ERR_PARAMETER;
            // Readiness is checked before the slot value, so a call before startup returns
            // ERR_NOT_READY even for an invalid slot.
            if (!isReady) return ENUM_ERROR_REASON.ERR_NOT_READY;
            if (slot == 1 || slot == 2)
            {
                ret = QMI_switch_sim(slot);
            }
            return ret;
        }
    }
}
