/// <summary>
/// Holds one IP and one MAC, each both as a string and as a byte array.
/// </summary>
public struct STRUC_NIC_Info
{
    public string nic_ip;
    public string nic_mac;
    public byte[] nic_ip_b;
    public byte[] nic_mac_b;
}
