/*
 * A value type made of eleven Option/SubOption byte pairs. The first pair comes before the 16-bit
 * BlockLength and BlockInfo fields, and pairs two through eleven follow them in field order.
 */
using System;

    public struct DPTBLOCK
    {
        public byte Option1;
        public byte SubOption1;
        public UInt16 BlockLength;
        public UInt16 BlockInfo;
        public byte Option2;
        public byte SubOption2;
        public byte Option3;
        public byte SubOption3;
        public byte Option4;
        public byte SubOption4;
        public byte Option5;
        public byte SubOption5;
        public byte Option6;
        public byte SubOption6;
        public byte Option7;
        public byte SubOption7;
        public byte Option8;
        public byte SubOption8;
        public byte Option9;
        public byte SubOption9;
        public byte Option10;
        public byte SubOption10;
        public byte Option11;
        public byte SubOption11;
    }
