using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aether.Services;

namespace Aether;

/// <summary>
/// The program: settings, language and theme, the one TaskEngine, and the main window - or,
/// with --selftest, the selftest in place of the window, its failures deciding the exit code.
/// </summary>
public class App : Application
{
    public static TaskEngine Engine { get; private set; } = null!;
    public static MainWindow Shell { get; private set; } = null!;
    public static Settings Cfg { get; private set; } = null!;

    [STAThread]
    public static int Main(string[] args)
    {
        var app = new App();
        Cfg = Settings.Load();
        Loc.Set(Cfg.Language);
        ApplyTheme(Cfg.Theme, Cfg.Accent);
        // Created here, on the UI thread, whose dispatcher it captures.
        Engine = new TaskEngine();
        // Started inside the dispatcher's loop, so the pages' awaits come back to the UI thread.
        app.Startup += async (_, _) =>
        {
            if (!args.Contains("--selftest")) { Shell = new MainWindow(); Shell.Show(); return; }
            await Selftest.Run();
            app.Shutdown(Selftest.Failures == 0 ? 0 : 1);
        };
        return app.Run();
    }

    /// <summary>
    /// Puts the Dark or Light palette and the accent into the application resources; pages
    /// refer to these keys, so they change colour at once.
    /// </summary>
    public static void ApplyTheme(string theme, string accent)
    {
        bool light = theme == "Light";
        var r = Current.Resources;
        // Recolours the brush already under the key, so a page that took the brush itself follows too.
        void Set(object key, string hex)
        {
            var c = (Color)ColorConverter.ConvertFromString(hex);
            if (r[key] is SolidColorBrush b) b.Color = c; else r[key] = new SolidColorBrush(c);
        }
        Set("Bg", light ? "#F3F4F6" : "#111827");
        Set("Card", light ? "#FFFFFF" : "#1F2937");
        Set("Border", light ? "#D1D5DB" : "#374151");
        Set("Text", light ? "#111827" : "#F3F4F6");
        Set("Muted", light ? "#6B7280" : "#9CA3AF");
        Set("Ok", "#10B981");
        Set("Warn", "#F59E0B");
        Set("Err", "#EF4444");
        Set("SecProtect", "#3B82F6");
        Set("SecRecover", "#10B981");
        Set("SecSecurity", "#EF4444");
        Set("SecManage", "#8B5CF6");
        // An accent that is not a colour falls back to the first swatch.
        try { Set("Accent", accent); } catch { Set("Accent", "#3B82F6"); }
        // Check boxes and radio buttons sit straight on the themed cards, so they take the theme's
        // text colour; text boxes, lists and drop-downs keep their standard light faces and dark text.
        foreach (var type in new[] { typeof(CheckBox), typeof(RadioButton) })
            if (!r.Contains(type)) r[type] = new Style(type) { Setters = { new Setter(Control.ForegroundProperty, new DynamicResourceExtension("Text")) } };
        if (!r.Contains("Choice"))
        {
            // The disk choices: a themed radio button, with room for the disk's details.
            var choice = new Style(typeof(RadioButton), (Style)r[typeof(RadioButton)]);
            choice.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 0, 0, 0)));
            choice.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Top));
            r["Choice"] = choice;
        }
    }
}
