/*
 * Declares a pagegroup with an id, a title, a Member flag, a Selected flag and an Equals overload.
 */
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IPagegroup : INotifyBase
    {
        int Id { get; set; }
        string Title { get; set; }
        bool Member { get; set; }
        bool Selected { get; set; }
        bool Equals(IPagegroup pg);
    }
}
