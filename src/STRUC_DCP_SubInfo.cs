/// <summary>
/// One record per device. Its IP, mask, gateway and MAC are each kept twice, as text and as a byte
/// array (the _b fields), next to the type and name strings.
/// </summary>
public struct STRUC_DCP_SubInfo
{
    public string device_type;
    public string device_name;
    public string device_ip;
    public string device_mask;
    public string device_gateway;
    public string device_mac;
    public byte[] device_ip_b;
    public byte[] device_mask_b;
    public byte[] device_gateway_b;
    public byte[] device_mac_b;
}
