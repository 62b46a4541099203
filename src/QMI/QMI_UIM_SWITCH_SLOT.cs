/*
 * Builds a 24-byte UIM frame from five fixed parts and patches in the caller's client id and the
 * physical slot number. It sends the frame through MbnSetCommand and reduces the reply to a
 * status.
 */
using MbnApi;
using RenbeLia.MBN;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    /// <summary>
    /// Binds logical slot 1 to the given physical SIM slot through the UIM service.
    /// </summary>
    public static class QMI_UIM_SWITCH_SLOT
    {
        private static byte[] qmi_mux_header = { 0x01, 0x17, 0x00, 0x00, 0x0B, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x46, 0x00, 0x0B, 0x00 };
        private static byte[] qmi_logical_slot_tlv = { 0x01, 0x01, 0x00, 0x01 };
        private static byte[] qmi_physical_slot_tlv = { 0x02, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static ENUM_ERROR_REASON Req(IMbnDeviceService m_mbnDeviceService, byte cid, out uint nRequestID, byte num)
        {
            byte[] ctlSwitchSlot = new byte[qmi_mux_header.Length + qmi_service_header.Length + qmi_message.Length + qmi_logical_slot_tlv.Length + qmi_physical_slot_tlv.Length];
            int offset = 0;

            // Copies the parts in order into the new frame, advancing offset by each part's
            // length; the shared arrays are never written.
            foreach (byte[] part in new[] { qmi_mux_header, qmi_service_header, qmi_message, qmi_logical_slot_tlv, qmi_physical_slot_tlv })
            {
                Buffer.BlockCopy(part, 0, ctlSwitchSlot, offset, part.Length);
                offset += part.Length;
            }

            // Only the first byte of the four-byte slot value is set, and the other three keep
            // their zero template bytes, so num covers slot values 0 to 255.
            ctlSwitchSlot[5] = cid;
            // The physical slot is the u32 value of the last TLV, the last four bytes of the frame.
            ctlSwitchSlot[ctlSwitchSlot.Length - 4] = num;

            return MbnSetCommand.invoke(m_mbnDeviceService, ctlSwitchSlot, out nRequestID);
        }

        public struct qmi_resp_value
        {
            public int status;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            result.status = QMI_SUCCESS;

            QMI_RESP_FORMAT.qmi_tlv_hdr_s result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x02);

            // Only the result TLV is checked: a missing one or a non-success code sets QMI_ERROR,
            // and no early return is needed because nothing else is read.
            if (result_tlv.type != 0x02 || BitConverter.ToUInt16(result_tlv.data, 0) != QMI_RESULT_SUCCESS)
            {
                result.status = QMI_ERROR;
            }

            return result;
        }
    }
}
