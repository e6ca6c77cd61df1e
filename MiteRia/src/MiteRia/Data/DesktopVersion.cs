using MiteRia.Data.Interface;

namespace MiteRia.Data
{
    /// <summary>
    /// Plain data with no change notification, so bound views do not refresh if a field changes
    /// after load.
    /// </summary>
    public class DesktopVersion : IDesktopVersion
    {
        public int Id { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Unix time of the release
        /// </summary>
        public int Released { get; set; }
        /// <summary>
        /// PROD or BETA
        /// </summary>
        public string Tag { get; set; }
    }
}
