/*
 * Requests RF band information and returns a single band number. Req builds the same 13-byte frame
 * as the sibling request builders, with its own message bytes and the caller's client id at index
 * 5. Resp requires a successful result TLV, then reads one 16-bit band value from the band-list
 * TLV. If that TLV is missing or its first byte is 0, the band stays 0 and status stays success.
 */
using MbnApi;
using RenbeLia.MBN;
using RenbeLia.QMI;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    /// <summary>
    /// Unlike the sibling classes this one is not static, but every member is static, so the public
    /// constructor creates an instance that serves no purpose.
    /// </summary>
    class QMI_NAS_GET_RF_BAND_INFO
    {
        public QMI_NAS_GET_RF_BAND_INFO()
        {
        }

        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x03, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x31, 0x00, 0x00, 0x00 };
        private static int RF_Band_Information_List_type = 0x01;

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
            public UInt16 band;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            result.status = QMI_SUCCESS;

            result.band = 0;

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

            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == RF_Band_Information_List_type);

            // The first data byte must be nonzero. Whatever its value, only one band is read: the
            // 16-bit value at offset 2.
            if (result_tlv.type == RF_Band_Information_List_type && result_tlv.data[0] > 0)
            {
                result.band = BitConverter.ToUInt16(result_tlv.data, 2);
            }

            return result;
        }
    }
}
