/*
 * Plain pair of a serial port name and a baud rate, with no behavior.
 */
namespace GpsReceiver.Data
{
    public class GpsPort
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
    }
}
