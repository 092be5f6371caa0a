/*
 * Describes one network card. The IP and MAC are kept both as byte arrays and as strings, next to
 * a name, cardinfo text and ConnectionName.
 */
namespace profinet_qc
{
    public struct IPAddressInfo
    {
        public byte[] ipaddr;                  //网卡IP 4个字节
        public byte[] macaddr;                 //网卡MAC 6个字节
        public string name;
        public string ipaddrStr;
        public string macaddrStr;
        public string cardinfo;
        public string ConnectionName;
    }
}
