/*
 * Subscribes a sink to radio-state notifications from an MBN interface manager through its COM
 * connection point, following the same Invoke pattern as the other event classes. The sink's two
 * handlers return without acting, and the class has no way to attach callbacks, so a successful
 * Invoke only registers the subscription.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;

namespace RenbeLia.MBN
{
    public class MbnRadioEvents
    {
        private UInt32 MbnRadioEvents_nCookie;
        private RadioEventsSink EvtSink;
        private IConnectionPoint icp;

        /// <summary>
        /// A nonzero cookie means Advise already succeeded, so a repeat call returns
        /// ERR_HAS_ALREADY_EXISTED without touching the connection point; failures come back as
        /// ERR_NULL_POINT or ERR_TRY_CATCH_EXCEPTION, cast to int.
        /// </summary>
        public int Invoke(MbnInterfaceManager m_mbnInterfaceMgr)
        {
            ENUM_ERROR_REASON enumRe = ENUM_ERROR_REASON.NONE;
            if (MbnRadioEvents_nCookie != 0)
            {
                enumRe = ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED;
                return ((int)enumRe);
            }
            try
            {
                IMbnInterfaceManager mcm = m_mbnInterfaceMgr;
                if (mcm == null)
                {
                    enumRe = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ((int)enumRe);
                }
                IConnectionPointContainer cpc = mcm as IConnectionPointContainer;
                if (cpc == null)
                {
                    enumRe = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return ((int)enumRe);
                }
                //Get open notification sink interface IID
                Guid MbnNotifySinkGuid = typeof(IMbnRadioEvents).GUID;
                //Get castible IConnectionPoint from IConnectionPointContainer, via Mbn notification sink interface IID
                cpc.FindConnectionPoint(ref MbnNotifySinkGuid, out icp);

                //Create instance of Mbn notification sink object
                EvtSink = new RadioEventsSink();

                //Establish interface proxy
                icp.Advise(EvtSink, out MbnRadioEvents_nCookie);
            }
            catch (Exception e)
            {
                Marshal.GetHRForException(e);
                enumRe = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }
            return ((int)enumRe);
        }
        class RadioEventsSink : IMbnRadioEvents
        {

            public void OnRadioStateChange(IMbnRadio imbnRadio)
            {

            }

            public void OnSetSoftwareRadioStateComplete(IMbnRadio imbnRadio, uint requestID, int status)
            {

            }
        }
    }
}
