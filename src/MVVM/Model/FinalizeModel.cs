/*
 * Runs the post-install steps in a fixed order: restore a saved backup into the user's roaming
 * application data, launch scheduled tasks through AppManager, move setup logs, then remove the
 * temporary folder once the installed product version matches. Run sets Progress to 5 and hands
 * FinalizeSetup to a thread-pool task, where the steps run and raise Progress to 25, 50, 75 and
 * 100. A failing step sets the shared _error flag instead of stopping the sequence. The outcome is
 * then passed to the UI thread, where the InstallViewModel is told either that setup completed or
 * which error text to show, chosen by the update flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WixToolset.Dtf.WindowsInstaller;
using winBundle.Core;
using i18n = winBundle.resources.i18n;

namespace winBundle.MVVM.Model;

internal class FinalizeModel : IInstallModel
{
    private ViewModel.InstallViewModel _installVM;
    private int progressValue;
    private bool _error;
    /// <summary>
    /// Selects the update wording over the install wording for the error title and description.
    /// </summary>
    private readonly bool _update;

    public FinalizeModel(ViewModel.InstallViewModel installVM, bool update)
    {
        Progress = 0;
        _installVM = installVM;
        System.Windows.Application.Current.Exit += onApplicationClosing;
        _update = update;
    }

    /// <summary>
    /// async void: the caller gets no task to await, and completion is reported only through the
    /// InstallViewModel calls at the end of FinalizeSetup.
    /// </summary>
    public async void Run()
    {
        Progress = 5;
        LogWriter.Instance.Log(string.Format("[{0}] Installing setup from [{1}] folder...", this.GetType().Name, SharedData.MSI_PATH));
        await Task.Run(() => FinalizeSetup());
    }

    private void FinalizeSetup()
    {
        System.Threading.Thread.Sleep(1000);
        RestoreBackupIfNeeded();
        LaunchScheduledTasks();
        MoveOldLogFiles();
        CleanInstallationArtifacts();

        // The steps above ran on a thread-pool thread; the view-model calls are invoked through
        // the application dispatcher so they run on the UI thread.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            if (!_error)
            {
                LogWriter.Instance.Log(string.Format("[{0}] MSI operation successfully completed!", this.GetType().Name));
                _installVM.AppSetupCompleted();
            }
            else
            {
                if (_update)
                {
                    _installVM.setErrors(resources.i18n.Resources.ResourceManager.GetString("UpdateSetupErrorTitle"),
                                      resources.i18n.Resources.ResourceManager.GetString("UpdateSetupErrorDescription") + SharedData.CONTACT_NUMBER);
                }
                else
                {
                    _installVM.setErrors(resources.i18n.Resources.ResourceManager.GetString("InstallingSetupErrorTitle"),
                            resources.i18n.Resources.ResourceManager.GetString("InstallingSetupErrorDescription") + SharedData.CONTACT_NUMBER);
                }
            }
        });
    }

    private void RestoreBackupIfNeeded()
    {
        // With no backup folder the method returns before setting Progress to 25, so the bar moves
        // from 5 straight to 50.
        if (string.IsNullOrWhiteSpace(SharedData.BACKUP_PATH) || !Directory.Exists(SharedData.BACKUP_PATH))
            return;

        string targetRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            SharedData.ORGANIZATION
        );

        try
        {
            if (!Directory.Exists(targetRoot))
            {
                Directory.CreateDirectory(targetRoot);
            }

            // Create directories first
            foreach (var sourceDir in Directory.GetDirectories(SharedData.BACKUP_PATH, "*", SearchOption.AllDirectories))
            {
                // Rebases the path by string replacement: BACKUP_PATH\sub is recreated as
                // targetRoot\sub.
                var targetDir = sourceDir.Replace(SharedData.BACKUP_PATH, targetRoot);
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }
            }

            // Safely copy files with skip-on-lock
            foreach (var sourceFile in Directory.GetFiles(SharedData.BACKUP_PATH, "*", SearchOption.AllDirectories))
            {
                var targetFile = sourceFile.Replace(SharedData.BACKUP_PATH, targetRoot);
                // A failure on one file is logged and skipped; only an error outside this per-file
                // try, such as while enumerating the backup, sets _error.
                try
                {
                    File.Copy(sourceFile, targetFile, overwrite: true);
                }
                catch (IOException ioEx)
                {
                    LogWriter.Instance.Log($"Skipping locked file: {sourceFile} ({ioEx.Message})");
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.Log($"Failed to copy file: {sourceFile} ({ex.Message})");
                }
            }

            LogWriter.Instance.Log($"[{GetType().Name}] Restored backup from [{SharedData.BACKUP_PATH}] to [{targetRoot}]");
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log($"[{GetType().Name}] Failed to restore session backup [{ex.Message}]");
            _error = true;
        }

        Progress = 25;
    }

    private void LaunchScheduledTasks()
    {
        var appManager = new AppManager();
        appManager.LaunchScheduledTasks();
        Progress = 50;
    }

    private void MoveOldLogFiles()
    {
        try
        {
            // Only .txt and .log files directly inside MSI_PATH are taken, matched regardless of
            // letter case.
            var logFiles = Directory
                .EnumerateFiles(SharedData.MSI_PATH, "*.*", SearchOption.TopDirectoryOnly)
                .Where(file =>
                    file.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ||
                    file.EndsWith(".log", StringComparison.OrdinalIgnoreCase));

            string destinationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SharedData.ORGANIZATION, SharedData.PRODUCT, "logs", "setup");

            foreach (var file in logFiles)
            {
                string destinationPath = Path.Combine(destinationFolder, Path.GetFileName(file));
                // File.Move throws if the destination folder is missing or a file with that name
                // already exists; the outer catch then marks the step failed and leaves the
                // remaining files in place.
                File.Move(file, destinationPath);

                LogWriter.Instance.Log(string.Format("[{0}] Moved {1} to {2}", this.GetType().Name, file, destinationPath));
            }
            // Cleanup leftover .txt logs
            Directory.GetFiles(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SharedData.ORGANIZATION, SharedData.PRODUCT),
                    "*.txt"
                )
            .ToList()
            .ForEach(File.Delete);
        }
        catch (Exception e)
        {
            LogWriter.Instance.Log(string.Format("[{0}] Error while finalizing setup: {1}", this.GetType().Name, e.Message));
            _error = true;
        }
        Progress = 75;
    }

    private void CleanInstallationArtifacts()
    {
        foreach (ProductInstallation product in ProductInstallation.AllProducts)
        {
            if (product.ProductName != null && product.ProductName.Contains(SharedData.PRODUCT))
            {
                Version version = product.ProductVersion;
                if (version != null && version.ToString() == SharedData.VERSION)
                {
                    Utils.RemoveTempFolder();
                }
            }
        }
        Progress = 100;
    }

    /// <summary>
    /// Removes the temporary folder on exit as well, so it is cleared even when
    /// CleanInstallationArtifacts found no matching product.
    /// </summary>
    private void onApplicationClosing(object sender, System.Windows.ExitEventArgs e)
    {
        Utils.RemoveTempFolder(); // Clean installation folder if not already done.
    }

    #region EventNotification

    public string Label
    {
        get { return i18n.Resources.FinalizingCaption; }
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

    /// <summary>
    /// Always false, so the bar shows the step percentages rather than an indeterminate animation.
    /// </summary>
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
