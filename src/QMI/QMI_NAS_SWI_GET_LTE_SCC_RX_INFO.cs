/*
 * Requests receive measurements for the first LTE secondary carrier and returns them as strings.
 * Req builds the shared 13-byte frame with a two-byte message value and stamps the client id at
 * index 5. Resp requires a successful result TLV, then decodes the optional 0x10 TLV. Fields stay
 * as empty strings when that TLV is absent.
 */
using MbnApi;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    public static class QMI_NAS_SWI_GET_LTE_SCC_RX_INFO
    {
        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x03, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x6B, 0x55, 0x00, 0x00 };
        private static int SCC1_Rx_info_type = 0x10;

        public static ENUM_ERROR_REASON Req(IMbnDeviceService m_mbnDeviceService, byte cid, out uint nRequestID)
        {
            byte[] qmi_request = new byte[qmi_mux_header.Length + qmi_service_header.Length + qmi_message.Length];

            Buffer.BlockCopy(qmi_mux_header, 0, qmi_request, 0, qmi_mux_header.Length);
            Buffer.BlockCopy(qmi_service_header, 0, qmi_request, qmi_mux_header.Length, qmi_service_header.Length);
            Buffer.BlockCopy(qmi_message, 0, qmi_request, qmi_mux_header.Length + qmi_service_header.Length, qmi_message.Length);

            qmi_request[5] = cid;

            return MbnSetCommand.invoke(m_mbnDeviceService, qmi_request, out nRequestID);
        }

        public struct qmi_resp_value
        {
            public int status;
            public string rsrq;
            public string snr;
            public string rxpower;
            public string rsrp;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            result.status = QMI_SUCCESS;

            result.rsrp = "";
            result.rsrq = "";
            result.rxpower = "";
            result.snr = "";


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

            // SCC1
            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == SCC1_Rx_info_type);

            // Fields are read at offsets 0, 4, 9 and 13. Bytes 6-8 are skipped, and the last Int32
            // ends at byte 16, so the data must be at least 17 bytes long.
            if (result_tlv.type == SCC1_Rx_info_type)
            {
                int rsrq = BitConverter.ToInt32(result_tlv.data, 0);
                // The 16-bit value is widened into a UInt64 and reported unscaled, unlike the
                // other three fields.
                UInt64 snr = BitConverter.ToUInt16(result_tlv.data, 4);
                int rx = BitConverter.ToInt32(result_tlv.data, 9);
                int rsrp = BitConverter.ToInt32(result_tlv.data, 13);

                // rsrq, rxpower and rsrp are in tenths. For example, -1055 becomes "-105.5" and
                // -85 becomes "-8.5".
                result.rsrq = (Math.Round(rsrq / (decimal)10, 1)).ToString();
                result.snr = snr.ToString();
                result.rxpower = (Math.Round(rx / (decimal)10, 1)).ToString();
                result.rsrp = (Math.Round(rsrp / (decimal)10, 1)).ToString();

            }

            return result;
        }
    }
}
