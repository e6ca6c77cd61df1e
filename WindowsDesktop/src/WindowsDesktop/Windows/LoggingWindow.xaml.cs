/*
 * Keeps the log view pinned to the bottom. A System.Threading.Timer fires immediately and then
 * every 500 ms on a thread-pool thread. Each tick dispatches to the UI thread and scrolls to the
 * bottom if the view is within 30 units of it. Closing the window disposes the timer.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Util.Ioc;
using Util.Dispatcher;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// Interaction logic for LoggingWindow.xaml
    /// </summary>
    public partial class LoggingWindow : Window
    {
        private IDispatchHelper _dispatchHelper;
        private Timer _timer;
        private AutoResetEvent _autoEvent;

        public LoggingWindow()
        {
            InitializeComponent();
            _dispatchHelper = Ioc.Container.GetInstance<IDispatchHelper>();

            _autoEvent = new AutoResetEvent(false);
            _timer = new Timer(new TimerCallback(UpdateLayout), _autoEvent, 0, 500);
        }

        /// <summary>
        /// Thread-pool callbacks cannot touch WPF controls directly, so the scroll check runs
        /// through the dispatcher.
        /// </summary>
        private void UpdateLayout(object stateInfo)
        {
            try
            {
                AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
                _dispatchHelper.DispatchUIThread(() =>
                {
                    if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 30)
                    {
                        scrollViewer.ScrollToBottom();
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The timer is disposed before the DataContext is cleared so periodic ticks stop.
            _timer.Dispose();

            DataContext = null;

            base.OnClosed(e);
        }
    }
}
