/*
 * Collects a source file or folder and a destination archive path, then queues a pack job and a
 * verify job through App.Engine, with a second card that queues an unpack job. Choosing a source
 * calls Suggest, which sets the info text and, if the destination is empty, proposes a timestamped
 * archive name. StartPack writes to a ".partial" name, and the verify job's callback moves that
 * file to the final name. The verify job is submitted with the pack job's handle, and both jobs
 * are given the partial path. StartUnpack checks the inputs and queues one restore job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Aether.Services;
using WPF = System.Windows.Controls;

namespace Aether.Pages;

/// <summary>
/// Single files and folders, packed into an archive without imaging the whole disk.
/// </summary>
public class FilesPage : IPage
{
    private readonly WPF.TextBox _src = new(), _dest = new();
    private readonly WPF.CheckBox _vss = new() { Content = Loc.Tx("Read through a Volume Shadow Copy (includes files another program has open)"), IsChecked = true };
    /// <summary>
    /// Holds the path of a password file, not the password itself; StartPack requires that the file
    /// exists when encryption is on.
    /// </summary>
    private readonly WPF.TextBox _pw = new();
    private readonly WPF.CheckBox _encrypt = new() { Content = Loc.Tx("Encrypt with a password") };
    private readonly WPF.TextBlock _packInfo = UI.Text("", "Muted");

    /// <summary>
    /// Inputs for the restore card; the password file is optional there.
    /// </summary>
    private readonly WPF.TextBox _unIn = new(), _unOut = new(), _unPw = new();

    public FrameworkElement View { get; }

    public FilesPage()
    {
        var (view, body) = UI.Page(Loc.T("nav.files", "Back up files"),
            Loc.Tx("Save one file or a whole folder, without imaging the whole disk."), "\uE7B8", "SecProtect");
        View = view;

        // Both pickers treat an empty result as cancelled. After a pick, Suggest may fill the
        // destination, but only when it is still empty.
        var pick = UI.Row(
            UI.Btn(Loc.Tx("Choose a file..."), () => { var p = UI.PickFile("All files|*.*"); if (p.Length > 0) { _src.Text = p; Suggest(); } }, "Flat", true),
            UI.Btn(Loc.Tx("Choose a folder..."), () => { var p = UI.Pick(); if (p.Length > 0) { _src.Text = p; Suggest(); } }, "Flat", true));

        var dest = new WPF.Grid();
        dest.ColumnDefinitions.Add(new WPF.ColumnDefinition());
        dest.ColumnDefinitions.Add(new WPF.ColumnDefinition { Width = GridLength.Auto });
        dest.Children.Add(_dest);
        // Keeps the current file name and moves it into the chosen folder: "C:\old\x.sga" plus
        // folder "E:\b" gives "E:\b\x.sga". If the destination is empty, its file name is "" and
        // "backup.sga" is used.
        var bdest = UI.Btn(Loc.Tx("Browse..."), () => { var p = UI.Pick(); if (p.Length > 0) _dest.Text = Path.Combine(p, Path.GetFileName(_dest.Text).Length > 0 ? Path.GetFileName(_dest.Text) : "backup.sga"); }, "Flat", true);
        bdest.Margin = new Thickness(8, 0, 0, 0);
        WPF.Grid.SetColumn(bdest, 1);
        dest.Children.Add(bdest);

        // Shows the password field only while encryption is checked. The initial Collapsed state
        // matches the unchecked default.
        _encrypt.Checked += (_, _) => _pw.Visibility = Visibility.Visible;
        _encrypt.Unchecked += (_, _) => _pw.Visibility = Visibility.Collapsed;
        _pw.Visibility = Visibility.Collapsed;

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Loc.Tx("What to save"), "H2"),
            pick,
            UI.Field(Loc.Tx("File or folder"), _src),
            _packInfo)));

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Loc.Tx("Where to save it"), "H2"),
            UI.Field(Loc.Tx("Destination .sga file"), dest),
            _vss, _encrypt,
            UI.Field(Loc.Tx("Password file (used only when encryption is on)"), _pw))));

        body.Children.Add(UI.Btn(Loc.Tx("Back up now"), StartPack, primary: true));

        var unIn = new WPF.Grid();
        unIn.ColumnDefinitions.Add(new WPF.ColumnDefinition());
        unIn.ColumnDefinitions.Add(new WPF.ColumnDefinition { Width = GridLength.Auto });
        unIn.Children.Add(_unIn);
        // Proposes a restore folder only when none is set: "E:\b\docs.sga" gives
        // "E:\b\docs-restored". For a path with no folder part, "" is used as the base.
        var bun = UI.Btn(Loc.Tx("Browse..."), () => { var p = UI.PickFile("SystemGuard archive (*.sga)|*.sga"); if (p.Length > 0) { _unIn.Text = p; if (_unOut.Text.Length == 0) _unOut.Text = Path.Combine(Path.GetDirectoryName(p) ?? "", Path.GetFileNameWithoutExtension(p) + "-restored"); } }, "Flat", true);
        bun.Margin = new Thickness(8, 0, 0, 0);
        WPF.Grid.SetColumn(bun, 1);
        unIn.Children.Add(bun);

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Loc.Tx("Restore a file backup"), "H2"),
            UI.Text(Loc.Tx("Unpacks a .sga archive made here back into a folder."), "Muted"),
            UI.Field(Loc.Tx(".sga archive"), unIn),
            UI.Field(Loc.Tx("Restore into this folder"), UI.Row(_unOut, UI.Btn(Loc.Tx("Browse..."), () => { var p = UI.Pick(); if (p.Length > 0) _unOut.Text = p; }, "Flat", true))),
            UI.Field(Loc.Tx("Password file (only if it was encrypted)"), _unPw),
            UI.Btn(Loc.T("nav.restore", "Restore"), StartUnpack, "Flat", true))));
    }

    private void Suggest()
    {
        // Any path that is not an existing file is treated as a folder, so a bad path still gives
        // a name. Only the info text separates the file, folder and missing cases. A drive root's
        // name is the root itself, so what a file name cannot hold is dropped: "D:\" gives "D".
        var name = File.Exists(_src.Text)
            ? Path.GetFileNameWithoutExtension(_src.Text)
            : string.Concat(new DirectoryInfo(_src.Text).Name.Split(Path.GetInvalidFileNameChars()));
        // Empty text means the path is neither an existing file nor an existing folder.
        _packInfo.Text = File.Exists(_src.Text)
            ? Loc.Tf("One file, {0}.", Fmt.Bytes(new FileInfo(_src.Text).Length))
            : Directory.Exists(_src.Text) ? Loc.Tx("A whole folder (every file inside, any size).") : "";

        // A destination the user has already typed or picked is never replaced.
        if (_dest.Text.Length == 0)
        {
            // If the last disk list has no system disk, a Disk built from empty and zero values is
            // passed instead, so SuggestFolder always gets an argument.
            var system = Disks.Last.FirstOrDefault(d => d.System) ?? new Disk(0, "", 0, "", "", false, false, false, "", [], "");
            // Second-level stamp: a folder named docs gives docs-yyyyMMdd-HHmmss.sga, so repeated
            // backups get distinct names unless made within the same second.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            _dest.Text = Path.Combine(Rimg.SuggestFolder(system), $"{name}-{stamp}.sga");
        }
    }

    private void StartPack()
    {
        var exe = Backend.SgArchive;
        if (exe is null) { UI.Info(Loc.Tx("sgarchive.exe is not built. Run Build-All.ps1."), "Aether"); return; }
        // Source and destination are trimmed before they are checked and used.
        var src = _src.Text.Trim();
        if (!File.Exists(src) && !Directory.Exists(src)) { UI.Info(Loc.Tx("Choose a file or a folder that exists."), "Aether"); return; }
        var dest = _dest.Text.Trim();
        if (string.IsNullOrWhiteSpace(dest)) { UI.Info(Loc.Tx("Choose where to save the archive."), "Aether"); return; }
        try
        {
            // Creating the parent folder here makes a bad destination fail now, with its message,
            // rather than inside the background job. The path is made full first: a bare file name
            // has no folder part, so the current directory is used.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dest)) ?? ".");
        }
        catch (Exception ex)
        {
            UI.Info(Loc.Tf("Cannot use that destination: {0}", ex.Message), "Aether");
            return;
        }

        // A leftover partial file also blocks the backup, so an earlier unfinished run is never
        // overwritten or appended to.
        if (File.Exists(dest) || File.Exists(dest + ".partial"))
        {
            UI.Info(Loc.Tx("That archive name already exists or is unfinished. Choose another destination."), "Aether");
            return;
        }

        // Write to a name that cannot be mistaken for a finished backup.
        var partial = dest + ".partial";
        // The executable path is the first entry, followed by the subcommand and its options.
        var args = new List<string> { exe, "pack", "--in", src, "--out", partial };
        if (_vss.IsChecked == true) args.Add("--vss");
        if (_encrypt.IsChecked == true)
        {
            // This check runs after the destination folder has been created, so returning here can
            // leave an empty folder behind.
            if (!File.Exists(_pw.Text)) { UI.Info(Loc.Tx("Choose a password file, or turn off encryption."), "Aether"); return; }
            args.AddRange(["--password-file", _pw.Text]);
        }
        var packLabel = "Back up " + (File.Exists(src) ? Path.GetFileName(src) : new DirectoryInfo(src).Name) + " to " + Path.GetFileName(dest);
        // The returned handle is passed to the verify job below.
        var pack = App.Engine.Submit("Backup", packLabel, args, null, -1, 0, null, [partial], null, null);
        // The archive is tested while it still has its partial name, with the same password file
        // when encryption is on.
        var verify = new List<string> { exe, "test", "--in", partial };
        if (_encrypt.IsChecked == true) verify.AddRange(["--password-file", _pw.Text]);
        // The callback returns null on success or a message on failure. It checks the final name
        // again because a file may have appeared there after StartPack's earlier check.
        App.Engine.Submit("Verify", "Verify and publish " + Path.GetFileName(dest), verify, null, -1, 0, pack, [partial], () =>
        {
            if (!File.Exists(partial)) return Loc.Tx("Archive verification completed but the partial archive is missing.");
            if (File.Exists(dest)) return Loc.Tx("The final archive name already exists; it was not overwritten.");
            File.Move(partial, dest);
            return null;
        }, null);
        // Switches to the activity page once both jobs are queued.
        App.Shell.Goto("activity");
    }

    private void StartUnpack()
    {
        var exe = Backend.SgArchive;
        if (exe is null) { UI.Info(Loc.Tx("sgarchive.exe is not built. Run Build-All.ps1."), "Aether"); return; }
        // Unlike the restore folder, the archive path is not trimmed.
        var inp = _unIn.Text;
        if (!File.Exists(inp)) { UI.Info(Loc.Tx("Choose the .sga archive."), "Aether"); return; }
        if (_unOut.Text.Trim().Length == 0) { UI.Info(Loc.Tx("Choose where to restore the files."), "Aether"); return; }

        var target = _unOut.Text.Trim();
        try
        {
            // Asks for confirmation only when the folder exists and has entries. Errors from
            // listing the folder land in the catch below.
            if (Directory.Exists(target)
                && Directory.EnumerateFileSystemEntries(target).Any()
                && !UI.Confirm(Loc.Tx("The restore folder is not empty. Existing files may be overwritten. Continue?"),
                    "Please confirm"))
                return;
            // Creating a folder that already exists does nothing, so this also covers the
            // confirmed non-empty case.
            Directory.CreateDirectory(target);
        }
        catch (Exception e)
        {
            UI.Info(Loc.Tf("Cannot use that folder: {0}", e.Message), "Aether");
            return;
        }

        var args = new List<string> { exe, "unpack", "--in", inp, "--out", target };
        // If the field does not name an existing file, no password option is passed at all.
        if (File.Exists(_unPw.Text))
            args.AddRange(["--password-file", _unPw.Text]);

        // This job is submitted without a preceding job or a completion callback.
        App.Engine.Submit("Restore", "Restore files from " + Path.GetFileName(inp), args, null, -1, 0, null, null, null, null);
        App.Shell.Goto("activity");
    }

    /// <summary>
    /// Nothing on this page needs reloading when it is shown.
    /// </summary>
    public void Refresh() { }
}
