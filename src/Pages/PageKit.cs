using System.Windows;

namespace Aether.Pages;

/// <summary>A page of the main window: its view, and Refresh, called each time it is shown.</summary>
public interface IPage
{
    FrameworkElement View { get; }
    void Refresh();
}

public enum ToastKind { Info, Ok, Warn, Err }

/// <summary>
/// One step of a WizardView. Check returns null when the wizard may go on, else the message
/// that says why not; Enter runs when Next brings the step up.
/// </summary>
public record Step(string Title, string Text, FrameworkElement Content, Func<string?>? Check, Action? Enter = null);
