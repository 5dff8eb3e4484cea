/*
 * xUnit tests for the shared settings, the log writer, temp-folder cleanup, step switching on the
 * installing page, backup of session data and the task-scheduler error paths. Most tests call
 * LogWriter.Instance.init first, because the log file and the temp files live under MSI_PATH. The
 * tests use real files under the system temp folder and an environment variable, and they restore
 * the variable afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using winBundle.Core;
using winBundle.MVVM.Model;
using winBundle.MVVM.ViewModel;
using Xunit;

namespace Bundle.Tests;

// One class, so that the tests that share SharedData and the LogWriter singleton run one at a time.
public class BundleTests
{
    /// <summary>
    /// Runs before any test, so START_TIMESTAMP, and with it the log file, stays the same in every
    /// test.
    /// </summary>
    static BundleTests()
    {
        SharedData.Init();
    }

    // The log file as LogWriter names it.
    private static string LogFile => $"{LogWriter.Instance._path}\\{SharedData.START_TIMESTAMP}.txt";

    [Fact]
    public void Init_ReadsTheSettingsFromTheProjectAttributes()
    {
        Assert.Equal("ExampleOrg", SharedData.ORGANIZATION);
        Assert.Equal("http://localhost:8000/", SharedData.REMOTE_ROOT);
        Assert.Equal("setupExampleApp.msi", SharedData.PACKAGE_NAME);
        // MSI_PATH is a per-run folder: the temp folder, then the organization, then the start
        // timestamp.
        Assert.Equal(Path.Combine(Path.GetTempPath(), "ExampleOrg", SharedData.START_TIMESTAMP), SharedData.MSI_PATH);
    }

    [Fact]
    public void Log_AppendsATimestampedLineToTheRunsLogFile()
    {
        LogWriter.Instance.init();
        Assert.True(Directory.Exists(SharedData.MSI_PATH));

        LogWriter.Instance.Log("first");
        LogWriter.Instance.Log("second");

        var lines = File.ReadAllLines(LogFile);
        // Earlier tests may already have written to the same file, so only the last two lines are
        // checked: date, time with milliseconds, then the message.
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d:\d{3} first$", lines[^2]);
        Assert.EndsWith(" second", lines[^1]);
    }

    [Fact]
    public void RemoveTempFolder_RemovesTheRunsFolder()
    {
        LogWriter.Instance.init();
        File.WriteAllText(Path.Combine(SharedData.MSI_PATH, SharedData.PACKAGE_NAME), "msi");

        Assert.True(Utils.RemoveTempFolder());
        Assert.False(Directory.Exists(SharedData.MSI_PATH));
        // Deleting a folder that is already gone still reports true.
        Assert.True(Utils.deleteFolder(SharedData.MSI_PATH));
    }

    [Fact]
    public void ResetModel_SwitchesThePageToTheNewStep()
    {
        var download = new MSIInstaller(null, false);
        var page = new InstallingViewModel(download);
        var install = new MSIInstaller(null, false) { Progress = 40, ProgressBarIsIndeterminate = false, Label = "Step 2" };
        var changed = new List<string>();
        page.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

        page.ResetModel(install);
        Assert.Equal(("Step 2", 40, false), (page.Label, page.Progress, page.ProgressBarIsIndeterminate));
        Assert.Contains("Progress", changed);

        changed.Clear();
        // After the switch, the page must follow changes on the new model.
        install.Progress = 60;
        Assert.Contains("Progress", changed);
        Assert.Equal(60, page.Progress);
    }

    [Fact]
    public void BackupSessionFolder_ReplacesTheBackupOfAnEarlierRun()
    {
        LogWriter.Instance.init();
        var appData = Path.Combine(SharedData.MSI_PATH, "AppData");
        var xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // On Linux, .NET resolves the application data folder from XDG_CONFIG_HOME, so the session
        // folder is looked for under MSI_PATH.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        try
        {
            Directory.CreateDirectory(Path.Combine(appData, "ExampleOrg"));
            File.WriteAllText(Path.Combine(appData, "ExampleOrg", "session.dat"), "new");
            // An existing backup folder, which the call has to replace with the current session
            // data.
            Directory.CreateDirectory(Path.Combine(SharedData.MSI_PATH, "ExampleOrg"));

            // BackupSessionFolder is private, so it is called through reflection.
            typeof(MSIInstaller).GetMethod("BackupSessionFolder", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(new MSIInstaller(null, false), null);

            Assert.Equal(Path.Combine(SharedData.MSI_PATH, "ExampleOrg"), SharedData.BACKUP_PATH);
            Assert.Equal("new", File.ReadAllText(Path.Combine(SharedData.BACKUP_PATH, "session.dat")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
            Utils.RemoveTempFolder();
        }
    }

    [Fact]
    public void AppManager_LogsAndGoesOnWhenNoTaskSchedulerIsReachable()
    {
        LogWriter.Instance.init();
        // Without a reachable Task Scheduler, both calls fail internally; the test checks that
        // they log the error and return rather than throw.
        var manager = new AppManager();

        manager.StopApp();
        manager.LaunchScheduledTasks();

        var log = File.ReadAllText(LogFile);
        Assert.Contains("[AppManager] Error removing task folder", log);
        Assert.Contains("[AppManager] Error launching scheduled tasks", log);
    }
}
