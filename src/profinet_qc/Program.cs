/*
 * Runs one job chosen by the first argument and prints the result on the console. The identify,
 * name and ip jobs set up a single Layer2 instance, have req_handle build a request frame in a
 * shared buffer, and print the frame's length and bytes. The recv job passes a frame file to
 * recv_handle and prints the fields that call left in Layer2. Any other first argument is taken as
 * a station folder: cmd_parser loads the command files, then mac_parser reads mac.txt and moves
 * lastmac on.
 */
namespace profinet_qc
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// The start: runs the job that the command line names and prints its result on the console.
    /// MACs are written 00:0E:CF:12:34:56 and IPs dotted.
    /// </summary>
    static class Program
    {
        
        /// <summary>
        /// cmd_parser.OpenCMD can show the Target_Select dialog and message boxes, and Windows
        /// Forms needs a single-threaded apartment for them.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if ((args.Length == 0))
            {
                Console.WriteLine("usage: profinet_qc <station folder>");
                Console.WriteLine("       profinet_qc identify <local mac>");
                Console.WriteLine("       profinet_qc name <local mac> <device mac> <name> [permanent]");
                Console.WriteLine("       profinet_qc ip <local mac> <device mac> <ip> <mask> <gateway> [permanent]");
                Console.WriteLine("       profinet_qc recv <frame file>");
                return;
            }
            // SetLocalMacAddress and the Permanent_ calls store state in this instance, so they
            // have to run before req_handle reads that state.
            Layer2 layer2 = new Layer2();
            // Holds the longest frame req_handle builds, with a name of up to 240 characters.
            byte[] packet = new byte[1514];
            switch (args[0])
            {
                case "identify":
                    layer2.SetLocalMacAddress(Mac(args[1]));
                    // The first argument of req_handle picks the request: 0 identify, 1 set name,
                    // 2 set IP. It returns the frame length, and 0 when a device MAC, name or
                    // address it needs is null.
                    PrintFrame(layer2.req_handle(0, null, null, null, null, null, ref packet), packet);
                    break;
                case "name":
                    layer2.SetLocalMacAddress(Mac(args[1]));
                    // Only the exact word "permanent" in the fifth argument sets the permanent
                    // qualifier. Any other word, or no word, leaves the setting temporary.
                    layer2.Permanent_Name(((args.Length > 4) && (args[4] == "permanent")));
                    PrintFrame(layer2.req_handle(1, Mac(args[2]), null, null, null, args[3], ref packet), packet);
                    break;
                case "ip":
                    layer2.SetLocalMacAddress(Mac(args[1]));
                    layer2.Permanent_IP(((args.Length > 6) && (args[6] == "permanent")));
                    PrintFrame(layer2.req_handle(2, Mac(args[2]), IP(args[3]), IP(args[4]), IP(args[5]), null, ref packet), packet);
                    break;
                case "recv":
                    byte[] frame = File.ReadAllBytes(args[1]);
                    // In the tests, 0 means an identify response, 1 or 2 a set response for the
                    // name or the IP, 255 any other set response, -1 a short or non-DCP frame, and
                    // -2 a block that runs past the frame.
                    Console.WriteLine("result=" + layer2.recv_handle(frame, frame.Length));
                    Console.WriteLine("src_mac=" + layer2.src_mac);
                    Console.WriteLine("typeofstation=" + layer2.typeofstation);
                    Console.WriteLine("nameofstation=" + layer2.nameofstation);
                    Console.WriteLine("ip_addr=" + layer2.ip_addr);
                    Console.WriteLine("mask_addr=" + layer2.mask_addr);
                    Console.WriteLine("gateway_addr=" + layer2.gateway_addr);
                    break;
                default:
                    // The folder is resolved against the current directory, so a relative path
                    // works.
                    Station(Path.GetFullPath(args[0]));
                    break;
            }
        }
        
        /// <summary>
        /// Each colon-separated part is read as hex, so "00:0E:CF:12:34:56" gives six bytes. The
        /// number of parts is not checked, so the array has one byte per part.
        /// </summary>
        private static byte[] Mac(string text)
        {
            return text.Split(':').Select(part => Convert.ToByte(part, 16)).ToArray();
        }
        
        private static byte[] IP(string text)
        {
            return IPAddress.Parse(text).GetAddressBytes();
        }
        
        private static void PrintFrame(int length, byte[] packet)
        {
            Console.WriteLine("length=" + length);
            // BitConverter writes "00-0E-CF…", and the dashes become spaces. A length of 0 prints
            // an empty line.
            Console.WriteLine(BitConverter.ToString(packet, 0, length).Replace('-', ' '));
        }
        
        /// <summary>
        /// Loads the station's command files, then takes the next MAC from its mac.txt and saves it.
        /// </summary>
        private static void Station(string folder)
        {
            cmd_parser cmd = new cmd_parser();
            if (cmd.OpenCMD(folder))
            {
                Console.WriteLine("function=" + cmd.cmd_function);
                Console.WriteLine("target=" + cmd.cmd_target[cmd.cmd_target_sel]);
                Console.WriteLine("version=" + cmd.cmd_version);
                Console.WriteLine("Bootver=" + cmd.cmd_bootversion);
                Console.WriteLine("Stackver=" + cmd.cmd_stackversion);
                Console.WriteLine("ip=" + cmd.eth_ip);
                Console.WriteLine("mac=" + cmd.mac_addr);
                Console.WriteLine("com_port1=" + cmd.com_port1);
                Console.WriteLine("com_port2=" + cmd.com_port2);
                Console.WriteLine("com_port3=" + cmd.com_port3);
                for (int i = 0; (i < cmd.dwn_cmd_cnt); i++)
                {
                    Console.WriteLine("download {0}: type={1} send={2} response={3} time={4}", i, cmd.dwn_cmd_type[i], cmd.dwn_cmd_send[i], cmd.dwn_cmd_res[i], cmd.dwn_cmd_time[i]);
                }
                for (int i = 0; (i < cmd.fun_cmd_cnt); i++)
                {
                    Console.WriteLine("function_test {0}: type={1} send={2} response={3} time={4}", i, cmd.fun_cmd_type[i], cmd.fun_cmd_send[i], cmd.fun_cmd_res[i], cmd.fun_cmd_time[i]);
                }
                for (int i = 0; (i < cmd.fun_cmd_tcp_cnt); i++)
                {
                    // The type is printed as four hex digits, so 0x0800 shows as "0800".
                    Console.WriteLine("tcp_define {0}={1:X4}", cmd.fun_cmd_tcp_def[i], cmd.fun_cmd_tcp_type[i]);
                }
            }
            else
            {
                Console.WriteLine("command files not loaded");
            }
            // mac.txt is read even when the command files failed to load.
            mac_parser mac = new mac_parser();
            if (mac.OpenCMD(folder))
            {
                Console.WriteLine("macbegin=" + mac.mac_begin);
                Console.WriteLine("macend=" + mac.mac_end);
                // lastmac_increase moves lastmac on within macbegin..macend and writes it back to
                // mac.txt. The wrap rules are traced in MacParserTests.
                if (mac.lastmac_increase(folder))
                {
                    Console.WriteLine("lastmac=" + mac.last_mac);
                }
                else
                {
                    Console.WriteLine("mac.txt not written");
                }
            }
            else
            {
                Console.WriteLine("mac.txt not loaded");
            }
        }
    }
}
