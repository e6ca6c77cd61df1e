/*
 * Declares the contract for a device record: identity, its latest alert response and agency, its
 * position with a timestamp and expiry, its per-agency memberships, and the fields used to draw
 * its map icon. It inherits INotifyPropertyChanged for binding and IEditableObject, whose
 * BeginEdit, CancelEdit and EndEdit let an editor stage changes and roll them back. Besides the
 * inherited members, its only methods are IsExpired, Equals, Copy and GetMembership.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IDevice : INotifyBase, INotifyPropertyChanged, IEditableObject
    {
        int Id { get; set; }
        string Name { get; set; }
        string MostRecentActionResponse { get; set; }
        int MostRecentAlert { get; set; }
        /// <summary>
        /// Each time appears twice, once as an int field and once as a DateTime, and the interface
        /// does not tie the two of a pair together.
        /// </summary>
        int MostRecentResponse_UnixTimeStamp { get; set; }
        DateTime MostRecentResponseTime { get; set; }
        int MostRecentAgency { get; set; }
        int CurrentAgencyContext { get; set; }
        ICyvatiaCoordinate Coordinate { get; set; }
        float Latitude { get; set; }
        float Longitude { get; set; }
        int Position_UnixTimeStamp { get; set; }
        DateTime PositionTime { get; set; }
        int PositionExpiration_UnixTimeStamp { get; set; }
        DateTime PositionExpiration { get; set; }
        bool IsExpired();
        ObservableCollection<IMembership> Memberships { get; set; }
        IMembership CurrentMembershipContext { get; }
        string CurrentIconColor { get; set; }
        string CurrentDeviceName { get; set; }
        string CurrentIconFileName { get; set; }
        bool Selected { get; set; }
        Unit Unit { get; set; }
        bool IsUnit { get; }

        bool Equals(IDevice d);
        IDevice Copy();
        IMembership GetMembership(int agencyId);
    }
}
