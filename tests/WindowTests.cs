/*
 * Groups every test whose code under test opens a modal window. WhileShown runs the call on the
 * test thread while a timer inspects the open forms and closes or drives the right one. MessageOf
 * builds on it to catch the text of the first "Error" box. The tests use it to check how
 * cmd_parser and mac_parser report bad or missing files, and to pick a target in Target_Select.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace profinet_qc.Tests
{
    /// <summary>
    /// Every test that shows a message box or the Target_Select dialog, kept in one class so that
    /// none run in parallel. A Windows Forms timer started before the call closes the box or drives
    /// the dialog, since MessageBox.Show and ShowDialog pump messages.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// The Tick handler runs only while call's modal loop pumps messages. The finally block
        /// stops the timer even when call throws.
        /// </summary>
        private static void WhileShown(Func<Form, bool> handle, Action call)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                // The forms are copied first, because handle may close one and change
                // Application.OpenForms while it is being read.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (handle(form))
                    {
                        timer.Stop();
                    }
                }
            };
            timer.Start();
            try
            {
                call();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        // Closes the first "Error" message box that the call shows and returns its text.
        private static string MessageOf(Action call)
        {
            // If no "Error" box appears, text stays null and the caller's Assert.Equal fails.
            string text = null;
            WhileShown(form =>
            {
                if (form.Text != "Error")
                {
                    return false;
                }
                // Mono's message box keeps its text in this field.
                text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                form.Close();
                return true;
            }, call);
            return text;
        }

        [Fact]
        public void OpenCMD_reads_every_kind_of_product_line()
        {
            string station = TestFiles.NewFolder();
            // The top command.txt names the function and the target. The target's own command.txt
            // sits in a subfolder of the same name.
            TestFiles.Write(station, "command.txt", "function=download", "target=PN_IO");
            // Steps are type,send,response,time. com_port2 is left out, so the parser reports
            // "Disable". The assertions below map telnet to 1, msleep to 3, port2 to 5 and tcp to
            // 7, read empty fields as "", and read the tcp_define value as hex.
            TestFiles.Write(Path.Combine(station, "PN_IO"), "command.txt",
                "[configuration]", "version=V1.2", "Bootver=B0.7", "Stackver=S4.1", "ip=10.0.0.5",
                "mac=00:0E:CF:12:34:56", "com_port1=COM1", "com_port3=COM3",
                "[download]", "telnet,reset,OK,500", "msleep,,,100",
                "[function_test]", "tcp,x,y,200", "port2,AT,OK,300",
                "[tcp_define]", "x=0800");

            cmd_parser parser = new cmd_parser();

            Assert.True(parser.OpenCMD(station));
            Assert.True(parser.cmd_result);
            Assert.Equal("download", parser.cmd_function);
            Assert.Equal("PN_IO", parser.cmd_target[parser.cmd_target_sel]);
            Assert.Equal(new[] { "V1.2", "B0.7", "S4.1", "10.0.0.5", "00:0E:CF:12:34:56", "COM1", "Disable", "COM3" },
                new[] { parser.cmd_version, parser.cmd_bootversion, parser.cmd_stackversion, parser.eth_ip, parser.mac_addr, parser.com_port1, parser.com_port2, parser.com_port3 });
            Assert.Equal(2, parser.dwn_cmd_cnt);
            Assert.Equal(new[] { 1, 3 }, parser.dwn_cmd_type.Take(2));
            Assert.Equal(new[] { "reset", "" }, parser.dwn_cmd_send.Take(2));
            Assert.Equal(new[] { "OK", "" }, parser.dwn_cmd_res.Take(2));
            Assert.Equal(new[] { 500, 100 }, parser.dwn_cmd_time.Take(2));
            Assert.Equal(2, parser.fun_cmd_cnt);
            Assert.Equal(new[] { 7, 5 }, parser.fun_cmd_type.Take(2));
            Assert.Equal(new[] { "x", "AT" }, parser.fun_cmd_send.Take(2));
            Assert.Equal(new[] { "y", "OK" }, parser.fun_cmd_res.Take(2));
            Assert.Equal(new[] { 200, 300 }, parser.fun_cmd_time.Take(2));
            Assert.Equal(1, parser.fun_cmd_tcp_cnt);
            Assert.Equal("x", parser.fun_cmd_tcp_def[0]);
            Assert.Equal(0x0800, parser.fun_cmd_tcp_type[0]);
        }

        [Fact]
        public void OpenCMD_loads_the_target_chosen_in_Target_Select()
        {
            string station = TestFiles.NewFolder();
            // With two target lines, OpenCMD shows Target_Select before it loads a target file.
            TestFiles.Write(station, "command.txt", "function=download", "target=first", "target=second");
            TestFiles.Write(Path.Combine(station, "first"), "command.txt", "[configuration]", "version=one", "[download]", "telnet,a,b,1");
            TestFiles.Write(Path.Combine(station, "second"), "command.txt", "[configuration]", "version=two", "[download]", "telnet,a,b,1");
            object[] listed = null;
            cmd_parser parser = new cmd_parser();

            WhileShown(form =>
            {
                if (!(form is Target_Select))
                {
                    return false;
                }
                // Choosing the second item and pressing OK makes OpenCMD load "second", whose
                // version is "two".
                ListBox list = form.Controls.OfType<ListBox>().Single();
                listed = list.Items.Cast<object>().ToArray();
                list.SelectedIndex = 1;
                form.Controls.OfType<Button>().Single().PerformClick();
                return true;
            }, () => Assert.True(parser.OpenCMD(station)));

            Assert.Equal(new object[] { "first", "second" }, listed);
            Assert.Equal(1, parser.cmd_target_sel);
            Assert.Equal("two", parser.cmd_version);
            Assert.True(parser.cmd_result);
        }

        [Fact]
        public void OpenCMD_shows_its_errors()
        {
            string empty = TestFiles.NewFolder();
            cmd_parser missing = new cmd_parser();
            bool returned = false;
            Assert.Equal("Can't find command.txt", MessageOf(() => returned = missing.OpenCMD(empty)));
            Assert.False(returned);
            Assert.False(missing.cmd_result);

            string no_function = TestFiles.NewFolder();
            TestFiles.Write(no_function, "command.txt", "target=PN_IO");
            cmd_parser unnamed = new cmd_parser();
            // The message ends with a space and Environment.NewLine.
            Assert.Equal("Can't find key word 'function' " + Environment.NewLine, MessageOf(() => returned = unnamed.OpenCMD(no_function)));
            Assert.False(returned);

            string bad_step = TestFiles.NewFolder();
            TestFiles.Write(bad_step, "command.txt", "function=download", "target=PN_IO");
            // The second [download] step has three fields instead of four.
            TestFiles.Write(Path.Combine(bad_step, "PN_IO"), "command.txt", "[configuration]", "version=V1", "[download]", "telnet,a,b,1", "telnet,reset,500");
            cmd_parser broken = new cmd_parser();
            Assert.Equal("download command format error !! cnt=1 ,step=2" + Environment.NewLine, MessageOf(() => returned = broken.OpenCMD(bad_step)));
            Assert.False(returned);
            Assert.False(broken.cmd_result);
        }

        [Fact]
        public void mac_parser_OpenCMD_shows_its_errors()
        {
            string station = TestFiles.NewFolder();
            mac_parser absent = new mac_parser();
            bool returned = true;
            Assert.Equal("Can't find mac.txt", MessageOf(() => returned = absent.OpenCMD(station)));
            Assert.False(returned);

            // This mac.txt has no macend line.
            TestFiles.Write(station, "mac.txt", "#start", "macbegin=00:0E:CF:00:00:10", "lastmac=00:0E:CF:00:00:20");
            mac_parser parser = new mac_parser();
            returned = true;
            Assert.Equal("Can't find key word 'macend' " + Environment.NewLine, MessageOf(() => returned = parser.OpenCMD(station)));
            Assert.False(returned);
            Assert.False(parser.cmd_result);

            // An empty macbegin value makes OpenCMD return false.
            TestFiles.Write(station, "mac.txt", "macbegin=", "macend=00:0E:CF:00:01:40", "lastmac=00:0E:CF:00:00:20");
            Assert.False(new mac_parser().OpenCMD(station));
        }
    }
}
