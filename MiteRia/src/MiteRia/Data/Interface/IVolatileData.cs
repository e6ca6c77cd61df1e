/*
 * Declares one bundle that holds agencies, devices, action responses, unread message longs and the
 * NAPSDIconsEnabled flag. Unlike the surrounding data interfaces, it has no change notification.
 */
using System.Collections.Generic;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IVolatileData
    {
        List<IAgency> Agencies { get; set; }
        List<IDevice> Devices { get; set; }
        List<IActionResponse> ActionResponses { get; set; }
        List<long> Unread_Messages { get; set; }
        bool NAPSDIconsEnabled { get; set; }
    }
}
