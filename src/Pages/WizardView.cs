using System.Windows;
using System.Windows.Controls;
using Aether.Services;

namespace Aether.Pages;

/// <summary>
/// A page that walks through steps: the step titles with the current one marked, its text and
/// content, a message line, and Back / Next. Next runs the step's check and then the next step's
/// enter; on the last step the finish button takes Next's place.
/// </summary>
public class WizardView : ContentControl
{
    readonly IReadOnlyList<Step> _steps;
    readonly Action _finish;
    readonly StackPanel _titles = new() { Orientation = Orientation.Horizontal };
    readonly TextBlock _text = UI.Text("", "Muted");
    readonly ContentControl _content = new() { Margin = new Thickness(0, 10, 0, 0) };
    readonly TextBlock _msg = UI.Text("");
    readonly Button _back, _next, _done;
    int _at;

    public WizardView(string title, string subtitle, string glyph, string section, IReadOnlyList<Step> steps,
        string finishText, Action onFinish, string? finishKind = null)
    {
        _steps = steps;
        _finish = onFinish;
        var (root, body) = UI.Page(title, subtitle, glyph, section);
        _msg.SetResourceReference(TextBlock.ForegroundProperty, "Err");
        _back = UI.Btn(Loc.T("btn.back", "Back"), () => Show(_at - 1), "Flat");
        _next = UI.Btn(Loc.T("btn.next", "Next"), Next);
        _done = UI.Btn(finishText, Next, finishKind);
        foreach (var e in new UIElement[] { _titles, _text, _content, _msg, UI.Row(_back, _next, _done) }) body.Children.Add(e);
        Content = root;
        Show(0);
    }

    void Next()
    {
        var why = _steps[_at].Check?.Invoke();
        if (why != null) { _msg.Text = why; return; }
        if (_at == _steps.Count - 1) { _finish(); return; }
        _steps[_at + 1].Enter?.Invoke();
        Show(_at + 1);
    }

    /// <summary>Back to the first step, as after a finish.</summary>
    public void Restart() => Show(0);

    void Show(int i)
    {
        _at = i;
        _msg.Text = "";
        _titles.Children.Clear();
        for (int k = 0; k < _steps.Count; k++)
        {
            var t = UI.Text($"{k + 1}  {_steps[k].Title}", k == i ? "H2" : "Muted", 14);
            t.Margin = new Thickness(0, 0, 24, 10);
            if (k == i) t.SetResourceReference(TextBlock.ForegroundProperty, "Accent");
            _titles.Children.Add(t);
        }
        _text.Text = _steps[i].Text;
        _content.Content = _steps[i].Content;
        bool last = i == _steps.Count - 1;
        _back.Visibility = i > 0 ? Visibility.Visible : Visibility.Collapsed;
        _next.Visibility = last ? Visibility.Collapsed : Visibility.Visible;
        _done.Visibility = last ? Visibility.Visible : Visibility.Collapsed;
    }
}
