/*
 * Builds a two-step wizard that saves a whole disk to an image file by submitting jobs to
 * App.Engine. Refresh fills the disk list through DiskView.Pick, and checking a row runs Choose,
 * which sets _disk and suggests a folder. The Review step checks its inputs through CheckFolder
 * and shows a text summary that Summarize keeps current. Start queues a capture into a .partial
 * file. It then queues a verify job or a do-nothing finalize job, and that job renames the file to
 * its published name and closes the BackupCatalog entry. A scheduling job is queued as well when
 * repeats are turned on.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages;

/// <summary>Guided backup: pick a disk, pick where to keep it, save it.</summary>
public class BackupPage : IPage
{
    readonly WizardView _wiz;
    readonly StackPanel _list;
    /// <summary>
    /// _folder.Tag is "manual" after Browse picks a folder and "auto" after a suggestion is filled
    /// in. Later suggestions replace the text only while the Tag is not "manual".
    /// </summary>
    readonly TextBox _folder, _pw, _time;
    readonly CheckBox _vss, _verify, _encrypt, _auto;
    readonly RadioButton _weekly, _daily;
    readonly TextBlock _review;
    /// <summary>
    /// Stays null until a disk row is checked, and several methods return early or skip their
    /// suggestions while it is null.
    /// </summary>
    Disk? _disk;

    public FrameworkElement View => _wiz;

    public BackupPage()
    {
        _list = new StackPanel();

        _folder = new TextBox();
        _vss = new CheckBox { Content = Loc.Tx("Take a Volume Shadow Copy first (a consistent image of a running Windows)"), IsChecked = true };
        _verify = new CheckBox { Content = Loc.Tx("Verify the image when it is finished"), IsChecked = true };
        _encrypt = new CheckBox { Content = Loc.Tx("Encrypt with a password") };
        _pw = new TextBox();
        _auto = new CheckBox { Content = Loc.Tx("Also repeat this backup automatically (incremental images, a new full one every 4th run)"), IsChecked = false };
        _weekly = new RadioButton { Content = Loc.Tx("Every Sunday"), IsChecked = true, GroupName = "freq", Margin = new Thickness(0, 0, 16, 0) };
        _daily = new RadioButton { Content = Loc.Tx("Every day"), GroupName = "freq" };
        _time = new TextBox { Text = "03:00", Width = 80 };
        _review = UI.Text("");

        // An empty string from UI.Pick counts as a cancelled dialog, so the folder and its Tag are
        // left as they were.
        var browse = UI.Btn(Loc.Tx("Browse..."), () => { var p = UI.Pick(); if (p.Length > 0) { _folder.Text = p; _folder.Tag = "manual"; } }, "Flat");
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.Children.Add(_folder);
        Grid.SetColumn(browse, 1);
        browse.Margin = new Thickness(8, 0, 0, 0);
        g.Children.Add(browse);

        var sched = UI.Text("   " + Loc.Tx("at") + " ", null, 13);
        sched.VerticalAlignment = VerticalAlignment.Center;
        var when = UI.Row(_weekly, _daily, sched, _time);
        when.Margin = new Thickness(24, 4, 0, 0);
        // The frequency and time row follows _auto. It starts collapsed to match _auto's unchecked
        // default.
        _auto.Checked += (_, _) => when.Visibility = Visibility.Visible;
        _auto.Unchecked += (_, _) => when.Visibility = Visibility.Collapsed;
        when.Visibility = Visibility.Collapsed;

        // Only these four checkboxes refresh the summary. The frequency, time and folder text are
        // picked up the next time Summarize runs, for example when the Review step is entered.
        foreach (var c in new[] { _vss, _verify, _auto, _encrypt }) c.Checked += (_, _) => Summarize();
        foreach (var c in new[] { _vss, _verify, _auto, _encrypt }) c.Unchecked += (_, _) => Summarize();

        var pwRow = new Grid();
        pwRow.ColumnDefinitions.Add(new ColumnDefinition());
        pwRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        pwRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        pwRow.Children.Add(_pw);
        // The chosen path goes into _pw.Text. CheckFolder later requires that this path exists as
        // a file when encryption is on.
        var pwBrowse = UI.Btn(Loc.Tx("Choose..."), () => { var p = UI.PickFile("All files|*.*"); if (p.Length > 0) _pw.Text = p; }, "Flat");
        pwBrowse.Margin = new Thickness(8, 0, 0, 0);
        Grid.SetColumn(pwBrowse, 1);
        pwRow.Children.Add(pwBrowse);
        var pwNew = UI.Btn(Loc.Tx("Create new..."), CreatePassword, "Flat");
        pwNew.Margin = new Thickness(8, 0, 0, 0);
        Grid.SetColumn(pwNew, 2);
        pwRow.Children.Add(pwNew);
        var pwField = UI.Field(Loc.Tx("Password file (created below, or choose an existing one)"), pwRow);
        pwField.Margin = new Thickness(24, 4, 0, 0);
        // The password row is visible only while encryption is checked. Like the schedule row, it
        // starts collapsed.
        _encrypt.Checked += (_, _) => pwField.Visibility = Visibility.Visible;
        _encrypt.Unchecked += (_, _) => pwField.Visibility = Visibility.Collapsed;
        pwField.Visibility = Visibility.Collapsed;

        var review = UI.Col(
            UI.Field(Loc.Tx("Where to save it"), g, Loc.Tx("Chosen for you: the drive with the most free space that is not the disk being saved. Change it if you like.")),
            new Border { Height = 6 }, _vss, _verify,
            new Border { Height = 6 }, _encrypt, pwField,
            new Border { Height = 6 }, _auto, when,
            new Border { Height = 14 }, _review);

        // Each step's fourth argument returns a blocking message or null. The Disk step blocks
        // until _disk is set, and the Review step uses CheckFolder.
        var steps = new List<Step>
        {
            new(Loc.Tx("Disk"), Loc.Tx("Choose the disk to save. Everything on it - Windows, programs, files - goes into one image file. Nothing on the disk is changed."), UI.Card(_list), () => _disk == null ? Loc.Tx("Choose a disk first.") : null, null),
            new(Loc.Tx("Review"), Loc.Tx("The safe defaults are already chosen. Check them, then start - progress is shown live under Activity."), UI.Card(review), CheckFolder, () =>
            {
                // Re-suggest the folder when the box is empty or still holds an automatic
                // suggestion, so a new disk gets a new suggestion. A folder picked with Browse is
                // kept.
                if (_disk != null && (_folder.Text.Length == 0 || _folder.Tag as string == "auto"))
                {
                    _folder.Text = Rimg.SuggestFolder(_disk); _folder.Tag = "auto";
                }
                Summarize();
            }),
        };
        _wiz = new WizardView(Loc.T("backup.title", "Back up"), Loc.Tx("Save an exact image of a whole disk."), "\uE896", "SecProtect", steps, Loc.Tx("Start backup"), Start);
    }

    void CreatePassword()
    {
        // An empty result means no file was created, and the current path is left in place.
        var p = UI.CreatePasswordFile(Window.GetWindow(_wiz));
        if (p.Length > 0) _pw.Text = p;
    }

    /// <summary>
    /// Returns the first problem as a message, or null when the folder can be used. Creating the
    /// directory also tests that the folder is usable. Declining either confirmation prompt turns
    /// into an error message that keeps the user on the step.
    /// </summary>
    string? CheckFolder()
    {
        var folder = _folder.Text.Trim();
        if (folder.Length == 0) return Loc.Tx("Choose where to save the image.");
        if (_encrypt.IsChecked == true && !File.Exists(_pw.Text)) return Loc.Tx("Choose a password file, or turn off encryption.");
        try { Directory.CreateDirectory(folder); }
        catch (Exception e) { return Loc.Tf("Cannot use that folder: {0}", e.Message); }
        // For a folder such as D:\Backups the root is D:\, which starts with "D:" and so matches a
        // partition lettered D on the chosen disk. Partitions without a letter are never matched.
        var root = Path.GetPathRoot(folder) ?? "";
        if (_disk != null && _disk.Parts.Any(p => p.Letter.Length > 0 && root.StartsWith(p.Letter + ":", StringComparison.OrdinalIgnoreCase))
            && !UI.Confirm(Loc.Tx("This folder is on the disk being saved. If that disk fails, the backup fails with it.\n\nUse it anyway?")))
            return Loc.Tx("Choose a folder on another disk.");
        try
        {
            // Warns when free space is under half of the bytes in use. With 200 GB in use, 90 GB
            // free prompts and 110 GB does not. Any exception while reading the drive skips this
            // check and the folder is accepted.
            var free = new DriveInfo(root).AvailableFreeSpace;
            if (_disk != null && free < _disk.Used * .5 && !UI.Confirm(Loc.Tf("Only {0} is free there and the disk holds {1}. It may not fit.\n\nContinue anyway?", Fmt.Bytes(free), Fmt.Bytes(_disk.Used))))
                return Loc.Tx("Choose a folder with more free space.");
        }
        catch { }
        return null;
    }

    void Summarize()
    {
        // There is nothing to summarise before a disk is chosen, so the text keeps its previous
        // value.
        if (_disk == null) return;
        var yes = Loc.Tx("yes");
        var no = Loc.Tx("no");
        _review.Text = Loc.Tf("Save:  {0}  ({1}, {2} in use)", _disk.Title, Fmt.Bytes(_disk.Size), Fmt.Bytes(_disk.Used)) + "\n" +
                       Loc.Tf("To:  {0}", _folder.Text) + "\n" +
                       Loc.Tf("Shadow copy: {0}     Verify afterwards: {1}     Encrypted: {2}", _vss.IsChecked == true ? yes : no, _verify.IsChecked == true ? yes : no, _encrypt.IsChecked == true ? yes : no) + "\n" +
                       (_auto.IsChecked == true ? Loc.Tf("Repeats:  {0} at {1}, incremental", _weekly.IsChecked == true ? Loc.Tx("every Sunday") : Loc.Tx("every day"), _time.Text) : Loc.Tx("Repeats:  no - one-off backup"));
    }

    public void Refresh()
    {
        // The selection is remembered by disk number so the rebuilt list can re-check it, and with
        // nothing selected the system disk is checked. Setting IsChecked fires the row's Checked
        // handler, which calls Choose with the fresh Disk object.
        var selected = _disk?.Number;
        _list.Children.Clear();
        foreach (var d in Disks.Last)
        {
            var r = DiskView.Pick(d, "backupdisk", Choose, true);
            _list.Children.Add(r);
            if (selected == d.Number || (selected is null && d.System)) r.IsChecked = true;
        }
        // An empty list shows a hint instead of rows, and _disk keeps whatever it held before.
        if (Disks.Last.Count == 0) _list.Children.Add(UI.Text(Loc.Tx("No disks found yet - open Home to refresh."), "Muted", 0));
    }

    void Choose(Disk d)
    {
        _disk = d;
        // A folder chosen with Browse survives a change of disk. Otherwise the suggestion follows
        // the disk.
        if (_folder.Tag as string != "manual") { _folder.Text = Rimg.SuggestFolder(d); _folder.Tag = "auto"; }
        // Shadow copy defaults on only when some partition has a drive letter. Start tests the
        // same condition again, so a disk with no lettered partition never gets --vss.
        _vss.IsChecked = d.Parts.Any(p => p.Letter.Length > 0);
        Summarize();
    }

    void Start()
    {
        var raw = Backend.RawImage;
        // Without the imaging executable nothing is queued and the wizard stays as it is.
        if (raw == null) { UI.Info(Loc.Tx("rawimage.exe is not built. Run Build-All.ps1 first."), "Aether"); return; }
        if (_disk == null) return;
        var disk = _disk;
        var name = Rimg.NewName(disk);
        var path = Path.Combine(_folder.Text.Trim(), name);
        // The capture writes to the final path plus ".partial", and only the publish step renames
        // it. If a .partial file with the same name already exists, Start stops instead of writing
        // over it.
        var pending = path + ".partial";
        if (File.Exists(pending))
        {
            UI.Info(Loc.Tx("An unfinished image with this name already exists. Choose another folder or try again."), "Aether");
            return;
        }
        var encrypt = _encrypt.IsChecked == true;
        var args = new List<string> { raw, "capture", "--disk", disk.Number.ToString(), "--out", pending };
        // Uses the effective value, so both the capture and the schedule get --vss only when the
        // disk has a lettered partition.
        var vss = _vss.IsChecked == true && disk.Parts.Any(p => p.Letter.Length > 0);
        if (vss) args.Add("--vss");
        if (encrypt) args.AddRange(new[] { "--encrypt", "--password-file", _pw.Text });

        // Without verification the image is published under an unverified name
        // after the capture and is labelled NotPerformed.
        var unverified = Path.Combine(_folder.Text.Trim(), Path.GetFileNameWithoutExtension(name) + ".unverified.rimg");
        // The catalog entry is opened before any job runs so every failure path below can mark the
        // same id as failed. It records the name the image is published under.
        var catalogId = BackupCatalog.Begin("RawDiskImage", disk.Title, _verify.IsChecked == true ? path : unverified, disk.Size, encrypt, false);
        // The returned job is passed to the follow-up job below. The failure callback marks the
        // same catalog entry as failed.
        var backup = App.Engine.Submit("Backup", "Back up " + disk.Title + " to " + name, args, null, disk.Number, disk.Size, null,
            new[] { pending }, failure: reason => BackupCatalog.Fail(catalogId, reason));

        if (_verify.IsChecked == true)
        {
            // The verify job reads the pending file, adding the same password file when the image
            // is encrypted.
            var check = new List<string> { raw, "verify", "--in", pending };
            if (encrypt) check.AddRange(new[] { "--password-file", _pw.Text });
            App.Engine.Submit("Verify", "Verify and publish " + name, check, null, disk.Number, disk.Size, backup,
                new[] { pending }, () =>
                {
                    // Only now does the final name tell the rest of the app
                    // it can be trusted; failed verification remains .partial.
                    if (!File.Exists(pending))
                        return "Verification completed but the pending image is missing; it was not published.";
                    // An existing published image is never overwritten, and in that case the
                    // pending file stays as .partial.
                    if (File.Exists(path))
                        return "A completed image with the final name already exists; the pending image was not overwritten.";
                    // The rename happens before Complete, so the size recorded is that of the file
                    // under its published name.
                    File.Move(pending, path);
                    BackupCatalog.Complete(catalogId, "Verified", new FileInfo(path).Length);
                    return null;
                }, failure: reason => BackupCatalog.Fail(catalogId, reason));
        }
        else
        {
            // "-Command $null" does nothing, so this job exists to run the publish callback after
            // the capture. It passes 0 where the capture passes the disk size.
            App.Engine.Submit("Finalize", "Publish unverified " + name, new[] { "powershell.exe", "-NoProfile", "-Command", "$null" }, null, disk.Number, 0, backup,
                new[] { pending }, () =>
                {
                    if (!File.Exists(pending))
                        return "Capture completed but the pending image is missing; it was not published.";
                    // An existing unverified image is left alone, and the pending file is not
                    // renamed.
                    if (File.Exists(unverified))
                        return "An unverified image with this name already exists; the pending image was not overwritten.";
                    File.Move(pending, unverified);
                    BackupCatalog.Complete(catalogId, "NotPerformed", new FileInfo(unverified).Length);
                    return null;
                }, failure: reason => BackupCatalog.Fail(catalogId, reason));
        }

        if (_auto.IsChecked == true)
        {
            // The 4 matches the "new full one every 4th run" promised in the _auto label. The time
            // is trimmed for registration but shown untrimmed in the job title.
            var argv = Scheduler.RegisterArgv(disk.Number, _folder.Text.Trim(), _weekly.IsChecked == true, _time.Text.Trim(), 4, vss);
            App.Engine.Submit("Schedule", $"Schedule Disk {disk.Number} {(_weekly.IsChecked == true ? "weekly" : "daily")} at {_time.Text}", argv);
        }
        // Once everything is queued, the wizard resets and the shell switches to the activity
        // view, where progress is shown.
        _wiz.Restart();
        App.Shell.Goto("activity");
    }
}
