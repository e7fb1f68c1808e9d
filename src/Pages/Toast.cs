/*
 * Shows short notification cards in a host panel supplied once through Initialize. Until then,
 * Show does nothing. Each call builds a card on the host's dispatcher, then fades and slides it in
 * over 220 ms. A one-shot timer then fades it out over 280 ms and removes it, and a click removes
 * it at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Aether.Services;

namespace Aether.Pages;

/// <summary>Sliding toast notifications on the bottom right.</summary>
public static class Toast
{
    static Panel _host;

    public static void Initialize(Panel host) { _host = host; }

    public static void Show(string title, string message, ToastKind kind = ToastKind.Info, int seconds = 5)
    {
        if (_host == null) return;
        // Invoke runs the build on the host's UI thread, so Show can be called from other threads.
        // The caller waits until the card is added.
        _host.Dispatcher.Invoke(() =>
        {
            // The card starts transparent and shifted 40 px to the right, which are the start
            // values the entry animations below move from.
            var card = new Border
            {
                Width = 320, CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 11, 14, 11),
                Margin = new Thickness(0, 0, 0, 10), Opacity = 0,
                RenderTransform = new TranslateTransform(40, 0),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 16, ShadowDepth = 3, Opacity = 0.4 }
            };
            card.SetResourceReference(Border.BackgroundProperty, "Card");
            // The resource reference keeps the border following the theme brush for the kind.
            // KindColor maps Info and any unlisted kind to Accent.
            card.SetResourceReference(Border.BorderBrushProperty, KindColor(kind));
            card.BorderThickness = new Thickness(1);
            var g = new Grid();
            g.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new());
            var dot = new Border { Width = 10, Height = 10, CornerRadius = new CornerRadius(5), Margin = new Thickness(0, 4, 10, 0), VerticalAlignment = VerticalAlignment.Top };
            dot.SetResourceReference(Border.BackgroundProperty, KindColor(kind));
            g.Children.Add(dot);
            var txt = new StackPanel();
            Grid.SetColumn(txt, 1);
            txt.Children.Add(UI.Text(title, "H2", 13));
            var body = UI.Text(message, "Muted", 12); body.Margin = new Thickness(0, 2, 0, 0); txt.Children.Add(body);
            g.Children.Add(txt);
            card.Child = g;
            _host.Children.Add(card);
            var tt = (TranslateTransform)card.RenderTransform;
            card.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));
            tt.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(40, 0, TimeSpan.FromMilliseconds(220)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (_, _) =>
            {
                // The timer is stopped on its first tick, so the fade-out runs only once.
                timer.Stop();
                var fade = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(280));
                // The card leaves the panel only after the fade finishes, so it does not vanish
                // mid-animation.
                fade.Completed += (_, _) => _host.Children.Remove(card);
                card.BeginAnimation(UIElement.OpacityProperty, fade);
            };
            timer.Start();
            // A click stops the timer first, so no fade starts later on a card that has already
            // been removed.
            card.MouseLeftButtonUp += (_, _) => { timer.Stop(); _host.Children.Remove(card); };
        });
    }

    static string KindColor(ToastKind k) => k switch { ToastKind.Ok => "Ok", ToastKind.Warn => "Warn", ToastKind.Err => "Err", _ => "Accent" };
}
