/*
 * Block header fields plus IP, Mask and Gateway held as byte-array references.
 */
using System;

public struct IPBLOCK
{
    public byte Option;
    public byte SubOption;
    public UInt16 BlockLength;
    public UInt16 BlockInfo;
    public byte[] IP;
    public byte[] Mask;
    public byte[] Gateway;
}
