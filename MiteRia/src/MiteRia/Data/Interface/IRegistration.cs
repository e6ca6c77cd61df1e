/*
 * Declares a registration result with a Valid flag, string ids, version, platform, agencies and a
 * list of longs for unread messages. Unlike its neighbours, it has no change notification.
 */
using System.Collections.Generic;

namespace MiteRia.Data.Interface
{
    public interface IRegistration
    {
        bool Valid { get; set; }
        string Device_Id { get; set; }
        string User_Id { get; set; }
        string Version { get; set; }
        string Platform { get; set; }
        List<IAgency> Agencies { get; set; }
        List<long> Unread_Messages { get; set; }
    }
}
