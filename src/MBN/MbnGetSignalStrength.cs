/*
 * Reads the signal strength of one mobile broadband interface and converts the coded reading to
 * dBm through a fixed lookup table. The constructor stores the interface manager and interface ID.
 * Reflash resolves the interface, casts it to the signal interface, reads the coded value and
 * looks it up. Results and status are kept in one MbnResp field and returned by value.
 */
using MbnApi;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace RenbeLia.MBN
{
    public class MbnGetSignalStrength
    {

        private string InterfaceID;
        private MbnInterfaceManager m_mbnInterfaceMgr;

        private MbnResp _resp;

        /// <summary>
        /// Maps coded values 0 to 31 onto dBm as -113 + 2 × code; for example, code 10 gives -113 +
        /// 20 = -93 dBm, and 31 gives -51 dBm.
        /// </summary>
        private readonly Dictionary<uint, int> codedValueDbm = new Dictionary<uint, int>()
        {
            {0, -113 },
            {1, -111 },
            {2, -109 },
            {3, -107 },
            {4, -105 },
            {5, -103 },
            {6, -101 },
            {7, -99 },
            {8, -97 },
            {9, -95 },
            {10, -93 },
            {11, -91 },
            {12, -89 },
            {13, -87 },
            {14, -85 },
            {15, -83 },
            {16, -81 },
            {17, -79 },
            {18, -77 },
            {19, -75 },
            {20, -73 },
            {21, -71 },
            {22, -69 },
            {23, -67 },
            {24, -65 },
            {25, -63 },
            {26, -61 },
            {27, -59 },
            {28, -57 },
            {29, -55 },
            {30, -53 },
            {31, -51 }
        };

        public MbnGetSignalStrength(MbnInterfaceManager _m_mbnInterfaceMgr, string _InterfaceID)
        {
            m_mbnInterfaceMgr = _m_mbnInterfaceMgr;
            InterfaceID = _InterfaceID;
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

                // Resolution is split into two checks so that a missing interface and an interface
                // without signal support both end in ERR_NULL_POINT before any read.
                IMbnInterface i_Mbn_Interface = imbnInterfaceMgr.GetInterface(InterfaceID);
                if (i_Mbn_Interface is null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                var mbnSignal = i_Mbn_Interface as IMbnSignal;
                if (mbnSignal is null)
                {
                    _resp.status = ENUM_ERROR_REASON.ERR_NULL_POINT;
                    return _resp;
                }

                _resp.SignalStrength = mbnSignal.GetSignalStrength();
                // A coded value outside 0 to 31 has no table entry, so the indexer throws
                // KeyNotFoundException and the catch sets ERR_TRY_CATCH_EXCEPTION; SignalStrength
                // then already holds the raw value, while SignalStrengthdBm keeps its previous
                // one.
                _resp.SignalStrengthdBm = codedValueDbm[_resp.SignalStrength];

                string strSignal = "";
                strSignal += string.Format("Signal strength in coded value: {0}", _resp.SignalStrength) + Environment.NewLine;
                strSignal += string.Format("Signal strength in dBm: {0}", _resp.SignalStrengthdBm) + Environment.NewLine;

                mbnSignal = null;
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
            public uint SignalStrength;
            public int SignalStrengthdBm;
        }

    }
}
