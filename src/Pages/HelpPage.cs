/*
 * Builds a fixed help page of question cards, each with a short answer and a button that opens the
 * matching page. A local helper builds each card and adds it to the page body. Each button passes
 * a page key to the shell's Goto. The content never changes, so Refresh has nothing to do.
 */
using System.Windows;
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages;

/// <summary>Plain-language "which button do I want" guides.</summary>
public class HelpPage : IPage
{
    public FrameworkElement View { get; }

    public HelpPage()
    {
        var (g, body) = UI.Page(Loc.T("nav.help", "Help"), Loc.Tx("Pick what you want to do - the buttons take you to the right place."), "\uE897", "SecManage");
        View = g;

        // Local helper that captures body. It lays out one card: the question and answer stack in
        // the stretching left column, and the button sits vertically centred in the auto-width
        // right column.
        void Q(string q, string a, string btn, string go)
        {
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(UI.Col(UI.Text(q, "H2"), UI.Text(a, "Muted")));
            // The key in go must match a key the shell navigates by; the button only calls Goto
            // and does nothing else.
            var b = UI.Btn(btn, () => App.Shell.Goto(go), "Flat");
            b.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(b, 1);
            row.Children.Add(b);
            body.Children.Add(UI.Card(row));
        }
        // Cards appear in the order of these calls, because each call appends to body.
        Q(Loc.Tx("I want to back up my PC"), Loc.Tx("Back up saves a whole disk as one image file. Choose the disk, and the program picks a safe place on another drive."),
            Loc.T("nav.backup", "Back up"), "backup");
        Q(Loc.Tx("I want the backups to happen by themselves"), Loc.Tx("Automation sets up a weekly incremental backup with one click. It runs even when nobody is logged in."),
            Loc.T("nav.automation", "Automation"), "automation");
        Q(Loc.Tx("My PC or a disk broke"), Loc.Tx("Restore writes an image back onto a new or repaired disk. Boot from a rescue USB if Windows will not start."),
            Loc.T("nav.restore", "Restore"), "restore");
        Q(Loc.Tx("I want a copy of a whole disk on another disk"), Loc.Tx("Clone copies partition by partition, so the second disk boots just like the first."),
            Loc.T("nav.clone", "Clone a disk"), "clone");
        Q(Loc.Tx("I deleted files or a disk lost its partitions"), Loc.Tx("Recover data finds lost partitions and pulls pictures, PDFs and Office files off the raw disk. Stop using the disk first."),
            Loc.T("nav.recover", "Recover data"), "recover");
        Q(Loc.Tx("I think there is a virus"), Loc.Tx("Security scans processes, start-up entries and files and writes a report you can open."),
            Loc.T("nav.security", "Security"), "security");
        Q(Loc.Tx("Is my backup really good?"), Loc.Tx("Tools > Verify checks every block of an image against its checksum."),
            Loc.T("nav.tools", "Tools"), "tools");
        Q(Loc.Tx("What is happening right now?"), Loc.Tx("Activity shows the task, the percentage, speed, time left, the place on the disk or the current file, and the live output."),
            Loc.T("nav.activity", "Activity"), "activity");
    }

    /// <summary>
    /// Empty on purpose: every card is built once in the constructor, and nothing on the page
    /// depends on data that changes.
    /// </summary>
    public void Refresh() { }
}
