/*
 * Subscribes to interface events from the mobile broadband interface manager through a COM
 * connection point and forwards two of them to delegates supplied by the caller. Invoke must run
 * first: it finds the connection point for IMbnInterfaceEvents, creates the private sink,
 * registers it and stores the returned cookie. The two Set...Callback methods forward to that
 * sink, so they depend on Invoke having created it. Ready-state changes and scan-network
 * completions reach the delegates; the other events are received and dropped.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

namespace RenbeLia.MBN
{
    public class MbnInterfaceEvents
    {

        /// <summary>
        /// Zero means nothing is registered yet; Advise in Invoke sets it, and Invoke refuses to
        /// register again while it is nonzero.
        /// </summary>
        private UInt32 MbnInterfaceEvents_nCookie;

        /// <summary>
        /// Implements the event interface handed to the connection point; the event source calls
        /// these methods, and each one either invokes its stored callback or does nothing.
        /// </summary>
        private class InterfaceEventsSink : IMbnInterfaceEvents
        {

            private Action<IMbnInterface, UInt32, int> OnScanNetworkCompleteCBK;

            private Action<IMbnInterface> OnReadyStateChangeCBK;

            public void OnEmergencyModeChange(IMbnInterface imbnInterface)
            {

            }

            public void OnHomeProviderAvailable(IMbnInterface imbnInterface)
            {

            }

            public void OnInterfaceCapabilityAvailable(IMbnInterface imbnInterface)
            {

            }

            public void OnPreferredProvidersChange(IMbnInterface imbnInterface)
            {

            }

            public void OnReadyStateChange(IMbnInterface imbnInterface)
            {
                OnReadyStateChangeCBK?.Invoke(imbnInterface);
            }

            public void OnScanNetworkComplete(IMbnInterface imbnInterface, uint requestID, int status)
            {

                OnScanNetworkCompleteCBK?.Invoke(imbnInterface, requestID, status);
            }

            public void OnSetPreferredProvidersComplete(IMbnInterface imbnInterface, uint requestID, int status)
            {

            }

            public void OnSubscriberInformationChange(IMbnInterface imbnInterface)
            {

            }

            public void SetScanNetworkCompleteCallback(Action<IMbnInterface, uint, int> x)
            {
                // A callback is stored only while none is set, so a second non-null delegate is
                // ignored; pass null first to clear the slot, then set the new one.
                if (OnScanNetworkCompleteCBK == null && x != null)
                {
                    OnScanNetworkCompleteCBK = new Action<IMbnInterface, uint, int>(x.Invoke);
                }
                if (x == null)
                {
                    OnScanNetworkCompleteCBK = null;
                }
            }

            public void SetOnReadyStateChangeCallback(Action<IMbnInterface> x)
            {
                if (OnReadyStateChangeCBK == null && x != null)
                {
                    OnReadyStateChangeCBK = new Action<IMbnInterface>(x.Invoke);
                }
                if (x == null)
                {
                    OnReadyStateChangeCBK = null;
                }
            }


        }


        InterfaceEventsSink EvtSink;
        IConnectionPoint icp;

        public MbnInterfaceEvents()
        {
            
        }


        public int Invoke(MbnInterfaceManager m_mbnInterfaceMgr)
        {
            ENUM_ERROR_REASON status = ENUM_ERROR_REASON.NONE;

            // Checked before the manager so that a repeat call returns ERR_HAS_ALREADY_EXISTED
            // without touching the connection point again.
            if (MbnInterfaceEvents_nCookie != 0)
            {
                status =  ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED;
                return (int)status;
            }

            try
            {
                var manager = m_mbnInterfaceMgr;
                if (manager is null)
                {
                    status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return (int)status;
                }

                // The connection point lives on the manager's COM object; a manager that does not
                // expose IConnectionPointContainer gives ERR_NULL_POINT.
                var cpc = manager as IConnectionPointContainer;
                if (cpc is null)
                {
                    status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return (int)status;
                }

                Guid guid = typeof(MbnApi.IMbnInterfaceEvents).GUID;
                cpc.FindConnectionPoint(ref guid, out icp);

                EvtSink = new InterfaceEventsSink();
                icp.Advise(EvtSink, out MbnInterfaceEvents_nCookie);
            }
            catch(Exception e)
            {
                Marshal.GetHRForException(e);
                status = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }

            return (int)status;
        }

        public void SetScanNetworkCompleteCallback(Action<IMbnInterface, uint, int> x)
        {
            EvtSink.SetScanNetworkCompleteCallback(x);
        }

        public void SetOnReadyStateChangeCallback(Action<IMbnInterface> x)
        {
            EvtSink.SetOnReadyStateChangeCallback(x);
        }


    }
}
