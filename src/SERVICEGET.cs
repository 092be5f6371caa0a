/// <summary>
/// Wraps one array of GBLOCK entries, which is null until it is assigned.
/// </summary>
public struct SERVICEGET
{
    public GBLOCK[] Block;
}
