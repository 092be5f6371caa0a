/*
 * Two byte codes, then four 16-bit fields ending with VID and DID.
 */
using System;

public struct DIDBLOCK
{
    public byte Option;
    public byte SubOption;
    public UInt16 BlockLength;
    public UInt16 BlockInfo;
    public UInt16 VID;
    public UInt16 DID;
}
