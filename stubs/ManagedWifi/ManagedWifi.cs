// Stand-in for ManagedWifi, the managed wrapper of the Windows Native Wifi (WLAN) API, which cannot be
// had here. Holds only what GartaTia's GetCurrentAPAddress calls: a scan finds no access point and the
// current connection is an empty WifiAp (BSSIDMac "").
using System.Collections.Generic;

namespace ManagedWifi
{
    public class WifiAp
    {
        public string BSSIDMac = "";
    }

    public class WifiAps
    {
        public List<WifiAp> Apssids = new List<WifiAp>();

        public void ScanAP()
        {
        }

        public WifiAp GetCurrentConnection()
        {
            return Apssids.Count > 0 ? Apssids[0] : new WifiAp();
        }
    }
}
