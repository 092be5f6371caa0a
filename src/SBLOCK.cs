/*
 * Enable, Option and SubOption1 bytes, a 16-bit BlockLength, then Response, SubOption2, BlockError
 * and Padding bytes.
 */
using System;

    public struct SBLOCK
    {
        public byte Enable ;
        public byte Option ;
        public byte SubOption1 ;
        public UInt16 BlockLength ;
        public byte Response ;
        public byte SubOption2 ;
        public byte BlockError ;
        public byte Padding ;
    }
