namespace GpsReceiver.Struct
{
    /// <summary>
    /// Member order matches the GGA quality digits 0 to 8.
    /// </summary>
    public enum FixQuality
    {
        Invalid,
        GPS,
        DGPS,       // DIfferential GPS --> SBAS = 3D
        PPS,        // Precise Position Service OS, Precise Positioning Service
        RealTimeKinematic,
        FloatRTK,
        Estimated,
        ManualInputMode,
        SimulationMode
    }
}
