// Stand-in for the modem's QMUX device service of Windows' mobile-broadband (MBN) service: command
// sessions, and a small QMI responder that answers the requests the project sends from the
// simulated modem's state (StandInModem.qmi).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MbnApi
{
    /// <summary>
    /// Holds one shared modem object, and every device service handed out is a new wrapper over it.
    /// Every QMI reply is built by a fresh StandInQmi, so session state and slot choices persist in
    /// the modem while TLV buffers never carry over between requests.
    /// </summary>
    public class StandInDeviceServicesContext : IMbnDeviceServicesContext
    {
        public const string UUID_EXT_QMUX = "{D1A30BC2-F97A-6E43-BF65-C7E24FB0F0D3}";
        private readonly StandInModem modem;

        public StandInDeviceServicesContext(StandInModem modem)
        {
            this.modem = modem;
        }

        public IMbnDeviceService GetDeviceService(string DeviceServiceID)
        {
            return string.Equals(DeviceServiceID, UUID_EXT_QMUX, StringComparison.OrdinalIgnoreCase) ? new StandInDeviceService(modem) : null;
        }
    }

    public class StandInDeviceService : IMbnDeviceService
    {
        private readonly StandInModem modem;

        public StandInDeviceService(StandInModem modem)
        {
            this.modem = modem;
        }

        public string InterfaceID => modem.interfaceId;

        public int IsCommandSessionOpen => modem.commandSessionOpen ? 1 : 0;

        public void OpenCommandSession(out uint requestID)
        {
            uint id = requestID = modem.NextRequestId();
            modem.Later<IMbnDeviceServicesEvents>(() => modem.commandSessionOpen = true, s => s.OnOpenCommandSessionComplete(this, 0, id));
        }

        public void CloseCommandSession(out uint requestID)
        {
            uint id = requestID = modem.NextRequestId();
            modem.Later<IMbnDeviceServicesEvents>(() => modem.commandSessionOpen = false, s => s.OnCloseCommandSessionComplete(this, 0, id));
        }

        public void SetCommand(uint commandID, Array deviceServiceData, out uint requestID)
        {
            if (!modem.commandSessionOpen)
                throw StandInModem.Failure("No command session", 0x8054820A);
            uint id = requestID = modem.NextRequestId();
            byte[] request = ((byte[])deviceServiceData).ToArray();
            byte[] reply = null;
            // The completion status passed here is always 0, while on a real modem a set-command
            // completion can carry a failure status.
            modem.Later<IMbnDeviceServicesEvents>(() => reply = new StandInQmi(modem).Answer(request), s => s.OnSetCommandComplete(this, commandID, reply, 0, id));
        }
    }

    /// <summary>
    /// Answers one QMUX request frame with the reply frame, keeping the request's client id and
    /// transaction. A message it does not know gets result 1 (failure).
    /// </summary>
    public class StandInQmi
    {
        private readonly StandInModem modem;
        private readonly List<byte> tlvs = new List<byte>();

        public StandInQmi(StandInModem modem)
        {
            this.modem = modem;
        }

        /// <summary>
        /// Only the messages this project sends are answered, and any other gets a failure result,
        /// whereas a real QMI modem serves many more messages.
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            byte service = request[4];
            int header = service == 0 ? 8 : 9;
            ushort message = BitConverter.ToUInt16(request, header);
            Dictionary<byte, byte[]> input = ReadTlvs(request, header);
            StandInModem.QmiValues q = modem.qmi;
            bool known = true;
            switch ((service << 16) | message)
            {
                case 0x000022:
                    byte wanted = input[0x01][0];
                    q.lastClientId.TryGetValue(wanted, out byte last);
                    q.lastClientId[wanted] = ++last;
                    Tlv(0x01, wanted, last);
                    break;
                case 0x020022:
                    Tlv(0x01, Encoding.ASCII.GetBytes(q.modelId));
                    break;
                case 0x020025:
                    Text(0x10, q.esn);
                    Text(0x11, q.imei);
                    Text(0x12, q.meid);
                    Text(0x13, q.imeisvSvn);
                    break;
                case 0x02002C:
                    Tlv(0x01, Encoding.ASCII.GetBytes(q.hardwareRev));
                    break;
                case 0x03004D:
                    byte[] lte = new byte[29];
                    lte[0] = 1;
                    BitConverter.GetBytes(q.cellId).CopyTo(lte, 12);
                    lte[26] = 1;
                    BitConverter.GetBytes(q.tac).CopyTo(lte, 27);
                    Tlv(0x19, lte);
                    break;
                case 0x03004F:
                    Tlv(0x14, new[] { (byte)q.rssi, (byte)q.rsrq }.Concat(BitConverter.GetBytes(q.rsrp)).Concat(BitConverter.GetBytes(q.snrTenths)).ToArray());
                    break;
                case 0x030031:
                    Tlv(0x01, new byte[] { 1, 0x08 }.Concat(BitConverter.GetBytes(q.band)).Concat(new byte[2]).ToArray());
                    break;
                case 0x0300AC:
                    Tlv(0x13, new byte[8].Concat(BitConverter.GetBytes(q.pccBand)).ToArray());
                    if (q.sccBand != 0)
                        Tlv(0x12, new byte[8].Concat(BitConverter.GetBytes(q.sccBand)).Concat(BitConverter.GetBytes((ushort)(q.carrierAggregation ? 1 : 0))).ToArray());
                    break;
                case 0x03556B:
                    Tlv(0x10, BitConverter.GetBytes(q.sccRsrqTenths).Concat(BitConverter.GetBytes(q.sccSnr)).Concat(new byte[3])
                        .Concat(BitConverter.GetBytes(q.sccRxPowerTenths)).Concat(BitConverter.GetBytes(q.sccRsrpTenths)).ToArray());
                    break;
                case 0x0B0047:
                    List<byte> slots = new List<byte> { (byte)q.slots.Length };
                    for (int i = 0; i < q.slots.Length; i++)
                    {
                        bool active = q.activeSlot == i + 1;
                        slots.AddRange(BitConverter.GetBytes(q.slots[i].cardState));
                        slots.AddRange(BitConverter.GetBytes(active ? 1u : 0u));
                        slots.Add((byte)(active ? 1 : 0));
                        slots.Add((byte)q.slots[i].iccid.Length);
                        slots.AddRange(Encoding.ASCII.GetBytes(q.slots[i].iccid));
                    }
                    Tlv(0x10, slots.ToArray());
                    break;
                case 0x0B0046:
                    uint slot = BitConverter.ToUInt32(input[0x02], 0);
                    known = slot >= 1 && slot <= q.slots.Length && q.slots[slot - 1].cardState == 2;
                    if (known)
                    {
                        q.activeSlot = (int)slot;
                        modem.simIccID = q.slots[slot - 1].iccid;
                    }
                    break;
                default:
                    known = false;
                    break;
            }
            byte[] result = new byte[] { 0x02, 4, 0, (byte)(known ? 0 : 1), 0, (byte)(known ? 0 : 0x47), 0 };
            byte[] body = result.Concat(known ? tlvs : new List<byte>()).ToArray();
            List<byte> frame = new List<byte> { 0x01, 0, 0, 0x80, service, request[5] };
            if (service == 0)
                frame.AddRange(new byte[] { 0x01, request[7] });
            else
                frame.AddRange(new byte[] { 0x02, request[7], request[8] });
            frame.AddRange(BitConverter.GetBytes(message));
            frame.AddRange(BitConverter.GetBytes((ushort)body.Length));
            frame.AddRange(body);
            byte[] reply = frame.ToArray();
            BitConverter.GetBytes((ushort)(reply.Length - 1)).CopyTo(reply, 1);
            return reply;
        }

        private static Dictionary<byte, byte[]> ReadTlvs(byte[] frame, int at)
        {
            Dictionary<byte, byte[]> found = new Dictionary<byte, byte[]>();
            int end = at + 4 + BitConverter.ToUInt16(frame, at + 2);
            for (int i = at + 4; i + 3 <= end && i + 3 <= frame.Length;)
            {
                int length = BitConverter.ToUInt16(frame, i + 1);
                found[frame[i]] = frame.Skip(i + 3).Take(length).ToArray();
                i += 3 + length;
            }
            return found;
        }

        private void Tlv(byte type, params byte[] value)
        {
            tlvs.Add(type);
            tlvs.AddRange(BitConverter.GetBytes((ushort)value.Length));
            tlvs.AddRange(value);
        }

        private void Text(byte type, string value)
        {
            if (!string.IsNullOrEmpty(value))
                Tlv(type, Encoding.ASCII.GetBytes(value));
        }
    }
}
