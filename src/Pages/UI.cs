using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Aether.Services;

namespace Aether.Pages;

/// <summary>
/// The pieces every page is built from. Colours are resource references to the theme's keys,
/// so a theme or accent change reaches pages that are already on screen.
/// </summary>
public static class UI
{
    /// <summary>
    /// A page: a header with the glyph in its section's colour, the title and the subtitle, over
    /// a scrolling body that starts empty for the page to fill.
    /// </summary>
    public static (Grid root, StackPanel body) Page(string title, string subtitle, string glyph, string section)
    {
        var badge = new Border
        {
            Width = 44, Height = 44, CornerRadius = new CornerRadius(10), Margin = new Thickness(0, 0, 14, 0), VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock { Text = glyph, FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 22, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
        };
        badge.SetResourceReference(Border.BackgroundProperty, section);
        var header = Row(badge, Col(Text(title, "H1"), Text(subtitle, "Muted")));
        header.Margin = new Thickness(0, 0, 0, 18);
        var body = new StackPanel();
        var root = new Grid();
        root.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(28, 22, 28, 22), Content = Col(header, body) });
        return (root, body);
    }

    public static Border Card(UIElement child)
    {
        var b = new Border { Child = child, CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1), Padding = new Thickness(18, 14, 18, 14), Margin = new Thickness(0, 0, 0, 12) };
        b.SetResourceReference(Border.BackgroundProperty, "Card");
        b.SetResourceReference(Border.BorderBrushProperty, "Border");
        return b;
    }

    public static StackPanel Col(params UIElement[] items) => Stack(Orientation.Vertical, items);
    public static StackPanel Row(params UIElement[] items) => Stack(Orientation.Horizontal, items);

    static StackPanel Stack(Orientation o, UIElement[] items)
    {
        var s = new StackPanel { Orientation = o };
        foreach (var i in items) s.Children.Add(i);
        return s;
    }

    /// <summary>"H1" and "H2" are headings and "Muted" the quieter colour; a size of 0 keeps the style's.</summary>
    public static TextBlock Text(string text, string? style = null, double size = 0)
    {
        var t = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = style == "H1" ? 24 : style == "H2" ? 16 : 13 };
        if (style is "H1" or "H2") { t.FontWeight = FontWeights.SemiBold; t.Margin = new Thickness(0, 0, 0, 4); }
        if (size > 0) t.FontSize = size;
        t.SetResourceReference(TextBlock.ForegroundProperty, style == "Muted" ? "Muted" : "Text");
        return t;
    }

    /// <summary>
    /// A button: no kind is the accent-coloured main action, "Flat" a quiet one, "Danger" one
    /// that destroys data. primary and cancel make it answer Enter and Esc.
    /// </summary>
    public static Button Btn(string text, Action click, string? kind = null, bool enabled = true, bool primary = false, bool cancel = false)
    {
        var b = new Button
        {
            Content = text, IsEnabled = enabled, IsDefault = primary, IsCancel = cancel, Template = BtnTemplate, Cursor = Cursors.Hand,
            Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(0, 4, 8, 4), HorizontalAlignment = HorizontalAlignment.Left,
            BorderThickness = new Thickness(kind == "Flat" ? 1 : 0)
        };
        if (kind == "Flat")
        {
            b.Background = Brushes.Transparent;
            b.SetResourceReference(Control.BorderBrushProperty, "Border");
            b.SetResourceReference(Control.ForegroundProperty, "Text");
        }
        else { b.SetResourceReference(Control.BackgroundProperty, kind == "Danger" ? "Err" : "Accent"); b.Foreground = Brushes.White; }
        b.Click += (_, _) => click();
        return b;
    }

    static readonly ControlTemplate BtnTemplate = MakeBtnTemplate();

    static ControlTemplate MakeBtnTemplate()
    {
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        border.AppendChild(content);
        var t = new ControlTemplate(typeof(Button)) { VisualTree = border };
        // Faded when disabled, a little lighter under the mouse.
        t.Triggers.Add(new Trigger { Property = UIElement.IsEnabledProperty, Value = false, Setters = { new Setter(UIElement.OpacityProperty, 0.45) } });
        t.Triggers.Add(new Trigger { Property = UIElement.IsMouseOverProperty, Value = true, Setters = { new Setter(UIElement.OpacityProperty, 0.85) } });
        return t;
    }

    /// <summary>A label over its input, with an optional hint under it.</summary>
    public static StackPanel Field(string label, UIElement input, string? hint = null)
    {
        var f = Col(Text(label, "Muted", 12), input);
        if (hint != null) f.Children.Add(Text(hint, "Muted", 11));
        f.Margin = new Thickness(0, 6, 0, 6);
        return f;
    }

    /// <summary>A folder; "" when cancelled.</summary>
    public static string Pick()
    {
        var d = new OpenFolderDialog();
        return d.ShowDialog() == true ? d.FolderName : "";
    }

    /// <summary>A file; "" when cancelled.</summary>
    public static string PickFile(string filter)
    {
        var d = new OpenFileDialog { Filter = filter };
        return d.ShowDialog() == true ? d.FileName : "";
    }

    public static void Info(string msg, string title = "Aether") => MessageBox.Show(msg, title);

    public static bool Confirm(string msg, string title = "Aether") =>
        MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public static T Res<T>(string key) => (T)Application.Current.FindResource(key);

    /// <summary>
    /// Asks for a new password twice and saves it as a password file for the backend's
    /// --password-file; the file's path, or "" when cancelled.
    /// </summary>
    public static string CreatePasswordFile(Window? owner)
    {
        var pw = new PasswordBox();
        var again = new PasswordBox();
        var msg = Text("");
        msg.SetResourceReference(TextBlock.ForegroundProperty, "Err");
        var w = new Window
        {
            Title = Loc.Tx("Create a password"), Owner = owner, Width = 420, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
        };
        w.SetResourceReference(Window.BackgroundProperty, "Bg");
        string saved = "";
        var save = Btn(Loc.Tx("Save..."), () =>
        {
            if (pw.Password.Length == 0) { msg.Text = Loc.Tx("Type a password."); return; }
            if (pw.Password != again.Password) { msg.Text = Loc.Tx("The two entries do not match."); return; }
            var d = new SaveFileDialog { Filter = "Text (*.txt)|*.txt", FileName = "password.txt" };
            if (d.ShowDialog(w) != true) return;
            try { File.WriteAllText(d.FileName, pw.Password); saved = d.FileName; w.Close(); }
            catch (Exception ex) { msg.Text = Loc.Tf("Could not save: {0}", ex.Message); }
        }, primary: true);
        w.Content = new Border
        {
            Padding = new Thickness(20),
            Child = Col(Text(Loc.Tx("This is saved as a plain text file - keep it as safe as the backup it unlocks."), "Muted"),
                Field(Loc.Tx("Password"), pw), Field(Loc.Tx("Type it again"), again), msg,
                Row(save, Btn(Loc.Tx("Cancel"), w.Close, "Flat")))
        };
        w.ShowDialog();
        return saved;
    }
}
