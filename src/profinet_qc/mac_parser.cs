/*
 * Keeps a MAC address pool in a mac.txt file under a given folder. OpenCMD reads the macbegin,
 * macend and lastmac lines into text, byte and 64-bit forms. lastmac_increase then advances
 * lastmac within that range and rewrites the whole file. Reading uses a small cursor over the
 * loaded text (_cmd, _pos) that yields one line at a time. lastmac_increase works only on the
 * 64-bit values OpenCMD fills, which stay zero until it succeeds. Errors show up as a false
 * result, with a message box for a missing file or missing keys.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace profinet_qc
{
    class mac_parser
    {
        #region FIELD
        /// <summary>
        /// Text being scanned and the cursor into it, set by Reset(string) in OpenCMD and advanced
        /// by the line reader.
        /// </summary>
        protected string _cmd;
        protected int _pos;     

        /// <summary>
        /// Set true only when OpenCMD reads all three keys without error; OpenCMD never sets it
        /// back to false.
        /// </summary>
        public bool cmd_result;

        /// <summary>
        /// Each address is kept three ways: colon hex text, six bytes with index 0 most
        /// significant, and the same bytes packed into the low 48 bits of a UInt64 for range
        /// arithmetic.
        /// </summary>
        public string mac_begin ;
        public Byte[] macbegin;             
        public UInt64 macbegin_long ;

        public string mac_end ;
        public Byte[] macend ;
        public UInt64 macend_long ;

        public string last_mac ;                
        public Byte[] lastmac ;
        public UInt64 lastmac_long;
        #endregion

        public mac_parser()
        {
            cmd_result = false;

            mac_begin = "";
            mac_end = "";
            last_mac = "";

            macbegin = new Byte[6] ;
            macend = new Byte[6] ;
            lastmac = new Byte[6] ;

            macbegin_long = 0 ;
            macend_long = 0 ;
            lastmac_long = 0;
        }

        #region 字符压缩模块

        /// <summary>
        /// Rewinds the cursor over the same text; Reset(string) also replaces the text.
        /// </summary>
        public void Reset()
        {
            _pos = 0;
        }

        public void Reset(string cmd)
        {
            _cmd = cmd ;
            _pos = 0;
        }

        /// <summary>
        /// True once the cursor reaches the end of the text; throws NullReferenceException if
        /// Reset(string) has not set any text.
        /// </summary>
        public bool EOF
        {
            get { return _pos >= _cmd.Length; }
        }

        public char Peek()
        {
            return Peek(0);
        }

        /// <summary>
        /// Character ahead positions past the cursor, or '\0' past the end of the text.
        /// </summary>
        public char Peek(int ahead)
        {
            int next = _pos + ahead;
            return (next < _cmd.Length) ? _cmd[next] : '\0';
        }
        /// <summary>
        /// The same end check at an absolute index.
        /// </summary>
        public char PeekIndex(int index)
        {
            return (index < _cmd.Length) ? _cmd[index] : '\0';
        }
        protected void Move()
        {
            Move(1);
        }
        /// <summary>
        /// Advances but clamps at the text length, so EOF stays true and Substring bounds stay
        /// valid; OpenCMD's Move after a final line without '\n' does nothing.
        /// </summary>
        protected void Move(int ahead)
        {
            this._pos = Math.Min(this._pos + ahead, _cmd.Length);
        }

        protected void SkipWhitespace()
        {
            while (!EOF && Char.IsWhiteSpace(Peek()))
                Move();
        }

        /// <summary>
        /// Maps a negative cursor to the end of the text.
        /// </summary>
        protected void NormalizePosition()
        {
            if (_pos < 0)
            {
                _pos = _cmd.Length;
            }
        }

        /// <summary>
        /// Returns the text from the cursor up to the next '\n', leaving the cursor on that '\n'; a
        /// line whose first character is '#' comes back empty. In CRLF files the returned line ends
        /// in '\r', where OpenCMD stops reading the value.
        /// </summary>
        protected string FindNext()
        {
            int start = _pos;
            while (!EOF  && Peek() != '\n' )                
                Move();
            if (PeekIndex(start) == '#')
                start = _pos;
            return _cmd.Substring(start, _pos - start);
        }
        #endregion

        /// <summary>
        /// Parses colon-separated hex into mac: each ':' contributes the two characters just before
        /// it, and the last two characters give the final byte, so "0A:0B:0C:0D:0E:0F" fills bytes
        /// 0 to 5. Returns false for strings under 2 characters or any pair that is not hex; bytes
        /// stored before a failure remain in mac.
        /// </summary>
        private bool mac_string2byte(string msg, ref byte[] mac)
        {
            int nLen = msg.Length;
            int i = 0;
            byte byteValue;
            char[] chars = new char[2];
            string strByte;
            int k = 0;

            if (nLen < 2)
                return false;

            for (i = 0; i < nLen; i++)
            {
                if (msg[i] == ':')
                {
                    chars[0] = msg[i - 2];
                    chars[1] = msg[i - 1];
                    strByte = new string(chars);
                    try
                    {
                        byteValue = Convert.ToByte(strByte, 16);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    mac[k] = byteValue;
                    k++;
                }
            }
            chars[0] = msg[i - 2];
            chars[1] = msg[i - 1];
            strByte = new string(chars);

            try
            {
                byteValue = Convert.ToByte(strByte, 16);
            }
            catch (Exception)
            {
                return false;
            }
            mac[k] = byteValue;

            return true;
        }
        /// <summary>
        /// Formats six bytes as uppercase hex pairs joined by ':', the same form the file stores.
        /// </summary>
        private void mac_byte2string(byte[] mac, ref string msg)
        {
            msg = "";
            for (int i = 0; i < 6; i++)
            {
                if (i < 5)
                {
                    msg = msg + mac[i].ToString("X2") + ":";
                }
                else
                {
                    msg = msg + mac[i].ToString("X2");
                }
            }           
        }
        /// <summary>
        /// Packs the bytes big-endian: mac[5] goes to bits 0-7 and mac[0] to bits 40-47, so
        /// 0A:0B:0C:0D:0E:0F becomes 0x0A0B0C0D0E0F.
        /// </summary>
        private void mac_byte2ulong(byte[] mac, ref UInt64 mac_long)
        {
            mac_long = 0;
            for (int i = 0; i < 6; i++)
            {
                mac_long = mac_long | (ulong)mac[5 - i] << (i * 8);
            }	
        }
        /// <summary>
        /// Inverse of mac_byte2ulong; bits above 47 are dropped.
        /// </summary>
        private void mac_ulong2byte(UInt64 mac_long, ref byte[] mac)
        {
            for (int i = 0; i < 6; i ++)
            {
                mac[5 - i] = (byte)(mac_long >> (i * 8));                
            }
        }
        /// <summary>
        /// Overwrites the file with the three current text values in the key=value form OpenCMD
        /// reads back. The marker lines either have no '=' or start with '#', so OpenCMD skips
        /// them. Any exception gives false.
        /// </summary>
        private bool write_mac_file(string path)
        {
            try
            {
                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.WriteLine("#start");
                    sw.WriteLine("-----------------------");

                    sw.WriteLine("macbegin={0}", mac_begin);
                    sw.WriteLine("macend={0}", mac_end);
                    sw.WriteLine("lastmac={0}", last_mac);                

                    sw.WriteLine("-----------------------");
                    sw.WriteLine("#end");
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Moves lastmac to the next address. A value already past macend wraps to macbegin;
        /// otherwise 3 is added. Then a low byte of 0xFF is bumped by one, and anything past macend
        /// wraps to macbegin. So ...:00:FC becomes ...:00:FF and then ...:01:00, and ...:00:10
        /// becomes ...:00:13. If saving mac.txt in path fails, all three lastmac forms are restored
        /// and false is returned.
        /// </summary>
        public bool lastmac_increase(string path)
        {
            UInt64 backup;

            backup = lastmac_long;
            if (lastmac_long > macend_long)
                lastmac_long = macbegin_long;
            else
                lastmac_long+=3;

            if ((byte)lastmac_long == 0xff)
                lastmac_long++;
            if (lastmac_long > macend_long)
                lastmac_long = macbegin_long;

            mac_ulong2byte(lastmac_long, ref lastmac);
            mac_byte2string(lastmac, ref last_mac);

            if (write_mac_file(path + "\\mac.txt") == false)
            {
                lastmac_long = backup;
                mac_ulong2byte(lastmac_long, ref lastmac);
                mac_byte2string(lastmac, ref last_mac);

                return false;
            }             

            return true;
        }

        /// <summary>
        /// Loads mac.txt from path line by line. A line containing '=' is matched by
        /// case-insensitive substring in the order macbegin, macend, lastmac, so the first key
        /// found in the line wins. Its value runs from after the last '=' to a '\r' or the line
        /// end, so "macbegin=0A:0B:0C:0D:0E:0F\r" yields the 17-character address. A value that
        /// fails hex parsing returns false at once, with no message.
        /// </summary>
        public bool OpenCMD(string path)
        {
            string mac_path = path + "\\mac.txt";
            string file_text;
            string msg;
            string error_string = "";
            int pos_first, pos_second, len;

            if (File.Exists(mac_path))
            {
                StreamReader fp = null;

                try
                {
                    fp = new StreamReader(mac_path);

                    file_text = fp.ReadToEnd();
                    // The whole file is held in memory and scanned with the cursor helpers.
                    Reset(file_text);

                    for ( ; ; )
                    {
                        msg = "";
                        if (EOF) break;
                        // Move steps over the '\n' that FindNext stops on, so the next call starts
                        // on the following line.
                        msg = FindNext(); Move();

                        if (msg.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) != -1)
                        {
                            if (msg.IndexOf("macbegin", StringComparison.InvariantCultureIgnoreCase) != -1)
                            {
                                pos_first = 0;
                                pos_second = 0;
                                len = msg.Length;
                                for (pos_first = 0; pos_first < len; pos_first++)
                                {
                                    if (msg[pos_first] == '\r')
                                        break;

                                    if (msg[pos_first] == '=')
                                    {
                                        pos_second = pos_first + 1;
                                    }
                                }

                                // The text field is assigned before it is validated, so a failed
                                // parse leaves the rejected text in mac_begin.
                                mac_begin = msg.Substring(pos_second, pos_first - pos_second);
                                if (mac_string2byte(mac_begin, ref macbegin) == false)
                                {
                                    return false;
                                }
                                mac_byte2ulong(macbegin, ref macbegin_long);
                            }
                            else if (msg.IndexOf("macend", StringComparison.InvariantCultureIgnoreCase) != -1)
                            {
                                pos_first = 0;
                                pos_second = 0;
                                len = msg.Length;
                                for (pos_first = 0; pos_first < len; pos_first++)
                                {
                                    if (msg[pos_first] == '\r')
                                        break;

                                    if (msg[pos_first] == '=')
                                    {
                                        pos_second = pos_first + 1;
                                    }
                                }

                                mac_end = msg.Substring(pos_second, pos_first - pos_second);
                                if (mac_string2byte(mac_end, ref macend) == false)
                                {
                                    return false;
                                }
                                mac_byte2ulong(macend, ref macend_long);

                            }
                            else if (msg.IndexOf("lastmac", StringComparison.InvariantCultureIgnoreCase) != -1)
                            {
                                pos_first = 0;
                                pos_second = 0;
                                len = msg.Length;
                                for (pos_first = 0; pos_first < len; pos_first++)
                                {
                                    if (msg[pos_first] == '\r')
                                        break;

                                    if (msg[pos_first] == '=')
                                    {
                                        pos_second = pos_first + 1;
                                    }
                                }

                                last_mac = msg.Substring(pos_second, pos_first - pos_second);
                                if (mac_string2byte(last_mac, ref lastmac) == false)
                                {
                                    return false;
                                }                                
                                mac_byte2ulong(lastmac, ref lastmac_long);
                            }
                        }
                    }

                    // A key counts as found when its text is no longer empty, which relies on the
                    // constructor's empty start values; values left from an earlier OpenCMD call
                    // would also count as found.
                    if (mac_begin == "")
                    {
                        error_string = error_string + "Can't find key word 'macbegin' " + Environment.NewLine;
                    }
                    if (mac_end == "")
                    {
                        error_string = error_string + "Can't find key word 'macend' " + Environment.NewLine;
                    }
                    if (last_mac == "")
                    {
                        error_string = error_string + "Can't find key word 'lastmac' " + Environment.NewLine;
                    }
                }
                finally
                {
                    // The reader is closed on every path, including the early false returns inside
                    // the try.
                    if (fp != null)
                        fp.Close();
                }
            }
            else
            {
                MessageBox.Show("Can't find mac.txt", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }           

            // All missing keys are reported together in one message box.
            if (error_string.Length != 0)
            {
                MessageBox.Show(error_string, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }            

            cmd_result = true;
            return true;
        }
    }
}
