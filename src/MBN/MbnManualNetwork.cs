/*
 * Runs manual network selection on one MBN interface as a small state machine held in doing. Scan
 * and SetRegisterMode each refuse to start while a scan or a register-mode change is pending.
 * Otherwise they switch the state and issue an asynchronous request whose ID they keep, and the
 * matching completion callbacks move the state to NONE or ERROR. GetVisibleProviders reads the
 * last scan's results only when idle or after an error, and AllowNextScan forces the state back to
 * NONE. getStatus exposes the state as an int for callers to poll.
 */
using MbnApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenbeLia.MBN
{
    public class MbnManualNetwork
    {
        /// <summary>
        /// ERROR stays set until a completion reports success or AllowNextScan runs; it does not
        /// block Scan or SetRegisterMode, because only SCANNING and SETTING do.
        /// </summary>
        private enum ENUM_MN
        {
            ERROR = -1,
            NONE,
            SCANNING,
            SETTING
        }

        private MbnInterfaceManager m_mbnInterfaceMgr;
        private ENUM_MN doing;
        private List<ScanResult> datalist = new List<ScanResult>();
        private string InterfaceID;
        /// <summary>
        /// IDs from the last ScanNetwork and SetRegisterMode requests; completions carrying other
        /// IDs leave the state alone.
        /// </summary>
        private uint RequestID_scan;
        private uint RequestID_set;

        public MbnManualNetwork(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            doing = ENUM_MN.NONE;
            InterfaceID = _InterfaceID;
        }

        /// <summary>
        /// Clears any state, including a pending SCANNING or SETTING whose completion has not
        /// arrived, so the next Scan or SetRegisterMode is accepted.
        /// </summary>
        public void AllowNextScan()
        {
            doing = ENUM_MN.NONE;
        }
        public ENUM_ERROR_REASON Scan()
        {
            ENUM_ERROR_REASON enumRe = ENUM_ERROR_REASON.NONE;
            if (doing == ENUM_MN.SCANNING)
            {
                CellularLog.Log(CellularLog.LoglevelEnum.INFO, "Scanning in progress, no new action perform...");
                enumRe = ENUM_ERROR_REASON.ERR_RUNNING;
                return enumRe; // busy
            }
            if (doing == ENUM_MN.SETTING)
            {
                CellularLog.Log(CellularLog.LoglevelEnum.INFO, "Setting in progress, no new action perform...");
                enumRe = ENUM_ERROR_REASON.ERR_RUNNING;
                return enumRe; //busy
            }

            // The state is set before the call; a failed lookup that returns null ends in ERROR,
            // as a failed call does.
            RequestID_scan = 0;
            doing = ENUM_MN.SCANNING;
            try
            {
                IMbnInterface mi = m_mbnInterfaceMgr.GetInterface(InterfaceID);
                if (mi != null)
                {
                    mi.ScanNetwork(out RequestID_scan);
                    CellularLog.Log(CellularLog.LoglevelEnum.INFO, "Start ScanNetwork");
                }
                else
                {
                    doing = ENUM_MN.ERROR;
                    enumRe = ENUM_ERROR_REASON.ERR_NULL_POINT;
                }
            }
            catch (Exception e)
            {
                CellularLog.Log(CellularLog.LoglevelEnum.INFO, e.Message);
                doing = ENUM_MN.ERROR;
                enumRe = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }

            return enumRe;
        }

        /// <summary>
        /// Returns the automatic-registration entry first, then one manual entry for each visible
        /// provider that offers LTE or a 3G class; providers with neither are left out. While busy,
        /// only the automatic entry comes back and lastscan is UInt32.MaxValue, which also marks a
        /// failed read.
        /// </summary>
        public List<ScanResult> GetVisibleProviders(out UInt32 lastscan)
        {
            lastscan = UInt32.MaxValue;
            datalist = new List<ScanResult>();
            // always add auto
            datalist.Add(new ScanResult(new MBN_PROVIDER(), MBN_REGISTER_MODE.MBN_REGISTER_MODE_AUTOMATIC, ""));

            MBN_PROVIDER[] AllProvider = new MBN_PROVIDER[0];
            if (doing == ENUM_MN.SCANNING || doing == ENUM_MN.SETTING)
            {
                return datalist; //busy
            }

            try
            {
                IMbnInterface mi = m_mbnInterfaceMgr.GetInterface(InterfaceID);
                if (mi != null)
                {
                    AllProvider = (MBN_PROVIDER[])mi.GetVisibleProviders(out lastscan);
                    if (AllProvider.Count() > 0)
                    {
                        foreach (MBN_PROVIDER x in AllProvider)
                        {
                            String strTech = "";
                            MBN_DATA_CLASS enumTech = ((MBN_DATA_CLASS)x.dataClass);
                            // Example: a provider with the LTE and HSDPA flags gets "LTE, 3G", and
                            // one with only UMTS gets "3G".
                            if (enumTech.HasFlag(MBN_DATA_CLASS.MBN_DATA_CLASS_LTE))
                                strTech += "LTE";
                            if (enumTech.HasFlag(MBN_DATA_CLASS.MBN_DATA_CLASS_HSUPA) || enumTech.HasFlag(MBN_DATA_CLASS.MBN_DATA_CLASS_HSDPA) || enumTech.HasFlag(MBN_DATA_CLASS.MBN_DATA_CLASS_UMTS))
                                strTech += strTech == "" ? "3G" : ", 3G";
                            if (strTech != "")
                                datalist.Add(new ScanResult(x, MBN_REGISTER_MODE.MBN_REGISTER_MODE_MANUAL, strTech));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Entries added before the exception stay in the returned list.
                lastscan = UInt32.MaxValue;
            }

            return datalist;
        }
        /// <summary>
        /// Returns NONE once the request is issued; the final outcome arrives later through
        /// OnSetRegisterModeComplete.
        /// </summary>
        public ENUM_ERROR_REASON SetRegisterMode(ScanResult x)
        {
            ENUM_ERROR_REASON enumRe = ENUM_ERROR_REASON.NONE;
            if (doing == ENUM_MN.SCANNING)
            {
                CellularLog.Log(CellularLog.LoglevelEnum.INFO, "Scanning in progress, no new action perform...");
                enumRe = ENUM_ERROR_REASON.ERR_RUNNING;
                return enumRe; //busy
            }
            if (doing == ENUM_MN.SETTING)
            {
                CellularLog.Log(CellularLog.LoglevelEnum.INFO, "Setting in progress, no new action perform...");
                enumRe = ENUM_ERROR_REASON.ERR_RUNNING;
                return enumRe; //busy
            }

            RequestID_set = 0;
            doing = ENUM_MN.SETTING;
            try
            {
                IMbnInterface mi = m_mbnInterfaceMgr.GetInterface(InterfaceID);
                if (mi != null)
                {
                    IMbnRegistration ireg = mi as IMbnRegistration;
                    if (ireg != null)
                    {
                        // Automatic mode sends an empty provider ID so the device picks the
                        // network, while manual mode sends the chosen provider's ID; both pass the
                        // provider's data class.
                        if(x.RegisterMode == MBN_REGISTER_MODE.MBN_REGISTER_MODE_AUTOMATIC)
                            ireg.SetRegisterMode(x.RegisterMode, "", x.provider.dataClass, out RequestID_set);
                        else
                            ireg.SetRegisterMode(x.RegisterMode, x.provider.providerID, x.provider.dataClass, out RequestID_set);
                    }
                }
                // Covers both a null interface and one that is not an IMbnRegistration, since is
                // yields false for null; either case leaves the state at ERROR.
                if (!(mi is IMbnRegistration))
                {
                    doing = ENUM_MN.ERROR;
                    enumRe = ENUM_ERROR_REASON.ERR_NULL_POINT;
                }
            }
            catch (Exception)
            {
                doing = ENUM_MN.ERROR;
                enumRe = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
            }
            return enumRe;
        }
        /// <summary>
        /// A nonzero status is a failure and sets ERROR; zero returns the state to NONE so the next
        /// action is accepted.
        /// </summary>
        public void OnScanNetworkComplete(uint requestID, int status)
        {
            if (requestID == RequestID_scan)
            {
                if (status != 0)
                {
                    doing = ENUM_MN.ERROR;
                }
                else
                    doing = ENUM_MN.NONE;
            }
        }
        /// <summary>
        /// Its parameter list matches the delegate taken by
        /// MbnRegistrationEvents.setOnSetRegisterModeComplete, so it can be handed to that method
        /// directly.
        /// </summary>
        public void OnSetRegisterModeComplete(IMbnRegistration imbnInterface, uint requestID, int status)
        {
            if (requestID == RequestID_set)
            {
                if (status != 0)
                {
                    doing = ENUM_MN.ERROR;
                }
                else
                    doing = ENUM_MN.NONE;
            }
        }
        public int getStatus()
        {
            //-1 = error, 0 = done, 1 = scanning, 2 = setting
            return ((int)doing);
        }
    }
}
