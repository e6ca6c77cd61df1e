/*
 * Code-behind for the agency chat window: it keeps the message list scrolled sensibly and loads
 * older history on demand. The constructor resolves the dispatcher, hooks the input box handlers,
 * queues an initial scroll to the bottom and starts a one-second UI timer. Each tick runs
 * UpdateLayout, which keeps the view pinned when it is near the bottom. Near the top, it asks the
 * AgencyChatControlViewModel DataContext for older messages and moves the scroll position so the
 * reader keeps their place. Closing stops the timer and disposes the DataContext if it can be
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using MiteRia;
using MiteRia.ViewModels.Controls;
using MiteRia.Data.Interface;

using Util.Ioc;
using Util.Logger;
using Util.Dispatcher;

namespace WindowsDesktop.Windows
{
    public partial class ChatWindow : Window
    {
        private IDispatchHelper _dispatchHelper;
        private DispatcherTimer _timer;
        private AutoResetEvent _autoEvent;

        public ChatWindow()
        {
            InitializeComponent();
            _dispatchHelper = Ioc.Container.GetInstance<IDispatchHelper>();
            inputbox.TextChanged += Inputbox_TextChanged;
            inputbox.PreviewKeyDown += Inputbox_PreviewKeyDown;

            // Initially Scroll To The Bottom Because Content Has Been Loaded
            _dispatchHelper.DispatchUIThread(
                () =>
                {
                    scrollViewer.ScrollToBottom();
                });

            // DispatcherTimer ticks on the UI thread, so UpdateLayout can read the scroll viewer
            // directly.
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(UpdateLayout);
            _timer.Interval = new TimeSpan(0, 0, 0, 1);
            _timer.Start();
        }

        /// <summary>
        /// Up and Down scroll the text box by one line. The event is not marked handled, so normal
        /// caret movement still happens.
        /// </summary>
        private void Inputbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                inputbox.LineUp();
            }
            else if (e.Key == Key.Down)
            {
                inputbox.LineDown();
            }
        }

        /// <summary>
        /// If the text ends in a newline and the caret sits elsewhere with no selection, the caret
        /// jumps to the end. Example: text "hi\n" with the caret at 2 moves it to 3 and scrolls to
        /// the end.
        /// </summary>
        private void Inputbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inputbox.SelectionStart != inputbox.Text.Length
                && inputbox.SelectionLength == 0
                && inputbox.Text.Length > 0
                && inputbox.Text.LastIndexOf("\n") == inputbox.Text.Length - 1)
            {
                inputbox.SelectionStart = inputbox.Text.Length;
                inputbox.SelectionLength = 0;
                inputbox.ScrollToEnd();
            }
        }

        /// <summary>
        /// Runs every second. Both the bottom-pinning and history-loading checks work from the
        /// current vertical offset.
        /// </summary>
        private async void UpdateLayout(object sender, object args)
        {
            AgencyChatControlViewModel viewModel = (AgencyChatControlViewModel)DataContext;

            try
            {
                // if scroll to bottom of the scroll viewer, pin to bottom
                if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 90)
                {
                    _dispatchHelper.DispatchUIThread(
                        () =>
                        {
                            // Within 90 units of the bottom counts as at the bottom. Example: with
                            // ScrollableHeight 1000, offset 950 exceeds 910, so the view snaps to
                            // 1000.
                            scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight);
                        });
                }

                // If Scrolled To Top, Load Additional History If Possible
                if (scrollViewer.VerticalOffset < 30)
                {
                    bool scroll_to_bottom = false;
                    bool stop_loading = false;
                    int currentMessageCount = 0;
                    if (viewModel.CurrentAgency != null)
                    {
                        // Counts only the current agency's messages before loading. The count
                        // stays 0 when no agency is selected.
                        currentMessageCount = viewModel.ChatMessages.Where(x => x.Agency == viewModel.CurrentAgency.Id).Count();
                    }
                    // An empty list means this is the first load, so afterwards the view jumps to
                    // the bottom instead of keeping its place.
                    if (viewModel.ChatMessages.Count == 0)
                    {
                        scroll_to_bottom = true;
                    }
                    List<IChatMessage> history = await viewModel.LoadMessages();
                    A91Logger.WriteLine("Loaded " + history.Count + " messages of chat history");

                    // If no older messages come back, the scroll position is left unchanged.
                    if (history.Count == 0)
                    {
                        stop_loading = true;
                    }

                    if (!stop_loading)
                    {
                        if (scroll_to_bottom)
                        {
                            _dispatchHelper.DispatchUIThread(
                                () =>
                                {
                                    scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight);
                                });
                        }
                        else
                        {
                            // Only Scroll If History Was Found
                            // We Don't Want To Trigger More Loads Needlessly
                            if (history.Count + currentMessageCount != 0)
                            {
                                // ScrollableHeight is read after the new messages are added.
                                // Example: 20 loaded, 80 already present, ScrollableHeight 2000
                                // and ActualHeight 400 give 20/100 × 2000 + 100 = 500.
                                _dispatchHelper.DispatchUIThread(
                                    () =>
                                    {
                                        // Calculate ratio of added messages to total messages times total scrolling distance plus a margin
                                        double scrollOffset = (((double)history.Count) / ((double)(currentMessageCount + history.Count))) * scrollViewer.ScrollableHeight + (scrollViewer.ActualHeight / 4);
                                        scrollViewer.ScrollToVerticalOffset(scrollOffset);
                                    });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The timer is stopped first so no tick runs against a DataContext being disposed or
        /// cleared.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _timer.Stop();

            if (DataContext is IDisposable disposableContext)
            {
                disposableContext.Dispose();
            }

            DataContext = null;

            base.OnClosed(e);
        }
    }
}
