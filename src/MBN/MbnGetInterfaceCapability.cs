/*
 * Reads the capability record of one Mobile Broadband interface through an interface manager. The
 * record covers cellular, voice and data classes, band classes, SMS and control capabilities, and
 * device identity strings. Each Reflash call resets the status, looks up the interface by ID and
 * returns a copy of the result struct kept in a field.
 */
using MbnApi;
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace RenbeLia.MBN
{
    public class MbnGetInterfaceCapability
    {
        private string InterfaceID;
        private MbnInterfaceManager m_mbnInterfaceMgr;
        /// <summary>
        /// Result kept between calls and returned by value, so callers get a snapshot that later
        /// calls do not change.
        /// </summary>
        private MbnResp _resp;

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
            /// capability information
            /// </summary>
            public MBN_INTERFACE_CAPS eInterfaceCap;
        }

        public MbnGetInterfaceCapability(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            InterfaceID = _InterfaceID;
        }
        /// <summary>
        /// Outcomes: NONE after a successful query, ERR_NULL_POINT when the manager or the
        /// interface for InterfaceID is missing, and ERR_TRY_CATCH_EXCEPTION when a COM call
        /// throws.
        /// </summary>
        public MbnResp Reflash()
        {
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                IMbnInterfaceManager imbnInterfaceMgr = m_mbnInterfaceMgr;
                if (imbnInterfaceMgr == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // When no interface has this ID, eInterfaceCap keeps the record from the last
                // successful call, or default values on the first call. That record is returned
                // with ERR_NULL_POINT.
                IMbnInterface imbnInterface = imbnInterfaceMgr.GetInterface(InterfaceID);
                if (imbnInterface != null)
                {
                    // MBN_INTERFACE_CAPS is a struct, so the whole record is replaced at once
                    // rather than field by field.
                    _resp.eInterfaceCap = imbnInterface.GetInterfaceCapability();
                }
                else
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                }

                String strResp;
                strResp = "";
                // The summary lines below read the stored record on both the success and the
                // missing-interface paths.
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("Cellular: {0}", _resp.eInterfaceCap.cellularClass) + Environment.NewLine;
                strResp = strResp + String.Format("Voice: {0}", _resp.eInterfaceCap.voiceClass) + Environment.NewLine;
                strResp = strResp + String.Format("Data: {0}", _resp.eInterfaceCap.dataClass) + Environment.NewLine;
                strResp = strResp + String.Format("Custom: {0}", _resp.eInterfaceCap.customDataClass) + Environment.NewLine;
                strResp = strResp + String.Format("GsmBand: {0}", _resp.eInterfaceCap.gsmBandClass) + Environment.NewLine;
                strResp = strResp + String.Format("CdmaBand: {0}", _resp.eInterfaceCap.cdmaBandClass) + Environment.NewLine;
                strResp = strResp + String.Format("SMS: {0}", _resp.eInterfaceCap.smsCaps) + Environment.NewLine;
                strResp = strResp + String.Format("Control: {0}", _resp.eInterfaceCap.controlCaps) + Environment.NewLine;
                strResp = strResp + String.Format("DeviceId: {0}", _resp.eInterfaceCap.deviceID) + Environment.NewLine;
                strResp = strResp + String.Format("Manufacturer: {0}", _resp.eInterfaceCap.manufacturer) + Environment.NewLine;
                strResp = strResp + String.Format("Model: {0}", _resp.eInterfaceCap.model) + Environment.NewLine;
                strResp = strResp + String.Format("Firmware: {0}", _resp.eInterfaceCap.firmwareInfo) + Environment.NewLine;

                imbnInterface = null;
                imbnInterfaceMgr = null;
            }
            catch (Exception ex)
            {
                Marshal.GetHRForException(ex);
                _resp.status = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }
            return _resp;
        }
    }
}
