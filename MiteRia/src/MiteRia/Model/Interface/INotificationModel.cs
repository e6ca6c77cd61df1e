/*
 * An empty interface; any class can implement it without adding members.
 */
namespace MiteRia.Model.Interface
{
    public interface INotificationModel
    {
    }
}
