/*
 * A header with 16-bit Type and Index fields and a signed 32-bit Size.
 */
namespace profinet_qc
{
    using System;

    public struct PacketHeader
    {
        public ushort Type;
        
        public ushort Index;
        
        public int Size;
    }
}
