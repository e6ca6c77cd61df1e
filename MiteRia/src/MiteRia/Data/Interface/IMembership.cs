/*
 * Declares a device-in-agency record, keyed by the Device and Agency ints, with the name, icon,
 * assignment and duty flags that apply within that agency.
 */
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IMembership : INotifyBase
    {
        int Device { get; set; }
        int Agency { get; set; }
        string AgencyDeviceName { get; set; }
        string IconColor { get; set; }
        string IconFileName { get; set; }
        string Assignment { get; set; }
        bool AssignmentOverride { get; set; }
        bool OnDuty { get; set; }

        bool Equals(IMembership m);
    }
}
