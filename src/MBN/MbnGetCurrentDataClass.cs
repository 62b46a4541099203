/*
 * Reads the current data class of one mobile broadband interface through its registration
 * interface and returns it with a status code. The constructor binds an interface manager and an
 * interface ID, and each Reflash call looks the interface up again, so a call reflects the device
 * at that moment. Results live in one MbnResp field that persists between calls and is returned by
 * value.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;


namespace RenbeLia.MBN
{
    public class MbnGetCurrentDataClass
    {

        private string InterfaceID;
        private MbnInterfaceManager m_mbnInterfaceMgr;

        /// <summary>
        /// Reused across calls, and only status is reset per call, so a failed lookup leaves
        /// strCurrentDataClass at its last read value, or NONE before the first success.
        /// </summary>
        private MbnResp _resp;

        public MbnGetCurrentDataClass(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            InterfaceID = _InterfaceID;
            _resp.strCurrentDataClass = MBN_DATA_CLASS.MBN_DATA_CLASS_NONE;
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

                if (imbnRegistration != null)
                {
                    uint uiCurrentDataClass = imbnRegistration.GetCurrentDataClass();
                    // The raw uint is cast straight to the enum, so a value with no named member
                    // still passes through as a number.
                    _resp.strCurrentDataClass = (MBN_DATA_CLASS)uiCurrentDataClass;
                }
                else
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                }

                string strCurrentDataClass = "";
                strCurrentDataClass += string.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strCurrentDataClass += string.Format("strCurrentDataClass: {0}", _resp.strCurrentDataClass.ToString()) + Environment.NewLine;
                strCurrentDataClass = null;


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
            public MBN_DATA_CLASS strCurrentDataClass;
        }
    }
}
