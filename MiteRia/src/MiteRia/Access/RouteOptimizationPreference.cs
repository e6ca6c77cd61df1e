/*
 * Lists what route optimization can favor: distance, time, or time with traffic.
 */
namespace MiteRia.Access
{
    public enum RouteOptimizationPreference
    {
        Distance,
        Time,
        TimeWithTraffic
    }
}
