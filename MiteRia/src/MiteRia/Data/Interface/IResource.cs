/*
 * Declares a resource with an id, an extension, an int Size, a title and details. Downloading and
 * DownloadPercent carry the state of a download in progress.
 */
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IResource : INotifyBase
    {
        int Id { get; set; }
        string Extension { get; set; }
        int Size { get; set; }
        string Title { get; set; }
        string Details { get; set; }
        bool Downloading { get; set; }
        double DownloadPercent { get; set; }

        bool Equals(IResource val);
    }
}
