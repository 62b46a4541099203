/*
 * Sends one DMS query for all serial numbers under the caller's client id. On success it copies
 * each optional text TLV into its field through Text. The four TLV type constants are the only
 * link between the reply's TLVs and the fields. Each one is read with the same find-and-decode
 * steps as the other DMS replies.
 */
using MbnApi;
using RenbeLia.MBN;
using System;
using System.Text;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    /// <summary>
    /// Requests the device serial numbers (ESN, IMEI, MEID, IMEISV SVN) from the DMS service; each
    /// is optional in the reply and stays empty when absent.
    /// </summary>
    public static class QMIDMSGetDeviceSerialNumbers
    {
        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x02, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x25, 0x00, 0x00, 0x00 };
        private static int ESN_type = 0x10;
        private static int IMEI_type = 0x11;
        private static int MEID_type = 0x12;
        private static int IMEISV_SVN_type = 0x13;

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
            public string esn;
            public string imei;
            public string meid;
            public string imeisv_svn;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            // Unlike the other DMS replies, the string fields are not preset here: on the error
            // path all four stay null, while on success an absent number becomes an empty string.
            result.status = QMI_SUCCESS;

            QMI_RESP_FORMAT.qmi_tlv_hdr_s result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x02);

            if (result_tlv.type != 0x02 || BitConverter.ToUInt16(result_tlv.data, 0) != QMI_RESULT_SUCCESS)
            {
                result.status = QMI_ERROR;
                return result;
            }

            result.esn = Text(qmi_in, ESN_type);
            result.imei = Text(qmi_in, IMEI_type);
            result.meid = Text(qmi_in, MEID_type);
            result.imeisv_svn = Text(qmi_in, IMEISV_SVN_type);

            return result;
        }

        /// <summary>
        /// Finds the TLV of the given type and decodes its bytes as ASCII. Find's default element
        /// has a different type, so an absent TLV returns the empty string; with duplicate TLVs the
        /// first one wins.
        /// </summary>
        private static string Text(QMI_RESP_FORMAT qmi_in, int type)
        {
            QMI_RESP_FORMAT.qmi_tlv_hdr_s tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == type);
            return tlv.type == type ? Encoding.ASCII.GetString(tlv.data) : "";
        }
    }
}
