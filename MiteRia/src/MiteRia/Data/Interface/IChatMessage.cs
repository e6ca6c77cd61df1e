/*
 * Describes one chat message in an agency, with the sending device, text, received time, source
 * and message id, plus EditMode and Selected flags.
 */
using System;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IChatMessage : INotifyBase
    {
        IDevice Device { get; set; }
        Int32 Agency { get; set; }
        String Message { get; set; }
        DateTime Received { get; set; }
        String Source { get; set; }
        String MessageId { get; set; }
        Boolean EditMode { get; set; }
        Boolean Selected { get; set; }
    }
}
