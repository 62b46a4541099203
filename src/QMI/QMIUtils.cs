/*
 * Parses a raw QMI reply in a byte array into its layered headers and a list of type-length-value
 * records. QMI_RESP_FORMAT.parser walks the buffer with one offset: the 6-byte QMUX header, then a
 * 2-byte control header or a 3-byte service header depending on the service byte, then a 4-byte
 * message header whose payload it copies. It then splits that payload into TLVs. Each step checks
 * the remaining length before reading and returns false at the first mismatch, keeping whatever
 * fields were already filled.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;


namespace RenbeLia.QMI
{
    public static class QMIUtils
    {
        /// <summary>Status of the project's QMI calls: 0 is success, anything else an error.</summary>
        public const int QMI_SUCCESS = 0;
        public const int QMI_ERROR = 1;
        /// <summary>The result code of a reply's result TLV (0x02) that means success.</summary>
        public const int QMI_RESULT_SUCCESS = 0;

        /// <summary>Completion status of a device-service command.</summary>
        public enum EnumStatus
        {
            QMI_ERR_NONE = 0,
        }

    	/// <summary>
    	/// Holds the parsed pieces of one reply. Each parser call overwrites the header fields but
    	/// only appends to qmi_tlvs.
    	/// </summary>
    	public class QMI_RESP_FORMAT
	    {
	    	public struct qmi_mux_hdr_s
	    	{
                public byte                 frame;
                public UInt16               length; /*  The Length 'L' is the total length (including
                                                this byte) of this packet minus 1
                                                bytes reserved for the frame flags
                                                */
                public byte                 flags;
                public byte                 service;
                public byte                 client;
            };
            public struct qmi_control_hdr_s
            {
               public byte                   type;
               public byte                   transaction;
            };

            public struct qmi_service_hdr_s
            {
               public byte                   type;
               public UInt16                 transaction;
            };

            public struct qmi_message_hdr_s
            {
               public UInt16                 message;
               public UInt16                 length;
               public byte[]                 data;
            };

            public struct qmi_tlv_hdr_s
            {
                public byte                 type;
                public UInt16               length;
                public byte[]               data;
            };

            /// <summary>
            /// Wire sizes in bytes, used as offsets by parser, not in-memory struct sizes, since
            /// the structs hold byte[] references. Mux 6 = frame 1 + length 2 + flags, service and
            /// client 1 each; service 3 = type 1 + transaction 2; message 4 = id 2 + length 2; TLV
            /// 3 = type 1 + length 2. These are mutable static fields.
            /// </summary>
            public static byte QMI_MUX_HDR_SIZE = 6;
            public static byte QMI_CONTROL_HDR_SIZE = 2;
            public static byte QMI_SERVICE_HDR_SIZE = 3;
            public static byte QMI_MESSAGE_HDR_SIZE = 4;
            public static byte QMI_TLV_SIZE = 3;


            public  qmi_mux_hdr_s   qmi_mux_hdr;
            public  qmi_control_hdr_s   qmi_control_hdr;
            public  qmi_service_hdr_s  qmi_service_hdr;
            public  qmi_message_hdr_s   qmi_message_hdr;
            /// <summary>
            /// Created by parser on first use and never cleared there, so a reused instance keeps
            /// TLVs from earlier calls; it stays null if no TLV has been read yet.
            /// </summary>
            public  List<qmi_tlv_hdr_s> qmi_tlvs;


            /// <summary>
            /// data must be a byte[], because the ToUInt16 calls cast it and throw
            /// InvalidCastException otherwise. BitConverter reads multi-byte fields in host byte
            /// order.
            /// </summary>
            public Boolean parser(Array data)
	    	{
                int i;

                qmi_mux_hdr = new qmi_mux_hdr_s();
                i = 0;
                if (data.Length < QMI_MUX_HDR_SIZE) return false;
                qmi_mux_hdr.frame = (byte)data.GetValue(i);
                // Example: a 20-byte reply must carry 19 here, because the leading frame byte is
                // not counted.
                qmi_mux_hdr.length = BitConverter.ToUInt16((byte[])data, i+1);
                // The QMUX length field includes the Control Flags bits field,
                // which is not included in the actual QMUX data len
                if( (qmi_mux_hdr.length+1) != data.Length) return false;
              
                
                qmi_mux_hdr.flags = (byte)data.GetValue(i+3);
                qmi_mux_hdr.service = (byte)data.GetValue(i+4);
                qmi_mux_hdr.client = (byte)data.GetValue(i+5);
                i =i+ QMI_MUX_HDR_SIZE;

                // The control service uses a 1-byte transaction, other services a 2-byte one, so
                // the message header starts at offset 8 or 9.
                if(qmi_mux_hdr.service == (byte)eQMIService.eQMI_SVC_CONTROL) {//IS_CONTROL_ADDR(qmi_mux_hdr.service)
                    qmi_control_hdr = new qmi_control_hdr_s();
                    if (data.Length < i + QMI_CONTROL_HDR_SIZE) return false;
                    qmi_control_hdr.type = (byte)data.GetValue(i);
                    qmi_control_hdr.transaction = (byte)data.GetValue(i+1);
                    i = i + QMI_CONTROL_HDR_SIZE;
                }else{

                    qmi_service_hdr = new qmi_service_hdr_s();
                    if (data.Length < i + QMI_SERVICE_HDR_SIZE) return false;
                    qmi_service_hdr.type = (byte)data.GetValue(i);
                    qmi_service_hdr.transaction = BitConverter.ToUInt16((byte[])data, i+1);
                    i = i + QMI_SERVICE_HDR_SIZE;
                }

                qmi_message_hdr = new qmi_message_hdr_s();
                if (data.Length < i + QMI_MESSAGE_HDR_SIZE) return false;
                qmi_message_hdr.message = BitConverter.ToUInt16((byte[])data, i);
                qmi_message_hdr.length = BitConverter.ToUInt16((byte[])data, i+2);
                // The payload must fit in the bytes that remain; any bytes after it are not read.
                if (qmi_message_hdr.length > data.Length - i - QMI_MESSAGE_HDR_SIZE) return false;
                qmi_message_hdr.data = new byte[qmi_message_hdr.length];
                Array.Copy(data, i+ QMI_MESSAGE_HDR_SIZE, qmi_message_hdr.data, 0, qmi_message_hdr.length);

                int current_len = qmi_message_hdr.length;
                // From here i indexes the copied payload, not data.
                i = 0;
                while(current_len > 0)
                {
	                if(qmi_tlvs == null) qmi_tlvs = new List<qmi_tlv_hdr_s>();
	                qmi_tlv_hdr_s qmi_tlv = new qmi_tlv_hdr_s();
	                // Example: a 7-byte payload with one TLV of length 4 uses 3 + 4 = 7 bytes and
	                // ends the loop at 0; a declared length of 5 fails because 5 > 7 - 3.
	                if (current_len < QMI_TLV_SIZE) return false;

	                    qmi_tlv.type = (byte)qmi_message_hdr.data.GetValue(i);
	                    qmi_tlv.length = BitConverter.ToUInt16(qmi_message_hdr.data, i+1);
	                    if (qmi_tlv.length > current_len - QMI_TLV_SIZE) return false;
	                    qmi_tlv.data = new byte[qmi_tlv.length ];
	                    Array.Copy(qmi_message_hdr.data, i+QMI_TLV_SIZE, qmi_tlv.data, 0, qmi_tlv.length);
	                    
	                    qmi_tlvs.Add(qmi_tlv);

	                    i = i + QMI_TLV_SIZE + qmi_tlv.length;
	                    current_len = current_len - (QMI_TLV_SIZE+qmi_tlv.length);
                }

	    		return true;
	    	}
	    }
	}
	
}
