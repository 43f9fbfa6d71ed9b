using System;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign
{
    public partial class ZentiumBusClient
    {
        /// <summary>
        /// The Zentium registers the bus client reads and writes, as Modbus references
        /// </summary>
        public enum RegisterAddress
        {
            OpMode = 40010,
            SetPoint = 40601,
            FanMode = 40606,
            FanSpeed = 40607,
            CurrentTemp = 30610,
            Demand = 30620,
            DemandHeating = 10601,
            DemandCooling = 10602,
        }

        /// <summary>
        /// Modbus RTU framing for the Zentium RS-485 bus
        /// </summary>
        public static class ModbusRTU
        {
            public enum ReturnCode
            {
                MODBUS_SUCCESS = 0,
                MODBUS_PACKET_DECODE_ERROR = 1,
                MODBUS_CRC_ERROR = 2,
                MODBUS_EXCEPTION = 3,
            }

            /// <summary>
            /// Builds a request for a Modbus reference: 1xxxx discrete inputs (fn 02), 3xxxx input registers (fn 04),
            /// 4xxxx holding registers (fn 03 to read, fn 06 to write the two data bytes)
            /// </summary>
            public static byte[] BuildModbusPacket(byte id, int reference, int count, byte[] data, bool appendCrc)
            {
                // Drops the leading digit and makes the address zero-based: 40601 gives 600
                // (0x0258), and 10601 also gives 600.
                int address = (reference % 10000) - 1;
                byte function;

                // The leading digit selects the table and function code; any other prefix throws.
                switch (reference / 10000)
                {
                    case 1: function = 0x02; break;
                    case 3: function = 0x04; break;
                    case 4: function = (byte)(data == null ? 0x03 : 0x06); break;
                    default: throw new ArgumentException("Unsupported Modbus reference " + reference);
                }
                // Only holding registers can be written, one register at a time.
                if (data != null && function != 0x06)
                    throw new ArgumentException("Modbus reference " + reference + " is read only");

                byte[] packet = new byte[appendCrc ? 8 : 6];
                packet[0] = id;
                packet[1] = function;
                packet[2] = (byte)(address >> 8);
                packet[3] = (byte)address;
                // For reads, bytes 4-5 carry the register count; for writes, the value, so data
                // must hold at least two bytes.
                packet[4] = data == null ? (byte)(count >> 8) : data[0];
                packet[5] = data == null ? (byte)count : data[1];

                if (appendCrc)
                {
                    ushort crc = Crc16(packet, 6);
                    // The CRC is stored low byte first, unlike the big-endian address and value
                    // fields.
                    packet[6] = (byte)crc;
                    packet[7] = (byte)(crc >> 8);
                }
                return packet;
            }

            /// <summary>
            /// Checks a reply and returns its payload: a read's data bytes, a write echo's value bytes or an exception code
            /// </summary>
            public static ReturnCode DecomposeModbusPacket(byte[] buffer, int length, out byte id, out byte[] data)
            {
                id = 0;
                data = null;

                // Five bytes is the shortest valid frame: id, function, one byte and the two CRC
                // bytes.
                if (length < 5)
                    return ReturnCode.MODBUS_PACKET_DECODE_ERROR;
                if (Crc16(buffer, length - 2) != (buffer[length - 2] | (buffer[length - 1] << 8)))
                    return ReturnCode.MODBUS_CRC_ERROR;

                id = buffer[0];
                byte function = buffer[1];
                int start;
                int count;

                // Exception replies set the top bit of the function code and carry one exception
                // code byte.
                if ((function & 0x80) != 0)
                {
                    start = 2;
                    count = 1;
                }
                else if (function >= 0x01 && function <= 0x04)
                {
                    // Read replies carry a byte count ahead of the data.
                    start = 3;
                    count = buffer[2];
                }
                else if (function == 0x05 || function == 0x06)
                {
                    // Single writes echo the address and then the value; only the two value bytes
                    // are returned.
                    start = 4;
                    count = 2;
                }
                else
                {
                    return ReturnCode.MODBUS_PACKET_DECODE_ERROR;
                }

                // The length must match exactly; a frame with extra or missing bytes is rejected
                // whole.
                if (length != start + count + 2)
                    return ReturnCode.MODBUS_PACKET_DECODE_ERROR;

                data = new byte[count];
                Array.Copy(buffer, start, data, 0, count);
                return (function & 0x80) != 0 ? ReturnCode.MODBUS_EXCEPTION : ReturnCode.MODBUS_SUCCESS;
            }

            /// <summary>
            /// Modbus CRC-16 (polynomial 0xA001, initial 0xFFFF)
            /// </summary>
            public static ushort Crc16(byte[] buffer, int length)
            {
                ushort crc = 0xFFFF;
                for (int i = 0; i < length; i++)
                {
                    crc ^= buffer[i];
                    for (int bit = 0; bit < 8; bit++)
                    {
                        crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                    }
                }
                return crc;
            }
        }
    }
}
