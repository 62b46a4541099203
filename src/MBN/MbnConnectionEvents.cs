/*
 * Subscribes to connection notifications from an MBN connection manager through the COM
 * connection-point mechanism and forwards three of them to delegates the caller supplies. Invoke
 * finds the connection point for IMbnConnectionEvents, creates the nested sink and advises it,
 * keeping the cookie as the sign of an active subscription. The setter methods pass delegates
 * straight to that sink, so Invoke has to succeed first. Before that, EvtSink is null and a setter
 * call throws NullReferenceException.
 */
using System;
using System.Runtime.InteropServices;
using MbnApi;

namespace RenbeLia.MBN
{
    public class MbnConnectionEvents
    {

        #region Member Fields

        /// <summary>
        /// Cookie returned by Advise; zero means no subscription yet, and any other value makes
        /// Invoke refuse a second one.
        /// </summary>
        private UInt32 MbnConnectionEvents_nCookie;
        private ConnectionEventsSink EvtSink;
        private IConnectionPoint icp;

        #endregion

        #region Methods

        /// <summary>
        /// Returns an ENUM_ERROR_REASON cast to int: NONE on success, ERR_HAS_ALREADY_EXISTED when
        /// already advised, ERR_NULL_POINT when the manager is null or is not a connection-point
        /// container, and ERR_TRY_CATCH_EXCEPTION when a COM call throws.
        /// </summary>
        public int Invoke(MbnConnectionManager m_mbnConnectMgr)
        {
            ENUM_ERROR_REASON enumRe = ENUM_ERROR_REASON.NONE;
            if (MbnConnectionEvents_nCookie != 0)
            {
                enumRe = ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED;
                return ((int)enumRe);
            }
            try
            {
                IMbnConnectionManager mcm = m_mbnConnectMgr;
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
                Guid MbnNotifySinkGuid = typeof(IMbnConnectionEvents).GUID;
                //Get castible IConnectionPoint from IConnectionPointContainer, via Mbn notification sink interface IID
                cpc.FindConnectionPoint(ref MbnNotifySinkGuid, out icp);

                //Create instance of Mbn notification sink object
                EvtSink = new ConnectionEventsSink();

                //Establish interface proxy
                icp.Advise(EvtSink, out MbnConnectionEvents_nCookie);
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

        public void SetConnectCompleteCallback(Action<IMbnConnection> x)
        {
            EvtSink.SetConnectCompleteCallback(x);
        }
        public void SetDisconnectCompleteCallback(Action<IMbnConnection> x)
        {
            EvtSink.SetDisconnectCompleteCallback(x);
        }
        public void setConnectStateChangeCallback(Action<IMbnConnection> x)
        {
            EvtSink.setConnectStateChangeCallback(x);
        }
        #endregion

        /// <summary>
        /// Receives the COM callbacks and calls the stored delegate, if any, passing only the
        /// connection; request ID and status are dropped, and voice-call changes are ignored.
        /// </summary>
        class ConnectionEventsSink : IMbnConnectionEvents
        {
            private Action<IMbnConnection> OnConnectCompleteCBK;
            private Action<IMbnConnection> OnDisconnectCompleteCBK;
            private Action<IMbnConnection> OnConnectStateChangeCBK;

            public void OnConnectComplete(IMbnConnection newConnection, uint requestID, int status)
            {
                OnConnectCompleteCBK?.Invoke(newConnection);
            }

            public void OnDisconnectComplete(IMbnConnection newConnection, uint requestID, int status)
            {
                OnDisconnectCompleteCBK?.Invoke(newConnection);
            }

            public void OnConnectStateChange(IMbnConnection newConnection)
            {
                OnConnectStateChangeCBK?.Invoke(newConnection);
            }

            public void OnVoiceCallStateChange(IMbnConnection newConnection)
            {

            }
            /// <summary>
            /// A non-null delegate is stored only while none is set, so a second one is ignored
            /// until null clears the slot; the same rule holds for the other two setters.
            /// </summary>
            public void SetConnectCompleteCallback(Action<IMbnConnection> x)
            {
                if (OnConnectCompleteCBK == null && x != null)
                    OnConnectCompleteCBK = new Action<IMbnConnection>(x);
                if (x == null)
                    OnConnectCompleteCBK = null;
            }
            public void SetDisconnectCompleteCallback(Action<IMbnConnection> x)
            {
                if (OnDisconnectCompleteCBK == null && x != null)
                    OnDisconnectCompleteCBK = new Action<IMbnConnection>(x);
                if (x == null)
                    OnDisconnectCompleteCBK = null;
            }
            public void setConnectStateChangeCallback(Action<IMbnConnection> x)
            {
                if (OnConnectStateChangeCBK == null && x != null)
                    OnConnectStateChangeCBK = new Action<IMbnConnection>(x);
                if (x == null)
                    OnConnectStateChangeCBK = null;
            }
        }
    }
}
