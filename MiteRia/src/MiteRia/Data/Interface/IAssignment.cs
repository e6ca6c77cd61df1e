/*
 * Describes an assignment within an agency, with a string Id, Int32 agency and location ids, and
 * the devices assigned to it.
 */
using System;
using System.Collections.ObjectModel;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IAssignment : INotifyBase
    {
        String Id { get; set; }
        int Agency { get; set; }
        String Title { get; set; }
        String Description { get; set; }
        Int32 LocationId { get; set; }
        Boolean Override { get; set; }
        ObservableCollection<IDevice> Devices { get; set; }
        Boolean HasDevices { get; set; }
    }
}
