/// <summary>
/// Holds two SBLOCK values, Block and EndBlock, stored by value.
/// </summary>
public struct SERVICESET
{
    public SBLOCK Block;
    public SBLOCK EndBlock;
}
