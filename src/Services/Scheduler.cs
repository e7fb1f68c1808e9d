/*
 * Builds PowerShell command lines that register, start and remove SYSTEM scheduled tasks, and
 * lists existing tasks named "SystemGuard-*". RegisterArgv, DeleteArgv and RunNowArgv only return
 * argv arrays from Backend.PowerShell; List runs its query through Backend.RunPs and parses the
 * JSON. Task names from List are what DeleteArgv and RunNowArgv take.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Aether.Services;

/// <summary>
/// Scheduled captures — a SYSTEM task running the scheduled-capture tool or
/// Run-ScheduledCapture.ps1.
/// </summary>
public static class Scheduler
{
    /// <summary>
    /// Doubles single quotes for use inside a PowerShell single-quoted string; callers supply the
    /// enclosing quotes.
    /// </summary>
    private static string Q(string v) => v.Replace("'", "''");

    /// <summary>
    /// Register the daily/weekly SYSTEM task that runs a thin capture of the
    /// disk, with VSS when asked.
    /// </summary>
    public static string[] RegisterArgv(int disk, string folder, bool weekly, string at, int fullEvery, bool vss)
    {
        // Double quotes are removed from the folder so it cannot close the quoted -Folder value
        // early.
        var args = $"-Disk {disk} -Folder \"{folder.Replace("\"", "")}\" -Thin -FullEvery {fullEvery}" + (vss ? " -Vss" : "");
        string exe, taskArgs;
        // The native tool wins when present; otherwise the script path is required, and its
        // absence throws.
        if (Backend.ScheduledCaptureExe is { } native) { exe = native; taskArgs = args; }
        else
        {
            var script = Backend.ScheduledCapture
                ?? throw new System.InvalidOperationException("Run-ScheduledCapture not found");
            exe = "powershell.exe";
            taskArgs = $"-NoProfile -ExecutionPolicy Bypass -File \"{script}\" {args}";
        }
        // Weekly tasks always run on Sunday at the given time.
        var trigger = weekly ? $"New-ScheduledTaskTrigger -Weekly -DaysOfWeek Sunday -At '{Q(at)}'"
                             : $"New-ScheduledTaskTrigger -Daily -At '{Q(at)}'";
        // -Force overwrites a task of the same name, so each disk has at most one such task.
        return Backend.PowerShell(
            $"Register-ScheduledTask -TaskName 'SystemGuard-Raw-Disk{disk}' -Force -Action (New-ScheduledTaskAction -Execute '{Q(exe)}' -Argument '{Q(taskArgs)}') " +
            $"-Trigger ({trigger}) -Principal (New-ScheduledTaskPrincipal -UserId 'SYSTEM' -LogonType ServiceAccount -RunLevel Highest) " +
            $"-Settings (New-ScheduledTaskSettingsSet -StartWhenAvailable -ExecutionTimeLimit (New-TimeSpan -Hours 12)) | Out-Null; " +
            $"Write-Host 'Scheduled: SystemGuard-Raw-Disk{disk}'");
    }

    public static List<ScheduledJob> List()
    {
        var json = Backend.RunPs(
            "Get-ScheduledTask -TaskName 'SystemGuard-*' -ErrorAction SilentlyContinue | ForEach-Object { " +
            "$i = $_ | Get-ScheduledTaskInfo; [pscustomobject]@{Name=$_.TaskName;State=[string]$_.State;Next=[string]$i.NextRunTime;Last=[string]$i.LastRunTime;Result=[string]$i.LastTaskResult} } " +
            "| ConvertTo-Json -Compress", 40000);
        var jobs = new List<ScheduledJob>();
        // Empty output, whether from no matching tasks or a failed query, yields an empty list.
        if (json.Length == 0) return jobs;
        try
        {
            using var doc = JsonDocument.Parse(json);
            // ConvertTo-Json emits a bare object rather than an array when exactly one task
            // matches, so it is wrapped into a one-item list.
            var items = doc.RootElement.ValueKind == JsonValueKind.Array
                        ? doc.RootElement.EnumerateArray().ToList()
                        : new List<JsonElement> { doc.RootElement };
            foreach (var j in items)
                jobs.Add(new ScheduledJob(
                    j.GetProperty("Name").GetString() ?? "", j.GetProperty("State").GetString() ?? "",
                    j.GetProperty("Next").GetString() ?? "", j.GetProperty("Last").GetString() ?? "",
                    j.GetProperty("Result").GetString() ?? ""));
        }
        catch { /* unparseable — empty list */ }
        return jobs;
    }

    public static string[] DeleteArgv(string name) =>
        Backend.PowerShell($"Unregister-ScheduledTask -TaskName '{Q(name)}' -Confirm:$false; Write-Host 'Removed {Q(name)}'");

    public static string[] RunNowArgv(string name) =>
        Backend.PowerShell($"Start-ScheduledTask -TaskName '{Q(name)}'; Write-Host 'Started {Q(name)}'");
}
