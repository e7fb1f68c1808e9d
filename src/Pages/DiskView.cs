/*
 * Draws disks for selection lists. Bar turns a disk's partitions and unallocated space into a row
 * of coloured segments whose widths follow their sizes. Pick places a title, details, that bar and
 * optional notes inside a grouped RadioButton. That button calls the given callback each time it
 * becomes checked.
 */
using System.Windows;
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages;

/// <summary>A drawing of a disk: its partitions and unallocated space in a bar.</summary>
public static class DiskView
{
    public static FrameworkElement Bar(Disk d, double height = 14)
    {
        var g = new Grid { Height = height, Margin = new Thickness(0, 6, 0, 4) };
        int col = 0;
        void Seg(long size, string brush, string tip)
        {
            if (size <= 0) return;
            // Star widths make each segment proportional to its bytes, with a floor of 1/400 of
            // the disk. On a 1 TB disk, a 100 MB partition is drawn with the weight of 2.5 GB so
            // it stays visible.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(size, d.Size / 400d), GridUnitType.Star) });
            var b = new Border { CornerRadius = new CornerRadius(3), Margin = new Thickness(col == 0 ? 0 : 2, 0, 0, 0), ToolTip = tip };
            b.SetResourceReference(Border.BackgroundProperty, brush);
            Grid.SetColumn(b, col++);
            g.Children.Add(b);
        }
        // Segments are ordered by offset to follow the on-disk layout. Lettered partitions use
        // Accent and the others use Muted.
        foreach (var p in d.Parts.OrderBy(p => p.Offset))
            Seg(p.Size, p.Letter.Length > 0 ? "Accent" : "Muted", $"{p.Title}  {Fmt.Bytes(p.Size)}  {p.Fs}");
        Seg(d.Unallocated, "Warn", "Not in any partition: " + Fmt.Bytes(d.Unallocated));
        // A disk with no partitions and no unallocated space is drawn as one Border segment. If
        // its Size is also zero or less, the grid stays empty.
        if (g.ColumnDefinitions.Count == 0) Seg(d.Size, "Border", "");
        return g;
    }

    public static RadioButton Pick(Disk d, string group, Action<Disk> chosen, bool enabled = true, string? note = null, bool recommended = false)
    {
        var body = new StackPanel();
        var header = UI.Row(UI.Text(d.Title, "H2"));
        if (recommended)
        {
            var pill = new Border { CornerRadius = new CornerRadius(9), Padding = new Thickness(8, 1, 8, 1), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            pill.SetResourceReference(Border.BackgroundProperty, "Ok");
            pill.Child = new TextBlock { Text = Loc.Tx("Recommended"), FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = System.Windows.Media.Brushes.White };
            header.Children.Add(pill);
        }
        var selectedPill = new Border { CornerRadius = new CornerRadius(9), Padding = new Thickness(8, 1, 8, 1), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
        selectedPill.SetResourceReference(Border.BackgroundProperty, "Accent");
        selectedPill.Child = new TextBlock { Text = Loc.Tx("Selected"), FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = System.Windows.Media.Brushes.White };
        header.Children.Add(selectedPill);
        body.Children.Add(header);
        body.Children.Add(UI.Text(d.Detail + (d.System ? "  |  " + Loc.Tx("system disk") : "") + (d.ReadOnly ? "  |  " + Loc.Tx("read-only") : ""), "Muted", 12));
        body.Children.Add(Bar(d, 10));
        if (d.Unallocated > 0) body.Children.Add(UI.Text(Loc.Tf("{0} of this disk is not in any partition", Fmt.Bytes(d.Unallocated)), "Muted", 11));
        if (note != null) body.Children.Add(UI.Text(note, "Muted", 11));
        var r = new RadioButton { GroupName = group, Content = body, IsEnabled = enabled, Margin = new Thickness(0, 0, 0, 8), Style = UI.Res<Style>("Choice") };
        // The callback runs before the pill is shown. It also fires when IsChecked is set in code,
        // as BackupPage.Refresh does.
        r.Checked += (_, _) => { chosen(d); selectedPill.Visibility = Visibility.Visible; };
        r.Unchecked += (_, _) => selectedPill.Visibility = Visibility.Collapsed;
        // Disabled rows are shown at half opacity as well as being unclickable.
        r.Opacity = enabled ? 1 : .5;
        // Screen readers hear the title plus the recommended marker and the note, because these
        // are not part of the visible header text alone.
        System.Windows.Automation.AutomationProperties.SetName(r, d.Title + (recommended ? " (Recommended)" : "") + (note != null ? " - " + note : ""));
        return r;
    }
}
