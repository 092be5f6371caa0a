/// <summary>
/// Holds three single-byte fields: Enable, Option and SubOption.
/// </summary>
public struct BLOCK_HEAD
{
    public byte Enable;
    public byte Option;
    public byte SubOption;
}
