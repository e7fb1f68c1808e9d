/*
 * Builds a live monitor for App.Engine's tasks: a card for the one running task, a queue list, and
 * a history list read from History. A 400 ms DispatcherTimer drives Tick, which picks the first
 * Running task, resets the log when that task changes and appends only its new Lines. Any change
 * to the task collection triggers Rebuild, which redraws the queue and reloads history only while
 * nothing runs. Refresh does both without that check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Aether.Services;

namespace Aether.Pages;

/// <summary>
/// Shows what is running, what is queued, and how long things have taken.
/// One running log viewer with ETA and a cancel button. Refreshes every 400 ms.
/// </summary>
public class ActivityPage : IPage
{
    public FrameworkElement View { get; }

    readonly TextBlock _title = UI.Text(Loc.Tx("Nothing is running"), "H2", 18);
    readonly ProgressBar _bar = new() { Height = 14, Maximum = 100, Margin = new Thickness(0, 10, 0, 6) };
    readonly TextBlock _stats = UI.Text("", null, 13);
    readonly TextBlock _where = UI.Text("", "Muted", 0);
    readonly TextBox _log = new()
    {
        IsReadOnly = true, Height = 240, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        TextWrapping = TextWrapping.Wrap, FontFamily = new System.Windows.Media.FontFamily("Cascadia Mono, Consolas"),
        FontSize = 12, AcceptsReturn = true
    };
    readonly StackPanel _queue = new(), _history = new();
    readonly Button _cancel;
    /// <summary>
    /// The task whose state the card shows. Tick compares it by reference to tell when a different
    /// task has started.
    /// </summary>
    TaskItem? _shown;
    /// <summary>
    /// How many of _shown's Lines already sit in _log, so Tick appends only the rest.
    /// </summary>
    int _logCount;

    public ActivityPage()
    {
        var (page, col) = UI.Page(Loc.T("nav.activity", "Activity"),
            Loc.Tx("Everything that is running, waiting or finished - live."), "\uE9D9", "SecManage");
        View = page;

        // Acts on whichever task is shown at click time. Tick enables the button only while a task
        // is running.
        _cancel = UI.Btn(Loc.Tx("Cancel this task"), () => { if (_shown != null) App.Engine.Cancel(_shown); }, "Danger", false);
        // Removing finished tasks also raises CollectionChanged, so Rebuild runs from that handler
        // as well as here.
        var clear = UI.Btn(Loc.Tx("Clear finished"), () => { App.Engine.ClearFinished(); Rebuild(); }, "Flat", true);

        col.Children.Add(UI.Card(UI.Col(_title, _bar, _stats, _where,
            new Border { Height = 10 }, _log,
            new Border { Height = 10 }, UI.Row(_cancel, clear))));
        col.Children.Add(UI.Text(Loc.Tx("Queue"), "H2"));
        col.Children.Add(_queue);
        col.Children.Add(new Border { Height = 8 });
        col.Children.Add(UI.Text(Loc.Tx("History"), "H2"));
        col.Children.Add(_history);

        var t = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        t.Tick += (_, _) => Tick();
        t.Start();
        // Every Submit or removal changes the collection, so the queue is redrawn. State changes
        // alone do not raise this event; Tick covers those.
        App.Engine.Tasks.CollectionChanged += (_, _) => Rebuild();
    }

    public void Refresh() { Rebuild(); LoadHistory(); }

    void LoadHistory()
    {
        // Newest rows come first, at most 60. A missing or unreadable file gives an empty list.
        var rows = History.Load(60);
        _history.Children.Clear();
        if (rows.Count == 0) _history.Children.Add(UI.Text(Loc.Tx("Nothing has run yet. Start a backup from Home."), "Muted"));
        foreach (var r in rows)
        {
            var row = new Grid { Margin = new Thickness(0, 3, 0, 3) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Timestamps are stored in the sortable "s" format, which separates date and time with
            // a T.
            row.Children.Add(UI.Text(r.ts.Replace('T', ' '), "Muted", 12));
            var state = UI.Text(r.state, null, 12);
            // Success maps to the Ok brush and Failed to Err. Any other state, such as Cancelled
            // or Skipped, is Muted.
            state.SetResourceReference(TextBlock.ForegroundProperty,
                r.state == "Success" ? "Ok" : r.state == "Failed" ? "Err" : "Muted");
            Grid.SetColumn(state, 1); row.Children.Add(state);
            var label = UI.Text(r.label, null, 12); Grid.SetColumn(label, 2); row.Children.Add(label);
            var time = UI.Text(Fmt.Time(r.seconds) + "  " + r.speed, "Muted", 12);
            Grid.SetColumn(time, 3); row.Children.Add(time);
            _history.Children.Add(row);
        }
    }

    void Rebuild()
    {
        _queue.Children.Clear();
        // Finished tasks still in the collection are listed too. TakeLast keeps the 30 added most
        // recently.
        foreach (var t in App.Engine.Tasks.Where(t => t.State != "Running").TakeLast(30))
            _queue.Children.Add(UI.Text($"{t.State,-10}  {t.Label}", "Muted", 12));
        if (_queue.Children.Count == 0) _queue.Children.Add(UI.Text(Loc.Tx("Queue is empty."), "Muted", 12));
        LoadHistoryIfIdle();
    }

    void LoadHistoryIfIdle()
    {
        if (!App.Engine.Tasks.Any(t => t.State == "Running")) LoadHistory();
    }

    // Where the work is RIGHT NOW - which partition inside which disk - derived from the
    // task's percentage of its total bytes, so the operator sees the true location.
    static string Where(TaskItem t)
    {
        if (t.DiskNumber >= 0 && t.TotalBytes > 0)
        {
            var disk = Disks.Last.FirstOrDefault(x => x.Number == t.DiskNumber);
            // The byte position is estimated from Percent. For example, 40 % of 1 000 bytes gives
            // 400, which is matched against each partition's Offset-to-Offset+Size range. No
            // match, or an unknown disk, reads as unallocated space.
            long pos = (long)(t.TotalBytes * t.Percent / 100);
            var part = disk?.Parts.FirstOrDefault(p => pos >= p.Offset && pos < p.Offset + p.Size);
            string inside = part == null ? Loc.Tx("unallocated space / partition table")
                : Loc.Tf("partition {0}  ({1} {2})", part.Title, part.Fs, Fmt.Bytes(part.Size));
            return Loc.Tf("Now at {0} of {1} on Disk {2}  -  inside {3}",
                Fmt.Bytes(pos), Fmt.Bytes(t.TotalBytes), t.DiskNumber, inside);
        }
        // Without a disk number and total size, only the last output line can be shown.
        return t.LastLine.Length > 0 ? Loc.Tx("Now: ") + t.LastLine : "";
    }

    void Tick()
    {
        var running = App.Engine.Tasks.FirstOrDefault(x => x.State == "Running");
        if (running == null)
        {
            if (_shown != null)
            {
                _shown = null; _cancel.IsEnabled = false;
                _title.Text = Loc.Tx("Nothing is running"); _bar.Value = 0; _stats.Text = "";
                _where.Text = "";
            }
            return;
        }
        // A newly started task gets a fresh log, and its Lines are counted from zero.
        if (running != _shown) { _shown = running; _log.Clear(); _logCount = 0; }
        _cancel.IsEnabled = true;
        _title.Text = running.Label;
        _bar.Value = running.Percent;
        var elapsed = DateTime.Now - running.Started;
        // Empty Speed shows "-". Eta stays empty until over 1 % and 3 seconds, so "calculating..."
        // shows until then.
        _stats.Text = $"{running.Percent:0.#} %      {(running.Speed.Length > 0 ? running.Speed : "-")}      " +
                      $"{(running.Eta.Length > 0 ? running.Eta + " " + Loc.Tx("left") : Loc.Tx("calculating..."))}      " +
                      Loc.Tf("running {0}", Fmt.Time(elapsed.TotalSeconds));
        _where.Text = Where(running);
        // Lines only grows by appending, so Skip(_logCount) yields exactly the unseen lines.
        if (running.Lines.Count > _logCount)
        {
            _log.AppendText(string.Join("\n", running.Lines.Skip(_logCount)) + "\n");
            _logCount = running.Lines.Count;
            _log.ScrollToEnd();
        }
    }
}
