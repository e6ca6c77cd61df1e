/*
 * Drives an update window through three panels: the offer to update, a download in progress, and
 * the install button. The download command saves the installer from the version's Url into the
 * temp folder with WebClient, reporting percentage and average speed. The completion handler
 * either advances to install or, on error or cancel, deletes the file and returns to the offer.
 * Install launches the saved file and shuts the application down.
 */
using MiteRia.Data.Interface;
using MiteRia.Resources.Interface;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Input;
using Util.Logger;
using Util.MVVM;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class UpdateAvailableWindowViewModel : ViewModelBase, IUpdateAvailableWindowViewModel
    {
        /// <summary>
        /// Supplies the Url the installer is downloaded from.
        /// </summary>
        private IDesktopVersion _desktopVersion;
        private WebClient _webClient;
        private Stopwatch _stopwatch;
        /// <summary>
        /// Set at each download start and read again by the completion handler and by the install
        /// command.
        /// </summary>
        private string _installerPath;

        private string _downloadSpeedText = "";
        private double _progressValue;
        private double _progressMaximum = 100;
        /// <summary>
        /// The update option is visible first, the downloading panel while transferring, and the
        /// install panel after success; a failure or cancel returns to the update option.
        /// </summary>
        private bool _updateOptionVisible = true;
        private bool _downloadingVisible;
        private bool _installVisible;

        public string DownloadSpeedText
        {
            get { return _downloadSpeedText; }
            set
            {
                _downloadSpeedText = value;
                OnPropertyChanged("DownloadSpeedText");
            }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public double ProgressMaximum
        {
            get { return _progressMaximum; }
            set
            {
                _progressMaximum = value;
                OnPropertyChanged("ProgressMaximum");
            }
        }

        public bool UpdateOptionVisible
        {
            get { return _updateOptionVisible; }
            set
            {
                _updateOptionVisible = value;
                OnPropertyChanged("UpdateOptionVisible");
            }
        }

        public bool DownloadingVisible
        {
            get { return _downloadingVisible; }
            set
            {
                _downloadingVisible = value;
                OnPropertyChanged("DownloadingVisible");
            }
        }

        public bool InstallVisible
        {
            get { return _installVisible; }
            set
            {
                _installVisible = value;
                OnPropertyChanged("InstallVisible");
            }
        }

        private RelayCommand _downloadCommand;
        public ICommand DownloadCommand
        {
            get
            {
                if (_downloadCommand == null) _downloadCommand = new RelayCommand(DownloadCommand_Execute);

                return _downloadCommand;
            }
        }

        private RelayCommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null) _cancelCommand = new RelayCommand(CancelCommand_Execute);

                return _cancelCommand;
            }
        }

        private RelayCommand _installCommand;
        public ICommand InstallCommand
        {
            get
            {
                if (_installCommand == null) _installCommand = new RelayCommand(InstallCommand_Execute);

                return _installCommand;
            }
        }

        public UpdateAvailableWindowViewModel(IDesktopVersion desktopVersion, ITranslationModel translationModel) : base(translationModel)
        {
            _desktopVersion = desktopVersion;
        }

        private void DownloadCommand_Execute(object param)
        {
            Uri url = new Uri(_desktopVersion.Url);
            // The file is named after the URL's last path segment, e.g. a path ending
            // /files/setup.exe saves setup.exe in the temp folder.
            _installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(url.LocalPath));

            UpdateOptionVisible = false;
            DownloadingVisible = true;
            ProgressValue = 0;

            // The clock starts before the transfer, so the speed is measured over the whole
            // download.
            _stopwatch = Stopwatch.StartNew();
            _webClient = new WebClient();
            // Both handlers are attached before DownloadFileAsync starts, so no progress or
            // completion event is missed.
            _webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            _webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            _webClient.DownloadFileAsync(url, _installerPath);
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double seconds = _stopwatch.Elapsed.TotalSeconds;
            if (seconds > 0)
            {
                // Shows average speed since the start: e.g. 2,048,000 bytes after 4 seconds gives
                // 2048000 / 1024 / 4 = 500 KB/s. The seconds check keeps the division away from
                // zero.
                DownloadSpeedText = (e.BytesReceived / 1024d / seconds).ToString("0") + " KB/s";
            }
            // ProgressPercentage runs from 0 to 100, which matches the default ProgressMaximum.
            ProgressValue = e.ProgressPercentage;
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The client is disposed and cleared here, so a later Cancel finds no client and only
            // closes the window.
            _stopwatch.Stop();
            _webClient.Dispose();
            _webClient = null;

            // A cancel from CancelAsync arrives here with Cancelled set. Only real errors are
            // logged, but both cases delete the partial file.
            if (e.Cancelled || e.Error != null)
            {
                if (e.Error != null)
                {
                    A91Logger.Exception("UpdateAvailableWindowViewModel.cs", "DownloadFileCompleted", e.Error.Message);
                }
                File.Delete(_installerPath);
                DownloadingVisible = false;
                UpdateOptionVisible = true;
                return;
            }

            // Fills the bar on success whatever percentage was last reported.
            ProgressValue = ProgressMaximum;
            DownloadingVisible = false;
            InstallVisible = true;
        }

        private void CancelCommand_Execute(object param)
        {
            // A client exists only while a download runs; cancelling it ends in the completion
            // handler's cancelled branch.
            if (_webClient != null)
            {
                _webClient.CancelAsync();
            }

            // The window closes only when the command parameter is a Window.
            if (param is System.Windows.Window window)
            {
                window.Close();
            }
        }

        private void InstallCommand_Execute(object param)
        {
            // Launches the file saved by the download, then shuts down the application.
            Process.Start(_installerPath);
            System.Windows.Application.Current.Shutdown();
        }
    }
}
