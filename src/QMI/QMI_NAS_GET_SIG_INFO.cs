/*
 * Requests signal measurements and returns them as display strings. Req builds the shared 13-byte
 * frame and stamps the client id. Resp requires a successful result TLV, then decodes the LTE TLV
 * and afterwards the WCDMA TLV. A present WCDMA TLV overwrites rxpower and blanks the three
 * LTE-only fields, so WCDMA wins when both are reported. Fields with no TLV stay as empty strings.
 */
using MbnApi;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    public static class QMI_NAS_GET_SIG_INFO
    {
        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x03, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x4F, 0x00, 0x00, 0x00 };
        private static int WCDMA_Signal_Strength_Info_type = 0x13;
        private static int LTE_Signal_Strength_Info_type = 0x14;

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

            // LTE
            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == LTE_Signal_Strength_Info_type);

            if (result_tlv.type == LTE_Signal_Strength_Info_type)
            {
                // The upper bytes are preset to 0xFF so that each one-byte reading becomes a
                // negative int. For example, 0xB0 becomes 0xFFFFFFB0 = -80. rx and rsrq must be
                // decoded before rsrp, because rsrp overwrites int4[1].
                byte[] int4 = new byte[4] { 0x00, 0xFF, 0xFF, 0xFF };
                int4[0] = result_tlv.data[0];
                int rx = BitConverter.ToInt32(int4, 0);

                int4[0] = result_tlv.data[1];
                int rsrq = BitConverter.ToInt32(int4, 0);


                // Two bytes are placed under two 0xFF bytes, so data 0xA0,0xFF gives 0xFFFFFFA0 =
                // -96.
                int4[0] = result_tlv.data[2];
                int4[1] = result_tlv.data[3];
                int rsrp = BitConverter.ToInt32(int4, 0);

                // This is a signed 16-bit value in tenths, scaled to one decimal below. For
                // example, 123 becomes "12.3" and -25 becomes "-2.5".
                int snr =  BitConverter.ToInt16(result_tlv.data, 4);

                result.rsrq = rsrq.ToString();
                result.rsrp = rsrp.ToString();
                result.rxpower = rx.ToString();
                result.snr = (Math.Round(snr / (decimal)10, 1)).ToString();
            }

            // WCDMA
            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == WCDMA_Signal_Strength_Info_type);

            // Only the first byte is read, and it is extended with 0xFF exactly like the LTE rx
            // value.
            if (result_tlv.type == WCDMA_Signal_Strength_Info_type)
            {
                result.rxpower =   BitConverter.ToInt32(new byte[4] { result_tlv.data[0], 0xFF, 0xFF, 0xFF }, 0).ToString();
                result.snr = "";
                result.rsrp = "";
                result.rsrq = "";
            }

            return result;
        }
    }
}
