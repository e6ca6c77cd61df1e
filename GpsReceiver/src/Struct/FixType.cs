/*
 * Fix dimension states, in order: none, two-dimensional, three-dimensional.
 */
namespace GpsReceiver.Struct
{
    public enum FixType
    {
        NoFix,
        Fix2D,
        Fix3D
    }
}
