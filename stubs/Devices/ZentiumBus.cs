// Stand-in for Polar Bear Design Zentium thermostats: Modbus RTU slaves on an RS-485 bus, reached over TCP
// as through a serial-to-network converter. A frame with a bad CRC gets no answer.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Devices
{
    public class ZentiumBus : TcpDevice
    {
        public class Thermostat
        {
            public int OpMode = 3;          // 40010: 0 off, 1 auto, 2 away/frost, 3 heat only, 4 cool only
            public int SetPoint = 190;      // 40601, tenths of a degree
            public int FanMode = 1;         // 40606: 0 off, 1 auto, 2 manual
            public int FanSpeed = 1;        // 40607: 0 off, 1 low, 2 medium, 3 fast
            public int Temperature = 180;   // 30610, tenths of a degree

            public bool Heating { get { return (OpMode == 1 || OpMode == 3) && Temperature < SetPoint; } }
            public bool Cooling { get { return (OpMode == 1 || OpMode == 4) && Temperature > SetPoint; } }
            public int Demand { get { return Heating ? 1 : Cooling ? 0xFF : 0; } }  // 30620
        }

        public readonly Dictionary<byte, Thermostat> Thermostats = new Dictionary<byte, Thermostat>();

        public ZentiumBus(string address, int port) : base(address, port) { }

        protected override void Serve(NetworkStream stream)
        {
            byte[] frame = new byte[8];
            while (true)
            {
                for (int got = 0; got < frame.Length; )
                {
                    int n = stream.Read(frame, got, frame.Length - got);
                    if (n <= 0)
                        return;
                    got += n;
                }
                Log(BitConverter.ToString(frame));
                byte[] reply = Answer(frame);
                if (reply != null)
                    stream.Write(reply, 0, reply.Length);
            }
        }

        byte[] Answer(byte[] frame)
        {
            Thermostat stat;
            if (Crc(frame, 6) != (frame[6] | frame[7] << 8) || !Thermostats.TryGetValue(frame[0], out stat))
                return null;
            int function = frame[1];
            int register = frame[2] << 8 | frame[3];
            int value = frame[4] << 8 | frame[5];
            int? read;
            lock (Thermostats)
            {
                switch (function)
                {
                    case 0x02: read = register == 600 ? (stat.Heating ? 1 : 0) : register == 601 ? (stat.Cooling ? 1 : 0) : (int?)null; break;
                    // The quantity in bytes 4 and 5 of a read is ignored: one register, or one
                    // input bit for function 2, comes back whatever count was asked, where a
                    // Modbus slave returns as many as requested.
                    case 0x03: read = Holding(stat, register); break;
                    case 0x04: read = register == 609 ? stat.Temperature : register == 619 ? stat.Demand : (int?)null; break;
                    case 0x06: read = Holding(stat, register, value); break;
                    default: read = null; break;
                }
            }
            if (read == null)
                return Frame(frame[0], (byte)(function | 0x80), 0x02);
            if (function == 0x06)
                return Frame(frame[0], 0x06, frame[2], frame[3], frame[4], frame[5]);
            if (function == 0x02)
                return Frame(frame[0], 0x02, 1, (byte)read);
            return Frame(frame[0], (byte)function, 2, (byte)(read >> 8), (byte)read);
        }

        static int? Holding(Thermostat stat, int register, int? write = null)
        {
            switch (register)
            {
                case 9: return write == null ? stat.OpMode : stat.OpMode = write.Value;
                case 600: return write == null ? stat.SetPoint : stat.SetPoint = write.Value;
                case 605: return write == null ? stat.FanMode : stat.FanMode = write.Value;
                case 606: return write == null ? stat.FanSpeed : stat.FanSpeed = write.Value;
            }
            return null;
        }

        static byte[] Frame(params byte[] body)
        {
            byte[] frame = new byte[body.Length + 2];
            body.CopyTo(frame, 0);
            int crc = Crc(body, body.Length);
            frame[body.Length] = (byte)crc;
            frame[body.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        static int Crc(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) == 1 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
    }
}
