/*
 * Returned by IApiAccess.Authenticate: a user id as a string, a numeric device id, a device key
 * and an auth token.
 */
using System;
using Util.MVVM.Interface;

namespace MiteRia.Data.Interface
{
    public interface IAuthResponse : INotifyBase
    {
        String UserId { get; set; }
        Int32 DeviceId { get; set; }
        String DeviceKey { get; set; }
        String AuthToken { get; set; }
    }
}
