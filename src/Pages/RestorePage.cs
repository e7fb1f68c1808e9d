/*
 * Two wizard pages that overwrite a whole target disk: one writes a saved .rimg image back, and
 * one copies another disk block for block. Each page builds three steps: source, target and
 * confirm. Each step has a check that returns null when the wizard may move on, or a message that
 * says what is missing. The target step fills the disk list with the page's Rule and a spare-space
 * key. Start submits chained jobs to App.Engine, passing each earlier job as the last argument,
 * then resets the wizard and switches to the activity view.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages;

/// <summary>Restore a .rimg image onto a disk.</summary>
public class RestorePage : DestroyPage
{
    public override FrameworkElement View => _wiz;
    readonly WizardView _wiz;
    readonly TextBox _image = new();
    readonly TextBox _pw = new();
    readonly TextBlock _info = UI.Text("", "Muted", 0);
    RimgHeader _hdr;

    public RestorePage()
    {
        Group = "restoretarget";
        // The header is re-read on every text change, whether typed or picked, so _hdr and the
        // info line always match the current path.
        _image.TextChanged += (_, _) => Inspect();
        // Only a non-empty path from the picker replaces the text, so cancelling the dialog keeps
        // the current choice.
        Button pick = UI.Btn(Loc.Tx("Browse..."), () => { var p = UI.PickFile("Raw image (*.rimg)|*.rimg"); if (p.Length > 0) _image.Text = p; }, "Flat", true);
        Grid g = new(); g.ColumnDefinitions.Add(new ColumnDefinition()); g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.Children.Add(_image); Grid.SetColumn(pick, 1); pick.Margin = new Thickness(8, 0, 0, 0); g.Children.Add(pick);
        var steps = new List<Step>
        {
            new(Loc.Tx("Image"), Loc.Tx("Choose the .rimg image to write back. Incremental images need the images they are based on in the same folder."),
                UI.Card(UI.Col(UI.Field(Loc.Tx("Image file"), g), _info,
                               UI.Field(Loc.Tx("Password file (only if the image is encrypted)"), _pw))),
                () => _hdr == null ? Loc.Tx("Choose a valid .rimg image.")
                     : (!_hdr.Encrypted || File.Exists(_pw.Text) ? null : Loc.Tx("This image is encrypted: choose its password file."))),
            new(Loc.Tx("Target disk"), Loc.Tx("Choose the disk that receives the image - the best fit is picked for you. The system disk, read-only disks and disks that are too small are greyed out and say why."),
                UI.Card(Targets), () => Target == null ? Loc.Tx("Choose the target disk.") : null,
                () => FillTargets(Rule, d => d.Size - (_hdr?.Size ?? 0))),
            new(Loc.Tx("Confirm"), Loc.Tx("Restoring overwrites the target completely. Read what will be lost."),
                UI.Card(UI.Col(Warning, Typed)), CheckPhrase, FillWarning)
        };
        _wiz = new WizardView(Loc.T("restore.title", "Restore"), Loc.Tx("Write a saved image back onto a disk."), "\uE895", "SecProtect",
            steps, Loc.Tx("Restore now"), Start, "Danger");
    }

    void Inspect()
    {
        // A missing file and a header that Rimg.Header returns as null are both treated as no
        // image, which blocks the first step.
        _hdr = File.Exists(_image.Text) ? Rimg.Header(_image.Text) : null;
        // An empty path shows nothing rather than an error. Otherwise the size is followed by an
        // encrypted or incremental note when those flags are set.
        _info.Text = _hdr == null ? (_image.Text.Length > 0 ? Loc.Tx("Not a valid .rimg image.") : "")
            : Loc.Tf("Disk image of {0}", Fmt.Bytes(_hdr.Size)) + (_hdr.Encrypted ? Loc.Tx(", encrypted") : "") + (_hdr.Thin ? Loc.Tx(", incremental (needs its base image next to it)") : "");
    }

    (bool ok, string why) Rule(Disk d)
    {
        if (d.System) return (false, Loc.Tx("System disk - cannot be overwritten while Windows runs from it."));
        if (d.ReadOnly) return (false, Loc.Tx("Read-only disk. Unlock it first (Recover data > Unlock disk)."));
        // The restore would overwrite the image while reading it, so the disk that holds the image
        // file is refused, matched by drive letter as the other pages do.
        if (d.Parts.Any(p => p.Letter.Length > 0 && _image.Text.Trim().StartsWith(p.Letter + ":", System.StringComparison.OrdinalIgnoreCase)))
            return (false, Loc.Tx("This disk holds the image file."));
        // The size check only runs once a valid header is known. For example, a 256 GB image
        // refuses a 240 GB disk.
        if (_hdr != null && d.Size < _hdr.Size) return (false, Loc.Tf("Too small: the image is {0}.", Fmt.Bytes(_hdr.Size)));
        return (true, null);
    }

    /// <summary>
    /// There is nothing to reload here, because the target list is rebuilt by the target step's
    /// fill callback.
    /// </summary>
    public override void Refresh() { }

    void Start()
    {
        // If the backend tool, the image or the target is missing, Start returns without
        // submitting anything.
        string exe = Backend.RawImage; if (exe == null || _hdr == null || Target == null) return;
        var verify = new List<string> { exe, "verify", "--in", _image.Text };
        if (_hdr.Encrypted) verify.AddRange(new[] { "--password-file", _pw.Text });
        // The verify job is submitted first, and its handle v is passed to the restore job so the
        // two are linked.
        var v = App.Engine.Submit("Verify", "Verify before restoring " + Path.GetFileName(_image.Text), verify, null, Target.Number, _hdr.Size);
        var rs = new List<string> { exe, "restore", "--in", _image.Text, "--disk", Target.Number.ToString(), "--confirm", "YES" };
        if (_hdr.Encrypted) rs.AddRange(new[] { "--password-file", _pw.Text });
        var t = App.Engine.Submit("Restore", $"Restore {Path.GetFileName(_image.Text)} to Disk {Target.Number}", Rimg.OfflineWrap(Target.Number, rs, null), null, Target.Number, _hdr.Size, v);
        // The grow job is only added when the target is strictly larger than the image, so an
        // exact fit skips it. It is linked to the restore job t.
        if (Target.Size > _hdr.Size) App.Engine.Submit("Grow", Loc.Tf("Use the extra space on Disk {0}", Target.Number), Rimg.GrowLastPartitionArgv(Target.Number), null, Target.Number, 0, t);
        // Restart puts the wizard back at its first step, so the next visit begins afresh.
        _wiz.Restart(); App.Shell.Goto("activity");
    }
}

/// <summary>Copy a disk onto another.</summary>
public class ClonePage : DestroyPage
{
    public override FrameworkElement View => _wiz;
    readonly WizardView _wiz;
    readonly StackPanel _sources = new();
    readonly CheckBox _verify = new() { Content = Loc.Tx("Verify the copy afterwards"), IsChecked = true };
    /// <summary>
    /// This is set by the source radio callback in Refresh and read by Rule, the target key and
    /// Start.
    /// </summary>
    Disk _src;

    public ClonePage()
    {
        Group = "clonetarget";
        var steps = new List<Step>
        {
            new(Loc.Tx("Copy from"), Loc.Tx("Choose the disk to copy. Everything on it - partitions, boot data - is duplicated."),
                UI.Card(_sources), () => _src == null ? Loc.Tx("Choose the source disk.") : null),
            new(Loc.Tx("Copy to"), Loc.Tx("Choose the disk that receives the copy - the best fit is picked for you. It must not be the source and must be at least as large."),
                UI.Card(UI.Col(Targets, _verify)), () => Target == null ? Loc.Tx("Choose the target disk.") : null,
                () => FillTargets(Rule, d => d.Size - (_src?.Size ?? 0))),
            new(Loc.Tx("Confirm"), Loc.Tx("Cloning overwrites the target completely. Read what will be lost."),
                UI.Card(UI.Col(Warning, Typed)), CheckPhrase, FillWarning)
        };
        _wiz = new WizardView(Loc.Tx("Clone a disk"), Loc.Tx("Copy one whole disk onto another, block for block."), "\uE8C8", "SecProtect",
            steps, Loc.Tx("Clone now"), Start, "Danger");
    }

    public override void Refresh()
    {
        _sources.Children.Clear();
        foreach (var d in Disks.Last)
        {
            // The source list uses its own group name, separate from the target Group, so choosing
            // a source does not clear the target choice.
            var r = DiskView.Pick(d, "clonesource", x => _src = x, true);
            _sources.Children.Add(r);
            // The earlier source is re-checked by matching Number, not the object, after the list
            // is rebuilt.
            if (_src?.Number == d.Number) r.IsChecked = true;
        }
    }

    (bool ok, string why) Rule(Disk d)
    {
        // Target rules depend on the source, so every disk is refused until a source is chosen.
        if (_src == null) return (false, Loc.Tx("Choose the source first."));
        if (d.Number == _src.Number) return (false, Loc.Tx("This is the source."));
        if (d.System) return (false, Loc.Tx("System disk."));
        if (d.ReadOnly) return (false, Loc.Tx("Read-only disk."));
        if (d.Size < _src.Size) return (false, Loc.Tf("Too small: the source is {0}.", Fmt.Bytes(_src.Size)));
        return (true, null);
    }

    void Start()
    {
        string exe = Backend.RawImage; if (exe == null || _src == null || Target == null) return;
        var argv = new List<string> { exe, "clone", "--from", _src.Number.ToString(), "--to", Target.Number.ToString(), "--confirm", "YES" };
        if (_verify.IsChecked == true) argv.Add("--verify");
        var t = App.Engine.Submit("Clone", $"Clone Disk {_src.Number} to Disk {Target.Number}",
            Rimg.OfflineWrap(Target.Number, argv, _src.System ? null : _src.Number), null, _src.Number, _src.Size);
        if (Target.Size > _src.Size) App.Engine.Submit("Grow", Loc.Tf("Use the extra space on Disk {0}", Target.Number), Rimg.GrowLastPartitionArgv(Target.Number), null, Target.Number, 0, t);
        _wiz.Restart(); App.Shell.Goto("activity");
    }
}
