using System;
using System.IO;

namespace AaoDcsBridge
{
    /// <summary>
    /// Holds the DCS-BIOS json folder and the network endpoints for the simulator feed.
    /// </summary>
    public class Parameters
    {
        public string dcsDocPath { get; set; }
        public string dcsReceiveIp { get; set; }
        public string dcsSendIp { get; set; }
        public int dcsReceivePort { get; set; }
        public int dcsSendPort { get; set; }

        public Parameters() 
        {
            // Default receive address is a multicast group; default send target is the local host.
            dcsDocPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Saved Games", "DCS", "Scripts", "DCS-BIOS", "doc", "json");
            dcsReceiveIp = "239.255.50.10";
            dcsReceivePort = 5010;
            dcsSendIp = "127.0.0.1";
            dcsSendPort = 7778;
        }
    }
}
