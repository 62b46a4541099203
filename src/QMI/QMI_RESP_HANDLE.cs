/*
 * Validates the header of a raw QMI frame and passes frames for one service to a handler. Checks
 * run in order: marker byte, length field, flag byte. Any failure returns QMI_ERROR at once. The
 * service and message type are then decoded, and only WDS frames are forwarded to
 * QMIWDSHandle.invoke. Every other valid frame returns QMI_SUCCESS without further handling. The
 * sAppend text is built up along the way but is not returned.
 */
using System;

namespace RenbeLia.QMI
{
    public static class QMI_RESP_HANDLE
    {
        private static string func_name = "QMI_RESP_HANDLE";

        static string dump()
        {
            string sValue = "";
            return sValue;
        }

        public static int invoke(Array qmi_in)
        {
            int status = QMIUtils.QMI_SUCCESS;

            string sAppend = "============================================================================" + Environment.NewLine;
            sAppend += String.Format("Function :  {0}", func_name) + Environment.NewLine;

            // The frame must begin with the marker 0x01, the same first byte that the request
            // builders emit.
            if ((byte)qmi_in.GetValue(0) != 0x1)
            {
                status = QMIUtils.QMI_ERROR;
                sAppend += String.Format("[F] frame:Byte[0]={0}", (byte)qmi_in.GetValue(0)) + Environment.NewLine;
                return status;
            }
            byte[] len_stmp = new byte[2];
            Buffer.BlockCopy(qmi_in, 1, len_stmp, 0, 2);


            // The length field counts every byte after the marker. A 13-byte frame must therefore
            // carry 0x0C,0x00. It is read as signed Int16, so any value of 0x8000 or above is
            // negative and the check fails.
            if (qmi_in.Length - 1 != System.BitConverter.ToInt16(len_stmp, 0))
            {
                status = QMIUtils.QMI_ERROR;
                sAppend += String.Format("[F] Length={0} != {1}", qmi_in.Length, System.BitConverter.ToInt16(len_stmp, 0)) + Environment.NewLine;
                return status;
            }

            // Only the flag values 0x00 and 0x80 are accepted.
            if ((byte)qmi_in.GetValue(3) != 0x0 && (byte)qmi_in.GetValue(3) != 0x80)
            {
                status = QMIUtils.QMI_ERROR;
                sAppend += String.Format("[F] Flag:Byte[3]={0}", (byte)qmi_in.GetValue(3)) + Environment.NewLine;
                return status;
            }
            
            byte service_tag = (byte)qmi_in.GetValue(4);
            // Enum.Parse takes a numeric string even when no member has that value, so service may
            // hold an unnamed value.
            eQMIService service = (eQMIService)Enum.Parse(typeof(eQMIService), service_tag.ToString());
            sAppend += String.Format("Service : {0} , {1}", service_tag, service.ToString()) + Environment.NewLine;

            // Byte 6 is decoded differently by service. The control service maps 1 to response and
            // 2 to indication, while other services map 2 to response and 4 to indication. Any
            // other value becomes unknown, which is only logged and does not change status.
            byte qmi_type_value = (byte)qmi_in.GetValue(6);
            eQMIType qmi_type = eQMIType.eQMI_TYPE_UNKNOWN;
            if (service == eQMIService.eQMI_SVC_CONTROL)
            {
                switch (qmi_type_value)
                {
                    case 0x01:
                        qmi_type = eQMIType.eQMI_TYPE_RESP;
                        break;
                    case 0x02:
                        qmi_type = eQMIType.eQMI_TYPE_IND;
                        break;
                    default:
                        qmi_type = eQMIType.eQMI_TYPE_UNKNOWN;
                        break;
                }
            }
            else
            {
                switch (qmi_type_value)
                {
                    case 0x02:
                        qmi_type = eQMIType.eQMI_TYPE_RESP;
                        break;

                    case 0x04:
                        qmi_type = eQMIType.eQMI_TYPE_IND;
                        break;

                    default:
                        qmi_type = eQMIType.eQMI_TYPE_UNKNOWN;
                        break;
                }
            }
            sAppend += String.Format("QMI Type : {0}", qmi_type.ToString()) + Environment.NewLine;

            // Only WDS is dispatched, and that handler's result is not used, so status reflects
            // only the header checks above.
            switch (service)
            {
                case eQMIService.eQMI_SVC_WDS:
                    QMIWDSHandle.invoke(qmi_in);
                    break;

            }


            return status;
        }
    }
}
