/*
 * Writes a mac.txt with the range 00:0E:CF:00:00:10..00:0E:CF:00:01:40 and a chosen lastmac. Each
 * test opens the file with mac_parser and checks the range as text, bytes and ulong. It then calls
 * lastmac_increase and reads the next MAC back, once from the parser and once from a new parser,
 * which proves the file was rewritten.
 */
using System.IO;
using Xunit;

namespace profinet_qc.Tests
{
    public class MacParserTests
    {
        private static string Station(string lastmac)
        {
            string station = TestFiles.NewFolder();
            // The file starts with a "#start" line, the same as the files the station keeps.
            TestFiles.Write(station, "mac.txt", "#start", "macbegin=00:0E:CF:00:00:10", "macend=00:0E:CF:00:01:40", "lastmac=" + lastmac);
            return station;
        }

        private static mac_parser Open(string station)
        {
            mac_parser parser = new mac_parser();
            Assert.True(parser.OpenCMD(station));
            Assert.True(parser.cmd_result);
            return parser;
        }

        [Fact]
        public void OpenCMD_reads_the_range_and_lastmac_increase_saves_the_next_mac()
        {
            string station = Station("00:0E:CF:00:00:20");
            mac_parser parser = Open(station);

            Assert.Equal("00:0E:CF:00:00:10", parser.mac_begin);
            Assert.Equal(new byte[] { 0x00, 0x0E, 0xCF, 0x00, 0x00, 0x10 }, parser.macbegin);
            Assert.Equal(0x000ECF000010UL, parser.macbegin_long);
            Assert.Equal("00:0E:CF:00:01:40", parser.mac_end);
            Assert.Equal(new byte[] { 0x00, 0x0E, 0xCF, 0x00, 0x01, 0x40 }, parser.macend);
            Assert.Equal(0x000ECF000140UL, parser.macend_long);
            Assert.Equal(0x000ECF000020UL, parser.lastmac_long);

            Assert.True(parser.lastmac_increase(station));

            // The step is 3: 0x20 becomes 0x23.
            Assert.Equal("00:0E:CF:00:00:23", parser.last_mac);
            Assert.Equal(new byte[] { 0x00, 0x0E, 0xCF, 0x00, 0x00, 0x23 }, parser.lastmac);
            Assert.Equal("00:0E:CF:00:00:23", Open(station).last_mac);
        }

        [Fact]
        public void lastmac_increase_skips_a_low_byte_of_FF_and_wraps_past_macend()
        {
            string station = Station("00:0E:CF:00:00:FC");
            mac_parser parser = Open(station);
            Assert.True(parser.lastmac_increase(station));
            // 0xFC + 3 gives a low byte of 0xFF, which is skipped, so the result is 0x100.
            Assert.Equal("00:0E:CF:00:01:00", parser.last_mac);

            station = Station("00:0E:CF:00:01:3E");
            parser = Open(station);
            Assert.True(parser.lastmac_increase(station));
            // 0x13E + 3 = 0x141 passes macend 0x140, so the value wraps to macbegin.
            Assert.Equal("00:0E:CF:00:00:10", parser.last_mac);

            station = Station("00:0E:CF:00:01:41");
            parser = Open(station);
            Assert.True(parser.lastmac_increase(station));
            // A lastmac that already lies past macend also wraps to macbegin, and lastmac_long
            // follows it.
            Assert.Equal("00:0E:CF:00:00:10", parser.last_mac);
            Assert.Equal(0x000ECF000010UL, parser.lastmac_long);
        }
    }
}
