/*
 * Builds a fixed 13-byte DMS request under the caller's client id and sends it through
 * MbnSetCommand. Resp turns the QMISetCommand of the matching reply into a status and a hardware
 * revision string.
 */
using MbnApi;
using RenbeLia.MBN;
using System;
using System.Text;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    /// <summary>
    /// Requests the device hardware revision from the DMS service.
    /// </summary>
    public static class QMIDMSGetDeviceHardwareRev
    {
        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x02, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x2C, 0x00, 0x00, 0x00 };

        public static ENUM_ERROR_REASON Req(IMbnDeviceService m_mbnDeviceService, byte cid, out uint nRequestID)
        {
            byte[] qmi_request = new byte[qmi_mux_header.Length + qmi_service_header.Length + qmi_message.Length];

            Buffer.BlockCopy(qmi_mux_header, 0, qmi_request, 0, qmi_mux_header.Length);
            Buffer.BlockCopy(qmi_service_header, 0, qmi_request, qmi_mux_header.Length, qmi_service_header.Length);
            Buffer.BlockCopy(qmi_message, 0, qmi_request, qmi_mux_header.Length + qmi_service_header.Length, qmi_message.Length);

            // The client id goes at index 5 of the new frame; only this copy is patched, so the
            // shared template stays unchanged.
            qmi_request[5] = cid;

            return MbnSetCommand.invoke(m_mbnDeviceService, qmi_request, out nRequestID);
        }

        public struct qmi_resp_value
        {
            public int status;
            public string hardware_rev;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            result.status = QMI_SUCCESS;
            // Preset to empty so that a successful reply without TLV 0x01 still returns
            // QMI_SUCCESS with an empty revision. A failed result instead returns with status
            // QMI_ERROR.
            result.hardware_rev = "";

            QMI_RESP_FORMAT.qmi_tlv_hdr_s result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x02);

            if (result_tlv.type != 0x02 || BitConverter.ToUInt16(result_tlv.data, 0) != QMI_RESULT_SUCCESS)
            {
                result.status = QMI_ERROR;
                return result;
            }

            // The mandatory TLV 0x01 carries the text in ASCII.
            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x01);

            if (result_tlv.type == 0x01)
            {
                // ASCII decoding turns any byte above 0x7F into '?'.
                result.hardware_rev = Encoding.ASCII.GetString(result_tlv.data);
            }

            return result;
        }
    }
}
