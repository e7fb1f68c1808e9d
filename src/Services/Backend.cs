using System.Diagnostics;

namespace Aether.Services;

/// <summary>
/// Where the backend is - the folder with the core script SystemGuard.ps1 and the tools that
/// Build-All.ps1 builds under it - and how its PowerShell is run. The backend is not part of this
/// program; whatever is missing is reported as null, and the pages say so.
/// </summary>
public static class Backend
{
    const string Core = "SystemGuard.ps1";

    /// <summary>
    /// The program's data folder, created when missing. AETHER_DATADIR is read on each access,
    /// because the selftest points it elsewhere while the program runs.
    /// </summary>
    public static string DataDir
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable("AETHER_DATADIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Aether");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>The nearest folder at or above the program's own folder that holds the core script.</summary>
    public static string? Root
    {
        get
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, Core))) return d.FullName;
            return null;
        }
    }

    public static bool HasCore => Root != null;

    // The tools are looked up anywhere under Root, each time, so a build made while the program
    // runs is found without a restart.
    static string? Find(string name) => Root is { } root
        ? Directory.EnumerateFiles(root, name, new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }).FirstOrDefault()
        : null;

    public static string? RawImage => Find("rawimage.exe");
    public static string? DeepScan => Find("deepscan.exe");
    public static string? SgArchive => Find("sgarchive.exe");
    public static string? ScheduledCaptureExe => Find("scheduledcapture.exe");
    public static string? ScheduledCapture => Find("Run-ScheduledCapture.ps1");

    // Windows PowerShell without a profile, prompts or a window.
    static readonly string[] Ps = ["powershell.exe", "-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-WindowStyle", "Hidden"];

    public static string[] PowerShell(string script) => [.. Ps, "-Command", script];

    static string[] RunFile(string script, IEnumerable<string> args) => [.. Ps, "-File", script, .. args];

    /// <summary>
    /// The core script with these arguments. Without a backend the script path does not exist,
    /// and PowerShell's own message says so in the task's output.
    /// </summary>
    public static string[] CoreArgv(params string[] args) => RunFile(Path.Combine(Root ?? "", Core), args);

    /// <summary>The trimmed standard output of the script; "" when it cannot start or runs past the timeout.</summary>
    public static string RunPs(string script, int timeoutMs)
    {
        var argv = PowerShell("[Console]::OutputEncoding = [Text.Encoding]::UTF8; " + script);
        var psi = new ProcessStartInfo(argv[0])
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            CreateNoWindow = true, StandardOutputEncoding = System.Text.Encoding.UTF8
        };
        foreach (var a in argv.Skip(1)) psi.ArgumentList.Add(a);
        try
        {
            using var p = Process.Start(psi)!;
            // Both pipes are drained while waiting, so a chatty script cannot block on a full pipe.
            var output = p.StandardOutput.ReadToEndAsync();
            _ = p.StandardError.ReadToEndAsync();
            if (!p.WaitForExit(timeoutMs)) { try { p.Kill(true); } catch { } return ""; }
            return output.Result.Trim();
        }
        catch { return ""; }
    }

    static string Script(string name, string what) =>
        Find(name) ?? throw new InvalidOperationException($"{what} ({name}) was not found in the backend folder {Root ?? "(none found)"}.");

    static string Q(string v) => "'" + v.Replace("'", "''") + "'";

    /// <summary>The recovery ISO builder; it writes Root\RecoveryMedia\SystemGuardRecovery.iso.</summary>
    public static string[] RecoveryIsoBuilderArgv() => RunFile(Script("Build-RecoveryIso.ps1", "The recovery ISO builder"), []);

    /// <summary>The rescue USB writer: the ISO onto the disk, and the images copied beside it.</summary>
    public static string[] RescueUsbWriterArgv(string iso, int disk, IEnumerable<string> images)
    {
        var script = Script("Write-RescueUsb.ps1", "The rescue USB writer");
        // Through -Command, as -File cannot hand a list to one parameter.
        return PowerShell($"& {Q(script)} -IsoPath {Q(iso)} -DiskNumber {disk} -ImagePaths @({string.Join(",", images.Select(Q))}); exit $LASTEXITCODE");
    }
}
