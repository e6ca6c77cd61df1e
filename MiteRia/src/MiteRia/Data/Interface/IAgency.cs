/*
 * Describes an agency with its location, ringtones, page groups, shift, assignments, the alerts
 * held under it, and a chat notification mode. StorageAccess persists agencies and searches their
 * Alerts for alert lookups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IAgency : INotifyBase
    {
        Int32 Id { get; set; }
        String Name { get; set; } // Actually a description... the Unit name. 
        Single Latitude { get; set; }
        Single Longitude { get; set; }
        ICyvatiaCoordinate Coordinate { get; set; }
        String SelectedRingtone { get; set; }
        String Sound { get; set; }
        List<IPagegroup> Pagegroups { get; set; }
        Boolean Lock_Pagegroups { get; set; }
        String Shift { get; set; }
        Boolean Lock_Shift { get; set; }
        Int32 Previous_Shift { get; set; }
        List<String> Response_Vocabulary { get; set; }
        Int32 Default_Pagegroup_Id { get; set; }
        List<String> Capabilities { get; set; }
        ObservableCollection<IAlert> Alerts { get; set; }
        ObservableCollection<IAssignment> Assignments { get; set; }
        IAssignment CurrentAssignment { get; set; }
        /// <summary>
        /// SendAlerts, CreateMarkers and ChatEnabled have only getters, so implementations compute
        /// them rather than accept assignment.
        /// </summary>
        Boolean SendAlerts { get; }
        Boolean CreateMarkers { get; }
        Boolean ChatEnabled { get; }
        Boolean OverrideSilent { get; set; }
        Boolean AlertsShouldBeVisible { get; set; }
        ChatNotificationModes ChatNotificationMode { get; set; }
    }

    /// <summary>
    /// NULL is a member name, distinct from a null reference. Being first, it has the value 0 and
    /// is the enum's default.
    /// </summary>
    public enum ChatNotificationModes
    {
        NULL,
        NONE,
        OPEN,
        CLOSED,
    }
}
