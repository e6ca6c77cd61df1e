/*
 * Declares position tracking. GetCurrentCoordinates synchronously returns a coordinate wrapped in
 * an IStatusResponse, and two settable handler slots carry position updates and bearing updates.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.StatusResponse;
using System;

namespace MiteRia.Model.Interface
{
    public interface IPositionModel
    {
        EventHandler<A91EventArgs> PositionUpdateEvent { get; set; }
        EventHandler<A91EventArgs> BearingUpdateEvent { get; set; }
        IStatusResponse<ICyvatiaCoordinate> GetCurrentCoordinates();
        void CheckLocationCallback(object sender, object e);
        void PostCoordinateUpdate();
        void PostBearingUpdate();
        /// <summary>
        /// The flag and coordinate have the same types that IDeviceSettingsModel stores for the
        /// default coordinate.
        /// </summary>
        void UpdateDefaultCoordinate(bool useDefaultCoordinate, ICyvatiaCoordinate defaultCoordinate);
    }
}
