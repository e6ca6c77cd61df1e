/*
 * Declares a map marker location with an Agency int, a name, a description, coordinates, an
 * Expiration int, icon settings and a list of attached IResource items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IMarkerLocation : INotifyBase
    {
        int Id { get; set; }
        int Agency { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Latitude and Longitude are StandardFloat here, while IDevice uses float, and both
        /// interfaces also carry a separate ICyvatiaCoordinate.
        /// </summary>
        StandardFloat Latitude { get; set; }
        StandardFloat Longitude { get; set; }
        int Expiration { get; set; }
        ICyvatiaCoordinate Coordinate { get; set; }
        int Icon_Id { get; set; }
        string Icon_Color { get; set; }
        string Icon_Filename { get; set; }
        List<IResource> Resources { get; set; }
        bool Equals(IMarkerLocation val);
    }
}
