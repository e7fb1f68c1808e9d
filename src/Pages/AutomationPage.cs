/*
 * Shows whether automatic backup is set up and lists the scheduled jobs, each with buttons to run
 * or remove it. A one-click action picks the system disk and a backup folder, asks for
 * confirmation, and submits a "Schedule" task to the shared engine. Whenever a "Schedule" task
 * finishes, the job list is reloaded. Loading happens in the background and the controls are
 * rebuilt on the UI thread.
 */
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages;

/// <summary>One-click automatic protection and schedule management.</summary>
public class AutomationPage : IPage
{
    public System.Windows.FrameworkElement View { get; }
    readonly StackPanel _jobs = new();
    /// <summary>
    /// Status line above the protection button; Refresh sets both its text and its colour.
    /// </summary>
    readonly TextBlock _state = UI.Text("", null, 14);

    public AutomationPage()
    {
        var (g, body) = UI.Page(Loc.T("nav.automation", "Automation"), Loc.Tx("Backups that run by themselves - even when nobody is logged in."), "\uE916", "SecManage");
        View = g;

        var keep = UI.Btn(Loc.T("home.protectAuto", "Protect this PC automatically"), ProtectAuto, null, true);
        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Loc.Tx("Automatic protection"), "H2"),
            _state,
            UI.Text(Loc.Tx("One click: an incremental image of your Windows disk every Sunday at 03:00, saved on the drive with the most free space (not the system disk), a full image every 4th run, with a shadow copy so the running system is consistent."), "Muted"),
            new Border { Height = 10 }, keep)));
        var jobsTitle = UI.Text(Loc.Tx("Scheduled jobs"), "H2");
        jobsTitle.Margin = new System.Windows.Thickness(0, 6, 0, 8);
        body.Children.Add(jobsTitle);
        body.Children.Add(_jobs);

        // Registering, running or removing a job changes what the scheduler reports, so the list
        // is rebuilt after every finished "Schedule" task rather than only when the page is shown.
        App.Engine.Finished += t => { if (t.Tag == "Schedule") Refresh(); };
    }

    void ProtectAuto()
    {
        // Uses the first listed disk with the System flag; if none is found (the message points
        // the user to Home), nothing is scheduled.
        var os = Disks.Last.FirstOrDefault(d => d.System);
        if (os == null) { UI.Info(Loc.Tx("The system disk was not found yet - open Home first.")); return; }
        // An empty result is treated as having no other drive to store backups on.
        var folder = Rimg.SuggestFolder(os);
        if (folder.Length == 0) { UI.Info(Loc.Tx("There is no other drive to keep the backups on. Connect one first.")); return; }
        if (!UI.Confirm(Loc.Tf("Create the automatic backup?\n\nDisk:  {0}\nSaved to:  {1}\nWhen:  every Sunday at 03:00 (incremental, a full image every 4th run)", os.Title, folder))) return;
        // The folder is created before the job is submitted, so it already exists when the
        // scheduled backup runs.
        Directory.CreateDirectory(folder);
        // Passes the same disk, folder, start time and every-4th-run value that the confirmation
        // text shows.
        App.Engine.Submit("Schedule", $"Schedule Disk {os.Number} weekly",
            Scheduler.RegisterArgv(os.Number, folder, true, "03:00", 4, true));
        App.Shell.Goto("activity");
    }

    public void Refresh()
    {
        // The scheduler is queried on a worker thread, and the result is handed back to the
        // dispatcher because WPF controls may only be changed on their own thread.
        Task.Run(Scheduler.List).ContinueWith(t => View.Dispatcher.BeginInvoke(() =>
        {
            _jobs.Children.Clear();
            var list = t.Result;
            // The page counts as protected when any job name starts with this prefix; the same
            // test also picks the "Ok" or "Warn" colour resource.
            _state.Text = list.Any(j => j.Name.StartsWith("SystemGuard-Raw")) ? Loc.Tx("Active: this PC is backed up automatically.") : Loc.Tx("Not set up yet: no automatic backup exists.");
            _state.SetResourceReference(TextBlock.ForegroundProperty, list.Any(j => j.Name.StartsWith("SystemGuard-Raw")) ? "Ok" : "Warn");
            if (list.Count == 0) _jobs.Children.Add(UI.Text(Loc.Tx("No scheduled jobs."), "Muted"));
            foreach (var j in list)
            {
                // Two-column card: the star column holds the name and timings, and the auto column
                // keeps the buttons at their natural width on the right.
                var card = new Grid();
                card.ColumnDefinitions.Add(new ColumnDefinition());
                card.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
                var left = UI.Col(UI.Text(j.Name, "H2", 14), UI.Text(Loc.Tf("{0}   next run: {1}   last run: {2}   last result: {3}", j.State, j.Next, j.Last, j.LastResult), "Muted", 12));
                card.Children.Add(left);
                // The job name is copied so that each button's handler targets its own row's job.
                var n = j.Name;
                var act = UI.Row(
                    UI.Btn(Loc.Tx("Run now"), () => { App.Engine.Submit("Schedule", "Run " + n, Scheduler.RunNowArgv(n)); App.Shell.Goto("activity"); }, "Flat"),
                    UI.Btn(Loc.Tx("Remove"), () => { if (UI.Confirm(Loc.Tf("Remove the scheduled job {0}?", n))) App.Engine.Submit("Schedule", "Remove " + n, Scheduler.DeleteArgv(n)); }, "Flat"));
                Grid.SetColumn(act, 1);
                card.Children.Add(act);
                _jobs.Children.Add(UI.Card(card));
            }
        }));
    }
}
