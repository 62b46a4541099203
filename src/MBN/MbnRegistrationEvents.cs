/*
 * Subscribes to registration notifications from an MBN interface manager through the COM
 * connection-point mechanism and forwards only the set-register-mode completion to a caller's
 * delegate. Invoke must succeed before setOnSetRegisterModeComplete is called, because the sink is
 * created there and stays null until then. The other three registration events reach the sink and
 * are ignored.
 */
using System;
using System.Runtime.InteropServices;
using MbnApi;

namespace RenbeLia.MBN
{
    public class MbnRegistrationEvents
    {

        #region Member Fields

        /// <summary>
        /// Zero until Advise succeeds; any other value makes Invoke return ERR_HAS_ALREADY_EXISTED.
        /// </summary>
        private UInt32 MbnRegistrationEvents_nCookie;
        private RegistrationEventsSink EvtSink;
        private IConnectionPoint icp;

        #endregion

        #region Methods

        /// <summary>
        /// Finds the connection point by the IMbnRegistrationEvents interface ID and advises a new
        /// sink. A null manager, or one that is not a connection-point container, yields
        /// ERR_NULL_POINT, and any COM exception yields ERR_TRY_CATCH_EXCEPTION.
        /// </summary>
        public int Invoke(MbnInterfaceManager m_mbnInterfaceMgr)
        {
            ENUM_ERROR_REASON enumRe = ENUM_ERROR_REASON.NONE;
            if (MbnRegistrationEvents_nCookie != 0)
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
                Guid MbnNotifySinkGuid = typeof(IMbnRegistrationEvents).GUID;
                //Get castible IConnectionPoint from IConnectionPointContainer, via Mbn notification sink interface IID
                cpc.FindConnectionPoint(ref MbnNotifySinkGuid, out icp);

                //Create instance of Mbn notification sink object
                EvtSink = new RegistrationEventsSink();

                //Establish interface proxy
                icp.Advise(EvtSink, out MbnRegistrationEvents_nCookie);
            }
            catch (Exception e)
            {
                Marshal.GetHRForException(e);
                enumRe = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }
            return ((int)enumRe);
        }

        #endregion

        #region Properties

        public void setOnSetRegisterModeComplete(Action<IMbnRegistration, uint, int> x)
        {
            EvtSink.setOnSetRegisterModeComplete(x);
        }

        #endregion

        class RegistrationEventsSink : IMbnRegistrationEvents
        {
            private Action<IMbnRegistration, uint, int> OnSetRegisterModeCompleteCBK;

            public void OnPacketServiceStateChange(IMbnRegistration imbnInterface)
            {

            }

            public void OnRegisterModeAvailable(IMbnRegistration imbnInterface)
            {

            }

            public void OnRegisterStateChange(IMbnRegistration imbnInterface)
            {

            }

            /// <summary>
            /// Passes the request ID and status through unchanged, so the receiver can match them
            /// against the ID it got from SetRegisterMode.
            /// </summary>
            public void OnSetRegisterModeComplete(IMbnRegistration imbnInterface, uint requestID, int status)
            {
                OnSetRegisterModeCompleteCBK?.Invoke(imbnInterface, requestID, status);
            }
            /// <summary>
            /// Keeps the first non-null delegate; later non-null ones are ignored until null clears
            /// it.
            /// </summary>
            public void setOnSetRegisterModeComplete(Action<IMbnRegistration, uint, int> x)
            {
                if (OnSetRegisterModeCompleteCBK == null && x != null)
                    OnSetRegisterModeCompleteCBK = new Action<IMbnRegistration, uint, int>(x);
                if (x == null)
                    OnSetRegisterModeCompleteCBK = null;
            }
        }
    }
}
