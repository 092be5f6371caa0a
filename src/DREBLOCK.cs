/*
 * Two byte codes, 16-bit BlockLength and BlockInfo, then a DeviceRole byte.
 */
using System;

public struct DREBLOCK
{
    public byte Option;
    public byte SubOption;
    public UInt16 BlockLength;
    public UInt16 BlockInfo;
    public byte DeviceRole;
}
