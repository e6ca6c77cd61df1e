/*
 * Declares an IExternalData record that holds ids, an originator and a list of IExternalLink
 * entries. Each link carries a URL, an alternate URL, a type, a title, an icon and a device id.
 */
using System.Collections.Generic;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IExternalData : INotifyBase
    {
        int Id { get; set; }
        int Alert { get; set; }
        int Originator_Id { get; set; }
        string Originator_Name { get; set; }
        List<IExternalLink> ExternalLinks { get; set; }
    }

    public interface IExternalLink : INotifyBase
    {
        string Url { get; set; }
        string Type { get; set; }
        string Title { get; set; }
        int Device_Id { get; set; }
        string Icon { get; set; }
        string AlternateUrl { get; set; }
    }
}
