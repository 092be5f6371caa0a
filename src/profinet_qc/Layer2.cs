/*
 * Builds and parses PROFINET DCP Ethernet frames for one local network interface. req_handle fills
 * a caller-supplied buffer with an Identify request or a Set request (station name, or IP, mask
 * and gateway). Each request carries the local MAC set through SetLocalMacAddress and the running
 * transaction counter cur_xid, which every built request advances. recv_handle takes a raw
 * received frame, strips the Ethernet header and an optional 802.1Q tag, and passes the rest to
 * OnL2PNTData. OnL2PNTData turns Set responses into a status code and Identify responses into the
 * public address and station fields. Those public text fields describe only the latest recv_handle
 * call, which clears them first.
 */
using System;

namespace profinet_qc
{
    public class Layer2
    {
        /// <summary>
        /// EtherTypes checked by recv_handle: 0x8100 marks an 802.1Q VLAN tag, which must wrap
        /// 0x8892, and 0x8892 is the only type passed on for DCP decoding.
        /// </summary>
        private const ushort EType_TCI = 0x8100;
        private const ushort EType_PNT = 0x8892;

        /// <summary>
        /// Upper bound on characters copied from a received type-of-station or name-of-station
        /// block; longer values are cut to this length.
        /// </summary>
        private const byte MAX_NAME_SIZE = 240;

        /// <summary>
        /// Transaction ID written big-endian into each request and incremented right after, so
        /// consecutive requests from one instance carry consecutive XIDs; in C#'s default unchecked
        /// context it wraps to 0 after 0xFFFFFFFF.
        /// </summary>
        private UInt32 cur_xid = 0x04000011;

        /// <summary>
        /// Sender MAC of the last received frame as uppercase hex with colons; src_mac_b holds the
        /// same six bytes in raw form.
        /// </summary>
        public string src_mac = "";
        public byte[] src_mac_b;

        /// <summary>
        /// Destination MAC of the last received frame, in the same format as src_mac; req_handle's
        /// parameter of the same name shadows this field.
        /// </summary>
        public string dst_mac = "";

        /// <summary>
        /// Station type and name text from the last Identify response, empty when that frame
        /// carried no such block.
        /// </summary>
        public string typeofstation = "";
        public string nameofstation = "";

        /// <summary>
        /// Dotted-decimal IP, mask and gateway from the last Identify response, each with a
        /// four-byte raw copy in the matching _b array; recv_handle clears the strings on every
        /// call, but the byte arrays keep their earlier contents.
        /// </summary>
        public string ip_addr = "";
        public byte[] ip_addr_b;        

        public string mask_addr = "";
        public byte[] mask_addr_b;

        public string gateway_addr = "";
        public byte[] gateway_addr_b;                

        /// <summary>
        /// Choose the BlockInfo word of Set requests: true writes 0x0001 and false writes 0x0000.
        /// Both start as false.
        /// </summary>
        private bool Set_IP_Permanent;
        private bool Set_Name_Permanent;

        /// <summary>
        /// Source MAC written into every built request; it stays all zero until SetLocalMacAddress
        /// is called.
        /// </summary>
        public byte[] local_mac_b;

        /// <summary>
        /// Allocates the fixed-size buffers so the parsers can index them directly: six bytes per
        /// MAC and four per IPv4 value.
        /// </summary>
        public Layer2()
        {
            src_mac_b = new byte[6];
            local_mac_b = new byte[6];

            ip_addr_b = new byte[4];
            mask_addr_b = new byte[4];
            gateway_addr_b = new byte[4];
        }

        /// <summary>
        /// Copies the first six bytes of mac into the class's own array, so later changes to the
        /// caller's array have no effect; an array shorter than six throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetLocalMacAddress(byte[] mac)
        {
            for (int i = 0; i < 6; i ++ )
                local_mac_b[i] = mac[i];
        }

        public void Permanent_IP(bool ipmode)
        {
            Set_IP_Permanent = ipmode;
        }

        public void Permanent_Name(bool namemode)
        {
            Set_Name_Permanent = namemode;
        }

        /// <summary>
        /// Writes one request frame into packet and returns its length: arg 0 builds an
        /// Identify-all multicast, arg 1 a Set of the station name, and arg 2 a Set of IP, mask and
        /// gateway. Any other arg writes nothing and returns 0. dst_mac needs six bytes; ip, mask
        /// and gateway need four each. packet must hold the whole frame, for example 82 bytes for a
        /// 40-character name.
        /// </summary>
        public int req_handle(int arg, byte[] dst_mac, byte[] ip, byte[] mask, byte[] gateway, string name, ref byte[] packet)
        {
            int pkt_pos = 0;
            int i;
            int length;

            switch (arg)
            {
                //FIdentify
                case 0:
                    packet[pkt_pos++] = 0x01; // DstMacAddr: PROFINET-IO-DEVICE
                    packet[pkt_pos++] = 0x0E;
                    packet[pkt_pos++] = 0xCF;
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    packet[pkt_pos++] = local_mac_b[0]; // SrcMacAddr
                    packet[pkt_pos++] = local_mac_b[1];
                    packet[pkt_pos++] = local_mac_b[2];
                    packet[pkt_pos++] = local_mac_b[3];
                    packet[pkt_pos++] = local_mac_b[4];
                    packet[pkt_pos++] = local_mac_b[5];

                    // 802.1Q
                    packet[pkt_pos++] = 0x81;
                    packet[pkt_pos++] = 0x00;
                    // Tag control information 0x0000 after the 0x8100 tag type: priority 0, VLAN
                    // ID 0.
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    //Ethertype: PNT-DCP
                    packet[pkt_pos++] = 0x88;
                    packet[pkt_pos++] = 0x92;

                    // FrameID:
                    packet[pkt_pos++] = 0xfe;
                    packet[pkt_pos++] = 0xfe;

                    // ServiceID: Identify
                    packet[pkt_pos++] = 0x05;

                    // ServiceType: Request
                    packet[pkt_pos++] = 0x00;

                    // XID
                    packet[pkt_pos++] = (byte)(cur_xid >> 24);
                    packet[pkt_pos++] = (byte)(cur_xid >> 16);
                    packet[pkt_pos++] = (byte)(cur_xid >> 8);
                    packet[pkt_pos++] = (byte)(cur_xid);							
                        // The counter moves on right after being written, so the next request of
                        // any kind gets a new XID.
                        cur_xid ++;

                    //ResponseDelay
                    packet[pkt_pos++] = 0x01;
                    packet[pkt_pos++] = 0x00;

                    //DCPDataLength
                    packet[pkt_pos++] = 0x00;
                    // Four bytes of DCP data follow: the single block header and its zero length.
                    packet[pkt_pos++] = 0x04;

                    //BlockHeader: All
                    packet[pkt_pos++] = 0xff;
                    packet[pkt_pos++] = 0xff;

                    //BlockLength
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    // Pads to 60 bytes, the minimum Ethernet frame length without the checksum;
                    // the Identify frame ends at byte 34, so bytes 34 to 59 are zeroed.
                    for (; pkt_pos < 60; )
                    {
                        packet[pkt_pos++] = 0;
                    }                  
                    break;

                //FSet
                case 1:
                    // A null target MAC or name returns length 0 before anything is written and
                    // before cur_xid moves.
                    if (dst_mac == null)
                        return 0;
                    if (name == null)
                        return 0;

                    // Set requests go unicast to the device being configured, unlike the Identify
                    // multicast.
                    packet[pkt_pos++] = dst_mac[0]; // DstMacAddr: PROFINET-IO-DEVICE
                    packet[pkt_pos++] = dst_mac[1];
                    packet[pkt_pos++] = dst_mac[2];
                    packet[pkt_pos++] = dst_mac[3];
                    packet[pkt_pos++] = dst_mac[4];
                    packet[pkt_pos++] = dst_mac[5];

                    packet[pkt_pos++] = local_mac_b[0]; // SrcMacAddr
                    packet[pkt_pos++] = local_mac_b[1];
                    packet[pkt_pos++] = local_mac_b[2];
                    packet[pkt_pos++] = local_mac_b[3];
                    packet[pkt_pos++] = local_mac_b[4];
                    packet[pkt_pos++] = local_mac_b[5];

                    packet[pkt_pos++] = 0x81;
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    //Ethertype: PNT-DCP
                    packet[pkt_pos++] = 0x88;
                    packet[pkt_pos++] = 0x92;

                    // FrameID:
                    packet[pkt_pos++] = 0xfe;
                    packet[pkt_pos++] = 0xfd;

                    // ServiceID: Set
                    packet[pkt_pos++] = 0x04;

                    // ServiceType: Request
                    packet[pkt_pos++] = 0x00;

                    // XID
                    packet[pkt_pos++] = (byte)(cur_xid >> 24);
                    packet[pkt_pos++] = (byte)(cur_xid >> 16);
                    packet[pkt_pos++] = (byte)(cur_xid >> 8);
                    packet[pkt_pos++] = (byte)(cur_xid);								
                        cur_xid ++;

                    //ResponseDelay
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;
                    //DCPDataLength

                    length = 6 + name.Length + (name.Length % 2) + 6;
                    // Only the low 16 bits are stored, high byte first.
                    packet[pkt_pos++] = (byte)(length >> 8);
                    packet[pkt_pos++] = (byte)(length);

                    //BlockHeader: Device / NameOfStation
                    packet[pkt_pos++] = 0x02;
                    packet[pkt_pos++] = 0x02;

                    //BlockLength                    
                    length = 2 + name.Length;
                    packet[pkt_pos++] = (byte)(length >> 8);
                    packet[pkt_pos++] = (byte)(length);

                    //BlockInfo
                    if (Set_Name_Permanent)
                    {
                        packet[pkt_pos++] = 0x00;
                        packet[pkt_pos++] = 0x01;
                    }
                    else
                    {
                        packet[pkt_pos++] = 0x00;
                        packet[pkt_pos++] = 0x00;
                    }
                    for (i = 0; i < name.Length; i++)
                    {
                        // Each character is written as its low byte, one byte per character.
                        packet[pkt_pos++] = (byte)name[i];
                    }
                    // An odd-length name is padded to an even block length.
                    if (name.Length % 2 != 0)
                        packet[pkt_pos++] = 0x00;

                    //BlockHeader: Control
                    packet[pkt_pos++] = 0x05;
                    packet[pkt_pos++] = 0x02;

                    //BlockLength                    
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x02;

                    // Zero value bytes of the Control block; together with its header they are the
                    // last 6 bytes counted in DCPDataLength. For "abc" the frame ends at byte 46
                    // and is then padded to 60.
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    for (; pkt_pos < 60; )
                    {
                        packet[pkt_pos++] = 0;
                    }
                    break;

                //FDurable
                case 2:

                    // A null dst_mac or any null address array returns 0 before anything is
                    // written.
                    if (dst_mac == null)
                        return 0;
                    if (ip == null || mask == null || gateway == null)
                        return 0;

                    packet[pkt_pos++] = dst_mac[0]; // DstMacAddr: PROFINET-IO-DEVICE
                    packet[pkt_pos++] = dst_mac[1];
                    packet[pkt_pos++] = dst_mac[2];
                    packet[pkt_pos++] = dst_mac[3];
                    packet[pkt_pos++] = dst_mac[4];
                    packet[pkt_pos++] = dst_mac[5];

                    packet[pkt_pos++] = local_mac_b[0]; // SrcMacAddr
                    packet[pkt_pos++] = local_mac_b[1];
                    packet[pkt_pos++] = local_mac_b[2];
                    packet[pkt_pos++] = local_mac_b[3];
                    packet[pkt_pos++] = local_mac_b[4];
                    packet[pkt_pos++] = local_mac_b[5];

                    packet[pkt_pos++] = 0x81;
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    //Ethertype: PNT-DCP
                    packet[pkt_pos++] = 0x88;
                    packet[pkt_pos++] = 0x92;

                    // FrameID:
                    packet[pkt_pos++] = 0xfe;
                    packet[pkt_pos++] = 0xfd;

                    // ServiceID: Set
                    packet[pkt_pos++] = 0x04;

                    // ServiceType: Request
                    packet[pkt_pos++] = 0x00;

                    // XID
                    packet[pkt_pos++] = (byte)(cur_xid >> 24);
                    packet[pkt_pos++] = (byte)(cur_xid >> 16);
                    packet[pkt_pos++] = (byte)(cur_xid >> 8);
                    packet[pkt_pos++] = (byte)(cur_xid);								
                        cur_xid ++;

                    //ResponseDelay
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    //DCPDataLength
                    packet[pkt_pos++] = 0x00;
                    // 0x18 = 24 bytes: the 4-byte IP block header plus 14 value bytes, then the
                    // 6-byte Control block.
                    packet[pkt_pos++] = 0x18;

                    //BlockHeader: IP / IP parameter
                    packet[pkt_pos++] = 0x01;
                    packet[pkt_pos++] = 0x02;

                    //BlockLength
                    packet[pkt_pos++] = 0x00;
                    // 0x0E = 14: two BlockInfo bytes plus four bytes each for IP, mask and
                    // gateway, which are copied below in index order.
                    packet[pkt_pos++] = 0x0e;

                    //BlockInfo
                    if (Set_IP_Permanent)
                    {
                        packet[pkt_pos++] = 0x00;
                        packet[pkt_pos++] = 0x01;
                    }
                    else
                    {
                        packet[pkt_pos++] = 0x00;
                        packet[pkt_pos++] = 0x00;
                    }                    

                    //IP
                    packet[pkt_pos++] = ip[0];
                    packet[pkt_pos++] = ip[1];
                    packet[pkt_pos++] = ip[2];
                    packet[pkt_pos++] = ip[3];

                    //Mask
                    packet[pkt_pos++] = mask[0];
                    packet[pkt_pos++] = mask[1];
                    packet[pkt_pos++] = mask[2];
                    packet[pkt_pos++] = mask[3];

                    //Gateway
                    packet[pkt_pos++] = gateway[0];
                    packet[pkt_pos++] = gateway[1];
                    packet[pkt_pos++] = gateway[2];
                    packet[pkt_pos++] = gateway[3];

                    //BlockHeader: Control
                    packet[pkt_pos++] = 0x05;
                    packet[pkt_pos++] = 0x02;

                    //BlockLength
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x02;

                    //BlockInfo
                    packet[pkt_pos++] = 0x00;
                    packet[pkt_pos++] = 0x00;

                    // The IP Set frame reaches byte 54 here, so six zero bytes bring it to 60.
                    for (; pkt_pos < 60; )
                    {
                        packet[pkt_pos++] = 0;
                    }
                    break;
            }

            // Bytes written: 60 for every frame that fits in the minimum, more for a name Set
            // whose name has 19 or more characters, and 0 for an unknown arg.
            return pkt_pos;
        }

        /// <summary>
        /// Parses one received frame of len bytes from buf. Returns -1 when the frame is shorter
        /// than the 14-byte Ethernet header (18 with a VLAN tag), or when its EtherType is neither
        /// DCP nor a VLAN tag wrapping DCP; otherwise returns what OnL2PNTData returns. The MAC
        /// fields are filled before the EtherType is checked, so they describe even a frame that is
        /// then rejected.
        /// </summary>
        public int recv_handle( byte[] buf, int len )
        {
            int cur_pos = 0;
            int target_len = 0;            
            ushort ether_type =0;

            // Clears the text results first, so nothing from an earlier frame survives a rejected
            // or partial parse.
            src_mac = "";
            dst_mac = "";

            typeofstation = "";
            nameofstation = "";

            ip_addr = "";
            mask_addr = "";
            gateway_addr = "";

    	    // target_len holds the minimum length needed for the bytes read so far and is passed
    	    // on, so every later check compares len with the running total.
    	    target_len += 14;
            if (len < target_len)
            {
                return -1;
            }                  

            // Builds text such as 0A:0B:0C:0D:0E:0F: uppercase hex pairs joined by colons.
            dst_mac = buf[cur_pos].ToString("X2") + ":"; cur_pos++;  //0-5
            dst_mac = dst_mac + buf[cur_pos].ToString("X2") + ":"; cur_pos++;
            dst_mac = dst_mac + buf[cur_pos].ToString("X2") + ":"; cur_pos++;
            dst_mac = dst_mac + buf[cur_pos].ToString("X2") + ":"; cur_pos++;
            dst_mac = dst_mac + buf[cur_pos].ToString("X2") + ":"; cur_pos++;
            dst_mac = dst_mac + buf[cur_pos].ToString("X2"); cur_pos++;

            src_mac = buf[cur_pos].ToString("X2") + ":";  //6-11
            src_mac_b[0] = buf[cur_pos]; cur_pos++;

            src_mac = src_mac + buf[cur_pos].ToString("X2") + ":";
            src_mac_b[1] = buf[cur_pos]; cur_pos++;
            src_mac = src_mac + buf[cur_pos].ToString("X2") + ":";
            src_mac_b[2] = buf[cur_pos]; cur_pos++;
            src_mac = src_mac + buf[cur_pos].ToString("X2") + ":";
            src_mac_b[3] = buf[cur_pos]; cur_pos++;
            src_mac = src_mac + buf[cur_pos].ToString("X2") + ":";
            src_mac_b[4] = buf[cur_pos]; cur_pos++;
            src_mac = src_mac + buf[cur_pos].ToString("X2");
            src_mac_b[5] = buf[cur_pos]; cur_pos++;

            // C# evaluates the operands left to right, so the first byte read becomes the high
            // byte; cur_pos ends at 14.
            ether_type = (ushort)(buf[cur_pos++] << 8 | buf[cur_pos++]); //12-13

            if (ether_type == EType_TCI)
            {
                /////////Layer2DCP::ReceiveIpWithTci///////////
                    target_len += 4;
                    // A tagged frame needs 4 more bytes: the 2-byte TCI, skipped below without
                    // being inspected, and the inner EtherType.
                    if (len < target_len)
                    {
                        return -1;
                    }

		            cur_pos++;
		            cur_pos++;

                    // Only DCP is accepted inside the tag, and the DCP data then starts at offset
                    // 18 instead of 14.
                    ether_type = (ushort)(buf[cur_pos++] << 8 | buf[cur_pos++]);
                    if (ether_type != EType_PNT)
                        return -1;

                    /////////Layer2DCP::OnL2PNTData///////////
                    return OnL2PNTData(buf, len, cur_pos, target_len);
            }
            else if (ether_type == EType_PNT)
            {
                /////////Layer2DCP::OnL2PNTData///////////
                return OnL2PNTData(buf, len, cur_pos, target_len);
            }
            else
                return -1;
        }

       
        /// <summary>
        /// Decodes the DCP part starting at cur_pos, with target_len the bytes already required.
        /// Returns -2 for data that is too short, for requests, and for unhandled frame or service
        /// IDs. For a Set response it returns 2, 1 or 255 at the first Control/Response block with
        /// zero status for IP/0x02, Device/0x02 or Control/0x02, and 0 otherwise. For an Identify
        /// response it stores the IP and station fields and returns 0.
        /// </summary>
        private int OnL2PNTData(byte[] buf, int len, int cur_pos, int target_len)
        {
            BLOCK_HEAD Block = new BLOCK_HEAD();
            // Scratch buffers sized to the copy limit, so the copy loops stay within them.
            char[] cfg_name = new char[MAX_NAME_SIZE];
            char[] cfg_type = new char[MAX_NAME_SIZE];

            ushort frame_id, data_length, block_length;
            int j;
            int k;
            byte sid;           
            byte stype;          
            UInt32 xid;
            byte padding;
            byte status = 0xFF;
    
            // The frame ID needs two bytes.
            target_len += 2;
            if (len < target_len)
            {
                return -2;
            }
        
            //FrameId
            frame_id = (ushort)(buf[cur_pos++] << 8 | buf[cur_pos++]);

            // Only the Set and Identify response IDs are decoded; 0xFE01, 0xFEFE (the ID
            // req_handle uses for Identify requests) and any other ID end in -2.
            switch (frame_id)
            {
                //FSet response
                case 0xFEFD:
                    // 10 bytes: ServiceID, ServiceType, 4-byte XID, 2-byte ResponseDelay and
                    // 2-byte DCPDataLength.
                    target_len += 10;
                    if (len < target_len)
                    {
                        return -2;
                    }

                    sid = buf[cur_pos++];

                    // ServiceID: Set
                    if (sid == 0x04)
                    {
                        // Requests and unknown service types break out and end in -2; only
                        // responses are parsed.
                        stype = buf[cur_pos++];
                        switch (stype)
                        {
                            // ServiceType: Request
                            case 0x00:
                                break;

                            // ServiceType: Response
                            case 0x01:
                                // XID assembled big-endian, first byte most significant.
                                xid = buf[cur_pos++];
                                xid = xid << 8 | buf[cur_pos++];
                                xid = xid << 8 | buf[cur_pos++];
                                xid = xid << 8 | buf[cur_pos++];

                                // Skips the two ResponseDelay bytes.
                                cur_pos++;
                                cur_pos++;
                                // The loop below is bounded by len rather than by this value, so
                                // zero padding after the blocks is read as empty blocks of length
                                // 0; a remainder of 1 to 3 bytes fails the 4-byte header check and
                                // gives -2.
                                data_length = buf[cur_pos++];
                                data_length = (ushort)(data_length << 8 | buf[cur_pos++]);

                                while (cur_pos < len)
                                {
                                    target_len += 4;
                                    if (len < target_len)
                                    {
                                        return -2;
                                    }
                                    Block.Option = buf[cur_pos++];
                                    Block.SubOption = buf[cur_pos++];
                                    block_length = buf[cur_pos++];
                                    block_length = (ushort)(block_length << 8 | buf[cur_pos++]);

                                    // Pads to an even total: 4 + block_length is odd exactly when
                                    // block_length is odd, so a 5-byte block gets 1 pad byte and
                                    // the next header starts 6 bytes after this block's value.
                                    if (((block_length + 4) % 2) == 1)
                                        padding = 1;
                                    else
                                        padding = 0;

                                    // The whole value and its pad byte must lie within len before
                                    // any of it is read.
                                    target_len += block_length + padding;
                                    if (len < target_len)
                                    {
                                        return -2;
                                    }
                                    // j walks inside the block value while cur_pos stays at its
                                    // start, so the skip at the loop end does not depend on how
                                    // much was read.
                                    j = cur_pos;

                                    // Control / Response
                                    if (Block.Option == 0x05 && Block.SubOption == 0x04)
                                    {
                                        // A Control/Response value starts with the option and
                                        // suboption of the block being answered, then a status
                                        // byte. A zero status with a known pair returns at once;
                                        // any other status or pair moves on to the next block.
                                        switch (buf[j++])
                                        {
                                            // IP
                                            case 0x01:
                                                if (buf[j++] == 0x02)
                                                {
                                                    status = buf[j++];
                                                    if (status == 0)
                                                        return 2;
                                                }
                                                break;

                                            // Device
                                            case 0x02:
                                                if (buf[j++] == 0x02)
                                                {
                                                    status = buf[j++];
                                                    if (status == 0)
                                                        return 1;
                                                }
                                                break;

                                            // Control
                                            case 0x05:
                                                if (buf[j++] == 0x02)
                                                {
                                                    status = buf[j++];
                                                    if (status == 0)
                                                        return 255;
                                                }
                                                break;
                                        }
                                    }
                                    cur_pos += (block_length + padding);
                                }
                                // Reached when no block reported zero status for a known pair,
                                // including a response with no blocks.
                                return 0;
                        }
                    }
                    break;

                //FIdentify response
                case 0xFEFF:
                    target_len += 10;
                    if (len < target_len)
                    {
                        return -2;
                    }

                    sid = buf[cur_pos++];

                    // ServiceID: Identify
                    if (sid == 0x05)
                    {
                        stype = buf[cur_pos++];
                        switch (stype)
                        {
                            // ServiceType: Request
                            case 0x00:
                                break;

                            // ServiceType: Response
                            case 0x01:
                                xid = buf[cur_pos++];
                                xid = xid << 8 | buf[cur_pos++];
                                xid = xid << 8 | buf[cur_pos++];
                                xid = xid << 8 | buf[cur_pos++];

                                cur_pos++;
                                cur_pos++;
                                data_length = buf[cur_pos++];
                                data_length = (ushort)(data_length << 8 | buf[cur_pos++]);

                                // The same block walk as for Set responses, with the advance in
                                // the for header; block_length and padding are assigned in the
                                // body before the first advance runs.
                                for (; cur_pos < len; cur_pos += (block_length + padding))
                                {
                                    target_len += 4;
                                    if (len < target_len)
                                    {
                                        return -2;
                                    }
                                    Block.Option = buf[cur_pos++];
                                    Block.SubOption = buf[cur_pos++];
                                    block_length = buf[cur_pos++];
                                    block_length = (ushort)(block_length << 8 | buf[cur_pos++]);

                                    if (((block_length + 4) % 2) == 1)
                                        padding = 1;
                                    else
                                        padding = 0;

                                    target_len += block_length + padding;
                                    if (len < target_len)
                                    {
                                        return -2;
                                    }
                                    j = cur_pos;

                                    // Blocks other than IP parameter, type of station and name of
                                    // station are skipped, and a repeated block overwrites the
                                    // earlier values.
                                    switch (Block.Option)
                                    {
                                        // IP
                                        case 0x01:
                                            // IP parameter
                                            if (Block.SubOption == 0x02)
                                            {
                                                // Skips the 2-byte BlockInfo, then reads 12 bytes:
                                                // IP, mask and gateway, four each, each joined as
                                                // dotted decimal.
                                                j += 1;
                                                j += 1;
                                                ip_addr_b[0] = buf[j++];
                                                ip_addr_b[1] = buf[j++];
                                                ip_addr_b[2] = buf[j++];
                                                ip_addr_b[3] = buf[j++];
                                                ip_addr = "" + ip_addr_b[0] + "." + ip_addr_b[1] + "." + ip_addr_b[2] + "." + ip_addr_b[3];

                                                mask_addr_b[0] = buf[j++];
                                                mask_addr_b[1] = buf[j++];
                                                mask_addr_b[2] = buf[j++];
                                                mask_addr_b[3] = buf[j++];
                                                mask_addr = "" + mask_addr_b[0] + "." + mask_addr_b[1] + "." + mask_addr_b[2] + "." + mask_addr_b[3];

                                                gateway_addr_b[0] = buf[j++];
                                                gateway_addr_b[1] = buf[j++];
                                                gateway_addr_b[2] = buf[j++];
                                                gateway_addr_b[3] = buf[j++];
                                                gateway_addr = "" + gateway_addr_b[0] + "." + gateway_addr_b[1] + "." + gateway_addr_b[2] + "." + gateway_addr_b[3];
                                            }
                                            break;

                                        // Device
                                        case 0x02:
                                            switch (Block.SubOption)
                                            {
                                                // Type of station
                                                case 0x01:
                                                    j += 1;
                                                    j += 1;
                                                    // Copies block_length - 2 bytes (the value minus
                                                    // BlockInfo), at most MAX_NAME_SIZE, widening each
                                                    // byte to one char; a 9-byte block yields a
                                                    // 7-character type, and a block_length under 2 gives
                                                    // an empty string.
                                                    for (k = 0; k < (block_length - 2) && k < MAX_NAME_SIZE; k++)
                                                    {
                                                        cfg_type[k] = (char)buf[j++];
                                                    }
                                                    typeofstation = new string(cfg_type, 0, k);
                                                    break;

                                                // Name of station
                                                case 0x02:
                                                    j += 1;
                                                    j += 1;
                                                    // Same copy rule for the name. Values stored here
                                                    // persist even if a later block fails a length check
                                                    // and -2 is returned.
                                                    for (k = 0; k < (block_length - 2) && k < MAX_NAME_SIZE; k++)
                                                    {
                                                        cfg_name[k] = (char)buf[j++];
                                                    }
                                                    nameofstation = new string(cfg_name, 0, k);
                                                    break;
                                            }
                                            break;
                                    }
                                }
                                // Reached when the last block ends exactly at len.
                                return 0;
                        }
                    }
                    break;

                case 0xFE01:
                    break;

                case 0xFEFE:
                    break;
            }

            // Shared failure result for every unmatched frame ID, service ID or service type.
            return -2;
        }
    }
}
