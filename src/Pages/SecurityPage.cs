/*
 * Builds the Security page: cards that start a quick scan, a deep scan, a folder scan or a posture
 * check as tasks on the shared engine, and a card for the outcome. Scan builds the argument list
 * for deepscan.exe, with JSON and HTML report paths under the data folder's reports folder,
 * submits it under the tag "Scan" and switches to Activity. When any task tagged "Scan" finishes,
 * Done turns its exit code into a message and a colour, and offers the HTML report whose path it
 * reads from that task's own arguments. Refresh does nothing, so the last outcome stays shown
 * between visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Aether.Pages;

/// <summary>
/// Its only state is the result line and the report area, both rewritten by Scan and Done.
/// </summary>
public class SecurityPage : IPage
{
    public FrameworkElement View { get; }
    /// <summary>
    /// Text and colour are set by Scan and Done; it starts out empty.
    /// </summary>
    readonly TextBlock _result = UI.Text("", null, 14);
    /// <summary>
    /// Holds at most the single "Open the report" button.
    /// </summary>
    readonly StackPanel _report = new();

    public SecurityPage()
    {
        // UI.Page returns the scrolling root, used as View, and the empty body the cards are added
        // to.
        var (g, body) = UI.Page(Services.Loc.T("nav.security", "Security"),
            Services.Loc.Tx("Look for malware and rootkits, with a second opinion from signed rules."),
            "\uE83D", "SecSecurity");
        View = g;

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Services.Loc.Tx("Quick scan  (recommended)"), "H2"),
            UI.Text(Services.Loc.Tx("Checks running processes, start-up entries, services, drivers and the usual hiding places. Takes about a minute."), "Muted"),
            new Border { Height = 10 },
            UI.Btn(Services.Loc.Tx("Start quick scan"), () => Scan(false), null, true))));

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Services.Loc.Tx("Deep scan"), "H2"),
            UI.Text(Services.Loc.Tx("Everything the quick scan does plus every file in the system folders. Takes much longer; the current file is shown live under Activity."), "Muted"),
            new Border { Height = 10 },
            UI.Btn(Services.Loc.Tx("Start deep scan"), () => Scan(true), "Flat", true))));

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Services.Loc.Tx("Windows security posture"), "H2"),
            UI.Text(Services.Loc.Tx("Read-only check of Secure Boot, HVCI, Defender, Firewall, BitLocker and WinRE. Unsupported values are reported as Unknown."), "Muted"),
            new Border { Height = 10 },
            UI.Btn(Services.Loc.Tx("Check posture"), Posture, "Flat", true))));

        // pick a folder or a whole drive instead of always scanning everything
        var dir = new TextBox();
        var dirRow = new Grid();
        dirRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        dirRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        dirRow.Children.Add(dir);
        // A cancelled folder picker returns "", which leaves the box as it was.
        var browse = UI.Btn(Services.Loc.Tx("Browse..."), () => { var d = UI.Pick(); if (d.Length > 0) dir.Text = d; }, "Flat", true);
        browse.Margin = new Thickness(8, 0, 0, 0);
        Grid.SetColumn(browse, 1);
        dirRow.Children.Add(browse);
        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Services.Loc.Tx("Scan a folder or a whole drive"), "H2"),
            UI.Field(Services.Loc.Tx("Folder"), dirRow),
            UI.Btn(Services.Loc.Tx("Scan this folder"), () => {
                // Only an existing folder is accepted; it is scanned as a deep scan limited by
                // --path.
                if (!System.IO.Directory.Exists(dir.Text)) { UI.Info(Services.Loc.Tx("Choose an existing folder."), "Aether"); return; }
                Scan(true, dir.Text);
            }, "Flat", true))));

        body.Children.Add(UI.Card(UI.Col(_result, _report)));

        // Every finished task tagged "Scan" updates this page, including scans started elsewhere,
        // and Done reads the report path from the finished task's own arguments.
        App.Engine.Finished += t => { if (t.Tag == "Scan") Done(t); };
    }

    /// <summary>
    /// Needs the core script, and makes the data folder's posture folder for the report before
    /// submitting. The page itself only says that the check started; its progress is followed under
    /// Activity.
    /// </summary>
    void Posture()
    {
        if (!Services.Backend.HasCore) { UI.Info(Services.Loc.Tx("SystemGuard.ps1 is not available."), "Aether"); return; }
        var dir = System.IO.Path.Combine(Services.Backend.DataDir, "posture");
        System.IO.Directory.CreateDirectory(dir);
        App.Engine.Submit("Posture", Services.Loc.Tx("Check Windows security posture"), Services.Backend.CoreArgv("-Action", "Posture", "-ReportDir", dir));
        _result.Text = Services.Loc.Tx("Posture check started - watch it live under Activity.");
        App.Shell.Goto("activity");
    }

    void Scan(bool deep, string? path = null)
    {
        var exe = Services.Backend.DeepScan;
        // Returns before any folder is made when the tool cannot be found.
        if (exe == null) { UI.Info(Services.Loc.Tx("deepscan.exe is not built. Run Build-All.ps1."), "Aether"); return; }
        var dir = System.IO.Path.Combine(Services.Backend.DataDir, "reports");
        System.IO.Directory.CreateDirectory(dir);
        // The same local-time stem names both reports, so scan-<stamp>.json and scan-<stamp>.html
        // pair up.
        var ts = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        // The executable comes first, then the mode and the two report paths; Done later finds the
        // HTML path as the item that follows "--html".
        var argv = new List<string> { exe, "scan", deep ? "--deep" : "--quick", "--json",
                  System.IO.Path.Combine(dir, "scan-" + ts + ".json"), "--html", System.IO.Path.Combine(dir, "scan-" + ts + ".html") };
        argv.Add("--engines"); argv.Add("all");
        if (path != null) { argv.Add("--path"); argv.Add(path); }
        // The label gets the folder appended when there is one, for example "Deep scan of
        // C:\Data".
        App.Engine.Submit("Scan", (deep ? Services.Loc.Tx("Deep scan") : Services.Loc.Tx("Quick scan")) + (path != null ? " " + Services.Loc.Tx("of") + " " + path : ""), argv);
        _result.Text = Services.Loc.Tx("Scan started - watch it live under Activity.");
        // The previous report button is removed, since it belongs to the earlier scan.
        _report.Children.Clear();
        App.Shell.Goto("activity");
    }

    void Done(Services.TaskItem t)
    {
        // The exit codes are 0 for clean, 1 for medium findings, 2 for high-risk findings and 4
        // for incomplete coverage; any other code reports the task's state instead.
        _result.Text = t.ExitCode switch
        {
            0 => Services.Loc.Tx("Nothing suspicious found."),
            1 => Services.Loc.Tx("Some items need a look (MEDIUM). Open the report."),
            2 => Services.Loc.Tx("High-risk findings. Open the report now."),
            4 => Services.Loc.T("security.scan_incomplete", "Scan coverage is incomplete. Open the report to see which engines were skipped or failed."),
            _ => Services.Loc.Tf("The scan did not finish ({0}).", t.State)
        };
        // Exit codes 0 and 1 or 4 map to Ok and Warn; exit code 2 and any unknown code map to Err.
        _result.SetResourceReference(TextBlock.ForegroundProperty,
            t.ExitCode == 0 ? "Ok" : t.ExitCode == 1 || t.ExitCode == 4 ? "Warn" : "Err");
        _report.Children.Clear();
        // For arguments [..., "--html", "C:\r\scan-x.html"], SkipWhile stops at "--html", Skip(1)
        // moves past it and the path is left; with no "--html", FirstOrDefault gives null, so html
        // becomes "".
        var html = t.Argv.SkipWhile(a => a != "--html").Skip(1).FirstOrDefault() ?? "";
        // The button is added only when the file exists; UseShellExecute opens it with the program
        // associated with .html.
        if (System.IO.File.Exists(html))
            _report.Children.Add(UI.Btn(Services.Loc.Tx("Open the report"), () => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(html) { UseShellExecute = true }), "Flat", true));
    }

    /// <summary>
    /// Empty, so the outcome of the last scan stays on the page between visits.
    /// </summary>
    public void Refresh() { }
}
