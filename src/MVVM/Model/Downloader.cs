/*
 * Downloads the installer package for the configured organization and version with a WebClient and
 * reports percentage progress through Progress. When it finishes, it tells the InstallViewModel
 * either that the download completed or which localized error to show. Run starts the asynchronous
 * transfer; the progress and completion handlers run as the client raises them and share the
 * _error flag, which the completion handler reads. An application Exit handler cancels a transfer
 * still in flight and removes the temporary folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using winBundle.Core;
using i18n = winBundle.resources.i18n;

namespace winBundle.MVVM.Model;

internal class Downloader : IInstallModel
{
    private ViewModel.InstallViewModel _installVM;
    private int progressValue;

    private bool _error;
    private WebClient client;
    /// <summary>
    /// Set right after the download starts and cleared in the completion handler; the Exit handler
    /// only cancels while it is true.
    /// </summary>
    private bool _isDownloadInProgress;
    public Downloader(ViewModel.InstallViewModel installVM)
    {
        Progress = 0;
        _installVM = installVM;
        System.Windows.Application.Current.Exit += onApplicationClosing;
    }

    public void Run()
    {
        string installerURL = $"{SharedData.REMOTE_ROOT}{SharedData.ORGANIZATION}-{SharedData.VERSION}.msi";
        LogWriter.Instance.Log(string.Format("[{0}] Start downloading setup from [{1}] to [{2}]...", this.GetType().Name, installerURL, SharedData.MSI_PATH));
        client = new WebClient();
        client.DownloadProgressChanged += (sender, e) =>
        {
            // A total of zero or less means the size of the file was not reported; the flag makes
            // the completion handler treat the download as failed even if no exception was raised.
            if (e.TotalBytesToReceive <= 0)
            {
                _error = true;
                return;
            }

            // Progress also raises PropertyChanged only on change; checking here keeps the log to
            // one line per percentage step.
            if (this.Progress != e.ProgressPercentage)
            {
                this.Progress = e.ProgressPercentage;
                LogWriter.Instance.Log(string.Format("[{0}] Download setup progress [{1}%].", this.GetType().Name, Progress));
            }
        };
        client.DownloadFileCompleted += (sender, e) =>
        {
            _isDownloadInProgress = false;

            if (e.Error != null || _error)
            {
                LogWriter.Instance.Log(string.Format("[{0}] Download setup error [{1}].", this.GetType().Name, e.Error));
                _installVM.setErrors(resources.i18n.Resources.ResourceManager.GetString("DownloadSetupErrorTitle"),
                            resources.i18n.Resources.ResourceManager.GetString("DownloadSetupErrorDescription") + SharedData.CONTACT_NUMBER);
            }
            else
            {
                LogWriter.Instance.Log(string.Format("[{0}] Download setup completed.", this.GetType().Name));
                _installVM.AppDownloadCompleted();
            }
            client.Dispose();
        };
        // The file is saved under PACKAGE_NAME inside MSI_PATH, not under the file name in the
        // URL.
        client.DownloadFileAsync(new Uri(installerURL), Path.Combine(SharedData.MSI_PATH, SharedData.PACKAGE_NAME));
        _isDownloadInProgress = true;
    }

    private void CopyDirectory(string source, string target)
    {
        if (!Directory.Exists(target))
        {
            Directory.CreateDirectory(target);
        }

        foreach (var directory in Directory.GetDirectories(source))
        {
            CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
        }

        foreach (var file in Directory.GetFiles(source))
        {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        }
    }

    /// <summary>
    /// Runs on application exit: it cancels an unfinished transfer, then removes the temporary
    /// folder whether or not the download got that far.
    /// </summary>
    private void onApplicationClosing(object sender, System.Windows.ExitEventArgs e)
    {
        if (_isDownloadInProgress)
        {
            client.CancelAsync(); // Stop the downloading
        }
        Utils.RemoveTempFolder(); // Clean installation folder if not already done.
    }

    #region EventNotification

    public string Label
    {
        get { return i18n.Resources.DownloadingCaption; }
        set { }
    }

    public int Progress
    {
        get
        {
            return progressValue;
        }
        set
        {
            if (progressValue != value)
            {
                progressValue = value;
                OnPropertyChanged("Progress");
            }
        }
    }

    public bool ProgressBarIsIndeterminate
    {
        get { return false; }
        set { }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion EventNotification
}
