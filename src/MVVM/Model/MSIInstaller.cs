/*
 * Prepares the machine and then installs the bundled MSI package silently on a worker thread. Run
 * hands Install to Task.Run. Install first stops the product's scheduled tasks and
 * processes, then copies the user's AppData session folder into the temp bundle folder, and then
 * calls Installer.InstallProduct. A callback receives Windows Installer messages and turns
 * progress records into Progress, ProgressBarIsIndeterminate and Label, each of which raises
 * PropertyChanged for binding. The callback and the exception handlers share the _error flag, and
 * the finally block reads it on the UI dispatcher to report either completion or a localized error
 * to the view model.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using winBundle.MVVM.ViewModel;
using WixToolset.Dtf.WindowsInstaller;
using System.IO;
using winBundle.Core;
using System.ComponentModel;
using winBundle.resources.i18n;
using winBundle.resources;

namespace winBundle.MVVM.Model
{
    class MSIInstaller : IInstallModel
    {
        private InstallViewModel _installVM;
        private int progressValue;
        /// <summary>
        /// _total, _completed and _step count installer ticks, not percentages; updateProgress
        /// turns them into a 0–100 value.
        /// </summary>
        private int _total;
        private int _completed;
        private int _step;
        /// <summary>
        /// Direction taken from the last reset record: true counts _completed up from 0, false
        /// counts it down from _total.
        /// </summary>
        private bool _moveForward;
        /// <summary>
        /// Counts reset records (progress type 0). Phase 1 drives the percentage, and any later
        /// phase goes to evaluateInstallerFinalPhase.
        /// </summary>
        private int _progressPhase;
        /// <summary>
        /// Set either by the callback on Error or FatalExit messages or by the exception handlers,
        /// and read once in the finally block.
        /// </summary>
        private bool _error;
        /// <summary>
        /// Chooses between the update error strings and the installation error strings when the run
        /// fails.
        /// </summary>
        private readonly bool _update;

        private bool progressBarIndeterminate = true;
        private string label = Resources.InstallingCaption;

        public MSIInstaller(InstallViewModel installVM,bool update)
        {
            this.Progress = 0;
            this.ProgressBarIsIndeterminate = true;
            this.Label = Resources.InstallingCaption;
            _installVM = installVM;
            _update = update;
        }

        /// <summary>
        /// async void returns to the caller at the first await, so the caller cannot wait for the
        /// result; the outcome arrives only through the _installVM calls made at the end of
        /// Install.
        /// </summary>
        public async void Run()
        {
            LogWriter.Instance.Log($"[{GetType().Name}] Installing setup from [{SharedData.MSI_PATH}] folder...");
            
            await Task.Run(() => {
                this.Install();
            });
           
        }

        /// <summary>
        /// This runs synchronously on the Task.Run worker thread, and
        /// InstallProduct blocks it until the installer finishes.
        /// </summary>
        private void Install()
        {
            try
            {
                // A failure to stop the processes or to back up the session folder ends the run
                // as failed, like a failed install.
                this.StopAllProcesses();

                this.BackupSessionFolder();

                // The installer calls this handler for each message. The record holds the message
                // fields, and the returned MessageResult is the handler's answer to that message.
                ExternalUIRecordHandler ui = (messageType, progressRecord, buttons, icon, defaultButton) =>
                {
                    // A missing or empty record carries nothing to act on, so the message is
                    // acknowledged and ignored.
                    if (progressRecord == null || progressRecord.FieldCount == 0)
                        return MessageResult.OK;

                    if ((messageType == InstallMessage.ActionStart) || (messageType == InstallMessage.Terminate) || (messageType == InstallMessage.InstallEnd))
                        return MessageResult.OK;

                    else if (messageType == InstallMessage.ActionData)
                    {
                        // Each ActionData message moves the bar by _step ticks. _step stays 0
                        // until a type 1 record sets it, so until then these messages do not move
                        // the bar.
                        if (_moveForward)
                            _completed += _step;
                        else
                            _completed -= _step;

                        this.updateProgress();

                        return MessageResult.OK;
                    }
                    else if ((messageType == InstallMessage.FatalExit) || (messageType == InstallMessage.Error))
                    {
                        // Marks the run as failed; the finally block then shows the error text
                        // instead of completing.
                        this._error = true;
                        return MessageResult.Error;
                    }
                    else if (messageType != InstallMessage.Progress)
                        return MessageResult.OK;


                    int fieldCount = progressRecord.FieldCount;

                    // Field 1 of a progress record gives its type: 0 resets the total, 1 sets the
                    // per-ActionData step, 2 reports ticks done, and 3 adds to the total.
                    switch (progressRecord.GetInteger(1))
                    {
                        case 0:
                            // Forward = total (go up by steps)
                            if (fieldCount < 4)
                                break;
                            this._progressPhase++;
                            this._total = progressRecord.GetInteger(2);
                            if (this._progressPhase == 1)
                            {
                                // The first phase's total gets 50 extra ticks. For example, a
                                // reported total of 1000 becomes 1050, so 1000 completed ticks
                                // show 1000*100/1050 = 95%, not 100%.
                                this._total += 50;
                            }
                            // Field 3 equal to 0 means forward. A backward pass starts full at
                            // _total and counts down.
                            this._moveForward = (progressRecord.GetInteger(3) == 0);
                            this._completed = (this._moveForward) ? 0 : this._total;

                            updateProgress();

                            break;

                        case 1:
                            // Set progress bar increment
                            if (fieldCount < 3)
                                break;
                            // Field 3 non-zero means each ActionData message advances by the field
                            // 2 tick count; when it is 0, _step keeps its previous value.
                            if (progressRecord.GetInteger(3) != 0)
                            {
                                this._step = progressRecord.GetInteger(2);
                            }
                            break;

                        case 2:
                            // Progress bar increment
                            if (fieldCount < 2)
                                break;

                            // Reports that arrive before any reset, or while the total is still 0,
                            // are ignored.
                            if ((this._total == 0) || (this._progressPhase == 0))
                                break;

                            if (this._moveForward)
                                this._completed += progressRecord.GetInteger(2);
                            else
                                this._completed -= progressRecord.GetInteger(2);

                            updateProgress();

                            break;

                        case 3:
                            // New progress total
                            this._total += progressRecord.GetInteger(2);

                            this.updateProgress();

                            break;
                    }


                    return MessageResult.OK;
                };


                // Silent internal UI means no installer dialogs appear; progress and errors reach
                // the user only through the handler below.
                Installer.SetInternalUI(InstallUIOptions.Silent);

                Installer.SetExternalUI(ui, InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.PropertyDump | InstallLogModes.Progress | InstallLogModes.ActionData);

                // Writes a verbose installer log next to the bundle's own log, as
                // msi_<START_TIMESTAMP>.log inside MSI_PATH.
                Installer.EnableLog(
                    InstallLogModes.FatalExit |
                    InstallLogModes.Error |
                    InstallLogModes.Info |
                    InstallLogModes.PropertyDump |
                    InstallLogModes.ExtraDebug,
                    Path.Combine(SharedData.GetLogPath(), "msi_" + SharedData.START_TIMESTAMP) + ".log"
                    );

                // Passes a null command line. A failed install surfaces here as an
                // InstallerException, which is handled below.
                Installer.InstallProduct(Path.Combine(SharedData.MSI_PATH, SharedData.PACKAGE_NAME), null);

            }
            catch (InstallerException e)
            {
                LogWriter.Instance.Log($"[{GetType().Name}] MSI operation failed. Error: ({e.ErrorCode} - {e.Message})");
                this._error = true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log($"[{GetType().Name}] MSI operation failed. Error: ({e.Message})");
                this._error = true;
            }
            finally
            {
                // Runs after both success and failure. Invoke marshals to the UI thread
                // and blocks the worker until the view model has been updated.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!_error)
                    {
                        LogWriter.Instance.Log($"[{GetType().Name}] MSI operation successfully completed!");
                        _installVM.AppInstallationCompleted();
                    }
                    else
                    {
                        if (_update)
                        {
                            // The support contact number is appended directly to the end of the
                            // localized description text.
                            _installVM.setErrors(
                                Resources.ResourceManager.GetString("UpdateSetupErrorTitle"),
                                Resources.ResourceManager.GetString("UpdateSetupErrorDescription") + SharedData.CONTACT_NUMBER
                                );
                        }
                        else
                        {
                            _installVM.setErrors(
                            Resources.ResourceManager.GetString("InstallingSetupErrorTitle"),
                            Resources.ResourceManager.GetString("InstallingSetupErrorDescription") + SharedData.CONTACT_NUMBER
                            );
                        }

                    }
                });
            }
        }

        private void StopAllProcesses()
        {
            var manager = new AppManager();

            manager.StopApp();
        }

        private void BackupSessionFolder()
        {
            // Cleared first so that an early return or an exception leaves BACKUP_PATH empty; it
            // is set only after every file has been copied.
            SharedData.BACKUP_PATH = string.Empty;

            // The source is %AppData%\ORGANIZATION. If that folder does not exist, nothing is
            // backed up and BACKUP_PATH stays empty.
            string sessionSourceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SharedData.ORGANIZATION);

            if (!Directory.Exists(sessionSourceDir))
                return;

            string sessionDestDir = Path.Combine(SharedData.MSI_PATH, SharedData.ORGANIZATION);

            if (Directory.Exists(sessionDestDir))
            {
                Directory.Delete(sessionDestDir, true);
            }
            Directory.CreateDirectory(sessionDestDir);

            // Directories are recreated first so that File.Copy's target folders exist. Replace
            // maps each path, for example <AppData>\Org\a\b.txt becomes <MSI_PATH>\Org\a\b.txt.
            foreach (var dirPath in Directory.GetDirectories(sessionSourceDir, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sessionSourceDir, sessionDestDir));

            foreach (var newPath in Directory.GetFiles(sessionSourceDir, "*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(sessionSourceDir, sessionDestDir), true);

            SharedData.BACKUP_PATH = sessionDestDir;

        }

        private void updateProgress()
        {
            // The bar stays indeterminate before the first reset, and during phase 1 while the
            // total is still 0.
            if (_progressPhase < 1 || (_progressPhase < 2 && _total == 0))
            {
                this.Progress = 0;
                this.ProgressBarIsIndeterminate = true;
            }
            else if (_progressPhase == 1)
            {
                // Math.Min caps the value at 100%. For example, 525 of 1050 ticks gives
                // 525*100/1050 = 50.
                this.Progress = (int)((long)Math.Min(_completed, _total) * 100 / _total);
                this.ProgressBarIsIndeterminate = false;
            }
            else
            {
                evaluateInstallerFinalPhase();
            }
        }

        private void evaluateInstallerFinalPhase()
        {
            // In a later phase, the first update sets Progress to 100, and the next update finds
            // 100 and switches to an indeterminate bar with the finalizing caption. If phase 1
            // already ended at 100, the switch happens on the first update.
            if (this.Progress == 100)
            {
                this.ProgressBarIsIndeterminate = true;
                this.Label = Resources.FinalizingCaption;
            }
            else
            {
                this.Progress = 100;
            }
        }

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                // Unlike Progress and ProgressBarIsIndeterminate, Label raises PropertyChanged on
                // every set, even when the value has not changed.
                label = value;
                OnPropertyChanged("Label");
            }
        }

        public int Progress
        {
            get
            {
                return progressValue;
            }
            set
            {
                // Raises PropertyChanged only when the value actually changes, so repeated updates
                // with the same percentage send no notification.
                if (progressValue != value)
                {
                    progressValue = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        public bool ProgressBarIsIndeterminate
        {
            get
            {
                return progressBarIndeterminate;
            }
            set
            {
                if (progressBarIndeterminate != value)
                {
                    progressBarIndeterminate = value;
                    OnPropertyChanged("ProgressBarIsIndeterminate");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised on whichever thread sets the property; during installation that is the installer
        /// callback's worker thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
