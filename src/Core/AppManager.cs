/*
 * Stops the installed product and can restart it, using its Task Scheduler folder and its running
 * processes. StopApp first removes the task folder named after SharedData.ORGANIZATION, stopping
 * each running task and deleting each task in it. Only if that succeeds does it kill every process
 * whose executable lies under the organization folder in the user profile or in Program Files.
 * LaunchScheduledTasks runs every task in the same folder. Every failure is logged and either
 * returned as false or ignored, so no method throws to its caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Microsoft.Win32.TaskScheduler;

namespace winBundle.Core
{
    class AppManager
    {
        private bool RemoveTaskFolder()
        {
            try
            {
                using (var taskService = new TaskService())
                {
                    // The folder path is rooted at the scheduler's top level, for example "\Org".
                    var folderName = "\\" + SharedData.ORGANIZATION;
                    var folder = taskService.GetFolder(folderName);
                    if (folder == null)
                    {
                        LogWriter.Instance.Log($"[{GetType().Name}] No task folder to remove for [{SharedData.ORGANIZATION}]");
                        // Having no folder counts as success, so StopApp still goes on to kill
                        // processes.
                        return true;
                    }

                    foreach (var task in folder.Tasks)
                    {
                        LogWriter.Instance.Log($"[{GetType().Name}] Removing task [{task.Name}]...");

                        // Running tasks are stopped before they are deleted.
                        if (task.State == TaskState.Running)
                        {
                            task.Stop();
                        }

                        // The false argument suppresses an exception if the task no longer exists.
                        folder.DeleteTask(task.Name, false);
                    }

                    // The folder is deleted only after each task in it has been removed. The true
                    // argument makes a missing folder throw, which lands in the catch and returns
                    // false.
                    taskService.RootFolder.DeleteFolder(folderName, true);

                    LogWriter.Instance.Log($"[{GetType().Name}] Task folder removed!");

                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log($"[{GetType().Name}] Error removing task folder [{ex.Message}]");
            }

            return false;
        }

        /// <summary>
        /// Returns false only if the WMI query or the join fails; failures to kill individual
        /// processes are logged and the loop continues.
        /// </summary>
        private bool KillProcesses()
        {
            var userProfileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SharedData.ORGANIZATION);
            var programFilesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), SharedData.ORGANIZATION);

            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                {
                    using (var searchCollection = searcher.Get())
                    {
                        // Joins the live Process objects with the WMI rows by process ID so that
                        // each process has its ExecutablePath. WMI reports ProcessId as uint,
                        // hence the double cast. Processes that exit between the two snapshots
                        // drop out of the join.
                        var list = Process.GetProcesses()
                        .Join(searchCollection.Cast<ManagementObject>(),
                            p => p.Id,
                            mo => (int)(uint)mo["ProcessId"],
                            (p, mo) => new
                            {
                                Process = p,
                                Path = (string)mo["ExecutablePath"],
                                CommandLine = (string)mo["CommandLine"]
                            });
                        foreach (var item in list)
                        {
                            try
                            {
                                var processPath = item.Path;
                                // ExecutablePath can be null, for example for system processes,
                                // and those processes are skipped.
                                if (processPath != null)
                                {
                                    var directoryName = Path.GetDirectoryName(processPath);

                                    // This is a case-insensitive test that the executable's folder
                                    // is the organization folder or lies inside it. For example,
                                    // C:\Program Files\Org\bin is killed; C:\Program Files\OrgOther is not.
                                    var folder = directoryName + Path.DirectorySeparatorChar;
                                    if (folder.StartsWith(userProfileFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || folder.StartsWith(programFilesFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                                    {
                                        LogWriter.Instance.Log($"[{GetType().Name}] Terminating process: [{item.Process.ProcessName}] (PID: [{item.Process.Id}] - [{processPath}])");
                                        item.Process.Kill();
                                        // Waits for the process to exit so that its files are
                                        // released before the installer runs.
                                        item.Process.WaitForExit();
                                        item.Process.Dispose();
                                    }
                                }
                            }
                            catch (System.UnauthorizedAccessException uex)
                            {
                                LogWriter.Instance.Log($"[{GetType().Name}] Error killing process: [{uex.Message}]");
                            }
                            catch (Exception ex)
                            {
                                LogWriter.Instance.Log($"[{GetType().Name}] Error killing process: [{ex.Message}]");
                            }

                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log($"[{GetType().Name}] Error on stop running processes: [{ex.Message}]");
                return false;
            }
        }

        public void StopApp()
        {
            // Processes are killed only when RemoveTaskFolder reports success; if removing the
            // task folder fails, they keep running.
            if (RemoveTaskFolder())
            {
                KillProcesses();
            }
        }

        /// <summary>
        /// Starts every task in the organization folder without checking its state; a missing
        /// folder is logged and nothing is run.
        /// </summary>
        public void LaunchScheduledTasks()
        {
            try
            {
                using (var taskService = new TaskService())
                {
                    var folderName = "\\" + SharedData.ORGANIZATION;
                    var folder = taskService.GetFolder(folderName);
                    if (folder == null)
                    {
                        LogWriter.Instance.Log($"[{GetType().Name}] No task folder to launch for [{SharedData.ORGANIZATION}]");
                        return;
                    }

                    foreach (var task in folder.Tasks)
                    {
                        LogWriter.Instance.Log($"[{GetType().Name}] Running task [{task.Name}]...");
                        try
                        {
                            task.Run();
                        }
                        catch (Exception ex)
                        {
                            LogWriter.Instance.Log($"[{GetType().Name}] Error running task [{task.Name}] [{ex.Message}]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log($"[{GetType().Name}] Error launching scheduled tasks [{ex.Message}]");
            }
        }
    }
}
