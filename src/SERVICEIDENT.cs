/// <summary>
/// Holds one each of NOSBLOCK, DPTBLOCK, MANBLOCK, DIDBLOCK, DREBLOCK and IPBLOCK.
/// </summary>
public struct SERVICEIDENT
{
    public NOSBLOCK NOSBlock;
    public DPTBLOCK DptBlock;
    public MANBLOCK ManBlock;
    public DIDBLOCK DidBlock;
    public DREBLOCK DreBlock;
    public IPBLOCK IPBlock;
}
