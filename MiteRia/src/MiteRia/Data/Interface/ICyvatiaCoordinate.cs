/*
 * Describes a geographic point with StandardFloat latitude, longitude and accuracy, plus address
 * fields. IsValid lets callers check the point before use, and its rules are left to
 * implementations.
 */
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface ICyvatiaCoordinate : INotifyBase
    {
        StandardFloat Latitude { get; set; }
        StandardFloat Longitude { get; set; }
        StandardFloat Accuracy { get; set; }
        string AddressLine { get; set; }
        string City { get; set; }
        string State { get; set; }
        string County { get; set; }
        string Country { get; set; }
        string CountryCode { get; set; }
        string PostalCode { get; set; }
        bool IsValid();
    }
}
