/*
 * Starts the WPF client. It logs the configured access server, fills the shared container, and
 * resolves the logging view model. It then hands StartupModel a callback that shows the main
 * window on the UI thread once components are initialized. ShowMainWindow binds the main view
 * model, shows the window with a loading page, and starts the first navigation. Platform services
 * and the main window and logging view models are registered as singletons. Dialogs, controls,
 * pages and windows are transient, so each lookup builds a new instance.
 */
using System.Reflection;
using System.Windows;
using Cyvatia.Controls.ViewModels;
using MiteRia.Abstractions;
using MiteRia.Model;
using MiteRia.Model.Interface;
using MiteRia.NavigationService.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls;
using MiteRia.ViewModels.Controls.Interface;
using SimpleInjector;
using Util.Configuration;
using Util.Dialog;
using Util.Dispatcher;
using Util.Ioc;
using Util.Logger;
using WindowsDesktop.Controls.ViewModels;
using WindowsDesktop.Controls.ViewModels.Interface;
using WindowsDesktop.Helpers;
using WindowsDesktop.Pages.ViewModels;
using WindowsDesktop.Pages.ViewModels.Interface;
using WindowsDesktop.ViewModels;
using WindowsDesktop.Windows.ViewModels;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop
{
    /// <summary>
    /// Starts the program: configuration, container, models, main window, first page.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// base.OnStartup runs first so Startup event handlers see the application before any
        /// services are built.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The build's transform, with the appSettings of WindowsDesktop.exe.config over it.
            A91Logger.WriteLine("Access server: " + ConfigSettings.Instance["AccessServer"]);

            // Registration has to precede every GetInstance: SimpleInjector locks the container
            // after its first resolution and rejects later registrations.
            Register(Ioc.Container);

            // Starts writing cyvatia.log.
            Ioc.Container.GetInstance<ILoggingViewModel>();

            string client_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            StartupModel.InitializeAllComponents(PlatformType.PC, Assembly.GetExecutingAssembly(), client_version, () =>
            {
                // Dispatcher.Invoke runs ShowMainWindow on the UI thread, where WPF windows must
                // be created, whichever thread runs the callback.
                Dispatcher.Invoke(ShowMainWindow);
            });
        }

        private void ShowMainWindow()
        {
            // Resolved only so that it gets created; the instance is not kept here.
            Ioc.Container.GetInstance<IAVLReportingModel>();

            Windows.MainWindow main_window = new Windows.MainWindow();
            // Assigning Application.MainWindow makes this the window the application reports as
            // its main one.
            MainWindow = main_window;

            // A singleton, so other components that resolve it share this instance.
            IMainWindowViewModel main_window_view_model = Ioc.Container.GetInstance<IMainWindowViewModel>();
            main_window.DataContext = main_window_view_model;
            // LoadingPage is set before Show, so the window's bindings see it on first display.
            main_window_view_model.LoadingPage = new LoadingPageViewModel(Ioc.Container.GetInstance<ITranslationModel>());
            main_window.Show();

            // The loading page is pushed before PerformInitialNavigation, so it is already on the
            // navigation stack when navigation starts.
            Ioc.Container.GetInstance<INavigationService>().PushPage(main_window_view_model.LoadingPage);
            main_window_view_model.PerformInitialNavigation();
        }

        /// <summary>
        /// StartupModel's registrations go in first. SimpleInjector by default throws on a second
        /// registration of the same service, so nothing registered there may be registered again
        /// below.
        /// </summary>
        private static void Register(Container container)
        {
            StartupModel.RegisterComponents(container);

            // Platform
            container.RegisterSingleton<IDispatchHelper, DispatchHelper>();
            // Singletons: one instance for the container's lifetime.
            container.RegisterSingleton<INavUtil, NavUtil>();
            container.RegisterSingleton<IRingtonePlayer, RingtonePlayer>();
            container.RegisterSingleton<IThemeUtil, ThemeUtil>();
            container.RegisterSingleton<IEmailSender, EmailSender>();
            container.RegisterSingleton<INotification, Windows.Notification>();
            // Transient dialogs: each resolution creates a new one.
            container.Register<IMessageDialog, Windows.MessageDialog>();
            container.Register<IConfirmationDialog, Windows.ConfirmationDialog>();

            // Control view models
            container.Register<IAgencyAlertsControlViewModel, AgencyAlertsControlViewModel>();
            // Control view models are transient, so every control gets its own instance.
            container.Register<IAgencyChatControlViewModel, AgencyChatControlViewModel>();
            container.Register<IAgencySettingsControlViewModel, AgencySettingsControlViewModel>();
            container.Register<IAlertDetailsControlViewModel, AlertDetailsControlViewModel>();
            container.Register<IAlertEventsListControlViewModel, AlertEventsListControlViewModel>();
            container.Register<IAlertsListControlViewModel, AlertsListControlViewModel>();
            container.Register<IAssignmentDevicesControlViewModel, AssignmentDevicesControlViewModel>();
            container.Register<IAssignmentListControlViewModel, AssignmentListControlViewModel>();
            container.Register<ICreateAlertControlViewModel, CreateAlertControlViewModel>();
            container.Register<ICreateMarkerControlViewModel, CreateMarkerControlViewModel>();
            container.Register<IDeviceListControlViewModel, DeviceListControlViewModel>();
            container.Register<IDeviceMarkerControlViewModel, DeviceMarkerControlViewModel>();
            container.Register<IDirectionsControlViewModel, DirectionsControlViewModel>();
            container.Register<IGeneralSettingsControlViewModel, GeneralSettingsControlViewModel>();
            container.Register<ILeftSidebarControlViewModel, LeftSidebarControlViewModel>();
            container.Register<ILocationMarkerControlViewModel, LocationMarkerControlViewModel>();
            container.Register<ILocationResourcesControlViewModel, LocationResourcesControlViewModel>();
            container.Register<IMapSettingsControlViewModel, MapSettingsControlViewModel>();
            container.Register<IPositionMarkerControlViewModel, PositionMarkerControlViewModel>();
            container.Register<IReassignmentControlViewModel, ReassignmentControlViewModel>();
            container.Register<IResourceImageControlViewModel, ResourceImageControlViewModel>();
            container.Register<IResponsesControlViewModel, ResponsesControlViewModel>();
            container.Register<IRightSidebarControlViewModel, RightSidebarControlViewModel>();
            container.Register<IA91MapControlViewModel, A91MapControlViewModel>();
            container.Register<IA91MapContextMenuControlViewModel, A91MapContextMenuControlViewModel>();
            container.Register<IAdvancedSettingsControlViewModel, AdvancedSettingsControlViewModel>();
            container.Register<IMenuBarControlViewModel, MenuBarControlViewModel>();

            // Page and window view models
            container.RegisterSingleton<IMainWindowViewModel, MainWindowViewModel>();
            // The logging instance resolved in OnStartup stays alive and is the same one every
            // later lookup returns.
            container.RegisterSingleton<ILoggingViewModel, LoggingViewModel>();
            // Pages and windows are transient, so each opening starts from fresh state.
            container.Register<IOverviewPageViewModel, OverviewPageViewModel>();
            container.Register<IFirstOpenedPageViewModel, FirstOpenedPageViewModel>();
            container.Register<IUCLoginPageViewModel, UCLoginPageViewModel>();
            container.Register<IAboutWindowViewModel, AboutWindowViewModel>();
            container.Register<ICreateAlertWindowViewModel, CreateAlertWindowViewModel>();
            container.Register<ICreateMarkerWindowViewModel, CreateMarkerWindowViewModel>();
            container.Register<IForgotPasswordWindowViewModel, ForgotPasswordWindowViewModel>();
            container.Register<INotificationWindowViewModel, NotificationWindowViewModel>();
            container.Register<ISettingsWindowViewModel, SettingsWindowViewModel>();
        }
    }
}
