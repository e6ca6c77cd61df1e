/*
 * Describes one alert: its ids, owning agency as an Int32 id rather than a reference, address and
 * coordinates, free-text fields, ringtone, read state and responses. StorageAccess finds alerts by
 * Id inside the agencies that hold them.
 */
using System;
using System.Collections.Generic;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IAlert : INotifyBase
    {
        Int32 Id { get; set; }
        Int32 MessageId { get; set; }
        Int32 Agency { get; set; }
        String Description { get; set; }
        String Address { get; set; }
        String City { get; set; }
        String State { get; set; }
        Single Latitude { get; set; }
        Single Longitude { get; set; }
        ICyvatiaCoordinate Coordinate { get; set; }
        String Cross_Street { get; set; }
        String CAD_Code { get; set; }
        String Map_Code { get; set; }
        String Units { get; set; }
        List<Int32> UnitsIds { get; set; }
        String Details { get; set; }
        String Place { get; set; }
        String Priority { get; set; }
        String Unit { get; set; }
        /// <summary>
        /// There are two time fields: Timestamp is an Int32 and Received is a DateTime.
        /// ReceivedMilitary has only a getter.
        /// </summary>
        Int32 Timestamp { get; set; }
        String Source { get; set; }
        String Body { get; set; }
        Boolean TriggerRingtone { get; set; }
        String Ringtone { get; set; }
        DateTime Received { get; set; }
        String ReceivedMilitary { get; }
        String Charset { get; set; }
        Boolean Read { get; set; }
        List<IExternalData> External_Data { get; set; }
        IActionResponse Response { get; set; }
        /// <summary>
        /// AllResponses and AllResponseTimes are both keyed by Int32, so an entry in one can be
        /// matched to the other by key.
        /// </summary>
        Dictionary<Int32,String> AllResponses { get; set; }
        Dictionary<Int32, DateTime> AllResponseTimes { get; set; }
        Boolean ReceivedFromGetAllVolatileData { get; set; }
        Boolean Non_Emergency { get; set; }
    }
}
