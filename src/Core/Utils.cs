/*
 * Static helpers used around installation. They check the Windows version, delete folders, find
 * and kill processes by name, including each process's child tree, launch the installed app from
 * the user profile, and remove the run's temp folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using winBundle.resources;

namespace winBundle.Core
{
    public static class Utils
    {
        public static bool isSupportedOS()
        {
            var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem"));

            // Only the first Win32_OperatingSystem row is checked. For example, a version of
            // "10.0.19045" passes and "6.3.9600" fails; if there are no rows, the result is false.
            foreach (ManagementObject os in searcher.Get().OfType<ManagementObject>())
                return Version.Parse(os["Version"] as string) >= new Version(10, 0);

            return false;
        }

        public static bool deleteFolder(string path)
        {
            try
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
                // Returns true when the folder was deleted or did not exist, and false on any
                // exception.
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool ProcessExists(string processName)
        {
            LogWriter.Instance.Log(string.Format("ProcessExists invoked for process [{0}]", processName));
            // Escapes backslashes and double quotes for the WQL string literal; a null name is
            // searched as an empty name.
            var escapedName = (processName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            var processList = new ManagementObjectSearcher("Select * from Win32_Process Where Name = \"" + escapedName + "\"");
            foreach (var process in processList.Get().OfType<ManagementObject>())
            {
                var ownerInfo = new string[2] { string.Empty, string.Empty };
                // GetOwner returns 0 when it succeeds, and that counts as a match. Other results
                // are logged and the search goes on to the next process.
                if (Convert.ToInt32(process.InvokeMethod("GetOwner", ownerInfo)) == 0)
                {
                    LogWriter.Instance.Log(string.Format("ProcessExists: found a user process with ID [{0}]", process.GetPropertyValue("ProcessId")));
                    return true;
                }
                else
                    LogWriter.Instance.Log(string.Format("ProcessExists: found a foreign process with ID [{0}]", process.GetPropertyValue("ProcessId")));
            }
            return false;
        }

        public static void KillProcess(string processName)
        {
            LogWriter.Instance.Log(string.Format("KillProcess invoked for process [{0}]", processName));
            try
            {
                // GetProcessesByName expects a name without ".exe", so the extension is stripped
                // first.
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)))
                {
                    KillProcessHierarchy(process.Id, Process.GetCurrentProcess().Id);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(string.Format("Error while KillProcess execution [{0}]", ex.Message));
            }
        }

        /// <summary>
        /// Depth-first: each child is found through WMI and killed before its parent. The current
        /// process and its own descendants are skipped because the early return happens before
        /// their children are searched.
        /// </summary>
        private static void KillProcessHierarchy(int pid, int currentPID)
        {
            if (pid == currentPID) return;
            var searcher = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", pid));

            foreach (ManagementObject mo in searcher.Get().OfType<ManagementObject>())
            {
                KillProcessHierarchy(Convert.ToInt32(mo["ProcessID"]), currentPID);
            }
            try
            {
                var proc = Process.GetProcessById(pid);
                proc.Kill();
                proc.WaitForExit();
                proc.Dispose();
            }
            catch (ArgumentException)
            {
                // Process already exited
            }
        }

        public static void OpenApp(List<string> argumentsList)
        {
            // The executable is expected at
            // <UserProfile>\ORGANIZATION\PRODUCT\PRODUCT_SHORTNAME.exe and is started in that
            // folder.
            var workingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SharedData.ORGANIZATION, SharedData.PRODUCT);

            new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    WorkingDirectory = workingDirectory,
                    FileName = Path.Combine(workingDirectory, SharedData.PRODUCT_SHORTNAME + ".exe"),
                    Arguments = argumentsList.Count > 0 ? string.Join(" ", argumentsList) : string.Empty
                }
            }.Start();
        }

        /// <summary>
        /// Deletes the whole MSI_PATH folder, which also holds the logs and the session backup.
        /// </summary>
        public static bool RemoveTempFolder()
        {
            return deleteFolder(SharedData.MSI_PATH);
        }
    }
}
