/*
 * Describes a desktop release: id, version string, URL, an int Released value and a tag.
 * IApiAccess.GetCurrentDesktopVersion returns a list of these.
 */
namespace MiteRia.Data.Interface
{
    public interface IDesktopVersion
    {
        int Id { get; set; }
        string Version { get; set; }
        string Url { get; set; }
        int Released { get; set; }
        string Tag { get; set; }
    }
}
