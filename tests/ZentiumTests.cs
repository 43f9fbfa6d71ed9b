/*
 * Tests the Modbus RTU framing used on the Zentium RS-485 bus, and the bridge that maps bus
 * thermostats onto BACnet objects. The framing tests call the static builder and decoder directly,
 * and WithCrc adds valid checksums to hand-made replies. The bus test points the host's COM2 at a
 * fake ZentiumBus over TCP, waits for polled values, then writes through BACWRITE and watches the
 * registers change.
 */
using System;
using System.Linq;
using Devices;
using Xunit;
using Modbus = Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign.ZentiumBusClient.ModbusRTU;

namespace Tests
{
    public class ZentiumTests
    {
        [Fact]
        public void ModbusRequestsCarryFunctionRegisterAndCrc()
        {
            // 40001 maps to function 0x03 at address 0. 30610 maps to 0x04 at 609 (0x0261), 10601
            // to 0x02 at 600 (0x0258), and 40601 with data to the single-register write 0x06 at
            // 600.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, Modbus.BuildModbusPacket(1, 40001, 10, null, true));
            Assert.Equal(new byte[] { 0x02, 0x04, 0x02, 0x61, 0x00, 0x01 }, Modbus.BuildModbusPacket(2, 30610, 1, null, false).Take(6));
            Assert.Equal(new byte[] { 0x02, 0x02, 0x02, 0x58, 0x00, 0x01 }, Modbus.BuildModbusPacket(2, 10601, 1, null, false).Take(6));
            Assert.Equal(new byte[] { 0x03, 0x06, 0x02, 0x58, 0x00, 0xD2 }, Modbus.BuildModbusPacket(3, 40601, 1, new byte[] { 0x00, 0xD2 }, false));
            // Data aimed at an input register (3xxxx) is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => Modbus.BuildModbusPacket(3, 30610, 1, new byte[] { 0, 1 }, true));
        }

        [Fact]
        public void ModbusRepliesDecodeToTheirPayloadOrAnError()
        {
            byte id;
            byte[] data;
            byte[] read = WithCrc(0x05, 0x03, 0x02, 0x00, 0xBE);
            Assert.Equal(Modbus.ReturnCode.MODBUS_SUCCESS, Modbus.DecomposeModbusPacket(read, read.Length, out id, out data));
            Assert.Equal(new byte[] { 0x00, 0xBE }, data);
            Assert.Equal(5, id);

            byte[] echo = Modbus.BuildModbusPacket(7, 40010, 1, new byte[] { 0x00, 0x02 }, true);
            Assert.Equal(Modbus.ReturnCode.MODBUS_SUCCESS, Modbus.DecomposeModbusPacket(echo, echo.Length, out id, out data));
            Assert.Equal(new byte[] { 0x00, 0x02 }, data);

            // 0x83 is the read function with the Modbus exception bit set, and the one data byte
            // is the exception code.
            byte[] exception = WithCrc(0x05, 0x83, 0x02);
            Assert.Equal(Modbus.ReturnCode.MODBUS_EXCEPTION, Modbus.DecomposeModbusPacket(exception, exception.Length, out id, out data));
            Assert.Equal(new byte[] { 0x02 }, data);

            read[4] ^= 0xFF;
            Assert.Equal(Modbus.ReturnCode.MODBUS_CRC_ERROR, Modbus.DecomposeModbusPacket(read, read.Length, out id, out data));
            // A length of 4 is shorter than the seven-byte frame, so it is reported as a decode
            // error and not as a CRC error.
            Assert.Equal(Modbus.ReturnCode.MODBUS_PACKET_DECODE_ERROR, Modbus.DecomposeModbusPacket(read, 4, out id, out data));
            // The byte count says 4 but only 2 data bytes follow, so the frame fails to decode
            // even though its CRC is valid.
            byte[] truncated = WithCrc(0x05, 0x03, 0x04, 0x00, 0xBE);
            Assert.Equal(Modbus.ReturnCode.MODBUS_PACKET_DECODE_ERROR, Modbus.DecomposeModbusPacket(truncated, truncated.Length, out id, out data));
        }

        static byte[] WithCrc(params byte[] body)
        {
            // The CRC goes on low byte first, in the order Modbus RTU sends it.
            ushort crc = Modbus.Crc16(body, body.Length);
            return body.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        [Fact]
        public void ThermostatsOnTheBusReachBACnetAndWritesReachTheirRegisters()
        {
            using (var bus = new ZentiumBus("127.0.0.1", 0))
            {
                bus.Thermostats[1] = new ZentiumBus.Thermostat { OpMode = 3, SetPoint = 195, Temperature = 180 };
                bus.Thermostats[2] = new ZentiumBus.Thermostat { OpMode = 4, SetPoint = 185, Temperature = 200, FanMode = 2, FanSpeed = 3 };
                var config = new
                {
                    zenBuses = new[] { new { comPort = 2, baud = 19200, stats = new object[] {
                        new { index = 1, address = 1, mode = "Heat" }, new { index = 2, address = 2, mode = "HeatAndCool" } } } }
                };
                using (var host = new ProcessorHost(config, "CRESTRON_COM2=127.0.0.1:" + bus.Port))
                {
                    host.WaitForValue(1104, 1);
                    host.WaitForValue(1204, 2);
                    host.WaitForValue(1206, 3);
                    host.WaitForValue(1106, 4);
                    var objects = host.Objects();
                    // Temperature passes through in tenths (180), while the setpoint shows in
                    // whole degrees: 195 tenths becomes 19.
                    Assert.Equal(new uint[] { 180, 19, 1, 1 }, new uint[] { 1101, 1102, 1103, 1104 }.Select(i => objects[i].Item2));
                    Assert.Equal(new uint[] { 200, 18, 2 }, new uint[] { 1201, 1202, 1203 }.Select(i => objects[i].Item2));

                    // Writing 21 stores 210 tenths on stat 1. A change made on the bus (225) is
                    // read back as 22.
                    host.Run("BACWRITE 1102 21");
                    ProcessorHost.Until(() => bus.Thermostats[1].SetPoint == 210);
                    bus.Thermostats[1].SetPoint = 225;
                    host.WaitForValue(1102, 22);
                    // Mode 0 on stat 2 becomes OpMode 2, and stat 1 must keep its mode.
                    host.Run("BACWRITE 1203 0");
                    ProcessorHost.Until(() => bus.Thermostats[2].OpMode == 2);
                    host.WaitForValue(1203, 0);
                    Assert.Equal(3, bus.Thermostats[1].OpMode);

                    host.Run("BACWRITE 1203 2");
                    ProcessorHost.Until(() => bus.Thermostats[2].OpMode == 4);
                    // After switching back on, the bridge reads register 0x0009 of address 2, and
                    // OpMode must still be 4 after that read.
                    int turnedOn = bus.Received.Count;
                    ProcessorHost.Until(() => bus.Received.Skip(turnedOn).Any(f => f.StartsWith("02-03-00-09-00-01")));
                    Assert.Equal(4, bus.Thermostats[2].OpMode);
                }
            }
        }

        [Fact]
        public void AComPortTheProcessorLacksIsLogged()
        {
            var config = new { zenBuses = new[] { new { comPort = 9, stats = new[] { new { index = 1, address = 1 } } } } };
            using (var host = new ProcessorHost(config))
            {
                // COM 9 fails at setup, so no objects are made, yet the console still answers.
                host.WaitFor("^Error: This control system doesn't support the COM specified port required for Zentium$");
                host.WaitFor("^Error: Failed to initialise PBD Zentium RS-485 bus '9'$");
                Assert.Empty(host.Objects());
                Assert.Contains("Generic Bridges Defined:", host.Run("DEVLIST"));
            }
        }
    }
}
