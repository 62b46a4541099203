/*
 * Fetches the home provider (name, ID and state) of one Mobile Broadband interface from an
 * interface manager on each Reflash call. The result struct is kept in a field. A call that fails
 * after the first success therefore returns the earlier provider together with the error status.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;

namespace RenbeLia.MBN
{
    public class MbnGetHomeProvider
    {
        private string InterfaceID;
        private MbnInterfaceManager m_mbnInterfaceMgr;
        /// <summary>
        /// Result kept between calls. Reflash returns it by value, so each caller gets a snapshot.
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
            /// Home Provider
            /// </summary>
            public MBN_PROVIDER sHomeProvider;
        }

        public MbnGetHomeProvider(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            InterfaceID = _InterfaceID;
        }
        public MbnResp Reflash()
        {
            // Status is reset to NONE. It becomes ERR_NULL_POINT for a missing manager or
            // interface, or ERR_TRY_CATCH_EXCEPTION when a COM call throws.
            _resp.status = ENUM_ERROR_REASON.NONE;

            try
            {
                IMbnInterfaceManager imbnInterfaceMgr = m_mbnInterfaceMgr;
                if (imbnInterfaceMgr == null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                // Looks up the interface by its ID. An unknown ID leaves sHomeProvider as it was,
                // which is default values on the first call.
                IMbnInterface imbnInterface = imbnInterfaceMgr.GetInterface(InterfaceID);
                if (imbnInterface != null)
                {
                    _resp.sHomeProvider = imbnInterface.GetHomeProvider();
                }
                else
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                }

                String strResp;
                strResp = "";
                strResp = strResp + String.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strResp = strResp + String.Format("Name: {0}", _resp.sHomeProvider.providerName) + Environment.NewLine;
                strResp = strResp + String.Format("ID: {0}", _resp.sHomeProvider.providerID) + Environment.NewLine;
                strResp = strResp + String.Format("State: {0}", _resp.sHomeProvider.providerState) + Environment.NewLine;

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
