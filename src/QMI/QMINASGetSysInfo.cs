/*
 * Requests system information from the modem and extracts a hex cell id and a tracking area code.
 * Req uses the same 13-byte frame layout as the other request builders here, differing only in the
 * message bytes, and stamps the client id at index 5. Resp first demands a successful result TLV,
 * then reads the LTE TLV and afterwards the WCDMA TLV. Because WCDMA is handled second, its cell
 * id replaces an LTE one when both TLVs report valid data, while any tac read from LTE is kept.
 */
using MbnApi;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    public static class QMINASGetSysInfo
    {
        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x03, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x4D, 0x00, 0x00, 0x00 };
        private static int WCDMA_INFO_type = 0x18;
        private static int LTE_INFO_type = 0x19;

        public static ENUM_ERROR_REASON Req(IMbnDeviceService m_mbnDeviceService, byte cid, out uint nRequestID)
        {
            byte[] qmi_request = new byte[qmi_mux_header.Length + qmi_service_header.Length + qmi_message.Length];

            Buffer.BlockCopy(qmi_mux_header, 0, qmi_request, 0, qmi_mux_header.Length);
            Buffer.BlockCopy(qmi_service_header, 0, qmi_request, qmi_mux_header.Length, qmi_service_header.Length);
            Buffer.BlockCopy(qmi_message, 0, qmi_request, qmi_mux_header.Length + qmi_service_header.Length, qmi_message.Length);

            // Index 5 is the client-id slot of the mux header and replaces the placeholder byte.
            qmi_request[5] = cid;

            return MbnSetCommand.invoke(m_mbnDeviceService, qmi_request, out nRequestID);
        }

        public struct qmi_resp_value
        {
            public int status;
            public string cellid;
            public uint tac;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            result.status = QMI_SUCCESS;

            result.cellid = "";
            result.tac = 0;

            QMI_RESP_FORMAT.qmi_tlv_hdr_s result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x02);

            if (result_tlv.type != 0x02)
            {
                result.status = QMI_ERROR;
                return result;
            }

            UInt16 qmiresult = BitConverter.ToUInt16(result_tlv.data, 0);
            UInt16 qmierror = BitConverter.ToUInt16(result_tlv.data, 2);

            if (qmiresult != QMI_RESULT_SUCCESS)
            {
                result.status = QMI_ERROR;
                return result;
            }

            // LTE
            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == LTE_INFO_type);

            // The first data byte acts as a validity flag; only the exact value 0x01 is accepted,
            // so any other value leaves cellid empty.
            if (result_tlv.type == LTE_INFO_type
                && result_tlv.data[0] == 0x01)
            {
                result.cellid = "";
                // The four bytes are printed from high offset to low, so a little-endian 32-bit
                // value reads most significant digit first. For example, bytes 12..15 = 78 56 34
                // 12 give "12345678".
                result.cellid = result_tlv.data[15].ToString("X2")
                                                    + result_tlv.data[14].ToString("X2")
                                                    + result_tlv.data[13].ToString("X2")
                                                    + result_tlv.data[12].ToString("X2");
               
                // Byte 26 is treated as a flag, and any nonzero value counts as true. When it is
                // set, the 16-bit tac is read from bytes 27-28, so the data must be at least 29
                // bytes long.
                if(BitConverter.ToBoolean(result_tlv.data, 26))
                {
                    result.tac = BitConverter.ToUInt16(result_tlv.data, 27);
                }
            }

            // WCDMA
            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == WCDMA_INFO_type);

            // This check runs after the LTE block, so a valid WCDMA TLV overwrites the LTE cell
            // id.
            if (result_tlv.type == WCDMA_INFO_type
                && result_tlv.data[0] == 0x01)
            {
                result.cellid = "";
                result.cellid = result_tlv.data[15].ToString("X2")
                                                    + result_tlv.data[14].ToString("X2")
                                                    + result_tlv.data[13].ToString("X2")
                                                    + result_tlv.data[12].ToString("X2");
            }

            return result;
        }
    }
}
