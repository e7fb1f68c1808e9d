/*
 * Lets the user pick a disk, then either scan it for file systems or copy recognisable files from
 * it into a folder. Both jobs run on a worker thread. They report progress through callbacks that
 * update the bar on the dispatcher and return false once Stop is pressed. A volatile flag carries
 * that request. The chosen disk lives in a field set by the radio buttons. Unlocking the disk is
 * handed to the shared engine instead of running here.
 */
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages;

/// <summary>Rescue page: find lost partitions and carve files off a raw disk.</summary>
public class RecoverPage : IPage
{
    public System.Windows.FrameworkElement View { get; }
    readonly StackPanel _list = new();
    readonly TextBox _log;
    readonly ProgressBar _bar;
    readonly TextBlock _status;
    readonly Button _scan, _carve, _stop, _unlock;
    /// <summary>
    /// Set by the pick callback that Refresh wires to each disk row; stays null until a disk is
    /// chosen.
    /// </summary>
    Disk? _disk;
    /// <summary>
    /// Stop sets this on the UI thread while the worker's progress callbacks read it; volatile
    /// makes the worker see the change.
    /// </summary>
    volatile bool _cancel;

    public RecoverPage()
    {
        _log = new TextBox { IsReadOnly = true, Height = 240, AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, FontFamily = new System.Windows.Media.FontFamily("Cascadia Mono, Consolas"), FontSize = 12 };
        _bar = new ProgressBar { Maximum = 100, Height = 12, Margin = new System.Windows.Thickness(0, 8, 0, 4) };
        _status = UI.Text(Loc.Tx("Scanning and recovering files only read the disk - nothing is written to it."), "Muted");
        var (g, body) = UI.Page(Loc.T("nav.recover", "Recover data"), Loc.Tx("Find partitions that disappeared and pull files off a damaged or overwritten disk."), "\uE74C", "SecRecover");
        View = g;

        body.Children.Add(UI.Card(UI.Col(UI.Text(Loc.Tx("1  Choose the disk"), "H2"), _list)));

        _scan = UI.Btn(Loc.Tx("Find lost partitions"), ScanVolumes, null, true);
        _carve = UI.Btn(Loc.Tx("Recover files..."), CarveFiles, null, true);
        _unlock = UI.Btn(Loc.Tx("Unlock disk"), Unlock, "Flat", true);
        _stop = UI.Btn(Loc.Tx("Stop"), () => _cancel = true, "Danger", false);
        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Loc.Tx("2  What to do"), "H2"),
            UI.Text(Loc.Tx("Find lost partitions looks for file systems that are no longer in the partition table. Recover files saves pictures, PDFs and Office files it finds anywhere on the disk into a folder on ANOTHER disk."), "Muted"),
            new Border { Height = 8 },
            UI.Row(_scan, _carve, _unlock, _stop),
            _bar, _status, new Border { Height = 8 }, _log)));
    }

    public void Refresh()
    {
        // Keeps the chosen disk across a rebuild; with nothing chosen yet, any non-system disk
        // with unallocated space is checked as the likely one to recover.
        var keep = _disk?.Number;
        _list.Children.Clear();
        foreach (var d in Disks.Last)
        {
            var r = DiskView.Pick(d, "recoverdisk", x => _disk = x);
            _list.Children.Add(r);
            if (keep == d.Number || (keep == null && d.Unallocated > 0 && !d.System)) r.IsChecked = true;
        }
    }

    void Log(string s) { _log.AppendText(s + "\n"); _log.ScrollToEnd(); }
    /// <summary>
    /// Clears _cancel only when a job starts, so a Stop pressed during an earlier run cannot end
    /// the next one straight away.
    /// </summary>
    void Busy(bool on) { _scan.IsEnabled = _carve.IsEnabled = _unlock.IsEnabled = !on; _stop.IsEnabled = on; if (on) _cancel = false; }

    /// <summary>
    /// Called from the worker thread; f is a fraction scaled to the 0-100 bar, so 0.25 shows as 25.
    /// BeginInvoke posts the update without making the scan wait.
    /// </summary>
    void Progress(double f, string text)
        => View.Dispatcher.BeginInvoke(() => { _bar.Value = f * 100; _status.Text = text; });

    void ScanVolumes()
    {
        if (_disk == null) { UI.Info(Loc.Tx("Choose a disk.")); return; }
        // A local copy, so picking another disk mid-scan does not change the disk being read or
        // labelled.
        var d = _disk;
        Busy(true);
        Log("\n" + Loc.Tf("Scanning Disk {0} for file systems (read-only)...", d.Number));
        Task.Run(() =>
        {
            try
            {
                using var s = Recovery.OpenDisk(d.Number);
                // Returning false from the callback asks the scan to stop; p is a fraction, so
                // $"{p:P0}" shows 0.42 as a whole percentage.
                var found = Recovery.Scan(s, d.Size, p => { Progress(p, $"Scanning {p:P0}"); return !_cancel; });
                // Adds the tail scan's results, skipping any volume whose offset and size exactly
                // match one already found.
                foreach (var f in Recovery.ScanTail(s, d.Size))
                    if (!found.Any(r => r.Offset == f.Offset && r.Size == f.Size)) found.Add(f);
                return found;
            }
            catch (System.Exception ex) { View.Dispatcher.Invoke(() => Log("Could not read the disk: " + ex.Message)); return new System.Collections.Generic.List<FoundVolume>(); }
        }).ContinueWith(t => View.Dispatcher.Invoke(() =>
        {
            Busy(false); _bar.Value = 0; _status.Text = Loc.Tx("Scan finished.");
            if (t.Result.Count == 0) Log(Loc.Tx("No file system found."));
            // A partition only matches when it starts at the same offset and its size differs by
            // under 16 MiB. A 500 GiB partition matches a volume 4 MiB smaller, but not one 20 MiB
            // smaller.
            foreach (var v in t.Result)
            {
                // mark if the volume is already in the partition table: a partition at its offset
                var known = d.Parts.Any(p => p.Offset == v.Offset && System.Math.Abs(p.Size - v.Size) < 16 * 1024 * 1024);
                Log("  " + v.Fs + "  " + Loc.Tf("starts at {0}  size {1}", Fmt.Bytes(v.Offset), Fmt.Bytes(v.Size)) + "  " + v.Note + (known ? "  " + Loc.Tx("(already in the partition table)") : ""));
            }
            // The explanation is logged once if any volume carries a note, not once per volume.
            if (t.Result.Any(b => b.Note.Length > 0)) Log("\n" + Loc.Tx("The start of a volume was overwritten (for example by a clone or restore onto this disk), so its file table is gone. Use 'Recover files' to pull the data out."));
        }));
    }

    void CarveFiles()
    {
        if (_disk == null) { UI.Info(Loc.Tx("Choose a disk.")); return; }
        var dest = UI.Pick();
        if (dest.Length == 0) return;
        var d = _disk;
        // Rejects the folder if it starts with a drive letter of any partition on the chosen disk.
        // The check ignores case, so "d:\out" is caught when the disk holds D.
        if (d.Parts.Any(p => p.Letter.Length > 0 && dest.StartsWith(p.Letter + ":", System.StringComparison.OrdinalIgnoreCase)))
        { UI.Info(Loc.Tx("Choose a folder on ANOTHER disk - saving onto the disk being recovered would overwrite what you want to keep.")); return; }
        Busy(true);
        Log("\n" + Loc.Tf("Recovering files from Disk {0} into {1} ...", d.Number, dest));
        Task.Run(() =>
        {
            try
            {
                using var s = Recovery.OpenDisk(d.Number);
                // The result maps a file extension to how many files were saved. Each saved file
                // is also logged as it is found, through the second callback.
                return Recovery.Carve(s, d.Size, dest, (p, c) =>
                {
                    // Shows the running counts after the percentage, for example "40%   3 .jpg, 1
                    // .pdf".
                    Progress(p, $"{p:P0}   " + string.Join(", ", c.Select(k => $"{k.Value} .{k.Key}")));
                    return !_cancel;
                }, f => View.Dispatcher.BeginInvoke(() => Log($"  found {f.Kind}  at {Fmt.Bytes(f.Offset)}  {Fmt.Bytes(f.Size)}  ->  {f.Path}")));
            }
            catch (System.Exception ex) { View.Dispatcher.Invoke(() => Log("Could not read the disk: " + ex.Message)); return new System.Collections.Generic.Dictionary<string, int>(); }
        }).ContinueWith(t => View.Dispatcher.Invoke(() =>
        {
            Busy(false); _bar.Value = 0; _status.Text = Loc.Tx("Recovery finished.");
            Log(Loc.Tx("Recovered: ") + (t.Result.Count == 0 ? Loc.Tx("nothing found") : string.Join(", ", t.Result.Select(k => $"{k.Value} .{k.Key}"))) + "\n" + Loc.Tf("Saved in {0}", dest));
        }));
    }

    void Unlock()
    {
        if (_disk == null) return;
        if (_disk.System) { UI.Info(Loc.Tx("The system disk is not touched from here.")); return; }
        // Clears the read-only and offline flags through PowerShell inside the engine, so its
        // output shows in Activity. Busy is not used because this page does not wait for the task.
        App.Engine.Submit("Recover", $"Unlock Disk {_disk.Number}",
            Backend.PowerShell($"Set-Disk -Number {_disk.Number} -IsReadOnly $false; Set-Disk -Number {_disk.Number} -IsOffline $false"));
        Log(Loc.Tx("Unlocking the disk (see Activity)."));
    }
}
