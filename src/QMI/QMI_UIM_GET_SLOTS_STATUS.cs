/*
 * Queries the UIM service for all physical slots under the caller's client id and walks the slot
 * records of the status TLV to pick out the slot state of the first two slots. Each record's
 * length depends on its ICCID length byte, so the records can only be read in order from the
 * start.
 */
using MbnApi;
using RenbeLia.MBN;
using System;
using static RenbeLia.QMI.QMIUtils;

namespace RenbeLia.QMI
{
    /// <summary>
    /// Requests the status of the physical SIM slots from the UIM service and reports the slot
    /// state (0 inactive, 1 active) of physical slots 1 and 2.
    /// </summary>
    public static class QMI_UIM_GET_SLOTS_STATUS
    {
        private static byte[] qmi_mux_header = { 0x01, 0x0C, 0x00, 0x00, 0x0B, 0x01 };
        private static byte[] qmi_service_header = { 0x00, 0x01, 0x00 };
        private static byte[] qmi_message = { 0x47, 0x00, 0x00, 0x00 };
        private static int Physical_Slot_Status_type = 0x10;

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
            public uint uim1_slot_status;
            public uint uim2_slot_status;
        }

        public static qmi_resp_value Resp(QMISetCommand setCommand)
        {
            QMI_RESP_FORMAT qmi_in = setCommand.getdataArray();

            qmi_resp_value result = new qmi_resp_value();
            // Both slot fields start at 0, so a missing status TLV, a zero slot count or a failed
            // result all read like inactive slots; only status tells failure apart.
            result.status = QMI_SUCCESS;

            QMI_RESP_FORMAT.qmi_tlv_hdr_s result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == 0x02);

            if (result_tlv.type != 0x02 || BitConverter.ToUInt16(result_tlv.data, 0) != QMI_RESULT_SUCCESS)
            {
                result.status = QMI_ERROR;
                return result;
            }

            result_tlv = qmi_in.qmi_tlvs.Find(tlv => tlv.type == Physical_Slot_Status_type);

            if (result_tlv.type == Physical_Slot_Status_type)
            {
                // After the slot count, each slot is card state u32, slot state u32, logical slot
                // u8, ICCID length u8 and the ICCID.
                int offset = 1;
                // The leading count byte bounds the loop; slots past the second are still stepped
                // over but not recorded.
                for (int slot = 1; slot <= result_tlv.data[0]; slot++)
                {
                    uint slot_state = BitConverter.ToUInt32(result_tlv.data, offset + 4);
                    if (slot == 1)
                        result.uim1_slot_status = slot_state;
                    if (slot == 2)
                        result.uim2_slot_status = slot_state;
                    // Each record is 10 fixed bytes plus its ICCID. With a 20-character ICCID the
                    // first record spans offsets 1 to 30, and the next starts at 1 + 10 + 20 = 31.
                    offset += 10 + result_tlv.data[offset + 9];
                }
            }

            return result;
        }
    }
}
