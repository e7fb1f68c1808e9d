/*
 * Builds the Tools page as a column of cards: verify an image, consolidate a chain, apply
 * retention, inject drivers, and show the backup catalog. Each action button checks its inputs and
 * builds an argument list whose first element is the program to run. It then hands that list to
 * App.Engine.Submit with a kind label and a title, and switches the shell to the "activity" page.
 * The catalog card is filled once when the page is constructed and again only when its Refresh
 * button is pressed, because Refresh() is empty.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages
{
    /// <summary>
    /// Everything else: verify, consolidate, retention, drivers - and an
    /// honest catalog of what is on disk.
    /// </summary>
    public class ToolsPage : IPage
    {
        /// <summary>
        /// Set once in the constructor to the grid returned by UI.Page; the cards are added to that
        /// page's body.
        /// </summary>
        public FrameworkElement View { get; }

        /// <summary>
        /// The text box fills the star-sized first column and the Browse button sits in the
        /// auto-sized second column. An empty string from pick leaves the box text unchanged, so
        /// cancelling the picker keeps the previous path.
        /// </summary>
        static Grid PathRow(TextBox box, System.Func<string> pick)
        {
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition());
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.Children.Add(box);
            var b = UI.Btn(Loc.Tx("Browse..."), () => { var p = pick(); if (p.Length > 0) box.Text = p; }, "Flat");
            b.Margin = new Thickness(8, 0, 0, 0);
            Grid.SetColumn(b, 1);
            g.Children.Add(b);
            return g;
        }

        /// <summary>
        /// Returns p unchanged and only shows the "not built" message, naming what, when p is null.
        /// Callers return early on null, so nothing is submitted.
        /// </summary>
        static string Exe(string p, string what)
        {
            if (p == null) UI.Info(Loc.Tf("{0} is not built. Run Build-All.ps1.", what));
            return p;
        }

        public ToolsPage()
        {
            var (grid, body) = UI.Page(Loc.T("nav.tools", "Tools"), Loc.Tx("Check, repair and tidy your backups."), "\uE90F", "SecManage");
            View = grid;

            // ---- verify ---------------------------------------------------
            var vImg = new TextBox();
            // Holds the path of a password file, not the password itself.
            var vPw = new TextBox();
            body.Children.Add(UI.Card(UI.Col(
                UI.Text(Loc.Tx("Verify an image"), "H2"),
                UI.Text(Loc.Tx("Checks every block of a .rimg image against its recorded checksum (the whole chain for incremental images)."), "Muted"),
                UI.Field(Loc.Tx("Image file"), PathRow(vImg, () => UI.PickFile("Raw image (*.rimg)|*.rimg"))),
                UI.Field(Loc.Tx("Password file (only if encrypted)"), PathRow(vPw, () => UI.PickFile("Text (*.txt)|*.txt|All files|*.*"))),
                UI.Btn(Loc.Tx("Verify"), () =>
                {
                    var exe = Exe(Backend.RawImage, "rawimage.exe"); if (exe == null) return;
                    if (!File.Exists(vImg.Text)) { UI.Info(Loc.Tx("Choose the image file.")); return; }
                    var argv = new System.Collections.Generic.List<string> { exe, "verify", "--in", vImg.Text };
                    // The password file is optional. A path that does not exist is simply left out
                    // of argv.
                    if (File.Exists(vPw.Text)) { argv.Add("--password-file"); argv.Add(vPw.Text); }
                    App.Engine.Submit("Verify", "Verify " + Path.GetFileName(vImg.Text), argv);
                    App.Shell.Goto("activity");
                }))));

            // ---- consolidate ----------------------------------------------
            var cIn = new TextBox();
            body.Children.Add(UI.Card(UI.Col(
                UI.Text(Loc.Tx("Merge older backups into one file"), "H2"),
                UI.Text(Loc.Tx("If you use 'repeat automatically', each backup after the first only saves what changed - so it needs the older files too. This combines them all into one complete file that works on its own; you can then delete the older ones."), "Muted"),
                UI.Field(Loc.Tx("Newest image of the chain"), PathRow(cIn, () => UI.PickFile("Raw image (*.rimg)|*.rimg"))),
                UI.Btn(Loc.Tx("Consolidate..."), () =>
                {
                    var exe = Exe(Backend.RawImage, "rawimage.exe"); if (exe == null) return;
                    // A null header means the path is not a readable .rimg image. When the header
                    // is valid, its Encrypted flag decides whether a password file must be asked
                    // for.
                    var h = Rimg.Header(cIn.Text);
                    if (h == null) { UI.Info(Loc.Tx("Choose a valid .rimg image.")); return; }
                    // The default output name goes next to the input. For example, C:\b\sys-3.rimg
                    // suggests sys-3-full.rimg in C:\b.
                    var dlg = new Microsoft.Win32.SaveFileDialog
                    {
                        Filter = "Raw image (*.rimg)|*.rimg",
                        FileName = Path.GetFileNameWithoutExtension(cIn.Text) + "-full.rimg",
                        InitialDirectory = Path.GetDirectoryName(cIn.Text),
                    };
                    // ShowDialog returns bool?, so != true treats both false and null as cancel.
                    if (dlg.ShowDialog() != true) return;
                    var argv = new System.Collections.Generic.List<string> { exe, "consolidate", "--in", cIn.Text, "--out", dlg.FileName };
                    if (h.Encrypted)
                    {
                        // The password file is asked for only after the output path is chosen. An
                        // empty result aborts before anything is submitted, and --encrypt is added
                        // so the merged file is encrypted too.
                        var pw = UI.PickFile(Loc.Tx("Password file of this encrypted image") + "|*.*");
                        if (pw.Length == 0) return;
                        argv.Add("--password-file"); argv.Add(pw); argv.Add("--encrypt");
                    }
                    App.Engine.Submit("Consolidate", "Consolidate " + Path.GetFileName(cIn.Text), argv);
                    App.Shell.Goto("activity");
                }))));

            // ---- retention ------------------------------------------------
            var rDir = new TextBox();
            // The filter and the keep counts below (7 daily, 4 weekly, 12 monthly) are passed to
            // the backend as typed text.
            var rFilter = new TextBox { Text = "*.rimg" };
            var rD = new TextBox { Text = "7", Width = 60 };
            var rW = new TextBox { Text = "4", Width = 60 };
            var rM = new TextBox { Text = "12", Width = 60 };
            var rpol = UI.Row(UI.Text(Loc.Tx("Keep daily"), null, 12), rD,
                              UI.Text("  " + Loc.Tx("weekly"), null, 12), rW,
                              UI.Text("  " + Loc.Tx("monthly"), null, 12), rM);
            foreach (var t in rpol.Children.OfType<TextBlock>()) t.VerticalAlignment = VerticalAlignment.Center;
            foreach (var t in rpol.Children.OfType<TextBox>()) t.Margin = new Thickness(6, 0, 0, 0);
            // Shared by both retention buttons. False runs with -Preview and needs no
            // confirmation. True runs with -Unattended, but only after the user confirms.
            void Retain(bool delete)
            {
                // The filter is trimmed, so a filter of only spaces is rejected just like an empty
                // one.
                if (!Directory.Exists(rDir.Text) || rFilter.Text.Trim().Length == 0)
                { UI.Info(Loc.Tx("Choose the folder and a file filter.")); return; }
                if (delete && !UI.Confirm(Loc.Tx("Images outside the policy will be PERMANENTLY deleted.\n\nRun Preview first if you have not seen the list. Continue?"), "Please confirm")) return;
                // The final argument picks the mode: -Unattended when deleting, otherwise
                // -Preview.
                var a = Backend.CoreArgv("-Action", "GfsRetention", "-ImagePath", rDir.Text, "-Filter", rFilter.Text.Trim(),
                    "-KeepDaily", rD.Text, "-KeepWeekly", rW.Text, "-KeepMonthly", rM.Text,
                    delete ? "-Unattended" : "-Preview");
                App.Engine.Submit("Retention", (delete ? Loc.Tx("Delete old images in ") : Loc.Tx("Preview retention in ")) + rDir.Text, a);
                App.Shell.Goto("activity");
            }
            body.Children.Add(UI.Card(UI.Col(
                UI.Text(Loc.Tx("Delete old backups automatically"), "H2"),
                UI.Text(Loc.Tx("Deletes older backup files in a folder, but always keeps enough to go back to: the newest few days, one per week after that, one per month after that (change the numbers below). Never deletes a file a newer backup still needs."), "Muted"),
                UI.Field(Loc.Tx("Folder with the images"), PathRow(rDir, () => UI.Pick())),
                UI.Field(Loc.Tx("File filter"), rFilter),
                rpol,
                new Border { Height = 10 },
                UI.Row(
                    UI.Btn(Loc.Tx("Preview (deletes nothing)"), () => Retain(false), "Flat"),
                    UI.Btn(Loc.Tx("Delete old images"), () => Retain(true), "Danger")))));

            // ---- drivers --------------------------------------------------
            var dDrive = new TextBox { Text = "" };
            var dPath = new TextBox();
            body.Children.Add(UI.Card(UI.Col(
                UI.Text(Loc.Tx("Inject drivers into an offline Windows"), "H2"),
                UI.Text(Loc.Tx("Adds storage / network drivers to a restored Windows so it boots on different hardware."), "Muted"),
                UI.Field(Loc.Tx("Drive of the offline Windows (for example E:)"), dDrive),
                UI.Field(Loc.Tx("Folder with the drivers (.inf)"), PathRow(dPath, () => UI.Pick())),
                UI.Btn(Loc.Tx("Inject drivers"), () =>
                {
                    if (dDrive.Text.Trim().Length == 0 || !Directory.Exists(dPath.Text))
                    { UI.Info(Loc.Tx("Enter the drive and choose the driver folder.")); return; }
                    // A trailing backslash is removed, so "E:\" is passed as "E:".
                    var a = Backend.CoreArgv("-Action", "InjectDrivers",
                        "-TargetDrive", dDrive.Text.TrimEnd('\\'), "-DriverPath", dPath.Text);
                    App.Engine.Submit("Drivers", "Inject drivers into " + dDrive.Text, a);
                    App.Shell.Goto("activity");
                }))));

            // ---- catalog --------------------------------------------------
            var catalogText = UI.Text("", "Muted", 12);
            void LoadCatalog()
            {
                // Shows at most the first 12 entries, in the order ReadAll returns them.
                var es = BackupCatalog.ReadAll().Take(12).ToList();
                // Each line has the state padded to 10 characters, the creation time converted
                // from UTC to local time, the image file name, and the verification result in
                // parentheses.
                catalogText.Text = es.Count == 0 ? Loc.Tx("No catalog entries yet.")
                    : string.Join("\n", es.Select(e => $"{e.State,-10} {e.CreatedUtc.ToLocalTime():yyyy-MM-dd HH:mm}  {Path.GetFileName(e.ImagePath)}  ({e.Verification})"));
            }
            body.Children.Add(UI.Card(UI.Col(
                UI.Text(Loc.Tx("Backup catalog"), "H2"),
                UI.Text(Loc.Tx("A running list of every backup this program has started: whether it finished, was verified, or failed, and why. Kept even if the program crashes mid-backup."), "Muted"),
                catalogText,
                UI.Btn(Loc.Tx("Refresh catalog"), () => LoadCatalog(), "Flat"))));
            // Fills the catalog once while the page is being built.
            LoadCatalog();
        }

        /// <summary>
        /// Does nothing, so the catalog text changes only through the Refresh catalog button.
        /// </summary>
        public void Refresh() { }
    }
}
