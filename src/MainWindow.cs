/*
 * Builds the main window: a fixed navigation column, a host for the current page, and a toast
 * layer over that page. Build makes every page once through Create, plus one navigation button per
 * entry in Groups. Goto swaps the host's content to a page's view, marks its button and calls its
 * Refresh. A language change runs Build again and returns to the page that was showing, so any
 * state held inside the old page objects is lost. The search dialog filters the same Groups and
 * opens the chosen page through Goto.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Aether.Pages;
using Aether.Services;

namespace Aether;

/// <summary>
/// The main window: the navigation under its group headings, the page beside it, the page
/// search and the toasts. The pages are built once, and again in the new language when it changes.
/// </summary>
public class MainWindow : Window
{
    /// <summary>
    /// Key is what Create and Goto take, English is the fallback text for Loc.T, and Aliases holds
    /// the extra words handed to CommandSearch.Matches.
    /// </summary>
    record Entry(string Key, string English, string Aliases);

    // The page keys that Goto knows, under their headings; the English aliases let the page
    // search find a page by the usual words in any language.
    static readonly (string Key, string English, Entry[] Pages)[] Groups =
    [
        ("nav.group.protect", "PROTECT", [new("home", "Home", "start disks overview"), new("backup", "Back up", "backup image schedule protect"),
            new("files", "Back up files", "files folder archive pack"), new("automation", "Automation", "schedule automatic protect")]),
        ("nav.group.recover", "RECOVER", [new("restore", "Restore", "restore image write back"), new("clone", "Clone a disk", "clone copy disk"),
            new("recover", "Recover data", "recover lost partitions carve undelete")]),
        ("nav.group.rescue", "RESCUE", [new("rescue", "Rescue media", "rescue usb stick iso boot")]),
        ("nav.group.security", "SECURITY", [new("security", "Security", "malware yara defender virus scan posture")]),
        ("nav.group.manage", "MANAGE", [new("tools", "Tools", "verify consolidate retention drivers catalog"), new("activity", "Activity", "tasks progress queue history log"),
            new("help", "Help", "guide questions"), new("settings", "Settings", "theme accent language backend")]),
    ];

    /// <summary>
    /// Page objects by key, refilled by each Build; Goto reads from here, so it must be given a key
    /// listed in Groups.
    /// </summary>
    readonly Dictionary<string, IPage> _pages = new();
    /// <summary>
    /// Navigation buttons by key, so Goto can mark the current one and clear the rest.
    /// </summary>
    readonly Dictionary<string, Button> _nav = new();
    readonly StackPanel _navPanel = new();
    readonly ContentControl _host = new();
    /// <summary>
    /// The page on show, kept so the rebuild after a language change can bring it back.
    /// </summary>
    string _current = "home";

    public MainWindow()
    {
        Title = "Aether";
        Width = 1200; Height = 800; MinWidth = 900; MinHeight = 600;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // A resource reference rather than a brush, so a later ApplyTheme recolours the
        // background.
        SetResourceReference(BackgroundProperty, "Bg");

        var nav = new Border { Width = 240, BorderThickness = new Thickness(0, 0, 1, 0), Child = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(12, 16, 12, 16), Content = _navPanel } };
        nav.SetResourceReference(Border.BackgroundProperty, "Card");
        nav.SetResourceReference(Border.BorderBrushProperty, "Border");
        // The toast layer goes in the page's column and is added after the host, so it is drawn
        // over the page, at its bottom right.
        var toasts = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 20, 10) };
        Toast.Initialize(toasts);
        var grid = new Grid();
        // The navigation column takes its border's 240 width; the page column fills the rest.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.Children.Add(nav);
        Grid.SetColumn(_host, 1);
        grid.Children.Add(_host);
        Grid.SetColumn(toasts, 1);
        grid.Children.Add(toasts);
        Content = grid;

        // Any state other than "Success" gives the error toast, whatever the cause.
        App.Engine.Finished += t => Toast.Show(t.Label,
            t.State == "Success" ? Loc.Tx("Finished.") : Loc.Tx("Did not finish - see Activity for details."),
            t.State == "Success" ? ToastKind.Ok : ToastKind.Err);
        // Build discards the old pages and buttons and makes new ones in the new language; Goto
        // then shows the same key again on the new objects.
        Loc.Changed += () => { Build(); Goto(_current); };
        Build();
        Goto("home");
    }

    /// <summary>
    /// Any key not listed, "settings" included, gives the settings page.
    /// </summary>
    static IPage Create(string key) => key switch
    {
        "home" => new HomePage(), "backup" => new BackupPage(), "files" => new FilesPage(), "automation" => new AutomationPage(),
        "restore" => new RestorePage(), "clone" => new ClonePage(), "recover" => new RecoverPage(), "rescue" => new RescuePage(),
        "security" => new SecurityPage(), "tools" => new ToolsPage(), "activity" => new ActivityPage(), "help" => new HelpPage(),
        _ => new SettingsPage()
    };

    void Build()
    {
        // Everything is cleared first, because Build also runs on each language change and would
        // otherwise add a second set of buttons.
        _pages.Clear();
        _nav.Clear();
        _navPanel.Children.Clear();
        _navPanel.Children.Add(UI.Text("Aether", "H1", 22));
        var search = UI.Btn(Loc.T("cmd.button", "Search pages"), Search, "Flat");
        search.HorizontalAlignment = HorizontalAlignment.Stretch;
        _navPanel.Children.Add(search);
        foreach (var (key, english, entries) in Groups)
        {
            var heading = UI.Text(Loc.T(key, english), "Muted", 11);
            heading.Margin = new Thickness(8, 14, 0, 4);
            _navPanel.Children.Add(heading);
            foreach (var e in entries)
            {
                // Pages are created here in Groups order, so each Build makes fresh instances.
                _pages[e.Key] = Create(e.Key);
                // The lambda captures this entry's key, so each button opens its own page.
                var b = UI.Btn(Loc.T("nav." + e.Key, e.English), () => Goto(e.Key), "Flat");
                b.HorizontalAlignment = HorizontalAlignment.Stretch;
                b.HorizontalContentAlignment = HorizontalAlignment.Left;
                b.BorderThickness = new Thickness(0);
                b.Margin = new Thickness(0, 1, 0, 1);
                _nav[e.Key] = b;
                _navPanel.Children.Add(b);
            }
        }
    }

    /// <summary>Shows the page under this key, marks it in the navigation and refreshes it.</summary>
    public void Goto(string key)
    {
        _current = key;
        // The current button's background follows the "Border" theme key; every other button gets
        // a fixed transparent brush, which replaces any earlier reference.
        foreach (var (k, b) in _nav)
            if (k == key) b.SetResourceReference(BackgroundProperty, "Border");
            else b.Background = Brushes.Transparent;
        _host.Content = _pages[key].View;
        // Refresh runs on every visit, not just the first.
        _pages[key].Refresh();
    }

    /// <summary>The page search: type, move with the arrow keys, open with Enter.</summary>
    void Search()
    {
        var box = new TextBox { FontSize = 15, Padding = new Thickness(4) };
        var list = new ListBox { Height = 300, Margin = new Thickness(0, 8, 0, 0) };
        var empty = UI.Text(Loc.T("cmd.empty", "No matching pages"), "Muted");
        var w = new Window
        {
            Title = Loc.T("cmd.title", "Open a page"), Owner = this, Width = 460, SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new Border
            {
                Padding = new Thickness(16),
                Child = UI.Col(UI.Field(Loc.T("cmd.search", "Search pages"), box), list, empty,
                    UI.Text(Loc.T("cmd.hint", "↑ ↓ to move · Enter to open · Esc to close"), "Muted", 11))
            }
        };
        w.SetResourceReference(BackgroundProperty, "Bg");
        // Rebuilds the list on each keystroke from all pages, matching the typed text against the
        // translated title, the key and the English aliases, then selects the first match so that
        // Enter opens it.
        void Filter()
        {
            list.Items.Clear();
            foreach (var e in Groups.SelectMany(g => g.Pages))
            {
                var title = Loc.T("nav." + e.Key, e.English);
                if (CommandSearch.Matches(box.Text, title, e.Key, e.Aliases)) list.Items.Add(new ListBoxItem { Content = title, Tag = e.Key });
            }
            if (list.Items.Count > 0) list.SelectedIndex = 0;
            // The empty-state line shows only when nothing matches.
            empty.Visibility = list.Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        void Open()
        {
            // Does nothing when there is no selection, as when the list is empty.
            if (list.SelectedItem is not ListBoxItem { Tag: string key }) return;
            w.Close();
            Goto(key);
        }
        box.TextChanged += (_, _) => Filter();
        list.MouseDoubleClick += (_, _) => Open();
        // A preview event on the window sees the key before the focused text box does, so the
        // arrow keys move the list's selection while typing carries on in the box.
        w.PreviewKeyDown += (_, e) =>
        {
            // Down stops at the last item and Up at the first; with three items the index stays
            // between 0 and 2.
            if (e.Key == Key.Escape) w.Close();
            else if (e.Key == Key.Enter) Open();
            else if (e.Key == Key.Down && list.SelectedIndex < list.Items.Count - 1) list.SelectedIndex++;
            else if (e.Key == Key.Up && list.SelectedIndex > 0) list.SelectedIndex--;
            else return;
            // Keys other than these four return before this line and reach the text box unchanged.
            e.Handled = true;
        };
        // Focus is set once the window has loaded, so typing can start at once.
        w.Loaded += (_, _) => box.Focus();
        // The list is filled once before the dialog opens, because TextChanged fires only on
        // edits.
        Filter();
        // Modal: Search returns only after the dialog closes.
        w.ShowDialog();
    }
}
