/*
 * Reads a two-level text command set. OpenCMD loads command.txt from the given folder to get a
 * function name and up to 63 target names, and shows a Target_Select dialog when there is more
 * than one target. It then loads command.txt from the selected target's subfolder, whose
 * [configuration], [download], [function_test] and [tcp_define] sections fill string fields and
 * index-aligned arrays on this same object. Both files pass in turn through one cursor (_cmd,
 * _pos), which Reset, Peek, Move and FindNext use to cut text into lines. Problems are gathered
 * into one message box, and cmd_result turns true only when none were found.
 */
namespace profinet_qc
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class cmd_parser
    {
        
        /// <summary>
        /// Number of cmd_target slots, allocated in the constructor.
        /// </summary>
        private const ushort MAX_TARGET_NUM = 0x40;
        
        /// <summary>
        /// Text being scanned. It is null until Reset(string) runs, so EOF, Peek, Move and FindNext
        /// must not be used before that.
        /// </summary>
        protected string _cmd;
        
        /// <summary>
        /// Cursor into _cmd. Move never lets it pass _cmd.Length, and EOF becomes true once it
        /// reaches that length.
        /// </summary>
        protected int _pos;
        
        /// <summary>
        /// Set true only at the end of a fully successful OpenCMD. Every failure path returns
        /// before that, leaving the constructor's false.
        /// </summary>
        public bool cmd_result;
        
        /// <summary>
        /// Text after the last '=' on the first file's function line. If it is still empty after
        /// that file, the missing key is reported.
        /// </summary>
        public string cmd_function;
        
        /// <summary>
        /// Number of target names stored. OpenCMD caps it at 63 and reports an error if it is still
        /// 0 after the first file.
        /// </summary>
        public int cmd_target_cnt;
        
        /// <summary>
        /// Index into cmd_target that chooses the subfolder for the second file. It is 0 from the
        /// constructor and is read only after the target dialog, if shown, has closed.
        /// </summary>
        public int cmd_target_sel;
        
        /// <summary>
        /// Slots hold the raw text after '=', untrimmed, and each is later used directly as a
        /// subfolder name.
        /// </summary>
        public string[] cmd_target;
        
        /// <summary>
        /// Required. OpenCMD fails if no configuration line sets it.
        /// </summary>
        public string cmd_version;
        
        /// <summary>
        /// Not set by the constructor, so it stays null unless a configuration line matches
        /// Bootver.
        /// </summary>
        public string cmd_bootversion;
        
        /// <summary>
        /// Not set by the constructor, so it stays null unless a configuration line matches
        /// Stackver.
        /// </summary>
        public string cmd_stackversion;
        
        /// <summary>
        /// Starts empty. Any configuration line that contains "ip" and none of the keys tested
        /// before it overwrites this.
        /// </summary>
        public string eth_ip;
        
        public string mac_addr;
        
        /// <summary>
        /// Starts as "Disable", as do com_port2 and com_port3. A matching configuration line
        /// replaces it with the raw text after '='.
        /// </summary>
        public string com_port1;
        
        public string com_port2;
        
        public string com_port3;
        
        /// <summary>
        /// Number of complete [download] lines. It is also the slot the next line writes into
        /// across the four dwn_cmd_* arrays, so index i of each array describes the same command.
        /// </summary>
        public int dwn_cmd_cnt;
        
        /// <summary>
        /// Codes: external 0, telnet 1, message 2, msleep 3, port1 4, port2 5, port3 6. The name
        /// must match exactly, case included.
        /// </summary>
        public int[] dwn_cmd_type;
        
        /// <summary>
        /// The second and third comma-separated fields of each line are kept verbatim, spaces
        /// included.
        /// </summary>
        public string[] dwn_cmd_send;
        
        public string[] dwn_cmd_res;
        
        /// <summary>
        /// The fourth field is converted with Convert.ToInt32, so a value that is not a number
        /// throws out of OpenCMD.
        /// </summary>
        public int[] dwn_cmd_time;
        
        /// <summary>
        /// Same role as dwn_cmd_cnt, but for [function_test] lines, which may also use the type tcp
        /// (code 7).
        /// </summary>
        public int fun_cmd_cnt;
        
        public int[] fun_cmd_type;
        
        public string[] fun_cmd_send;
        
        public string[] fun_cmd_res;
        
        public int[] fun_cmd_time;
        
        /// <summary>
        /// Count of [tcp_define] entries. fun_cmd_tcp_def[i] is the name before '=' and
        /// fun_cmd_tcp_type[i] is the hexadecimal value after it.
        /// </summary>
        public int fun_cmd_tcp_cnt;
        
        public string[] fun_cmd_tcp_def;
        
        public ushort[] fun_cmd_tcp_type;
        
        /// <summary>
        /// Every command array gets 0x200 (512) slots and the target array gets 64. All counts
        /// start at 0, so filling always begins at slot 0.
        /// </summary>
        public cmd_parser()
        {
            this.cmd_result = false;
            this.cmd_function = "";
            this.cmd_target_cnt = 0;
            this.cmd_target_sel = 0;
            this.cmd_target = new string[MAX_TARGET_NUM];
            this.cmd_version = "";
            this.eth_ip = "";
            this.mac_addr = "";
            // Ports that no configuration line mentions keep this "Disable" value.
            this.com_port1 = "Disable";
            this.com_port2 = "Disable";
            this.com_port3 = "Disable";
            this.dwn_cmd_cnt = 0;
            // 512 slots per array, indexed directly by dwn_cmd_cnt and fun_cmd_cnt.
            this.dwn_cmd_type = new int[0x200];
            this.dwn_cmd_send = new string[0x200];
            this.dwn_cmd_res = new string[0x200];
            this.dwn_cmd_time = new int[0x200];
            this.fun_cmd_cnt = 0;
            this.fun_cmd_type = new int[0x200];
            this.fun_cmd_send = new string[0x200];
            this.fun_cmd_res = new string[0x200];
            this.fun_cmd_time = new int[0x200];
            this.fun_cmd_tcp_cnt = 0;
            this.fun_cmd_tcp_def = new string[0x200];
            this.fun_cmd_tcp_type = new ushort[0x200];
        }
        
        /// <summary>
        /// Rewinds to the start of the text already loaded, without replacing it.
        /// </summary>
        public void Reset()
        {
            this._pos = 0;
        }
        
        /// <summary>
        /// Loads new text and rewinds. OpenCMD calls it once per file, so the second file's text
        /// replaces the first in the shared cursor.
        /// </summary>
        public void Reset(string cmd)
        {
            this._cmd = cmd;
            this._pos = 0;
        }
        
        /// <summary>
        /// Move clamps the cursor at the length, so equality is the normal end state.
        /// </summary>
        public bool EOF
        {
            get
            {
                return this._pos >= this._cmd.Length;
            }
        }
        
        public char Peek()
        {
            return this.Peek(0);
        }
        
        /// <summary>
        /// Looks ahead from the cursor without moving it. Past the end it returns '\0' instead of
        /// throwing. Example: with text "ab" and the cursor at 1, Peek(1) returns '\0'.
        /// </summary>
        public char Peek(int ahead)
        {
            int index = this._pos + ahead;
            if ((index < this._cmd.Length))
            {
                return this._cmd[index];
            }
            return '\0';
        }
        
        /// <summary>
        /// Same end rule as Peek, but with an absolute index. FindNext uses it to test a line's
        /// first character after the cursor has already moved past it.
        /// </summary>
        public char PeekIndex(int index)
        {
            if ((index < this._cmd.Length))
            {
                return this._cmd[index];
            }
            return '\0';
        }
        
        /// <summary>
        /// Single-step form used by the scanning loops.
        /// </summary>
        protected void Move()
        {
            this.Move(1);
        }
        
        /// <summary>
        /// Clamps the cursor at the text length. Example: with length 10 and the cursor at 8,
        /// Move(5) leaves it at 10, not 13. This keeps EOF true and the Substring call in FindNext
        /// within range.
        /// </summary>
        protected void Move(int ahead)
        {
            this._pos = this._pos +ahead<this._cmd.Length ? this._pos + ahead : this._cmd.Length;
        }
        
        /// <summary>
        /// Advances past any characters for which char.IsWhiteSpace is true, newlines included, and
        /// stops at the end of the text.
        /// </summary>
        protected void SkipWhitespace()
        {
            while (((false == this.EOF) 
                        && char.IsWhiteSpace(this.Peek())))
            {
                this.Move();
            }
        }
        
        /// <summary>
        /// A negative cursor is moved to the end of the text, which puts the scanner in the EOF
        /// state. Positions of 0 or more are left alone.
        /// </summary>
        protected void NormalizePosition()
        {
            if ((this._pos < 0))
            {
                this._pos = this._cmd.Length;
            }
        }
        
        /// <summary>
        /// Returns the text from the cursor up to, but not including, the next '\n', and leaves the
        /// cursor on that '\n' for the caller's Move to step over. A '\r' before the '\n' stays in
        /// the result, and the field parsers in OpenCMD rely on it as their end marker.
        /// </summary>
        protected string FindNext()
        {
            int start = this._pos;
            // Text with no '\n' at all comes back whole, as a single line.
            while (((false == this.EOF) 
                        && ('\n' != this.Peek())))
            {
                this.Move();
            }
            // A line whose very first character is '#' becomes an empty string, because start
            // jumps to the line end. A '#' after leading spaces does not count. Example: in
            // "a=1\r\n#x\r\nb=2" the three calls return "a=1\r", "" and "b=2".
            if (('#' == this.PeekIndex(start)))
            {
                start = this._pos;
            }
            return this._cmd.Substring(start, (this._pos - start));
        }
        
        /// <summary>
        /// Returns false when a command.txt is missing or format errors were found, after showing
        /// them. cmd_result is true only when both files parsed.
        /// </summary>
        public bool OpenCMD(string path)
        {
            // The first file sits in the folder itself. Its target values name subfolders, each of
            // which must hold its own command.txt.
            string pathfile = (path + "\\command.txt");
            // Messages from both files accumulate here. Any non-empty text makes the method show
            // it once at the end and return false. Nothing clears the counts or arrays, so parsed
            // entries are added to whatever an earlier call left.
            string error_string = "";
            if (File.Exists(pathfile))
            {
                StreamReader sr = null;
                // There is no catch. An exception from reading or from a number conversion leaves
                // OpenCMD after the finally block closes the reader.
                try
                {
                    sr = new StreamReader(pathfile);
                    string cmd = sr.ReadToEnd();
                    this.Reset(cmd);
                    this._pos = 0;
                    while (true)
                    {
                        string section_string = "";
                        // The EOF check runs before the line is read, so the last line is parsed
                        // with or without a trailing newline.
                        if (this.EOF)
                        {
                            break;
                        }
                        section_string = this.FindNext();
                        // FindNext stops on the '\n', and this Move steps over it so the next pass
                        // starts on the following line. At the end of the text it only clamps.
                        this.Move();
                        // Lines without '=' are ignored, including comment lines that FindNext
                        // returned as empty strings.
                        if ((section_string.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) != -1))
                        {
                            // Keys are found by case-insensitive substring search anywhere in the
                            // line, value included. A line containing both words is taken as
                            // function.
                            if ((section_string.IndexOf("function", StringComparison.InvariantCultureIgnoreCase) != -1))
                            {
                                // The value is the text after the last '=' that comes before the
                                // first '\r'. Example: "function=test\r" gives "test", and
                                // "function=a=b\r" gives "b".
                                int loop = 0;
                                int start = 0;
                                int length = section_string.Length;
                                while ((loop < length))
                                {
                                    if (('\r' == section_string[loop]))
                                    {
                                        break;
                                    }
                                    if (('=' == section_string[loop]))
                                    {
                                        start = loop + 1;
                                    }
                                    loop++;
                                }
                                // The loop stops on the '\r', so the carriage return of a CRLF
                                // file is left out of the value.
                                this.cmd_function = section_string.Substring(start, (loop - start));
                            }
                            else if ((section_string.IndexOf("target", StringComparison.InvariantCultureIgnoreCase) != -1))
                            {
                                int loop = 0;
                                int start = 0;
                                int length = section_string.Length;
                                while ((loop < length))
                                {
                                    if (('\r' == section_string[loop]))
                                    {
                                        break;
                                    }
                                    if (('=' == section_string[loop]))
                                    {
                                        start = loop + 1;
                                    }
                                    loop++;
                                }
                                // Each target line fills the slot at the current count. Duplicate
                                // names are stored again without any check.
                                this.cmd_target[this.cmd_target_cnt] = section_string.Substring(start, (loop - start));
                                // The counter stops at 0x3f (63), so cmd_target_cnt never exceeds
                                // 63 and the index above stays inside the 64-slot array.
                                if ((this.cmd_target_cnt < 0x3f))
                                {
                                    this.cmd_target_cnt++;
                                }
                            }
                        }
                    }
                    // Both keys are checked only after the whole file is read, so all missing keys
                    // are reported together. Each message ends with a newline so they can be
                    // joined in one dialog.
                    if ((this.cmd_function == ""))
                    {
                        error_string = error_string + "Can't find key word 'function' " + Environment.NewLine;
                    }
                    if ((this.cmd_target_cnt == 0))
                    {
                        error_string = error_string + "Can't find key word 'target' " + Environment.NewLine;
                    }
                }
                finally
                {
                    if ((sr != null))
                    {
                        sr.Close();
                    }
                }
            }
            else
            {
                // A missing first file returns at once, and cmd_result keeps its value.
                MessageBox.Show("Can't find command.txt", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // The second file is read only if the first one produced no errors. Otherwise control
            // drops straight to the final report.
            if ((error_string.Length == 0))
            {
                // With a single target the dialog is skipped, and cmd_target_sel keeps its current
                // value (0 from the constructor).
                if ((this.cmd_target_cnt > 1))
                {
                    // The dialog receives this parser and is shown modally, so the path below is
                    // built only after it closes.
                    Target_Select select = new Target_Select(this);
                    select.ShowDialog();
                }
                // The target text is used untrimmed, so any spaces after '=' in the first file
                // become part of the folder name.
                pathfile = (path + "\\" + this.cmd_target[this.cmd_target_sel] + "\\command.txt");
                if (File.Exists(pathfile))
                {
                    StreamReader reader2 = null;
                    try
                    {
                        reader2 = new StreamReader(pathfile);
                        string text = reader2.ReadToEnd();
                        this.Reset(text);
                        // mode is 0 until a section header is seen. 1 is [configuration], 2 is
                        // [download], 3 is [function_test] and 4 is [tcp_define]. Lines before the
                        // first header match no case below and are dropped.
                        int mode = 0;
                        this._pos = 0;
                        while (true)
                        {
                            string line = "";
                            if (this.EOF)
                            {
                                break;
                            }
                            line = this.FindNext();
                            this.Move();
                            // Headers are tested first and match anywhere in the line,
                            // case-insensitively, so a header line is never also parsed as data.
                            if ((line.IndexOf("[configuration]", StringComparison.InvariantCultureIgnoreCase) != -1))
                            {
                                mode = 1;
                            }
                            else if ((line.IndexOf("[download]", StringComparison.InvariantCultureIgnoreCase) != -1))
                            {
                                mode = 2;
                            }
                            else if ((line.IndexOf("[function_test]", StringComparison.InvariantCultureIgnoreCase) != -1))
                            {
                                mode = 3;
                            }
                            else if ((line.IndexOf("[tcp_define]", StringComparison.InvariantCultureIgnoreCase) != -1))
                            {
                                mode = 4;
                            }
                            else
                            {
                                switch (mode)
                                {
                                    case 1:
                                        // Keys are tried in this order, and the first substring
                                        // found anywhere in the line, value included, wins.
                                        // Example: "Bootversion=1.2\r" contains "version" and so
                                        // sets cmd_version, not cmd_bootversion.
                                        if ((line.IndexOf("version", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            // Same extraction as in the first file: the text after
                                            // the last '=', up to the first '\r'. A line with no
                                            // '=' keeps start at 0, so "version 1.0\r" would store
                                            // "version 1.0".
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            // A later line that matches the same key overwrites
                                            // this value.
                                            this.cmd_version = line.Substring(start, (loop - start));
                                        }
                                        else if ((line.IndexOf("Bootver", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            this.cmd_bootversion = line.Substring(start, (loop - start));
                                        }
                                        else if ((line.IndexOf("Stackver", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            this.cmd_stackversion = line.Substring(start, (loop - start));
                                        }
                                        else if ((line.IndexOf("ip", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            this.eth_ip = line.Substring(start, (loop - start));
                                        }
                                        else if ((line.IndexOf("mac", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            this.mac_addr = line.Substring(start, (loop - start));
                                        }
                                        else if ((line.IndexOf("com_port1", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            this.com_port1 = line.Substring(start, (loop - start));
                                        }
                                        else if ((line.IndexOf("com_port2", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            this.com_port2 = line.Substring(start, (loop - start));
                                        }
                                        else if ((line.IndexOf("com_port3", StringComparison.InvariantCultureIgnoreCase) != -1))
                                        {
                                            int loop = 0;
                                            int start = 0;
                                            int length = line.Length;
                                            while ((loop < length))
                                            {
                                                if (('\r' == line[loop]))
                                                {
                                                    break;
                                                }
                                                if (('=' == line[loop]))
                                                {
                                                    start = loop + 1;
                                                }
                                                loop += 1;
                                            }
                                            this.com_port3 = line.Substring(start, (loop - start));
                                        }
                                        break;

                                    // Splits type,send,res,time. The first three fields end at a
                                    // comma and the time field ends at '\r'. Example:
                                    // "telnet,ping,ok,100\r" stores type 1, send "ping", res "ok"
                                    // and time 100, then advances dwn_cmd_cnt.
                                    case 2:
                                        {
                                            // Set once any field end is seen. Lines with no comma,
                                            // such as blank "\r" lines or comment lines, leave it
                                            // false and are skipped silently.
                                            bool found = false;
                                            int index = 0;
                                            int start = 0;
                                            // step counts the fields finished so far: 0 type, 1
                                            // send, 2 res, 3 time, 4 done.
                                            int step = 0;
                                            int length = line.Length;
                                            while ((index < length))
                                            {
                                                switch (step)
                                                {
                                                    case 0:
                                                        if ((',' == line[index]))
                                                        {
                                                            found = true;
                                                            // Fields are not trimmed and the switch is
                                                            // case-sensitive, so " telnet" or "Telnet" matches
                                                            // no case. The slot then keeps its earlier type,
                                                            // which is 0 in a fresh parser.
                                                            string type_string = line.Substring(start, (index - start));
                                                            switch (type_string)
                                                            {
                                                                case "external":
                                                                    this.dwn_cmd_type[this.dwn_cmd_cnt] = 0;
                                                                    break;
                                                                case "telnet":
                                                                    this.dwn_cmd_type[this.dwn_cmd_cnt] = 1;
                                                                    break;
                                                                case "message":
                                                                    this.dwn_cmd_type[this.dwn_cmd_cnt] = 2;
                                                                    break;
                                                                case "msleep":
                                                                    this.dwn_cmd_type[this.dwn_cmd_cnt] = 3;
                                                                    break;
                                                                case "port1":
                                                                    this.dwn_cmd_type[this.dwn_cmd_cnt] = 4;
                                                                    break;
                                                                case "port2":
                                                                    this.dwn_cmd_type[this.dwn_cmd_cnt] = 5;
                                                                    break;
                                                                case "port3":
                                                                    this.dwn_cmd_type[this.dwn_cmd_cnt] = 6;
                                                                    break;
                                                            }
                                                            // The next field starts just after the comma.
                                                            start = index + 1;
                                                            step++;
                                                        }
                                                        break;
                                                    case 1:
                                                        if ((',' == line[index]))
                                                        {
                                                            found = true;
                                                            // A comma inside the send text would end this field
                                                            // early and shift the later fields one place.
                                                            this.dwn_cmd_send[this.dwn_cmd_cnt] = line.Substring(start, (index - start));
                                                            start = index + 1;
                                                            step++;
                                                        }
                                                        break;
                                                    case 2:
                                                        if ((',' == line[index]))
                                                        {
                                                            found = true;
                                                            this.dwn_cmd_res[this.dwn_cmd_cnt] = line.Substring(start, (index - start));
                                                            start = index + 1;
                                                            step++;
                                                        }
                                                        break;
                                                    case 3:
                                                        // The time field needs a '\r'. A line ending in a
                                                        // bare '\n', or a last line with no newline, never
                                                        // completes and is reported with step=3.
                                                        if (('\r' == line[index]))
                                                        {
                                                            found = true;
                                                            // Everything after the third comma up to the '\r' is
                                                            // converted. An empty or non-numeric value, or one
                                                            // holding another comma, throws FormatException out
                                                            // of OpenCMD.
                                                            this.dwn_cmd_time[this.dwn_cmd_cnt] = Convert.ToInt32(line.Substring(start, (index - start)));
                                                            // The count advances only here, after all four
                                                            // fields. At step 4 the rest of the line is ignored.
                                                            this.dwn_cmd_cnt++;
                                                            step++;
                                                        }
                                                        break;
                                                }
                                                index++;
                                            }
                                            // A line that started parsing but stopped before the
                                            // time field is an error. step tells how many fields
                                            // were read (0 to 3), and cnt tells which entry
                                            // failed.
                                            if (((found && (step <= 3)) && (error_string != null)))
                                            {
                                                error_string = error_string + "download command format error !! cnt=" + this.dwn_cmd_cnt.ToString() + " ,step=" + step.ToString();
                                                error_string = error_string + Environment.NewLine;
                                            }
                                            break;
                                        }
                                    // Same four-field format as [download], but written into the
                                    // fun_cmd_* arrays and also accepting the type tcp.
                                    case 3:
                                        {
                                            bool found = false;
                                            int index = 0;
                                            int start = 0;
                                            int step = 0;
                                            int length = line.Length;
                                            while ((index < length))
                                            {
                                                switch (step)
                                                {
                                                    case 0:
                                                        if ((',' == line[index]))
                                                        {
                                                            found = true;
                                                            string type_string = line.Substring(start, (index - start));
                                                            switch (type_string)
                                                            {
                                                                case "external":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 0;
                                                                    break;
                                                                case "telnet":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 1;
                                                                    break;
                                                                case "message":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 2;
                                                                    break;
                                                                case "msleep":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 3;
                                                                    break;
                                                                case "port1":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 4;
                                                                    break;
                                                                case "port2":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 5;
                                                                    break;
                                                                case "port3":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 6;
                                                                    break;
                                                                // Code 7 exists only in this section. In [download]
                                                                // the name tcp matches no case.
                                                                case "tcp":
                                                                    this.fun_cmd_type[this.fun_cmd_cnt] = 7;
                                                                    break;
                                                            }
                                                            start = index + 1;
                                                            step += 1;
                                                        }
                                                        break;
                                                    case 1:
                                                        if ((',' == line[index]))
                                                        {
                                                            found = true;
                                                            this.fun_cmd_send[this.fun_cmd_cnt] = line.Substring(start, (index - start));
                                                            start = index + 1;
                                                            step++;
                                                        }
                                                        break;
                                                    case 2:
                                                        if ((',' == line[index]))
                                                        {
                                                            found = true;
                                                            this.fun_cmd_res[this.fun_cmd_cnt] = line.Substring(start, (index - start));
                                                            start = index + 1;
                                                            step++;
                                                        }
                                                        break;
                                                    case 3:
                                                        if (('\r' == line[index]))
                                                        {
                                                            found = true;
                                                            this.fun_cmd_time[this.fun_cmd_cnt] = Convert.ToInt32(line.Substring(start, (index - start)));
                                                            this.fun_cmd_cnt++;
                                                            step++;
                                                        }
                                                        break;
                                                }
                                                index++;
                                            }
                                            if (((found && (step <= 3)) && (error_string != null)))
                                            {
                                                error_string = error_string + "function test command format error !! cnt=" + this.fun_cmd_cnt.ToString() + " ,step=" + step.ToString();
                                                error_string = error_string + Environment.NewLine;
                                            }
                                            break;
                                        }
                                    // Parses name=HEX. The name is the text before the first '=',
                                    // and the value is everything after it up to the '\r', read in
                                    // base 16. Example: "status=1A\r" stores "status" and 0x1A
                                    // (26).
                                    case 4:
                                        {
                                            bool found = false;
                                            int index = 0;
                                            int start = 0;
                                            int step = 0;
                                            int length = line.Length;
                                            while ((index < length))
                                            {
                                                switch (step)
                                                {
                                                    case 0:
                                                        if (('=' == line[index]))
                                                        {
                                                            found = true;
                                                            this.fun_cmd_tcp_def[this.fun_cmd_tcp_cnt] = line.Substring(start, (index - start));
                                                            start = index + 1;
                                                            step++;
                                                        }
                                                        break;
                                                    case 1:
                                                        if (('\r' == line[index]))
                                                        {
                                                            found = true;
                                                            // Convert.ToUInt16 with base 16 throws on text that
                                                            // is not hexadecimal or on values above FFFF.
                                                            this.fun_cmd_tcp_type[this.fun_cmd_tcp_cnt] = Convert.ToUInt16(line.Substring(start, (index - start)), 0x10);
                                                            this.fun_cmd_tcp_cnt++;
                                                            step++;
                                                        }
                                                        break;
                                                }
                                                index += 1;
                                            }
                                            // A line with '=' but no '\r' stops at step 1 and is
                                            // reported. Lines with no '=' never set found and are
                                            // ignored.
                                            if (((found && (step <= 1)) && (error_string != null)))
                                            {
                                                error_string = error_string + "tcp_define format error !! cnt=" + this.fun_cmd_tcp_cnt.ToString() + " ,step=" + step.ToString();
                                                error_string = error_string + Environment.NewLine;
                                            }
                                            break;
                                        }
                                }
                                // The first error ends the reading of the second file, and later
                                // lines are not parsed.
                                if (error_string.Length != 0)
                                {
                                    break;
                                }
                            }
                        }
                        // These checks also run after an early stop. A format error on the first
                        // [download] line is therefore followed by the no-download-command
                        // message, because the count is still 0.
                        if ((this.cmd_version == ""))
                        {
                            error_string = error_string + "Can't find key word 'version' " + Environment.NewLine;
                        }
                        if ((this.dwn_cmd_cnt == 0))
                        {
                            error_string = error_string + "Can't find any download command !!" + Environment.NewLine;
                        }
                    }
                    finally
                    {
                        if ((reader2 != null))
                        {
                            reader2.Close();
                        }
                    }
                }
                else
                {
                    // A missing target file also returns at once, with no summary of other
                    // problems.
                    MessageBox.Show("Can't find command.txt", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            // All collected messages appear together in one dialog.
            if ((error_string.Length != 0))
            {
                MessageBox.Show(error_string, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            else
            {
                // Reached only when both files parsed without errors, with the public fields and
                // arrays holding the parsed commands.
                this.cmd_result = true;
            }
            return true;
        }
    }
}
