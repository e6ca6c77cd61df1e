/*
 * Describes one response action to an alert, with its type, alert, device, and time given both as
 * a Unix stamp and as a DateTime.
 */
using System;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IActionResponse : INotifyBase
    {
        String ActionType { get; set; }
        int AlertId { get; set; }
        int UnixTimeStamp { get; set; }
        DateTime TimeStamp { get; set; }
        int DeviceId { get; set; }

    }
}
