/*
 * Fetches subscriber information for one mobile broadband interface and flattens its telephone
 * numbers into a single string. The constructor stores the interface manager and interface ID.
 * Each Reflash looks up the interface, reads the subscriber information object and stores it in
 * the response beside the joined numbers. The response struct is a field that is returned by value
 * after every call.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;

namespace RenbeLia.MBN
{
    public class MbnGetSubscriberInformation
    {
        private string InterfaceID;
        private MbnInterfaceManager m_mbnInterfaceMgr;

        private MbnResp _resp;

        public MbnGetSubscriberInformation(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            InterfaceID = _InterfaceID;
        }



        public MbnResp Reflash()
        {
            _resp.status = ENUM_ERROR_REASON.NONE;
            // Cleared on every call so that numbers from an earlier read are not appended to
            // again; imbnSubInfo is not cleared, so on failure it still refers to the last object
            // read.
            _resp.strPhoneNumber = "";

            try
            {
                var imbnInterfaceMgr = m_mbnInterfaceMgr;
                if (imbnInterfaceMgr is null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                IMbnInterface i_Mbn_Interface = imbnInterfaceMgr.GetInterface(InterfaceID);
                if (i_Mbn_Interface != null)
                {
                    _resp.imbnSubInfo = i_Mbn_Interface.GetSubscriberInformation();
                    // Numbers are joined with no separator: an array holding 123 and 456 yields
                    // 123456, and an empty array leaves the string empty.
                    for (int i = 0; i < _resp.imbnSubInfo.TelephoneNumbers.Length; i++)
                    {
                        _resp.strPhoneNumber += _resp.imbnSubInfo.TelephoneNumbers.GetValue(i).ToString();
                    }
                }
                else
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                string strSubInfo = "";
                strSubInfo += string.Format("InterfaceID: {0}", InterfaceID) + Environment.NewLine;
                strSubInfo += string.Format("SimIccID: {0}", _resp.imbnSubInfo.SimIccID) + Environment.NewLine;
                strSubInfo += string.Format("SubscriberID: {0}", _resp.imbnSubInfo.SubscriberID) + Environment.NewLine;
                strSubInfo += "Telephone Number(s): ";
                for (int i = 0; i < _resp.imbnSubInfo.TelephoneNumbers.Length; i++)
                {
                    strSubInfo += _resp.imbnSubInfo.TelephoneNumbers.GetValue(i).ToString();
                }
                strSubInfo += Environment.NewLine;
                strSubInfo = null;


                i_Mbn_Interface = null;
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
            public IMbnSubscriberInformation imbnSubInfo;
            public string strPhoneNumber;
        }



    }
}
