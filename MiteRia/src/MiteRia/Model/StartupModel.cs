/*
 * Bootstraps the app through the shared Ioc container and ConfigSettings.Instance.
 * RegisterComponents must run before anything is resolved. InitializeAllComponents then sets up
 * navigation, the API key and translations, and loads cached data. Only after the cache loads does
 * it apply the default coordinate, the client version, the caller's callback and alert cleanup.
 * IsDeviceCodeAuthorized picks server settings from the stored device key, runs the caller's
 * registration, and on success starts background loading of chat history, volatile data, the
 * connection and a position post, without waiting for any of it.
 */
using MiteRia.Abstractions;
using MiteRia.Access;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.NavigationService.Interface;
using MiteRia.Ingestor;
using MiteRia.Ingestor.Interface;
using MiteRia.Notifications;
using MiteRia.Notifications.Interface;
using MiteRia.Resources;
using MiteRia.Resources.Interface;
using SimpleInjector;
using System.Threading.Tasks;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Util.Extensions;
using Util.Configuration;
using Util.Dispatcher;
using Util.Ioc;
using Util.Logger;
using Util.StatusResponse;
using Util.TcpSocket;
using System.Reflection;
using System;

namespace MiteRia.Model
{
    public static class StartupModel
    {
        #region Public Static Methods

        // Registers access, models and services; the platform classes (dispatcher, navigation host, ringtone player,
        // toast, dialogs) and the view models are registered by the program that hosts them.
        public static void RegisterComponents(Container container)
        {
            // Auto-verification off means the container is not verified on first resolve.
            // Suppressing lifestyle mismatches lets the singletons below depend on the transient
            // registrations without an error.
            container.Options.EnableAutoVerification = false;
            container.Options.SuppressLifestyleMismatchVerification = true;

            // These three are transient, so each resolve creates a new instance.
            container.Register<IFile, LocalFile>();
            container.Register<ITcpSocket, TcpSocket>();
            container.Register<IChatMessage, ChatMessage>();
            container.RegisterSingleton<INavigationService, MiteRia.NavigationService.NavigationService>();
            container.RegisterSingleton<ITranslationModel, TranslationModel>();
            container.RegisterSingleton<IApiAccess, ApiAccess>();
            container.RegisterSingleton<IStorageAccess, StorageAccess>();
            container.RegisterSingleton<IDeviceSettingsModel, DeviceSettingsModel>();
            container.RegisterSingleton<IAlertModel, AlertModel>();
            container.RegisterSingleton<IDeviceModel, DeviceModel>();
            container.RegisterSingleton<ICommunicationModel, CommunicationModel>();
            container.RegisterSingleton<IAgencyModel, AgencyModel>();
            container.RegisterSingleton<ICyvatiaModel, CyvatiaModel>();
            container.RegisterSingleton<IXMPPIngestor, XMPPIngestor>();
            container.RegisterSingleton<IPositionModel, PositionModel>();
            container.RegisterSingleton<INotificationCenter, NotificationCenter>();
            container.RegisterSingleton<IChatModel, ChatModel>();
            container.RegisterSingleton<INotificationModel, NotificationModel>();
            container.RegisterSingleton<IAVLReportingModel, AVLReportingModel>();
            container.RegisterSingleton<IColorModel, ColorModel>();
            // Registering the concrete IconModel as a singleton and pointing IIconModel at it
            // makes both resolve to the same instance.
            container.RegisterSingleton<IconModel>();
            container.RegisterSingleton<IIconModel>(() => container.GetInstance<IconModel>());
        }

        public static void InitializeAllComponents(PlatformType platform, Assembly assembly, string client_version, Action callback)
        {
            INavigationService navigationService = Ioc.Container.GetInstance<INavigationService>();
            navigationService.RegisterViewModels(assembly);

            IApiAccess apiAccess = Ioc.Container.GetInstance<IApiAccess>();
            // Any platform other than Phone or Tablet, including future values, gets the desktop
            // key.
            switch (platform)
            {
                case PlatformType.Phone:
                    apiAccess.SetApiKey((string)ConfigSettings.Instance["PhoneAPIKey"]);
                    break;
                case PlatformType.Tablet:
                    apiAccess.SetApiKey((string)ConfigSettings.Instance["TabletAPIKey"]);
                    break;
                default:
                    apiAccess.SetApiKey((string)ConfigSettings.Instance["DesktopAPIKey"]);
                    break;
            }

            ITranslationModel translationModel = Ioc.Container.GetInstance<ITranslationModel>();
            translationModel.Initialize();

            IStorageAccess storageAccess = Ioc.Container.GetInstance<IStorageAccess>();
            // Everything here depends on cached settings, so it runs only once
            // LoadCacheDataWithCallback has loaded the cache.
            Action cacheLoadCallback = () =>
            {
                ICyvatiaModel cyvatiaModel = Ioc.Container.GetInstance<ICyvatiaModel>();
                A91Logger.WriteLine($"Storage File: {cyvatiaModel.StorageFilePath}");

                IPositionModel _positionModel = Ioc.Container.GetInstance<IPositionModel>();
                IAgencyModel _agencyModel = Ioc.Container.GetInstance<IAgencyModel>();
                IAlertModel _alertModel = Ioc.Container.GetInstance<IAlertModel>();
                IDeviceSettingsModel _deviceSettingsModel = Ioc.Container.GetInstance<IDeviceSettingsModel>();
                // Resolving the notification model constructs it, which subscribes its alert
                // handler even though the variable is not used afterwards.
                INotificationModel _notificationModel = Ioc.Container.GetInstance<INotificationModel>();
                // Applied before GetCurrentCoordinates below. When a default is in use, that call
                // counts as success and does not trigger a location check.
                _positionModel.UpdateDefaultCoordinate(_deviceSettingsModel.SelectUseDefaultCoordinate(), _deviceSettingsModel.SelectDefaultCoordinate());

                // With Beta set, a client_version of "x" becomes "BETA x".
                _deviceSettingsModel.SetClientVersion((bool)ConfigSettings.Instance["Beta"] ?
                    "BETA " + client_version : client_version);


                if (callback != null)
                {
                    callback();
                }
                // Runs after the caller's callback, so anything the callback subscribes can see
                // the resulting check.
                _positionModel.GetCurrentCoordinates();


                _alertModel.DeleteOldAlerts();

                _agencyModel.onAgencyCacheDataChange();

            };
            storageAccess.LoadCacheDataWithCallback(cacheLoadCallback);

        }

        public static async Task<bool> IsDeviceCodeAuthorized(Func<Task<bool>> registerCallback,
            Func<JObject, Task> progressCallback = null)
        {

            bool deviceAuthorized = false;

            IDeviceSettingsModel _deviceSettingsModel = Ioc.Container.GetInstance<IDeviceSettingsModel>();
            IAgencyModel _agencyModel = Ioc.Container.GetInstance<IAgencyModel>();
            IChatModel _chatModel = Ioc.Container.GetInstance<IChatModel>();
            IAlertModel _alertModel = Ioc.Container.GetInstance<IAlertModel>();
            ICyvatiaModel _cyvatiaModel = Ioc.Container.GetInstance<ICyvatiaModel>();
            ITranslationModel _translationModel = Ioc.Container.GetInstance<ITranslationModel>();
            ICommunicationModel _communicationModel = Ioc.Container.GetInstance<ICommunicationModel>();
            IPositionModel _positionModel = Ioc.Container.GetInstance<IPositionModel>();
            IDispatchHelper _dispatchHelper = Ioc.Container.GetInstance<IDispatchHelper>();


            A91Logger.WriteLine("Check for an existing device code registration");
            // With no stored device code, registerCallback is never called and the result is
            // false.
            if (!string.IsNullOrEmpty(_deviceSettingsModel.GetDeviceCode()))
            {
                string deviceKey = _deviceSettingsModel.GetDeviceCode().GetDeviceKey();
                // IndexOf returns the first match, so a key such as "abcdES..." selects the ES
                // stack, while a key whose first "ES" sits elsewhere does not. Keys matching
                // neither keep the current servers.
                if (deviceKey.Length > 5 && deviceKey.IndexOf("ES") == 4)
                {
                    JObject stack = (JObject)(JObject.Parse(ConfigSettings.Instance["Stacks"] as string)).SelectToken("ES");
                    // Each server value comes from the stack's JSON entry when present and
                    // otherwise keeps its current setting.
                    ConfigSettings.Instance["AccessServer"] = stack.TryGetValue("AccessServer", out JToken val) ? val.Value<string>() : ConfigSettings.Instance["AccessServer"];
                    ConfigSettings.Instance["XMPPLoginServerName"] = stack.TryGetValue("XMPPLoginServerName", out val) ? val.Value<string>() : ConfigSettings.Instance["XMPPLoginServerName"];
                }
                else if (deviceKey.Length > 5 && deviceKey.IndexOf("EU") == 4)
                {
                    JObject stack = (JObject)(JObject.Parse(ConfigSettings.Instance["Stacks"] as string)).SelectToken("EU");
                    ConfigSettings.Instance["AccessServer"] = stack.TryGetValue("AccessServer", out JToken val) ? val.Value<string>() : ConfigSettings.Instance["AccessServer"];
                    ConfigSettings.Instance["XMPPLoginServerName"] = stack.TryGetValue("XMPPLoginServerName", out val) ? val.Value<string>() : ConfigSettings.Instance["XMPPLoginServerName"];
                }

                // In sandbox mode the endpoint prefix is prepended after stack selection, so it
                // applies to whichever servers were chosen. An empty prefix leaves them unchanged.
                if (ConfigSettings.Instance.IsSandbox())
                {
                    string url = ConfigSettings.Instance["AccessServer"] as string;
                    string xmppUrl = ConfigSettings.Instance["XMPPLoginServerName"] as string;
                    string endpoint = _deviceSettingsModel.GetEndpointPrefix();
                    if (!string.IsNullOrEmpty(endpoint))
                    {
                        ConfigSettings.Instance["AccessServer"] = endpoint + url;
                        ConfigSettings.Instance["XMPPLoginServerName"] = endpoint + xmppUrl;
                    }
                }
                A91Logger.WriteLine("Register with WNS if applicable");
                deviceAuthorized = await registerCallback();
                if (deviceAuthorized)
                {
                    // This task is started and not awaited, so the method returns deviceAuthorized
                    // right away while the startup work runs in the background.
                    Task.Factory.StartNew(async () =>
                    {
                        // Chat history is fetched per agency on the UI thread from a nested task
                        // that runs alongside the rest.
                        Task.Factory.StartNew(() =>
                        {
                            foreach (IAgency agency in _agencyModel.GetAgencies())
                            {
                                _dispatchHelper.DispatchUIThread(() =>
                                {
                                    _chatModel.GetChatHistory(agency.Id);
                                });
                            }
                        });

                        A91Logger.WriteLine("Device is registered");
                        A91Logger.WriteLine("Clean alerts");
                        _alertModel.DeleteOldAlerts();
                        A91Logger.WriteLine("Get All Volatile Data");

                        // Volatile data and the connection are dispatched separately and not
                        // awaited here, so their order of completion is not fixed.
                        _dispatchHelper.DispatchUIThread(async () =>
                        {
                            await _cyvatiaModel.GetVolatileData(progressCallback, false);
                        });

                        _dispatchHelper.DispatchUIThread(async () =>
                        {
                            await _communicationModel.Connect();
                        });

                        // Runs right after queuing the dispatches, without waiting for the
                        // volatile data or the connection.
                        _positionModel.PostCoordinateUpdate();
                    });
                }
            }
            else
            {
                deviceAuthorized = false;
            }
            return deviceAuthorized;
        }

        #endregion
    }
}
