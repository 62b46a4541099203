/*
 * Builds a control-service request asking for a client id for the service passed in, sends it
 * through MbnSetCommand, and separately parses the reply handed back as a QMISetCommand. Req and
 * Resp are split because the reply comes back as a later completion; nRequestID is returned so
 * that completion can be matched to this request. The other QMI classes take a client id as cid,
 * and this is the request that obtains one.
 */
using MbnApi;
using RenbeLia.MBN;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    /// <summary>
    /// Asks the control service for a client id of another QMI service (DMS, NAS, UIM).
    /// </summary>
    public static class QMICTLGetClientId
    {
        private static byte[] qmi_mux_header = { 0x01, 0x0F, 0x00, 0x00, 0x00, 0x00 };
        private static byte[] qmi_control_header = { 0x00, 0x01 };
        private static byte[] qmi_message = { 0x22, 0x00, 0x04, 0x00 };
        private static byte[] qmi_service_tlv = { 0x01, 0x01, 0x00, 0x00 };
        private static int Assigned_Client_ID_type = 0x01;

        public static ENUM_ERROR_REASON Req(IMbnDeviceService m_mbnDeviceService, UInt16 service, out uint nRequestID)
        {
            // Four fixed parts make a 16-byte frame. The static arrays are only copied, never
            // patched, so each call starts from the same template. The cast below keeps only the
            // low byte of service: 0x0102 would ask for 0x02.
            byte[] ctlGetClientId = new byte[qmi_mux_header.Length + qmi_control_header.Length + qmi_message.Length + qmi_service_tlv.Length];

            Buffer.BlockCopy(qmi_mux_header, 0, ctlGetClientId, 0, qmi_mux_header.Length);
            Buffer.BlockCopy(qmi_control_header, 0, ctlGetClientId, qmi_mux_header.Length, qmi_control_header.Length);
            Buffer.BlockCopy(qmi_message, 0, ctlGetClientId, qmi_mux_header.Length + qmi_control_header.Length, qmi_message.Length);
            Buffer.BlockCopy(qmi_service_tlv, 0, ctlGetClientId, qmi_mux_header.Length + qmi_control_header.Length + qmi_message.Length, qmi_service_tlv.Length);

            // The wanted service is the value of the only request TLV, the last byte of the frame.
            ctlGetClientId[ctlGetClientId.Length - 1] = (byte)service;

            return MbnSetCommand.invoke(m_mbnDeviceService, ctlGetClientId, out nRequestID);
        }

        public struct qmi_resp_value
        {
            public int status;
            public byte client_id;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            result.status = QMI_SUCCESS;

            // Find returns the default element when nothing matches, so the type test doubles as a
            // presence check; the result TLV's first u16 must then equal QMI_RESULT_SUCCESS.
            QMI_RESP_FORMAT.qmi_tlv_hdr_s result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x02);

            if (result_tlv.type != 0x02 || BitConverter.ToUInt16(result_tlv.data, 0) != QMI_RESULT_SUCCESS)
            {
                result.status = QMI_ERROR;
                return result;
            }

            // The assigned TLV holds the service type, then the client id.
            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == Assigned_Client_ID_type);

            // If the assignment TLV is missing, client_id stays 0 and status becomes QMI_ERROR, so
            // status must be checked before the id is used.
            if (result_tlv.type == Assigned_Client_ID_type)
            {
                result.client_id = result_tlv.data[1];
            }
            else
            {
                result.status = QMI_ERROR;
            }

            return result;
        }
    }
}
