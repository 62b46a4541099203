/*
 * Registers a sink for Mobile Broadband device-service notifications on a device services manager.
 * The sink passes two of them, open-command-session completion and set-command completion, to
 * callbacks the caller supplies. Invoke finds the IMbnDeviceServicesEvents connection point,
 * creates the nested sink and advises it, keeping the connection point and cookie in fields. The
 * outer callback setters only pass through to that sink, so they need Invoke to have run first.
 * The sink receives the other notifications and drops them.
 */
using MbnApi;
using System;
using System.Runtime.InteropServices;
using NLog;
using System.Security.Principal;


using System.Windows;

namespace RenbeLia.MBN
{
    public class MbnDeviceServicesEvents
    {
        /// <summary>
        /// Advise cookie. Zero means no sink is registered yet, and Invoke refuses a second
        /// registration while it is nonzero.
        /// </summary>
        private uint MbnDeviceServicesEvents_nCookie;

        /// <summary>
        /// Created in Invoke just before Advise and null until then, so the Set...Callback wrappers
        /// below throw if called before Invoke.
        /// </summary>
        private DeviceServicesEventsSink EvtSink;
        private IConnectionPoint icp;

        /// <summary>
        /// Event sink class
        /// </summary>
        private class DeviceServicesEventsSink : IMbnDeviceServicesEvents
        {
            /// <summary>
            /// Open command session complete callback
            /// </summary>
            private Action<IMbnDeviceService, int, uint> OnOpenCommandSessionCompleteCallback;

            /// <summary>
            /// Set command complete callback
            /// </summary>
            private Action<IMbnDeviceService, uint, Array, int, uint> OnSetCommandCompleteCallback;

            public DeviceServicesEventsSink()
            {
            }

            /// <summary>
            /// This handler and the other empty ones below accept their notification and do nothing
            /// with it.
            /// </summary>
            void IMbnDeviceServicesEvents.OnQuerySupportedCommandsComplete(IMbnDeviceService deviceService, Array commandIDList, int status, uint requestID)
            {
                
            }

            void IMbnDeviceServicesEvents.OnOpenCommandSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
            {
                // Logs the interface of the service whose session opened, then forwards status and
                // request ID to the registered callback, if there is one.
                logger.Info("Ori - OnOpenCommandSessionComplete : interfaceID {0}", deviceService.InterfaceID);
                OnOpenCommandSessionCompleteCallback?.Invoke(deviceService,status,requestID);
            }

            void IMbnDeviceServicesEvents.OnCloseCommandSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
            {
                logger.Info("OnCloseCommandSessionComplete : interfaceID {0}", deviceService.InterfaceID);
            }

            void IMbnDeviceServicesEvents.OnSetCommandComplete(IMbnDeviceService deviceService, uint responseID, Array deviceServiceData, int status, uint requestID)
            {
                // Forwards the response ID, payload array, status and request ID unchanged. With
                // no callback set, the notification is discarded.
                OnSetCommandCompleteCallback?.Invoke(deviceService, responseID,deviceServiceData,status,requestID);
            }

            void IMbnDeviceServicesEvents.OnQueryCommandComplete(IMbnDeviceService deviceService, uint responseID, Array deviceServiceData, int status, uint requestID)
            {
                
            }

            void IMbnDeviceServicesEvents.OnEventNotification(IMbnDeviceService deviceService, uint eventID, Array deviceServiceData)
            {
                
            }

            void IMbnDeviceServicesEvents.OnOpenDataSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
            {
                
            }

            void IMbnDeviceServicesEvents.OnCloseDataSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
            {
                
            }

            void IMbnDeviceServicesEvents.OnWriteDataComplete(IMbnDeviceService deviceService, int status, uint requestID)
            {
                
            }

            void IMbnDeviceServicesEvents.OnReadData(IMbnDeviceService deviceService, Array deviceServiceData)
            {
                
            }

            void IMbnDeviceServicesEvents.OnInterfaceStateChange(string InterfaceID, MBN_DEVICE_SERVICES_INTERFACE_STATE stateChange)
            {
                
            }

            public void SetOnOpenCommandSessionCompleteCallback(Action<IMbnDeviceService, int, uint> x)
            {
                // First set wins. A non-null callback is stored only while the slot is empty, so
                // to replace one the caller must pass null first, which clears it. Storing
                // x.Invoke wraps the caller's delegate in a new one.
                if (OnOpenCommandSessionCompleteCallback == null && x != null)
                {
                    this.OnOpenCommandSessionCompleteCallback = x.Invoke;
                }

                if (x == null)
                {
                    this.OnOpenCommandSessionCompleteCallback = null;
                }
            }

            public void SetOnSetCommandCompleteCallback(Action<IMbnDeviceService, uint, Array, int, uint> x)
            {
                // Same rule as the open-session setter: the first non-null callback stays until
                // null is passed.
                if (OnSetCommandCompleteCallback == null && x != null)
                {
                    this.OnSetCommandCompleteCallback = x.Invoke;
                }

                if (x == null)
                {
                    this.OnSetCommandCompleteCallback = null;
                }
            }
        }

        /// <summary>
        /// Invoke
        /// </summary>
        /// <param name="m_mbnDeviceServicesMgr">Device managers</param>
        /// <returns>error message</returns>
        public int Invoke(MbnDeviceServicesManager m_mbnDeviceServicesMgr)
        {
            ENUM_ERROR_REASON ereason = ENUM_ERROR_REASON.NONE;

            // A nonzero cookie means Advise already succeeded on this instance. Returning here
            // keeps one sink per object.
            if (MbnDeviceServicesEvents_nCookie != 0)
            {
                ereason = ENUM_ERROR_REASON.ERR_HAS_ALREADY_EXISTED;
                return (int)ereason;
            }

            try
            {
                // Implicit conversion of the coclass to its interface. A null argument yields null
                // and the ERR_NULL_POINT result.
                IMbnDeviceServicesManager imbnDeviceServicesMgr = m_mbnDeviceServicesMgr;
                if (imbnDeviceServicesMgr == null)
                {
                    ereason = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return (int)ereason;
                }

                // The manager must also expose IConnectionPointContainer to accept event sinks. If
                // the cast fails, ERR_NULL_POINT is returned.
                IConnectionPointContainer pCPContainer = imbnDeviceServicesMgr as IConnectionPointContainer;
                if (pCPContainer == null)
                {
                    ereason = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return (int)ereason;
                }

                // The sink interface's IID selects which connection point the container returns.
                Guid g = typeof(IMbnDeviceServicesEvents).GUID;

                pCPContainer.FindConnectionPoint(ref g, out icp);
                this.EvtSink = new DeviceServicesEventsSink();
                // Advise hands the sink to the manager and writes the cookie straight into the
                // field. If Advise throws, EvtSink exists but the cookie stays zero, so Invoke can
                // be called again.
                icp.Advise(this.EvtSink, out this.MbnDeviceServicesEvents_nCookie);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or from Advise is reported only as
                // ERR_TRY_CATCH_EXCEPTION, cast to int; the HRESULT is not returned.
                Marshal.GetHRForException(ex);
                ereason = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }
            return (int)ereason;
        }
        /// <summary>
        /// Static logger that the nested sink also writes to from its notification handlers.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public void SetOnOpenCommandSessionCompleteCallback(Action<IMbnDeviceService, int, uint> x)
        {
            EvtSink.SetOnOpenCommandSessionCompleteCallback(x);
        }

        public void SetOnSetCommandCompleteCallback(Action<IMbnDeviceService, uint, Array, int, uint> x)
        {
            EvtSink.SetOnSetCommandCompleteCallback(x);
        }
    }
}
