/*
 * Enable byte first, then the usual block header fields and a Padding byte.
 */
using System;

public struct GBLOCK
{
    public byte Enable;
    public byte Option;
    public byte SubOption;
    public UInt16 BlockLength;
    public UInt16 BlockInfo;
    public byte Padding;
}
