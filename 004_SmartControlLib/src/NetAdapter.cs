/*
 * Holds one network adapter's description, IPv4 address, MAC address and card-type text, and
 * formats them as one display string.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;
namespace SmartControlLib
{
    public class NetAdapter
    {
        public string NetAdapterDescription { get; set; }
        public string NetAdapterMacAddress { get; set; }
        public string NetAdapterIpv4 { get; set; }
        public string fCardType { get; set; }

        /// <summary>
        /// Description comes first, then IPv4 in parentheses, MAC in brackets, and the card type
        /// appended.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}({1})[{2}]{3}", this.NetAdapterDescription, this.NetAdapterIpv4, this.NetAdapterMacAddress, this.fCardType);
        }

    }
}
