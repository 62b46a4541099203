/*
 * Reports whether one Mobile Broadband interface is ready and the states of its hardware and
 * software radio switches. It can also ask the device to change the software radio state. Both
 * methods look up the interface by ID through the interface manager on each call. Reflash reads
 * the ready state, then reads both radio states through the IMbnRadio view of the same object,
 * into a result struct kept in a field. Failures come back as ENUM_ERROR_REASON values rather than
 * exceptions.
 */
using MbnApi;
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace RenbeLia.MBN
{
    public class MbnGetReadyState
    {
        private string InterfaceID;
        private MbnInterfaceManager m_mbnInterfaceMgr;
        /// <summary>
        /// Result kept between calls and returned by value from Reflash.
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
            /// Ready state
            /// </summary>
            public MBN_READY_STATE eReadyState;
            /// <summary>
            /// Hardware switch status
            /// </summary>
            public MBN_RADIO HWRadio;
            /// <summary>
            /// Software switch status
            /// </summary>
            public MBN_RADIO SWRadio;
        }


        public MbnGetReadyState(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            InterfaceID = _InterfaceID;
            // Off until the first successful Reflash, so a failed first call reports everything as
            // off.
            _resp.eReadyState = MBN_READY_STATE.MBN_READY_STATE_OFF;
            _resp.HWRadio = MBN_RADIO.MBN_RADIO_OFF;
            _resp.SWRadio = MBN_RADIO.MBN_RADIO_OFF;
        }
        public MbnResp Reflash()
        {
            // Status is reset each call. The three state fields keep their earlier values unless
            // this call overwrites them.
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                IMbnInterfaceManager imbnInterfaceMgr = m_mbnInterfaceMgr;
                if (imbnInterfaceMgr == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                IMbnInterface imbnInterface = imbnInterfaceMgr.GetInterface(InterfaceID);
                if (imbnInterface!= null)
                {
                    // The ready state is written before the radio cast. If that cast throws, the
                    // new ready state is returned with the old radio values and
                    // ERR_TRY_CATCH_EXCEPTION.
                    _resp.eReadyState = imbnInterface.GetReadyState();

                    // A direct cast, so an object without IMbnRadio throws InvalidCastException,
                    // which is caught below. MbnSetSoftwareRadioState instead tests with as and
                    // returns ERR_NULL_POINT.
                    IMbnRadio imbnRadio = (IMbnRadio)imbnInterface;

                    _resp.HWRadio = imbnRadio.HardwareRadioState;
                    _resp.SWRadio = imbnRadio.SoftwareRadioState;
                }
                else
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                }

                String strResp;
                strResp = "";
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("ReadyState: {0}", _resp.eReadyState.ToString()) + Environment.NewLine;
                strResp = strResp + String.Format("HWRadio: {0}", _resp.HWRadio.ToString()) + Environment.NewLine;
                strResp = strResp + String.Format("SWRadio: {0}", _resp.SWRadio.ToString()) + Environment.NewLine;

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

        /// <summary>
        /// set Software Radio State
        /// </summary>
        /// <param name="onoff">on off</param>
        /// <returns>error message</returns>
        public ENUM_ERROR_REASON MbnSetSoftwareRadioState(MBN_RADIO onoff)
        {
            // NONE is returned only when the manager, interface and radio are all found and the
            // request call does not throw.
            ENUM_ERROR_REASON ereason = ENUM_ERROR_REASON.NONE;

            try
            {
                IMbnInterfaceManager imbnInterfaceMgr = m_mbnInterfaceMgr;
                if (imbnInterfaceMgr == null)
                {
                    ereason = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ereason;
                }

                IMbnInterface imbnInterface = imbnInterfaceMgr.GetInterface(InterfaceID);
                if (imbnInterface == null)
                {
                    ereason = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ereason;
                }

                IMbnRadio imbnRadio = imbnInterface as IMbnRadio;
                if (imbnRadio == null)
                {
                    ereason = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ereason;
                }

                // The request ID is held only in this local, so nothing here links a later
                // completion to this call.
                UInt32 requestID = 0;

                // NONE after this line means only that the request was issued, not that the radio
                // has reached the new state.
                imbnRadio.SetSoftwareRadioState(onoff ,out requestID);

                String strResp;
                strResp = "";
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("onoff: {0}", onoff) + Environment.NewLine;

                imbnInterface = null;
                imbnInterfaceMgr = null;
                imbnRadio = null;
            }
            catch (Exception ex)
            {
                Marshal.GetHRForException(ex);
                ereason = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }

            return ereason;
        }
    }
}
