/*
 * Registers a sink for Mobile Broadband interface arrival and removal notifications on an
 * interface manager and passes each one to a callback the caller supplies. Invoke finds the
 * IMbnInterfaceManagerEvents connection point, creates the nested sink, advises it and keeps the
 * cookie. The outer setters and triggertestCBK pass through to that sink, so they need Invoke to
 * have run first. The sink also holds an integer test callback that no manager notification fires;
 * only a direct triggertestCBK call does.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;


namespace RenbeLia.MBN
{
    public class MbnInterfaceManagerEvents
    {
        /// <summary>
        /// Advise cookie. It is nonzero after a successful Invoke and then blocks re-registration.
        /// </summary>
        private uint MbnInterfaceManagerEvents_nCookie;

        /// <summary>
        /// Null until Invoke creates it, and every public setter dereferences it.
        /// </summary>
        private InterfaceManagerEventsSink EvtSink;
        private IConnectionPoint icp;


        /// <summary>
        /// Event Sink
        /// </summary>
        private class InterfaceManagerEventsSink : IMbnInterfaceManagerEvents
        {
            /// <summary>
            /// Interface Remove callback
            /// </summary>
            private Action<IMbnInterface> onModuleRemoveCBK;

            /// <summary>
            /// Interface insert callback
            /// </summary>
            private Action<IMbnInterface> onModuleInsertCBK;

            /// <summary>
            /// Test callback, run only through triggertestCBK with the argument 0.
            /// </summary>
            private Action<int> testCBK;

            public InterfaceManagerEventsSink()
            {
            }

            void IMbnInterfaceManagerEvents.OnInterfaceArrival(IMbnInterface imbnInterface)
            {
                // Arrival goes to the insert callback and removal to the remove callback. With no
                // callback set, the notification is dropped.
                onModuleInsertCBK?.Invoke(imbnInterface);
            }

            void IMbnInterfaceManagerEvents.OnInterfaceRemoval(IMbnInterface imbnInterface)
            {
                onModuleRemoveCBK?.Invoke(imbnInterface);
            }

            public void triggertestCBK()
            {
                testCBK?.Invoke(0);
            }

            /// <summary>
            /// Set Interface remove callback
            /// </summary>
            /// <param name="x">callback information</param>
            public void SetModuleRemoveCallback(Action<IMbnInterface> x)
            {
                // Only the first non-null callback is stored. A later one is ignored until null
                // has been passed to clear the slot. The insert and test setters follow the same
                // rule.
                if (this.onModuleRemoveCBK == null && x != null)
                {
                    this.onModuleRemoveCBK = x.Invoke;
                }

                if (x == null)
                {
                    this.onModuleRemoveCBK = null;
                }
            }

            /// <summary>
            /// Set Interface insert callback
            /// </summary>
            /// <param name="x">callback information</param>
            public void SetModuleInsertCallback(Action<IMbnInterface> x)
            {
                if (this.onModuleInsertCBK == null && x != null)
                {
                    this.onModuleInsertCBK = x.Invoke;
                }

                if (x == null)
                {
                    this.onModuleInsertCBK = null;
                }
            }

            /// <summary>
            /// Set test callback
            /// </summary>
            /// <param name="x">callback information</param>
            public void settestCallback(Action<int> x)
            {
                if (this.testCBK == null && x != null)
                {
                    this.testCBK = x.Invoke;
                }

                if (x == null)
                {
                    this.testCBK = null;
                }
            }
        }

        /// <summary>
        /// Invoke
        /// </summary>
        /// <param name="m_mbnInterfaceMgr">interface managers</param>
        /// <returns> error message</returns>
        public int Invoke(MbnInterfaceManager m_mbnInterfaceMgr)
        {
            ENUM_ERROR_REASON ereason = ENUM_ERROR_REASON.NONE;

            // Returns ERR_HAS_ALREADY_EXISTED rather than advising a second sink on this instance.
            if (MbnInterfaceManagerEvents_nCookie != 0)
            {
                ereason = ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED;
                return (int)ereason;
            }

            try
            {
                // A null manager converts to a null interface and gives ERR_NULL_POINT.
                IMbnInterfaceManager imbnInterfaceMgr = m_mbnInterfaceMgr;
                if (imbnInterfaceMgr == null)
                {
                    ereason = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return (int)ereason;
                }

                // Event sinks attach through IConnectionPointContainer. A manager without it
                // yields ERR_NULL_POINT.
                IConnectionPointContainer pCPContainer = imbnInterfaceMgr as IConnectionPointContainer;
                if (pCPContainer == null)
                {
                    ereason = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return (int)ereason;
                }

                // The sink interface's IID selects the matching connection point.
                Guid g = typeof(IMbnInterfaceManagerEvents).GUID;

                pCPContainer.FindConnectionPoint(ref g, out icp);
                this.EvtSink = new InterfaceManagerEventsSink();
                // If Advise throws, the sink has been created but the cookie stays zero, so a
                // later Invoke tries again with a new sink.
                icp.Advise(this.EvtSink, out this.MbnInterfaceManagerEvents_nCookie);
            }
            catch (Exception ex)
            {
                // Failures surface only as ERR_TRY_CATCH_EXCEPTION cast to int; the HRESULT is
                // discarded.
                Marshal.GetHRForException(ex);
                ereason = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }
            return (int)ereason;
        }

        /// <summary>
        /// Set Interface remove callback
        /// </summary>
        /// <param name="x">callback information</param>
        public void SetModuleRemoveCallback(Action<IMbnInterface> x)
        {
            EvtSink.SetModuleRemoveCallback(x);
        }

        /// <summary>
        /// Set Interface insert callback
        /// </summary>
        /// <param name="x">callback information</param>
        public void SetModuleInsertCallback(Action<IMbnInterface> x)
        {
            EvtSink.SetModuleInsertCallback(x);
        }

        /// <summary>
        /// Set test callback
        /// </summary>
        /// <param name="x">callback information</param>
        public void settestCallback(Action<int> x)
        {
            EvtSink.settestCallback(x);
        }

        public void triggertestCBK()
        {
            // Runs the test callback synchronously on the caller's thread.
            EvtSink.triggertestCBK();
        }


    }
}
