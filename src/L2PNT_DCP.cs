/*
 * Frame header fields plus one struct each for the Set, Get and Ident services.
 */
using System;

public struct L2PNT_DCP
{
    public UInt16 FrameID;
    public byte ServiceID;
    public byte ServiceType;
    public UInt32 Xid;
    public UInt16 DataLength;
    public SERVICESET Set;
    public SERVICEGET Get;
    public SERVICEIDENT Ident;
}
