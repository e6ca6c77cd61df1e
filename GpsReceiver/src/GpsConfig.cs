/*
 * Plain settable values with no logic: an auto-scan flag, a baud rate, a port, and a separately
 * enabled second port with its URL.
 */
namespace GpsReceiver
{
    public class GpsConfig
    {
        public bool AutoScan { get; set; }

        public int BaudRate { get; set; }

        public string ComPort { get; set; }

        public bool CradlePointEnabled { get; set; }

        public string CradlePointPort { get; set; }

        public string CradlePointURL { get; set; }
    }
}
