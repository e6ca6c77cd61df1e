/*
 * Navigates the main window, which it casts to a NavigationWindow. Every call runs synchronously
 * on the UI dispatcher, so callers on any thread wait for the result.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using MiteRia.NavigationService.Interface;

namespace WindowsDesktop.Helpers
{
    public class NavUtil : INavUtil
    {
        private NavigationWindow MainWindow
        {
            get { return (NavigationWindow)Application.Current.MainWindow; }
        }

        public void PushPage(object page, Type viewType)
        {
            Application.Current.Dispatcher.Invoke(() => MainWindow.Navigate(page));
        }

        public void GoBack()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // GoBack does nothing when the window has no back history.
                if (MainWindow.CanGoBack)
                {
                    MainWindow.GoBack();
                }
            });
        }

        public object CurrentPage()
        {
            // Returns whatever the main window is currently showing.
            return Application.Current.Dispatcher.Invoke(() => MainWindow.Content);
        }
    }
}
