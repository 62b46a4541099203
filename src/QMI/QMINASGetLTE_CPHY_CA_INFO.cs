/*
 * Builds a request for the modem and decodes the reply into the primary-cell band, the first
 * secondary-cell band and a status word. Req concatenates three fixed byte arrays into a 13-byte
 * frame, stamps the caller's client id into it and sends it through MbnSetCommand.invoke. Resp
 * runs after the reply arrives. It first requires a successful result TLV, then reads the optional
 * primary-cell and secondary-cell TLVs. Fields whose TLV is absent stay 0 while status still
 * reports success.
 */
using MbnApi;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    public static class QMINASGetLTE_CPHY_CA_INFO
    {
        /// <summary>
        /// Byte 0 is the frame marker, bytes 1-2 hold the little-endian length 0x000C = 12 (the
        /// 13-byte total minus the marker), byte 4 selects the service and byte 5 is overwritten
        /// with the client id in Req.
        /// </summary>
        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x03, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0xAC, 0x00, 0x00, 0x00 };
        private static int Scell_Information_type = 0x12;
        private static int Pcell_Information_type = 0x13;

        public static ENUM_ERROR_REASON Req(IMbnDeviceService m_mbnDeviceService, byte cid, out uint nRequestID)
        {
            byte[] qmi_request = new byte[qmi_mux_header.Length + qmi_service_header.Length + qmi_message.Length];

            Buffer.BlockCopy(qmi_mux_header, 0, qmi_request, 0, qmi_mux_header.Length);
            Buffer.BlockCopy(qmi_service_header, 0, qmi_request, qmi_mux_header.Length, qmi_service_header.Length);
            Buffer.BlockCopy(qmi_message, 0, qmi_request, qmi_mux_header.Length + qmi_service_header.Length, qmi_message.Length);

            // Index 5 is the last mux-header byte, so the caller's client id replaces the
            // placeholder 0x01 before sending.
            qmi_request[5] = cid;

            return MbnSetCommand.invoke(m_mbnDeviceService, qmi_request, out nRequestID);
        }

        public struct qmi_resp_value
        {
            public int status;
            public uint ca_status;
            public int PCC_Band;
            public int SCC1_Band;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            result.status = QMI_SUCCESS;

            result.ca_status = 0;
            result.PCC_Band = 0;
            result.SCC1_Band = 0;

            // A missing TLV comes back as an entry whose type is not 0x02, so the type is compared
            // again before any data is read.
            QMI_RESP_FORMAT.qmi_tlv_hdr_s result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x02);

            if (result_tlv.type != 0x02)
            {
                result.status = QMI_ERROR;
                return result;
            }

            // Bytes 0-1 of the result TLV hold the result code and bytes 2-3 the error code; only
            // the result code decides success here.
            UInt16 qmiresult = BitConverter.ToUInt16(result_tlv.data, 0);
            UInt16 qmierror = BitConverter.ToUInt16(result_tlv.data, 2);

            if (qmiresult != QMI_RESULT_SUCCESS)
            {
                result.status = QMI_ERROR;
                return result;
            }

            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == Pcell_Information_type);

            // The band is the 16-bit value at offset 8, so this TLV's data must be at least 10
            // bytes long.
            if (result_tlv.type == Pcell_Information_type)
            {
                UInt16 pcc_band = BitConverter.ToUInt16(result_tlv.data, 8);
                result.PCC_Band = pcc_band;
            }

            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == Scell_Information_type);

            // ca_status is read only from this TLV, so it stays 0 whenever the secondary-cell TLV
            // is absent; the data must be at least 12 bytes long.
            if (result_tlv.type == Scell_Information_type)
            {
                UInt16 scc1_band = BitConverter.ToUInt16(result_tlv.data, 8);
                result.SCC1_Band = scc1_band;
                result.ca_status = BitConverter.ToUInt16(result_tlv.data, 10);
            }



            return result;
        }
    }
}
