/*
 * Tests for the scheduled-capture command line and for BackupCatalog's replay of its appended
 * lines into each backup's latest state. The catalog tests filter by their own ids because the
 * catalog file sits in the data folder every test shares.
 */
using Aether.Services;

namespace Aether.Tests;

public class BackupTests
{
    [Fact]
    public void RegisterArgvSchedulesTheCaptureScriptWeeklyOrDaily()
    {
        // The folder holds an apostrophe and double quotes. The expected argument drops the double
        // quotes and doubles the apostrophe, as a PowerShell single-quoted string requires.
        var weekly = Scheduler.RegisterArgv(1, @"E:\Bob's ""Images""", true, "03:00", 4, true);
        Assert.Equal("powershell.exe", weekly[0]);
        var script = Path.Combine(AppContext.BaseDirectory, "Run-ScheduledCapture.ps1");
        Assert.Contains($"-Execute 'powershell.exe' -Argument '-NoProfile -ExecutionPolicy Bypass -File \"{script}\" -Disk 1 -Folder \"E:\\Bob''s Images\" -Thin -FullEvery 4 -Vss'", weekly[^1]);
        Assert.Contains("-TaskName 'SystemGuard-Raw-Disk1'", weekly[^1]);
        Assert.Contains("-Weekly -DaysOfWeek Sunday -At '03:00'", weekly[^1]);

        // With both flags false the run is daily and -Vss is absent.
        var daily = Scheduler.RegisterArgv(2, @"F:\img", false, "21:30", 4, false)[^1];
        Assert.Contains("-Folder \"F:\\img\" -Thin -FullEvery 4'", daily);
        Assert.Contains("-Daily -At '21:30'", daily);
        Assert.DoesNotContain("-Vss", daily);
    }

    [Fact]
    public void CatalogKeepsEveryBackupInItsLatestState()
    {
        var done = BackupCatalog.Begin("RawDiskImage", "Disk 0", @"D:\a.rimg", 100, false, false);
        BackupCatalog.Complete(done, "Verified", 60);
        var failed = BackupCatalog.Begin("RawDiskImage", "Disk 0", @"D:\b.rimg", 100, true, false);
        // A failed capture, then the verify it skipped: the first reason is the real one.
        BackupCatalog.Fail(failed, "Capture failed: disk gone");
        BackupCatalog.Fail(failed, "Skipped: 'Back up' did not succeed.");
        var crashed = BackupCatalog.Begin("RawDiskImage", "Disk 1", @"D:\c.rimg", 200, false, false);

        var all = BackupCatalog.ReadAll().Where(e => e.Id == done || e.Id == failed || e.Id == crashed).ToList();
        // Newest first, so the crashed backup, begun last and never ended, leads and stays
        // Started.
        Assert.Equal(new[] { crashed, failed, done }, all.Select(e => e.Id));
        Assert.Equal(("Started", @"D:\c.rimg"), (all[0].State, all[0].ImagePath));
        // Encrypted survives because ReadAll copies only State and Reason from a Failed line onto
        // the entry that its Started line made.
        Assert.Equal(("Failed", "Capture failed: disk gone", true), (all[1].State, all[1].Reason, all[1].Encrypted));
        Assert.Equal(("Completed", "Verified", 60L), (all[2].State, all[2].Verification, all[2].ImageBytes));
        Assert.True(all[2].CreatedUtc > DateTime.UtcNow.AddMinutes(-1));
    }

    [Fact]
    public void CatalogSkipsALineTornByACrashAndRecordsTheNextBackup()
    {
        var before = BackupCatalog.Begin("RawDiskImage", "Disk 0", @"D:\d.rimg", 100, false, false);
        // This is a record cut off with no newline. ReadAll skips it, and the next Begin ends the
        // torn line first, so its own record parses and is the newest.
        File.AppendAllText(Path.Combine(Backend.DataDir, "backup-catalog.jsonl"), "{\"Id\":\"torn\",\"Sta");
        Assert.Contains(BackupCatalog.ReadAll(), e => e.Id == before);
        var after = BackupCatalog.Begin("RawDiskImage", "Disk 0", @"D:\e.rimg", 100, false, false);
        Assert.Equal(after, BackupCatalog.ReadAll()[0].Id);
    }
}
