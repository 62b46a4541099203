/*
 * Opens and closes a command session on one device service of a Mobile Broadband interface. The
 * service is found through the device services manager by interface ID and a fixed device service
 * ID. Each method looks up the services context and the service afresh, stores the service in the
 * result struct, issues the open or close request and keeps the request ID it gets back.
 * Completion is reported through IMbnDeviceServicesEvents, so an MbnDeviceServicesEvents sink
 * advised on the same manager can match OnOpenCommandSessionComplete and
 * OnCloseCommandSessionComplete by that request ID.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;

using NLog;

namespace RenbeLia.MBN
{
    public class MbnOpenCommandSession
    {
        private string InterfaceID;

        private MbnDeviceServicesManager m_mbnDeviceServicesMgr;
        /// <summary>
        /// resp struct
        /// </summary>
        public struct MbnResp
        {
            /// <summary>
            /// device status
            /// </summary>
            public ENUM_ERROR_REASON status;
            /// <summary>
            /// request id
            /// </summary>
            public uint nRequestID;
            /// <summary>
            /// device service
            /// </summary>
            public IMbnDeviceService m_mbnDeviceService;
        }
        /// <summary>
        /// Shared by all three methods and returned by value. Its service and request ID reflect
        /// the last call that got that far.
        /// </summary>
        private MbnResp _resp;

        /// <summary>
        /// Device service ID passed to GetDeviceService in every method. The device must expose
        /// that service for any call here to succeed.
        /// </summary>
        private string UUID_EXT_QMUX = "{D1A30BC2-F97A-6E43-BF65-C7E24FB0F0D3}";

        public MbnOpenCommandSession(MbnDeviceServicesManager _m_mbnDeviceServicesMgr, string _InterfaceID)
        {
            m_mbnDeviceServicesMgr = _m_mbnDeviceServicesMgr;
            InterfaceID = _InterfaceID;
        }

        public MbnResp Reflash()
        {
            // Status is reset to NONE. It becomes ERR_NULL_POINT for a missing manager, context or
            // service, or ERR_TRY_CATCH_EXCEPTION when a COM call throws.
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                IMbnDeviceServicesManager imbnDeviceServicesMgr = m_mbnDeviceServicesMgr;
                if (imbnDeviceServicesMgr == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // A null context for InterfaceID gives ERR_NULL_POINT and leaves the service from
                // a previous call in _resp.
                IMbnDeviceServicesContext imbnDeviceServicesContext = imbnDeviceServicesMgr.GetDeviceServicesContext(InterfaceID);

                if (imbnDeviceServicesContext == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // The service is stored before its null check, so a missing service also clears
                // the one kept from an earlier call.
                _resp.m_mbnDeviceService = imbnDeviceServicesContext.GetDeviceService(UUID_EXT_QMUX);

                if (_resp.m_mbnDeviceService == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // This only starts the open. NONE here means the request was issued, and the
                // outcome arrives later with this nRequestID.
                _resp.m_mbnDeviceService.OpenCommandSession(out _resp.nRequestID);
                string strResp;
                strResp = "";
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("nRequestID: {0}", _resp.nRequestID) + Environment.NewLine;

            }
            catch (Exception ex)
            {
                Marshal.GetHRForException(ex);
                _resp.status = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
                return _resp;
            }
            return _resp;
        }

        /// <summary>
        /// Closes the command session on the interface this object was built for, following the
        /// same lookup steps as Reflash.
        /// </summary>
        public MbnResp close()
        {
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                IMbnDeviceServicesManager imbnDeviceServicesMgr = m_mbnDeviceServicesMgr;
                if (imbnDeviceServicesMgr == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                IMbnDeviceServicesContext imbnDeviceServicesContext = imbnDeviceServicesMgr.GetDeviceServicesContext(InterfaceID);
                if (imbnDeviceServicesContext == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                _resp.m_mbnDeviceService = imbnDeviceServicesContext.GetDeviceService(UUID_EXT_QMUX);

                if (_resp.m_mbnDeviceService == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // The new request ID overwrites the one from the open, so the close completion is
                // the one matched afterwards.
                _resp.m_mbnDeviceService.CloseCommandSession(out _resp.nRequestID);

                string strResp;
                strResp = "";
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("nRequestID: {0}", _resp.nRequestID) + Environment.NewLine;
            }
            catch (Exception ex)
            {
                Marshal.GetHRForException(ex);
                _resp.status = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
                return _resp;
            }
            return _resp;
        }

        /// <summary>
        /// Closes the session on another interface, given by old_InterfaceID, through the same
        /// manager and service ID. The constructor's InterfaceID is not used for the lookup, and
        /// the service stored in _resp becomes that interface's.
        /// </summary>
        public MbnResp close(string old_InterfaceID)
        {
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                IMbnDeviceServicesManager imbnDeviceServicesMgr = m_mbnDeviceServicesMgr;
                if (imbnDeviceServicesMgr == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                IMbnDeviceServicesContext imbnDeviceServicesContext = imbnDeviceServicesMgr.GetDeviceServicesContext(old_InterfaceID);
                if (imbnDeviceServicesContext == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                _resp.m_mbnDeviceService = imbnDeviceServicesContext.GetDeviceService(UUID_EXT_QMUX);

                if (_resp.m_mbnDeviceService == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // Same as the single-interface close: only the request is issued here, and its ID
                // replaces the stored one.
                _resp.m_mbnDeviceService.CloseCommandSession(out _resp.nRequestID);

                string strResp;
                strResp = "";
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("nRequestID: {0}", _resp.nRequestID) + Environment.NewLine;
            }
            catch (Exception ex)
            {
                Marshal.GetHRForException(ex);
                _resp.status = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
                return _resp;
            }
            return _resp;
        }

    }
}
