/*
 * Builds the home screen from three parts: a quick-actions card, a protection advice card, and one
 * card per disk showing usage and navigation buttons. The constructor lays out fixed containers
 * once and fills them from the cached disk list. Refresh re-renders from that cache and starts a
 * background re-read when the cache is at least 20 seconds old. RefreshDisksAsync reads the disks
 * off the UI thread, then Render rebuilds the disk cards, the status row and the advice together.
 * The _refreshing and _refreshFailedUnexpectedly flags are shared state that UpdateDiskStatus
 * reads to pick its message and decide whether to offer a retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Aether.Pages;

public class HomePage : IPage
{
    public FrameworkElement View { get; }
    /// <summary>
    /// These panels are created once and emptied and refilled on each render, so the layout built
    /// in the constructor keeps pointing at them.
    /// </summary>
    readonly StackPanel _disks = new(), _advice = new(), _quick = new();
    readonly Grid _diskStatusRow = new();
    readonly TextBlock _diskStatusText = UI.Text("");
    readonly Button _retryDisks;
    /// <summary>
    /// Blocks overlapping disk reads, and tells UpdateDiskStatus to show the refreshing wording and
    /// hide the retry button.
    /// </summary>
    bool _refreshing;
    /// <summary>
    /// Set only when the background read throws, and cleared at the start of each read, so the
    /// failure message goes away once a retry begins.
    /// </summary>
    bool _refreshFailedUnexpectedly;

    public HomePage()
    {
        var (g, body) = UI.Page(Services.Loc.T("home.title", "Home"), Services.Loc.T("home.subtitle", "What this PC has, and what is protected."),
            "\uE80F", "SecProtect");
        View = g;
        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Services.Loc.Tx("Quick actions"), "H2"),
            UI.Text(Services.Loc.Tx("Start the most important protection tasks from one place."), "Muted"),
            new Border { Height = 8 },
            _quick)));
        body.Children.Add(UI.Card(_advice));

        var disksTitle = UI.Text(Services.Loc.Tx("Your disks"), "H2");
        disksTitle.Margin = new Thickness(0, 6, 0, 8);
        body.Children.Add(disksTitle);

        // The star column lets the status text wrap and take the remaining width, and the Auto
        // column sizes to the retry button.
        _diskStatusRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _diskStatusRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _diskStatusText.TextWrapping = TextWrapping.Wrap;
        _diskStatusText.VerticalAlignment = VerticalAlignment.Center;
        _diskStatusText.Margin = new Thickness(0, 0, 12, 0);
        _diskStatusRow.Children.Add(_diskStatusText);
        // force: true skips the 20-second age check, so a retry always reads the disks unless a
        // read is already running.
        _retryDisks = UI.Btn(Services.Loc.Tx("Try again"), () => RefreshDisksAsync(force: true), "Flat", true);
        Grid.SetColumn(_retryDisks, 1);
        _diskStatusRow.Children.Add(_retryDisks);
        body.Children.Add(_diskStatusRow);

        body.Children.Add(_disks);
        // Rendering from the cache first puts content on screen without waiting for a disk read.
        Render(Services.Disks.Last);
        RenderQuickActions();
    }

    public void Refresh()
    {
        Render(Services.Disks.Last);
        // Example: if the last read was 25 seconds ago and none is running, a background read
        // starts. At 10 seconds only the cached render happens. The task is not awaited.
        if (!_refreshing && (DateTime.UtcNow - Services.Disks.LastRefreshUtc).TotalSeconds >= 20)
            _ = RefreshDisksAsync();
    }

    async Task RefreshDisksAsync(bool force = false)
    {
        if (_refreshing) return;
        if (!force && (DateTime.UtcNow - Services.Disks.LastRefreshUtc).TotalSeconds < 20) return;

        _refreshing = true;
        _refreshFailedUnexpectedly = false;
        // Runs before the await so the status row shows the refreshing wording during the read,
        // while the existing disk cards stay in place.
        UpdateDiskStatus(Services.Disks.Last);
        List<Services.Disk> disks;
        try
        {
            // Task.Run keeps the disk read off the UI thread. The continuation resumes on the
            // captured UI context, so Render can touch controls.
            disks = await Task.Run(Services.Disks.Refresh);
        }
        catch
        {
            // On an exception the cached list is reused, so the page still shows the last layout,
            // and the flag makes UpdateDiskStatus show the failure text.
            disks = Services.Disks.Last;
            _refreshFailedUnexpectedly = true;
        }
        finally
        {
            // Cleared in finally, before Render, so UpdateDiskStatus sees the finished state and
            // can show the retry button.
            _refreshing = false;
        }
        Render(disks);
    }

    void Render(List<Services.Disk> disks)
    {
        _disks.Children.Clear();
        foreach (var d in disks)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var left = new StackPanel();
            left.Children.Add(UI.Text(d.Title + (d.System ? "   (" + Services.Loc.Tx("system") + ")" : ""), "H2", 14));
            left.Children.Add(UI.Text(d.Detail, "Muted", 12));
            left.Children.Add(DiskView.Bar(d));
            // Partitions without a drive letter are left out of the text. If no partition has a
            // letter, the text is empty rather than "No partitions".
            var parts = d.Parts.Count == 0 ? Services.Loc.Tx("No partitions") : string.Join("   ",
                d.Parts.Where(p => p.Letter.Length > 0).Select(
                    p => Services.Loc.Tf("{0}: {1} used of {2}", p.Letter, Services.Fmt.Bytes(p.Used), Services.Fmt.Bytes(p.Size))));
            // Example: a disk with lettered partitions and unallocated space shows "C: x used of y
            // |   z not in any partition".
            if (d.Unallocated > 0) parts += "   |   " + Services.Loc.Tf("{0} not in any partition", Services.Fmt.Bytes(d.Unallocated));
            left.Children.Add(UI.Text(parts, "Muted", 11));
            grid.Children.Add(left);

            var acts = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            acts.Children.Add(UI.Btn(Services.Loc.T("nav.backup", "Back up"), () => App.Shell.Goto("backup"), "Flat", true));
            if (d.Unallocated > 0)
                acts.Children.Add(UI.Btn(Services.Loc.T("nav.recover", "Recover data"), () => App.Shell.Goto("recover"), "Flat", true));
            Grid.SetColumn(acts, 1);
            grid.Children.Add(acts);

            _disks.Children.Add(UI.Card(grid));
        }
        UpdateDiskStatus(disks);
        RenderAdvice(disks);
    }

    void UpdateDiskStatus(List<Services.Disk> disks)
    {
        string? message = null;
        // Order of precedence: a running read wins over a failure, and a failure wins over an
        // empty list. If none applies, the message stays null and the whole row is collapsed.
        if (_refreshing)
            message = disks.Count > 0
                ? Services.Loc.Tx("Refreshing disk details. Showing the last known layout.")
                : Services.Loc.Tx("Reading your disks...");
        else if (_refreshFailedUnexpectedly || !Services.Disks.LastRefreshSucceeded)
            message = disks.Count > 0
                ? Services.Loc.Tx("Could not refresh disk details. Showing the last saved layout.")
                : Services.Loc.Tx("Could not read disk details from Windows. Check storage access, then try again.");
        else if (disks.Count == 0)
            message = Services.Loc.Tx("Windows returned no disk details. Try again.");

        _diskStatusText.Text = message ?? "";
        _diskStatusRow.Visibility = message == null ? Visibility.Collapsed : Visibility.Visible;
        // Retry is hidden during a read, since RefreshDisksAsync would return at once anyway.
        _retryDisks.Visibility = !_refreshing && message != null ? Visibility.Visible : Visibility.Collapsed;
    }

    void RenderQuickActions()
    {
        _quick.Children.Clear();
        var wrap = new WrapPanel();
        foreach (var b in new[]
        {
            UI.Btn(Services.Loc.Tx("Back up now"), () => App.Shell.Goto("backup"), null, true),
            UI.Btn(Services.Loc.Tx("Restore safely"), () => App.Shell.Goto("restore"), "Flat", true),
            UI.Btn(Services.Loc.Tx("Security scan"), () => App.Shell.Goto("security"), "Flat", true),
            UI.Btn(Services.Loc.Tx("Open tools"), () => App.Shell.Goto("tools"), "Flat", true)
        })
        {
            b.Margin = new Thickness(0, 0, 8, 8);
            wrap.Children.Add(b);
        }
        _quick.Children.Add(wrap);
    }

    void RenderAdvice(List<Services.Disk> disks)
    {
        _advice.Children.Clear();
        var rows = Services.History.Load(200);
        // the real system disk
        int? sysDisk = disks.FirstOrDefault(d => d.System)?.Number;
        // Takes the first matching row in the order Load returns them. If the list has no system
        // disk, any successful backup with disk >= 0 counts.
        var sysLast = rows.FirstOrDefault(r => r.tag == "Backup" && r.state == "Success" && r.disk >= 0
            && (sysDisk == null || r.disk == sysDisk));   // disk 0 may be removable - that is not the boot disk
        var sys = disks.FirstOrDefault(d => d.System);
        var advice = new List<(string, string)>();
        if (sysLast == null) advice.Add(("Err", Services.Loc.Tx("No successful backup has been made from this PC yet.")));
        else
        {
            // Example: a backup 15 days old gives Warn, and one 14 or fewer days old gives Ok. The
            // 'T' in ts is replaced with a space for display.
            var age = DateTime.Now - DateTime.Parse(sysLast.ts);
            advice.Add((age.TotalDays > 14 ? "Warn" : "Ok", Services.Loc.Tf("Last backup: {0} ({1} days ago).", sysLast.ts.Replace('T', ' '), (int)age.TotalDays)));
        }
        foreach (var d in disks.Where(d => d.ReadOnly))
            advice.Add(("Warn", Services.Loc.Tf("Disk {0} is set to read-only.", d.Number)));
        // The system disk is excluded from the unallocated-space warnings.
        foreach (var d in disks.Where(d => d.Unallocated > 0 && !d.System))
            advice.Add(("Warn", Services.Loc.Tf("Disk {0} has {1} that no partition uses.", d.Number, Services.Fmt.Bytes(d.Unallocated))));

        _advice.Children.Add(UI.Text(Services.Loc.Tx("Protection"), "H2"));
        foreach (var (kind, msg) in advice)
        {
            var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            var dot = new System.Windows.Shapes.Ellipse { Width = 10, Height = 10, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
            // kind is a resource key (Err, Warn or Ok). A resource reference makes the dot's fill
            // follow that resource when it changes.
            dot.SetResourceReference(System.Windows.Shapes.Ellipse.FillProperty, kind);
            line.Children.Add(dot);
            line.Children.Add(UI.Text(msg));
            _advice.Children.Add(line);
        }
        var act = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
        // Names the first space-separated entry of the system disk's Letters. With no system disk,
        // the label is generic.
        act.Children.Add(UI.Btn(sys == null ? Services.Loc.Tx("Back up now") : Services.Loc.Tf("Back up {0} now (recommended)", sys.Letters.Split(' ')[0]), () => App.Shell.Goto("backup"), null, true));
        _advice.Children.Add(act);
    }
}
