/*
 * Reads registration state, registration mode and provider ID for one mobile broadband interface
 * and reports them with a status code. The interface manager and interface ID come in through the
 * constructor, and each Reflash call fetches the interface anew from the manager. A single MbnResp
 * field carries the results across calls and is handed back as a copy.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;


namespace RenbeLia.MBN
{
    public class MbnGetRegisterState
    {

        private string InterfaceID;
        private MbnInterfaceManager m_mbnInterfaceMgr;

        /// <summary>
        /// Starts with NONE states and an empty provider ID; because Reflash resets only status,
        /// any early return keeps the values of the last successful read.
        /// </summary>
        private MbnResp _resp;

        public MbnGetRegisterState(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            InterfaceID = _InterfaceID;
            _resp.strRegisterState = MBN_REGISTER_STATE.MBN_REGISTER_STATE_NONE;
            _resp.strRegistermode = MBN_REGISTER_MODE.MBN_REGISTER_MODE_NONE;
            _resp.strGetProviderID = "";
        }



        public MbnResp Reflash()
        {
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                var imbnInterfaceMgr = m_mbnInterfaceMgr;
                if (imbnInterfaceMgr is null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                var imbnRegistration = imbnInterfaceMgr.GetInterface(InterfaceID) as IMbnRegistration;
                // A null here means the manager returned nothing for this ID, or the returned
                // object does not implement IMbnRegistration; both give ERR_NULL_POINT.
                if (imbnRegistration is null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // The three reads run in order, so if a later one throws, the fields already read
                // keep their new values while status becomes ERR_TRY_CATCH_EXCEPTION.
                _resp.strRegisterState = imbnRegistration.GetRegisterState();
                _resp.strRegistermode = imbnRegistration.GetRegisterMode();
                _resp.strGetProviderID = imbnRegistration.GetProviderID();

                string regInfo = "";
                regInfo += string.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                regInfo += string.Format("Registration state: {0}", _resp.strRegisterState.ToString()) + Environment.NewLine;
                regInfo += string.Format("Registration mode: {0}", _resp.strRegistermode.ToString()) + Environment.NewLine;
                regInfo = null;

                imbnRegistration = null;
                imbnInterfaceMgr = null;
            }
            catch (Exception e)
            {
                Marshal.GetHRForException(e);
                _resp.status = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }

            return _resp;
        }


        public struct MbnResp
        {
            public ENUM_ERROR_REASON status;
            public MBN_REGISTER_STATE strRegisterState;
            public MBN_REGISTER_MODE strRegistermode;
            public string strGetProviderID;
        }
    }
}
