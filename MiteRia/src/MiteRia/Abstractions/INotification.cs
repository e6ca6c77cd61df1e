/*
 * Shows a notification for a single alert.
 */
using MiteRia.Data.Interface;

namespace MiteRia.Abstractions
{
    public interface INotification
    {
        void ShowAlertNotification(IAlert alert);
    }
}
