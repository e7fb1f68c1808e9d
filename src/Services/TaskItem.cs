using System.Diagnostics;

namespace Aether.Services;

/// <summary>
/// One queued operation of the TaskEngine: what it runs, and the output, progress and state it
/// has reached. TaskEngine sets State to Running, Success, Failed, Cancelled or Skipped.
/// </summary>
public class TaskItem
{
    public string Tag { get; set; } = "";
    public string Label { get; set; } = "";
    public string[] Argv { get; set; } = [];
    public string[] Cleanup { get; set; } = [];
    public string[] FailureCleanup { get; set; } = [];
    /// <summary>-1 when the task works on no disk.</summary>
    public int DiskNumber { get; set; } = -1;
    public long TotalBytes { get; set; }
    public TaskItem? DependsOn { get; set; }
    public Func<string?>? SuccessAction { get; set; }
    public Action<string>? FailureAction { get; set; }
    public string State { get; set; } = "Queued";
    public bool Active => State is "Queued" or "Running";
    public bool CancelRequested { get; set; }
    public Process? Proc { get; set; }
    public DateTime Started { get; set; }
    public int ExitCode { get; set; }
    public List<string> Lines { get; } = new();
    public string LastLine { get; set; } = "";
    public double Percent { get; set; }
    public string Eta { get; set; } = "";
    public string Speed { get; set; } = "";
}
