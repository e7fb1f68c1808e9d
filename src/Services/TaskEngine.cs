using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

namespace Aether.Services;

/// <summary>
/// Runs queued operations one at a time, capturing their output, progress, speed and
/// finish time without blocking the UI.
/// </summary>
public class TaskEngine
{
    public ObservableCollection<TaskItem> Tasks { get; } = new();
    public event Action<TaskItem>? Finished;

    /// <summary>
    /// Captured on whichever thread constructs the engine; every state change, log line and
    /// Finished event is marshalled through it, so the engine must be created on the UI thread.
    /// </summary>
    private readonly Dispatcher _ui = Dispatcher.CurrentDispatcher;
    /// <summary>
    /// True from the moment a task is handed to Run until its completion callback on the UI thread
    /// clears it, so at most one process runs at a time.
    /// </summary>
    private bool _running;

    /// <summary>
    /// Takes the first number of up to three digits followed by "%"; values above 100 are discarded
    /// later rather than by the pattern.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Pct =
        new(@"(\d{1,3}(?:\.\d+)?)\s*%", System.Text.RegularExpressions.RegexOptions.Compiled);
    /// <summary>
    /// Only a rate written in parentheses with a K, M or G unit, eg "(12.5 MiB/s)", is picked up;
    /// the captured text is shown as it stands.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Speed =
        new(@"\(([\d.]+ [KMG]i?B/s)\)", System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// <paramref name="successAction"/> runs after a clean exit (eg publishing a verified image
    /// under its final name); returning text fails the task with that as the reason.
    /// <paramref name="failure"/> is handed the reason so it can roll back or record the failure
    /// (eg in the backup catalog). Both run on the UI thread.
    /// </summary>
    public TaskItem Submit(string tag, string label, IEnumerable<string> argv,
        IEnumerable<string>? cleanup = null, int diskNumber = -1, long totalBytes = 0,
        TaskItem? dependsOn = null, IEnumerable<string>? failureCleanup = null,
        Func<string>? successAction = null, Action<string>? failure = null)
    {
        // The sequences are copied into arrays here, so a lazy argv or cleanup list is enumerated
        // once and later changes to the caller's collection do not reach the task.
        var item = new TaskItem
        {
            Tag = tag, Label = label, Argv = argv.ToArray(), Cleanup = cleanup?.ToArray() ?? [],
            DiskNumber = diskNumber, TotalBytes = totalBytes, DependsOn = dependsOn,
            FailureCleanup = failureCleanup?.ToArray() ?? [], SuccessAction = successAction,
            FailureAction = failure
        };
        Tasks.Add(item);
        // Starts the task at once if nothing is running; otherwise it waits until the running
        // task's completion calls Pump again.
        Pump();
        return item;
    }

    public void Cancel(TaskItem t)
    {
        t.CancelRequested = true;
        // A queued task is never started, so no cleanup, failure action or history row happens for
        // it; it just stops being eligible in Pump.
        if (t.State == "Queued") { t.State = "Cancelled"; return; }
        var p = t.Proc;
        // A task that has not started its process yet, or has already exited, only keeps the flag;
        // Run then reports it as Cancelled whatever its exit code.
        if (p == null || p.HasExited) return;
        // taskkill /T kills the whole process tree, so a child tool that spawned its own
        // children does not keep going with no Cancel button left to stop it.
        // CreateNoWindow: without it a console window flashes open for every cancel.
        try
        {
            var psi = new ProcessStartInfo("taskkill", $"/F /T /PID {p.Id}")
                { CreateNoWindow = true, UseShellExecute = false };
            // Waits at most five seconds for taskkill itself; the cancelled task finishes through
            // the normal path once its process exits.
            Process.Start(psi)?.WaitForExit(5000);
        }
        catch { }
    }

    public void ClearFinished()
    {
        // ToList takes a snapshot first, because removing from the collection while enumerating it
        // would throw.
        foreach (var t in Tasks.Where(t => !t.Active).ToList()) Tasks.Remove(t);
    }

    private void Pump()
    {
        if (_running) return;
        // A dependent task whose prerequisite finished without succeeding must be resolved HERE,
        // not left sitting in the queue, where it would stay Queued forever. Marked Skipped so it
        // drains; its rollback and failure cleanup run as for a failed task.
        var skip = Tasks.Where(t => t.State == "Queued" && t.DependsOn is { Active: false } d
            && d.State != "Success").ToList();
        foreach (var t in skip)
        {
            t.State = "Skipped";
            // The dependent's own rollback runs - the prerequisite cannot know its dependent
            // was about to fail too.
            try { t.FailureAction?.Invoke($"Skipped: '{t.DependsOn!.Label}' did not succeed."); }
            catch (Exception ex) { t.Lines.Add("Rollback failed: " + ex.Message); }
            foreach (var c in t.FailureCleanup)
                try { File.Delete(c); } catch { }
            History.Add(t);
            Finished?.Invoke(t);
        }
        // A task skipped just now may be the prerequisite of another queued one, so the pass
        // runs again until the whole chain (eg verify -> restore -> grow) has drained.
        if (skip.Count > 0) { Pump(); return; }
        // Picks the oldest eligible task in queue order, so a dependent queued ahead of its
        // prerequisite is passed over until that prerequisite succeeds.
        var next = Tasks.FirstOrDefault(t => t.State == "Queued"
            && (t.DependsOn == null || t.DependsOn.State == "Success"));
        if (next == null) return;
        _running = true;
        Task.Run(() => Run(next));
    }

    private void Run(TaskItem t)
    {
        // Invoke blocks, so State is Running before the process starts and Cancel cannot see it as
        // Queued any more.
        _ui.Invoke(() => { t.State = "Running"; t.Started = DateTime.Now; });
        // Stays -1 when the process never starts, which leads to Failed unless a cancel was
        // requested.
        int rc = -1;
        try
        {
            var psi = new ProcessStartInfo(t.Argv[0])
            {
                RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false, CreateNoWindow = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8
            };
            foreach (var a in t.Argv.Skip(1)) psi.ArgumentList.Add(a);
            var p = Process.Start(psi)!;
            t.Proc = p;
            // A cancel that came before Proc was set found nothing to kill, so it is carried out now.
            if (t.CancelRequested) Cancel(t);
            var readOut = Task.Run(() => Read(t, p.StandardOutput));
            var readErr = Task.Run(() => Read(t, p.StandardError));
            // Both readers are awaited after exit so the last buffered output lines are posted
            // before the task is finalised.
            p.WaitForExit(); Task.WaitAll(readOut, readErr);
            rc = p.ExitCode;
        }
        catch (Exception ex) { _ui.Invoke(() => t.Lines.Add("Could not start: " + ex.Message)); }
        // Runs for every outcome, on the worker thread, before the state is published.
        foreach (var c in t.Cleanup)
            try { File.Delete(c); } catch { }
        // Normal priority, as the lines' BeginInvoke: a higher one would overtake output lines
        // still queued, so the reason, Percent and log would miss the tool's last words.
        _ui.Invoke(() =>
        {
            t.ExitCode = rc;
            // A cancel requested while running wins over the exit code, even if the process
            // managed to exit 0.
            t.State = t.CancelRequested ? "Cancelled" : rc == 0 ? "Success" : "Failed";
            if (t.State == "Success" && t.SuccessAction != null)
            {
                try
                {
                    // Finalisation runs before Pump below releases any dependent task,
                    // so a dependent never starts before that work is done.
                    string? msg = t.SuccessAction();
                    if (!string.IsNullOrWhiteSpace(msg)) { t.Lines.Add(msg); t.State = "Failed"; }
                }
                catch (Exception ex) { t.Lines.Add("Finalization failed: " + ex.Message); t.State = "Failed"; }
            }
            // Roll back what the failed task left, BEFORE any dependent (Skipped) or later task
            // runs. Cancelled counts: a cancelled capture has already written part of its image.
            if (t.State != "Success")
            {
                // The failure action receives the last output line as the reason, or the state
                // name when the task printed nothing.
                try { t.FailureAction?.Invoke(t.LastLine.Length > 0 ? t.LastLine : t.State); }
                catch (Exception ex) { t.Lines.Add("Rollback failed: " + ex.Message); }
                foreach (var c in t.FailureCleanup)
                    try { File.Delete(c); } catch { }
            }
            // Forces a full bar on success even when the tool never printed 100%.
            if (t.State == "Success") t.Percent = 100;
            History.Add(t);
            // Cleared only after history and Finished, so Pump can start the next task in the same
            // UI callback.
            _running = false;
            Finished?.Invoke(t);
            Pump();
        }, DispatcherPriority.Normal);
    }

    private void Read(TaskItem t, StreamReader r)
    {
        var sb = new System.Text.StringBuilder();
        var buf = new char[512];
        int n;
        // Read in chunks rather than by line: a process that ends progress lines with a bare "\r"
        // would otherwise hold them back until the next "\n". Treating "\r" as a line break makes
        // every progress update arrive as it is written.
        while ((n = r.Read(buf, 0, buf.Length)) > 0)
        {
            for (int i = 0; i < n; i++)
            {
                char c = buf[i];
                // A "\r\n" pair yields one line, since the empty text between the two characters
                // is dropped.
                if (c is '\n' or '\r') { if (sb.Length > 0) { Line(t, sb.ToString()); sb.Clear(); } }
                else sb.Append(buf[i]);
            }
        }
        // Flushes output that ended without a line break.
        if (sb.Length > 0) Line(t, sb.ToString());
    }

    private void Line(TaskItem t, string line)
    {
        // The regexes are compiled once, not per line: this is the hot path for any disk write.
        var m = Pct.Match(line);
        var spd = Speed.Match(line);
        // BeginInvoke does not wait, so the reader keeps draining the pipe; lines posted this way
        // are queued on the dispatcher before Run's final Invoke.
        _ui.BeginInvoke(() =>
        {
            t.LastLine = line.Length > 200 ? line[..200] : line;
            // Not clipped to 200 like LastLine. Progress lines (a percentage with MiB) are only
            // shown through LastLine and Percent, never kept in the log, and the log is capped
            // at 5 000 rows to bound its memory.
            if (!(m.Success && line.Contains("MiB")) && t.Lines.Count < 5000) t.Lines.Add(line);
            if (m.Success && double.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var pv) && pv <= 100)
            {
                t.Percent = pv; var el = (DateTime.Now - t.Started).TotalSeconds;
                // ETA stays blank until past 1% and 3 seconds, which would otherwise give wild
                // estimates. Eg 25% after 60 s gives 60 × 75 / 25 = 180 s left.
                t.Eta = pv > 1 && el > 3 ? Fmt.Time(el * (100 - pv) / pv) : "";
            }
            if (spd.Success) t.Speed = spd.Groups[1].Value;
        });
    }
}

public static class History
{
    static string FileName => Path.Combine(Backend.DataDir, "history.jsonl");

    public static void Add(TaskItem t)
    {
        try
        {
            // Duration is measured from Started up to now; a Skipped task never set Started, so
            // it ran for 0 seconds.
            var rec = new Row(DateTime.Now.ToString("s"), t.Tag, t.Label, t.State,
                t.Started == default ? 0 : (int)(DateTime.Now - t.Started).TotalSeconds, t.Speed, t.DiskNumber);
            // One JSON object per line, appended, so a write never rewrites earlier records.
            File.AppendAllText(FileName, System.Text.Json.JsonSerializer.Serialize(rec) + "\n");
        }
        catch { }
    }

    public static List<Row> Load(int max = 300)
    {
        try
        {
            // Reverse buffers the whole file in memory; newest rows come first. Any unreadable
            // line makes the whole load return empty.
            return File.ReadLines(FileName).Reverse().Take(max)
                .Select(l => System.Text.Json.JsonSerializer.Deserialize<Row>(l))
                .Where(r => r != null).ToList()!;
        }
        catch { return []; }
    }

    /// <summary>
    /// Property names are lower-case because they are the JSON keys already stored in the history
    /// file; renaming them leaves old rows unreadable.
    /// </summary>
    public record Row(string ts, string tag, string label, string state, int seconds, string speed,
        int disk = -1);
}
