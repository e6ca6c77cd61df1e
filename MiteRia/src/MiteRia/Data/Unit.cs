namespace MiteRia.Data
{
    /// <summary>
    /// Not a NotifyBase. Changing a field on a shared instance raises no event; only replacing
    /// Device.Unit notifies.
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Icon file name without ".png"
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// in_service, out_of_service or out_of_service_available
        /// </summary>
        public string ServiceStatus { get; set; }
    }
}
