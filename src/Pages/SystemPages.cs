/*
 * Builds three pages: a settings page, a rescue-media page, and an abstract base for pages that
 * erase a disk. The settings page reads App.Cfg to set its controls. Each change saves the config,
 * and theme and accent changes also reapply the theme. The rescue page shows whether the recovery
 * ISO exists and lists removable disks. It submits build and write jobs tagged "Rescue" to
 * App.Engine and refreshes when such a job finishes. DestroyPage gives subclasses a target list
 * filtered by a rule, a warning naming what will be lost, and a check of a typed confirmation
 * phrase.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Aether.Services;
using static Aether.Services.Loc;

namespace Aether.Pages;

public class SettingsPage : IPage
{
    public FrameworkElement View { get; }

    public SettingsPage()
    {
        (Grid root, StackPanel body) = UI.Page(T("nav.settings", "Settings"), Tx("Look and defaults."), "\uE713", "SecManage");
        View = root;

        // Any stored theme other than "Light" counts as dark, so an unset or unknown value checks
        // the Dark button.
        var dark = new RadioButton { Content = Tx("Dark"), GroupName = "theme", IsChecked = App.Cfg.Theme != "Light", Margin = new Thickness(0, 0, 16, 0), Foreground = UI.Res<Brush>("Text") };
        var light = new RadioButton { Content = Tx("Light"), GroupName = "theme", IsChecked = App.Cfg.Theme == "Light", Foreground = UI.Res<Brush>("Text") };
        // Only the light button is read because both share the "theme" group, so exactly one of
        // them is checked when Checked fires.
        void SetTheme() { App.Cfg.Theme = light.IsChecked == true ? "Light" : "Dark"; App.Cfg.Save(); App.ApplyTheme(App.Cfg.Theme, App.Cfg.Accent); }
        dark.Checked += (_, _) => SetTheme(); light.Checked += (_, _) => SetTheme();

        var swatches = new WrapPanel();
        foreach ((string color, string name) in new[] { ("#3B82F6", Tx("Blue")), ("#8B5CF6", Tx("Purple")), ("#10B981", Tx("Green")), ("#F59E0B", Tx("Orange")), ("#EF4444", Tx("Red")), ("#EC4899", Tx("Pink")) })
        {
            // Matching ignores case, so a stored "#3b82f6" still gives the Blue swatch its 3-pixel
            // border.
            bool on = string.Equals(App.Cfg.Accent, color, System.StringComparison.OrdinalIgnoreCase);
            var b = new Button { Width = 34, Height = 34, Margin = new Thickness(0, 0, 10, 0), Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color)), Padding = new Thickness(0), BorderThickness = new Thickness(on ? 3 : 0), BorderBrush = UI.Res<Brush>("Text") };
            // The swatch has no content, so the automation name is the only text a screen reader
            // gets for it.
            AutomationProperties.SetName(b, name);
            b.Click += (_, _) =>
            {
                App.Cfg.Accent = color; App.Cfg.Save(); App.ApplyTheme(App.Cfg.Theme, color);
                // All borders are cleared before this one is set, so only the clicked swatch stays
                // marked.
                foreach (Button k in swatches.Children.OfType<Button>()) k.BorderThickness = new Thickness(0);
                b.BorderThickness = new Thickness(3);
            };
            swatches.Children.Add(b);
        }

        var langBox = new ComboBox { Width = 220, HorizontalAlignment = HorizontalAlignment.Left };
        foreach ((string code, string name) in Languages) langBox.Items.Add(new ComboBoxItem { Content = name, Tag = code });
        // FindIndex gives -1 when the stored code is not in Languages, and the next line then
        // falls back to the first entry.
        langBox.SelectedIndex = System.Array.FindIndex(Languages, l => l.Code == App.Cfg.Language);
        if (langBox.SelectedIndex < 0) langBox.SelectedIndex = 0;
        // The handler is attached after the initial selection, so setting the starting index
        // neither saves nor calls Set.
        langBox.SelectionChanged += (_, _) =>
        {
            if (langBox.SelectedItem is ComboBoxItem { Tag: string code })
            {
                App.Cfg.Language = code; App.Cfg.Save();
                Set(code);
            }
        };

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(T("settings.theme", "Appearance"), "H2"),
            UI.Field(Tx("Theme"), UI.Row(dark, light)),
            UI.Field(Tx("Accent colour"), swatches),
            UI.Field(T("settings.language", "Language"), langBox))));

        // Backend paths are read once here, and Refresh is empty, so this card does not update
        // while the page lives.
        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Tx("Backend"), "H2"),
            UI.Text(Backend.Root ?? Tx("not found"), "Muted"),
            UI.Text($"rawimage.exe: {(Backend.RawImage != null ? Tx("found") : Tx("missing"))}    deepscan.exe: {(Backend.DeepScan != null ? Tx("found") : Tx("missing"))}    SystemGuard: {(Backend.HasCore ? Tx("found") : Tx("missing"))}", "Muted"))));
    }

    public void Refresh() { }
}

public class RescuePage : IPage
{
    public FrameworkElement View { get; }

    /// <summary>
    /// Null when Backend.Root is null; Refresh and Write both handle that case.
    /// </summary>
    string? IsoPath => Backend.Root is null ? null : Path.Combine(Backend.Root, "RecoveryMedia", "SystemGuardRecovery.iso");
    readonly TextBlock _isoState = UI.Text("", size: 14);
    readonly StackPanel _sticks = new();
    readonly CheckBox _withImages = new() { Content = Tx("Also copy my disk images onto the same stick (so it is both the rescue system and the backup)") };
    /// <summary>
    /// Holds the chosen disk's Number rather than the Disk, so the choice survives re-listing.
    /// </summary>
    int? _pickedDisk;

    public RescuePage()
    {
        (Grid root, StackPanel body) = UI.Page(T("nav.rescue", "Rescue media"), Tx("Make a USB stick that boots and can restore this PC, even if Windows will not start."), "\uE88E", "SecManage");
        View = root;

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Tx("1  The rescue system"), "H2"),
            _isoState,
            UI.Btn(Tx("Build the ISO (needs the Windows ADK, takes a few minutes)"), BuildIso, kind: "Flat", cancel: true))));

        body.Children.Add(UI.Card(UI.Col(
            UI.Text(Tx("2  Choose the USB stick"), "H2"),
            UI.Text(Tx("EVERYTHING on it is erased. Only USB/SD sticks are listed."), "Muted"),
            _sticks,
            _withImages)));

        body.Children.Add(UI.Btn(Tx("Write the rescue stick now"), Write, kind: "Danger", cancel: true));

        // Only jobs tagged "Rescue" trigger this, and BeginInvoke queues Refresh on the view's
        // dispatcher because it touches controls.
        App.Engine.Finished += j => { if (j.Tag == "Rescue") View.Dispatcher.BeginInvoke(Refresh); };
    }

    public void Refresh()
    {
        string? iso = IsoPath;
        bool have = iso != null && File.Exists(iso);
        // The file length is read only when the ISO exists, so a missing file never reaches
        // FileInfo.
        _isoState.Text = have ? Tf("Ready: {0}  ({1})", iso!, Fmt.Bytes(new FileInfo(iso!).Length)) : Tx("Not built yet - press Build below, or Write will build it first automatically.");
        _isoState.SetResourceReference(TextBlock.ForegroundProperty, have ? "Ok" : "Warn");

        // The previous pick is saved before the rows are cleared, so the same disk number is
        // checked again after rebuilding.
        int? was = _pickedDisk;
        _sticks.Children.Clear();
        var sticks = Disks.Last.Where(d => d.Removable).ToList();
        // _pickedDisk is left as it was here; Write looks the disk up again and stops if it is
        // gone.
        if (sticks.Count == 0) { _sticks.Children.Add(UI.Text(Tx("No USB stick found - plug one in."), "Muted")); return; }
        foreach (Disk s in sticks)
        {
            RadioButton row = DiskView.Pick(s, "rescuedisk", x => _pickedDisk = x.Number, true, null, false);
            _sticks.Children.Add(row);
            if (was == s.Number) row.IsChecked = true;
        }
    }

    void BuildIso()
    {
        string[] argv;
        try
        {
            argv = Backend.RecoveryIsoBuilderArgv();
        }
        catch (System.Exception ex) { UI.Info(Tf("Could not start the recovery ISO builder: {0}", ex.Message)); return; }
        App.Engine.Submit("Rescue", Tx("Build the rescue ISO"), argv);
        App.Shell.Goto("activity");
    }

    void Write()
    {
        if (_pickedDisk is not int disk) { UI.Info(Tx("Choose the USB stick.")); return; }
        Disk? stick = Disks.Last.FirstOrDefault(x => x.Number == disk);
        // A disk picked earlier but no longer in Disks.Last makes Write return without a message.
        if (stick == null) return;
        if (!UI.Confirm(Tf("Everything on {0} will be permanently erased and replaced with the rescue system.\n\nContinue?", stick.Title), "Please confirm")) return;

        string? iso = IsoPath;
        var images = new List<string>();
        if (_withImages.IsChecked == true)
        {
            var d = new OpenFileDialog { Filter = "Raw image (*.rimg)|*.rimg", Multiselect = true, Title = Tx("Pick the images to copy onto the stick") };
            // Cancelling the dialog leaves the list empty, and the stick is then written without
            // images.
            if (d.ShowDialog() == true) images.AddRange(d.FileNames);
        }
        TaskItem? build = null;
        // File.Exists returns false for null, so a null IsoPath also takes the build branch.
        if (!File.Exists(iso))
        {
            string[] argv;
            try
            {
                argv = Backend.RecoveryIsoBuilderArgv();
            }
            catch (System.Exception ex) { UI.Info(Tf("Could not start the recovery ISO builder: {0}", ex.Message)); return; }
            // The build task is kept and passed as the last argument of the write submission
            // below.
            build = App.Engine.Submit("Rescue", Tx("Build the rescue ISO"), argv);
        }

        string[] writer;
        try
        {
            writer = Backend.RescueUsbWriterArgv(iso!, disk, images);
        }
        catch (System.Exception ex) { UI.Info(Tf("Could not start the rescue USB creator: {0}", ex.Message)); return; }
        // The job carries the disk number as well as the tag, title and arguments.
        App.Engine.Submit("Rescue", "Write rescue stick to " + stick.Title, writer, null, disk, 0, build);
        App.Shell.Goto("activity");
    }
}

public abstract class DestroyPage : IPage
{
    protected readonly StackPanel Targets = new();
    protected readonly TextBlock Warning = UI.Text("", size: 14);
    protected readonly TextBox Typed = new() { Width = 220, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 10, 0, 0) };
    protected Disk? Target;
    /// <summary>
    /// Radio group name for the target rows; a subclass can change it before calling FillTargets.
    /// </summary>
    protected string Group = "target";

    public abstract FrameworkElement View { get; }
    public abstract void Refresh();

    /// <summary>
    /// Rule gives each disk an allowed flag and a reason, and rank chooses a default. For example,
    /// if the previous target 2 is now refused and allowed disks 0 and 1 rank 5 and 1, disk 1 is
    /// checked.
    /// </summary>
    protected void FillTargets(System.Func<Disk, (bool ok, string why)> rule, System.Func<Disk, double>? rank = null)
    {
        int? was = Target?.Number;
        Targets.Children.Clear();
        // The rule is evaluated once per disk, and that result drives both the preselection and
        // the rows.
        var rows = Disks.Last.Select(d => (d, r: rule(d))).ToList();
        // No pick is ranked while the target is still listed and allowed, so a refresh never moves
        // the user's choice; with no rank nothing is preselected. Among allowed disks the lowest
        // rank wins, and ties keep the order of Disks.Last.
        int? pick = rows.Any(x => x.r.ok && x.d.Number == was) ? null : rank != null ? rows.Where(x => x.r.ok).OrderBy(x => rank(x.d)).Select(x => (int?)x.d.Number).FirstOrDefault() : null;
        Target = null;
        foreach ((Disk d, (bool ok, string why)) in rows)
        {
            bool preferred = pick is int p && p == d.Number;
            RadioButton row = DiskView.Pick(d, Group, x => Target = x, ok, why, preferred);
            Targets.Children.Add(row);
            // Target was cleared above and is set again only with a checked row. A disk that the
            // rule now refuses is never re-checked, even if it was the previous target, so a stale
            // choice drops out on refresh and the step asks for a target again.
            if (ok && (was == d.Number || preferred)) { row.IsChecked = true; Target = d; }
        }
    }

    protected void FillWarning()
    {
        if (Target == null) return;
        // Only partitions with a drive letter are listed in the destroy warning.
        var leaving = Target.Parts.Where(p => p.Letter.Length > 0).ToList();
        // Any used space gives the red list of what will be lost; an empty disk gets a neutral
        // notice with the same phrase.
        if (Target.Used > 0)
        {
            Warning.Text = Tf("Everything on {0} will be DESTROYED:", Target.Title) + "\n" + string.Join("\n", leaving.Select(p => Tf("     {0}   {1} of data ({2})", p.Title, Fmt.Bytes(p.Used), p.Fs))) + "\n\n" + Tf("To continue type   {0}", Rimg.ErasePhrase(Target));
            Warning.SetResourceReference(TextBlock.ForegroundProperty, "Err");
        }
        else
        {
            Warning.Text = Tf("{0} holds no data.", Target.Title) + "\n\n" + Tf("To continue type   {0}", Rimg.ErasePhrase(Target));
            Warning.SetResourceReference(TextBlock.ForegroundProperty, "Text");
        }
        // The typed box is cleared so a phrase typed for an earlier target cannot satisfy the new
        // one.
        Typed.Text = "";
    }

    /// <summary>
    /// Returns null when the trimmed text equals the target's erase phrase exactly
    /// (case-sensitive), and otherwise the message to show; with no target it always fails.
    /// </summary>
    protected string? CheckPhrase() => Target != null && Typed.Text.Trim() == Rimg.ErasePhrase(Target) ? null : Tf("Type exactly: {0}", Target == null ? "" : Rimg.ErasePhrase(Target));
}
