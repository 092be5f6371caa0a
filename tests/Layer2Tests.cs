/*
 * Checks Layer2 against frames built by hand. The request tests compare each req_handle result
 * with the full expected frame, padding included. The response tests give recv_handle hand-made
 * frames and check both its return code and the station fields it fills. Each test uses a new
 * Layer2, so the XID starts at the same value. Two requests on one instance show how the XID
 * grows.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace profinet_qc.Tests
{
    /// <summary>
    /// Frames are written out here from the DCP layout: Ethernet header (with or without the
    /// 802.1Q tag), FrameID, ServiceID, ServiceType, XID, ResponseDelay, DCPDataLength, then blocks
    /// of Option, SubOption, BlockLength and data, padded to an even length.
    /// </summary>
    public class Layer2Tests
    {
        /// <summary>
        /// Local is the source of every request and the destination of every response. Device is
        /// the other way round.
        /// </summary>
        private static readonly byte[] Local = { 0x00, 0x0E, 0xCF, 0x12, 0x34, 0x56 };
        private static readonly byte[] Device = { 0x00, 0x0E, 0xCF, 0xAA, 0xBB, 0xCC };
        /// <summary>
        /// An 802.1Q tag with every priority and VLAN bit zero. Tests join it in front of Dcp for
        /// tagged frames and leave it out for untagged ones.
        /// </summary>
        private static readonly byte[] Tag = { 0x81, 0x00, 0x00, 0x00 };
        private static readonly byte[] Dcp = { 0x88, 0x92 };

        private static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }

        /// <summary>
        /// The length field is 0 followed by the data length, so data must stay under 256 bytes.
        /// Odd data gets one zero byte. For "plc-1" with its two qualifier bytes, 7 data bytes give
        /// a 12-byte block.
        /// </summary>
        private static byte[] Block(byte option, byte sub_option, params byte[] data)
        {
            byte[] padding = new byte[data.Length % 2];
            return Join(new byte[] { option, sub_option, 0, (byte)data.Length }, data, padding);
        }

        private static byte[] Padded(byte[] frame)
        {
            // Frames shorter than 60 bytes are padded with zeros to the Ethernet minimum without
            // the FCS.
            return Join(frame, new byte[Math.Max(0, 60 - frame.Length)]);
        }

        private static byte[] Request(Layer2 layer2, int arg, string name, out int length)
        {
            // The buffer starts as 0xAA, not zero. A match against Padded's zero bytes then proves
            // that req_handle writes the padding itself.
            byte[] packet = Enumerable.Repeat((byte)0xAA, 300).ToArray();
            length = layer2.req_handle(arg, Device, null, null, null, name, ref packet);
            return packet.Take(length).ToArray();
        }

        /// <summary>
        /// After the addresses and ethernet come FrameID 0xFE plus frame_id_low, the service,
        /// ServiceType 0x01, XID 04 00 00 11, ResponseDelay 0 and a one-byte DCPDataLength.
        /// </summary>
        private static byte[] Response(byte[] ethernet, byte frame_id_low, byte service, params byte[][] blocks)
        {
            byte[] data = Join(blocks);
            return Join(Local, Device, ethernet,
                new byte[] { 0xFE, frame_id_low, service, 0x01, 0x04, 0x00, 0x00, 0x11, 0x00, 0x00, 0x00, (byte)data.Length }, data);
        }

        [Fact]
        public void Identify_request_is_the_all_block_frame_with_a_growing_xid()
        {
            Layer2 layer2 = new Layer2();
            layer2.SetLocalMacAddress(Local);

            // Device is passed but left out of the frame: the identify request goes to
            // 01:0E:CF:00:00:00.
            byte[] first = Request(layer2, 0, null, out int length);
            byte[] second = Request(layer2, 0, null, out _);

            Assert.Equal(60, length);
            // The header is 18 bytes, and the DCP part adds 16: FrameID FEFE, service 05, XID
            // 04000011, ResponseDelay 0100 and one 4-byte block FF FF 00 00. Padding brings 34
            // bytes up to 60.
            Assert.Equal(Padded(Join(new byte[] { 0x01, 0x0E, 0xCF, 0x00, 0x00, 0x00 }, Local, Tag, Dcp,
                new byte[] { 0xFE, 0xFE, 0x05, 0x00, 0x04, 0x00, 0x00, 0x11, 0x01, 0x00, 0x00, 0x04, 0xFF, 0xFF, 0x00, 0x00 })), first);
            // Byte 25 is the last XID byte, at 18 + 7. It is 0x11 in the first request and 0x12 in
            // the second.
            Assert.Equal(0x12, second[25]);
        }

        [Fact]
        public void Set_name_request_carries_the_name_and_its_qualifier()
        {
            // The name block is padded to an even length before the Control block.
            Func<string, byte, byte[]> expected = (name, qualifier) =>
            {
                // A 30-character name plus 2 qualifier bytes is even and gets no padding. "plc-1"
                // is odd and gets one byte, so both paths are tested.
                byte[] blocks = Join(Block(0x02, 0x02, Join(new byte[] { 0x00, qualifier }, Encoding.ASCII.GetBytes(name))),
                    Block(0x05, 0x02, 0x00, 0x00));
                return Padded(Join(Device, Local, Tag, Dcp,
                    new byte[] { 0xFE, 0xFD, 0x04, 0x00, 0x04, 0x00, 0x00, 0x11, 0x00, 0x00, 0x00, (byte)blocks.Length }, blocks));
            };

            Func<string, bool, byte[]> request = (name, permanent) =>
            {
                Layer2 layer2 = new Layer2();
                layer2.SetLocalMacAddress(Local);
                layer2.Permanent_Name(permanent);
                return Request(layer2, 1, name, out _);
            };

            Assert.Equal(expected("device-name-of-this-station-01", 0x01), request("device-name-of-this-station-01", true));
            Assert.Equal(expected("plc-1", 0x00), request("plc-1", false));
        }

        [Fact]
        public void Set_ip_request_carries_the_addresses_and_its_qualifier()
        {
            Layer2 layer2 = new Layer2();
            layer2.SetLocalMacAddress(Local);
            byte[] packet = new byte[300];
            byte[] ip = { 10, 0, 0, 5 };
            byte[] mask = { 255, 255, 255, 0 };
            byte[] gateway = { 10, 0, 0, 1 };

            layer2.Permanent_IP(true);
            // DCPDataLength 0x18 = 24: the IP block takes 4 + 14 (2 qualifier bytes + 12 address
            // bytes), and the Control block takes 6.
            Assert.Equal(60, layer2.req_handle(2, Device, ip, mask, gateway, null, ref packet));
            Assert.Equal(Padded(Join(Device, Local, Tag, Dcp,
                new byte[] { 0xFE, 0xFD, 0x04, 0x00, 0x04, 0x00, 0x00, 0x11, 0x00, 0x00, 0x00, 0x18, 0x01, 0x02, 0x00, 0x0E, 0x00, 0x01 },
                ip, mask, gateway, new byte[] { 0x05, 0x02, 0x00, 0x02, 0x00, 0x00 })), packet.Take(60).ToArray());
            layer2.Permanent_IP(false);
            layer2.req_handle(2, Device, ip, mask, gateway, null, ref packet);
            // Offset 35 is the IP block's qualifier byte: 30 bytes of headers, then option,
            // sub-option, two length bytes and the qualifier's first byte. It drops to 0 on the
            // same instance and buffer.
            Assert.Equal(0x00, packet[35]);
        }

        [Fact]
        public void Set_requests_without_a_device_name_or_address_give_0()
        {
            Layer2 layer2 = new Layer2();
            byte[] packet = new byte[300];
            byte[] ip = { 10, 0, 0, 5 };

            // Each call leaves out one input that the request needs: the device MAC, the name, or
            // one of the three addresses.
            Assert.Equal(0, layer2.req_handle(1, null, null, null, null, "plc", ref packet));
            Assert.Equal(0, layer2.req_handle(1, Device, null, null, null, null, ref packet));
            Assert.Equal(0, layer2.req_handle(2, null, ip, ip, ip, null, ref packet));
            Assert.Equal(0, layer2.req_handle(2, Device, ip, null, ip, null, ref packet));
        }

        [Fact]
        public void Identify_response_fills_the_station_with_or_without_the_tag()
        {
            // recv_handle has to find the DCP EtherType both after the tag and directly after the
            // MACs.
            foreach (byte[] ethernet in new[] { Join(Tag, Dcp), Dcp })
            {
                // Each name block's data starts with two zero bytes. "ET200" and "plc-1" make odd
                // blocks, so recv_handle has to step over padding to reach the next block.
                byte[] frame = Response(ethernet, 0xFF, 0x05,
                    Block(0x02, 0x01, Join(new byte[2], Encoding.ASCII.GetBytes("ET200"))),
                    Block(0x02, 0x02, Join(new byte[2], Encoding.ASCII.GetBytes("plc-1"))),
                    Block(0x01, 0x02, 0x00, 0x01, 10, 0, 0, 5, 255, 255, 255, 0, 10, 0, 0, 1));
                Layer2 layer2 = new Layer2();

                Assert.Equal(0, layer2.recv_handle(frame, frame.Length));
                Assert.Equal("ET200", layer2.typeofstation);
                Assert.Equal("plc-1", layer2.nameofstation);
                Assert.Equal(new[] { "10.0.0.5", "255.255.255.0", "10.0.0.1" }, new[] { layer2.ip_addr, layer2.mask_addr, layer2.gateway_addr });
                Assert.Equal(new byte[] { 10, 0, 0, 5, 255, 255, 255, 0, 10, 0, 0, 1 }, Join(layer2.ip_addr_b, layer2.mask_addr_b, layer2.gateway_addr_b));
                Assert.Equal("00:0E:CF:AA:BB:CC", layer2.src_mac);
                Assert.Equal(Device, layer2.src_mac_b);
            }
        }

        [Fact]
        public void Set_response_tells_what_was_set()
        {
            Func<byte, byte, byte, int> answer = (option, sub_option, error) =>
            {
                byte[] frame = Response(Dcp, 0xFD, 0x04, Block(0x05, 0x04, option, sub_option, error));
                return new Layer2().recv_handle(frame, frame.Length);
            };

            // The result is the req_handle argument of what was set: IP 2, name 1. Any other
            // option gives 255, and a nonzero error byte gives 0.
            Assert.Equal(2, answer(0x01, 0x02, 0x00));
            Assert.Equal(1, answer(0x02, 0x02, 0x00));
            Assert.Equal(255, answer(0x05, 0x02, 0x00));
            Assert.Equal(0, answer(0x01, 0x02, 0x01));
        }

        [Fact]
        public void Short_foreign_or_overlong_frames_are_refused()
        {
            Layer2 layer2 = new Layer2();
            byte[] frame = Response(Dcp, 0xFF, 0x05, Block(0x02, 0x02, Join(new byte[2], Encoding.ASCII.GetBytes("plc-1"))));

            // 13 bytes cannot hold the Ethernet header.
            Assert.Equal(-1, layer2.recv_handle(frame, 13));
            // EtherType 0x0800 is not DCP. The length of 26 is this block-less frame's full size,
            // 14 + 12.
            Assert.Equal(-1, layer2.recv_handle(Response(new byte[] { 0x08, 0x00 }, 0xFF, 0x05), 26));
            // Offset 29 is the low byte of the first block's length in this untagged frame, so the
            // block now claims 64 bytes, past the frame's end.
            frame[29] = 0x40;
            Assert.Equal(-2, layer2.recv_handle(frame, frame.Length));
        }
    }
}
