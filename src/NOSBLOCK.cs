/*
 * Same field layout as MANBLOCK: two byte codes, two 16-bit fields, Padding.
 */
using System;

public struct NOSBLOCK
{
    public byte Option;
    public byte SubOption;
    public UInt16 BlockLength;
    public UInt16 BlockInfo;
    public byte Padding;
}
