/*
 * Checks the QMI message classes byte by byte. Requests go to a Recorder that keeps the array
 * passed to SetCommand and hands back request id 7; the kept bytes are compared as dash-separated
 * hex. Replies are assembled by Reply and Tlv, wrapped in a QMISetCommand through filldata, and
 * fed to each Resp decoder, where a result of 1 must become QMIUtils.QMI_ERROR. The last test
 * checks that QMI_RESP_HANDLE and filldata reject frames whose leading byte, length or header byte
 * is wrong.
 */
using MbnApi;
using RenbeLia.QMI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RenbeLia.Tests
{
    public class QmiMessageTests
    {
        /// <summary>A device service with an open session that keeps what is sent to it.</summary>
        private class Recorder : IMbnDeviceService
        {
            /// <summary>
            /// Holds the last array passed to SetCommand; each Req call overwrites it.
            /// </summary>
            public byte[] Sent;
            public void OpenCommandSession(out uint requestID) { requestID = 0; }
            public void CloseCommandSession(out uint requestID) { requestID = 0; }
            public void SetCommand(uint commandID, Array deviceServiceData, out uint requestID) { Sent = (byte[])deviceServiceData; requestID = 7; }
            public string InterfaceID => "";
            /// <summary>
            /// Reports the command session as open.
            /// </summary>
            public int IsCommandSessionOpen => 1;
        }

        private static string Hex(byte[] bytes) => BitConverter.ToString(bytes);

        /// <summary>A reply frame of a service with result TLV (0 ok, 1 failure) and other TLVs.</summary>
        private static QMISetCommand Reply(byte service, ushort message, int result, params byte[][] tlvs)
        {
            // The result TLV is type 0x02 with four value bytes; the result goes in the first and
            // the other three stay zero.
            List<byte> body = new List<byte> { 0x02, 4, 0, (byte)result, 0, 0, 0 };
            foreach (byte[] tlv in tlvs)
                body.AddRange(tlv);
            // The header is a leading 1, two length bytes filled in last, then 0x80, the service
            // and 1. Service 0 takes two more bytes and other services take three, before the
            // two-byte message id and the two-byte body length.
            List<byte> frame = new List<byte> { 1, 0, 0, 0x80, service, 1 };
            frame.AddRange(service == 0 ? new byte[] { 1, 1 } : new byte[] { 2, 1, 0 });
            frame.AddRange(BitConverter.GetBytes(message).Concat(BitConverter.GetBytes((ushort)body.Count)).Concat(body));
            byte[] bytes = frame.ToArray();
            // The length field counts every byte after the leading one. For Reply(3, 0x4D, 0) the
            // body is 7 bytes and the frame 6 + 3 + 2 + 2 + 7 = 20 bytes, so 19 is written at
            // offset 1.
            BitConverter.GetBytes((ushort)(bytes.Length - 1)).CopyTo(bytes, 1);
            QMISetCommand command = new QMISetCommand();
            command.filldata(bytes, 0);
            return command;
        }

        /// <summary>
        /// Each TLV is a type byte, the value length as two bytes, then the value, so Tlv(0x01,
        /// 0x03, 0x09) gives 01-02-00-03-09.
        /// </summary>
        private static byte[] Tlv(byte type, params byte[] value) => new[] { type }.Concat(BitConverter.GetBytes((ushort)value.Length)).Concat(value).ToArray();

        [Fact]
        public void RequestsAreFramedAsQmux()
        {
            Recorder device = new Recorder();
            // Each Req hands back as its id the request id from SetCommand, here the Recorder's 7.
            Assert.Equal(ENUM_ERROR_REASON.NONE, QMICTLGetClientId.Req(device, 0x0B, out uint id));
            Assert.Equal(7u, id);
            Assert.Equal("01-0F-00-00-00-00-00-01-22-00-04-00-01-01-00-0B", Hex(device.Sent));
            QMIDMSGetDeviceModelID.Req(device, 5, out id);
            Assert.Equal("01-0C-00-00-02-05-00-01-00-22-00-00-00", Hex(device.Sent));
            QMIDMSGetDeviceSerialNumbers.Req(device, 5, out id);
            Assert.Equal("01-0C-00-00-02-05-00-01-00-25-00-00-00", Hex(device.Sent));
            QMIDMSGetDeviceHardwareRev.Req(device, 5, out id);
            Assert.Equal("01-0C-00-00-02-05-00-01-00-2C-00-00-00", Hex(device.Sent));
            QMI_UIM_GET_SLOTS_STATUS.Req(device, 6, out id);
            Assert.Equal("01-0C-00-00-0B-06-00-01-00-47-00-00-00", Hex(device.Sent));
            QMI_UIM_SWITCH_SLOT.Req(device, 6, out id, 2);
            Assert.Equal("01-17-00-00-0B-06-00-01-00-46-00-0B-00-01-01-00-01-02-04-00-02-00-00-00", Hex(device.Sent));
        }

        [Fact]
        public void RepliesAreDecoded()
        {
            // client_id comes from the second value byte of TLV 0x01, so the 3 before it is not
            // reported as the id.
            QMICTLGetClientId.qmi_resp_value cid = QMICTLGetClientId.Resp(Reply(0, 0x22, 0, Tlv(0x01, 0x03, 0x09)));
            Assert.Equal(0, cid.status);
            Assert.Equal(9, cid.client_id);
            Assert.Equal("M1", QMIDMSGetDeviceModelID.Resp(Reply(2, 0x22, 0, Tlv(0x01, (byte)'M', (byte)'1'))).device_model_id);
            Assert.Equal("R2", QMIDMSGetDeviceHardwareRev.Resp(Reply(2, 0x2C, 0, Tlv(0x01, (byte)'R', (byte)'2'))).hardware_rev);

            // Only TLVs 0x11 and 0x13 are present, filling imei and imeisv_svn; esn and meid come
            // back as empty strings, not null.
            QMIDMSGetDeviceSerialNumbers.qmi_resp_value serials = QMIDMSGetDeviceSerialNumbers.Resp(Reply(2, 0x25, 0, Tlv(0x11, (byte)'3', (byte)'5'), Tlv(0x13, (byte)'0', (byte)'5')));
            Assert.Equal(new[] { "", "35", "", "05" }, new[] { serials.esn, serials.imei, serials.meid, serials.imeisv_svn });

            // This TLV starts with a count of 2. Each slot then carries two four-byte values and
            // some extra bytes: four for the first slot, two for the second. The decoder must
            // report each slot's second four-byte value, 0 and then 1, which means reading past
            // the first slot's extra bytes.
            byte[] slots = new byte[] { 2 }
                .Concat(BitConverter.GetBytes(2u)).Concat(BitConverter.GetBytes(0u)).Concat(new byte[] { 0, 2, 0x89, 0x01 })
                .Concat(BitConverter.GetBytes(2u)).Concat(BitConverter.GetBytes(1u)).Concat(new byte[] { 1, 0 }).ToArray();
            QMI_UIM_GET_SLOTS_STATUS.qmi_resp_value status = QMI_UIM_GET_SLOTS_STATUS.Resp(Reply(0x0B, 0x47, 0, Tlv(0x10, slots)));
            Assert.Equal(0u, status.uim1_slot_status);
            Assert.Equal(1u, status.uim2_slot_status);
            Assert.Equal(0, QMI_UIM_SWITCH_SLOT.Resp(Reply(0x0B, 0x46, 0)).status);
            // A one-byte TLV 0x01 holding 0 decodes as band 0.
            Assert.Equal(0, QMI_NAS_GET_RF_BAND_INFO.Resp(Reply(3, 0x31, 0, Tlv(0x01, 0))).band);

            // With result 1 and no other TLVs, each decoder returns QMI_ERROR instead of reading
            // fields that are absent.
            Assert.Equal(QMIUtils.QMI_ERROR, QMICTLGetClientId.Resp(Reply(0, 0x22, 1)).status);
            Assert.Equal(QMIUtils.QMI_ERROR, QMIDMSGetDeviceModelID.Resp(Reply(2, 0x22, 1)).status);
            Assert.Equal(QMIUtils.QMI_ERROR, QMIDMSGetDeviceSerialNumbers.Resp(Reply(2, 0x25, 1)).status);
            Assert.Equal(QMIUtils.QMI_ERROR, QMI_UIM_GET_SLOTS_STATUS.Resp(Reply(0x0B, 0x47, 1)).status);
            Assert.Equal(QMIUtils.QMI_ERROR, QMI_UIM_SWITCH_SLOT.Resp(Reply(0x0B, 0x46, 1)).status);
        }

        [Fact]
        public void BadFramesAreRejected()
        {
            // A well-formed reply gets status 0 and exposes its data.
            QMISetCommand good = Reply(3, 0x4D, 0);
            Assert.Equal(0, good.getStatus());
            Assert.NotNull(good.getdataArray());

            // This has the layout Reply produces for service 3 and message 0x4D, but with an empty
            // body: 13 bytes, with 0x0C (12) in the length field.
            byte[] frame = { 1, 0x0C, 0, 0x80, 3, 1, 2, 1, 0, 0x4D, 0, 0, 0 };
            Assert.Equal(QMIUtils.QMI_SUCCESS, QMI_RESP_HANDLE.invoke(frame));
            // Changing the leading byte, appending a byte so the length no longer matches, or
            // changing the 0x80 byte to 0x40 each make invoke return QMI_ERROR.
            Assert.Equal(QMIUtils.QMI_ERROR, QMI_RESP_HANDLE.invoke(new byte[] { 2 }.Concat(frame.Skip(1)).ToArray()));
            Assert.Equal(QMIUtils.QMI_ERROR, QMI_RESP_HANDLE.invoke(frame.Concat(new byte[] { 0 }).ToArray()));
            Assert.Equal(QMIUtils.QMI_ERROR, QMI_RESP_HANDLE.invoke(frame.Take(3).Concat(new byte[] { 0x40 }).Concat(frame.Skip(4)).ToArray()));

            // filldata on a frame whose length field does not match sets status -1 and keeps no
            // data.
            QMISetCommand badLength = new QMISetCommand();
            badLength.filldata(frame.Concat(new byte[] { 0 }).ToArray(), 0);
            Assert.Equal(-1, badLength.getStatus());
            Assert.Null(badLength.getdataArray());
        }
    }
}
