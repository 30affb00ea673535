using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace Stelliberty.Desktop.Controls;

/// <summary>The dialog card: a surface of PanelWidth that holds DialogContent while IsOpen.</summary>
public class DialogPanel : ContentControl
{
    public static readonly StyledProperty<double> PanelWidthProperty =
        AvaloniaProperty.Register<DialogPanel, double>(nameof(PanelWidth), 480d);
    public static readonly StyledProperty<Thickness> ContentPaddingProperty =
        AvaloniaProperty.Register<DialogPanel, Thickness>(nameof(ContentPadding));
    public static readonly StyledProperty<object?> DialogContentProperty =
        AvaloniaProperty.Register<DialogPanel, object?>(nameof(DialogContent));
    public static readonly StyledProperty<bool> IsOpenProperty =
        AvaloniaProperty.Register<DialogPanel, bool>(nameof(IsOpen));

    public double PanelWidth { get => GetValue(PanelWidthProperty); set => SetValue(PanelWidthProperty, value); }
    public Thickness ContentPadding { get => GetValue(ContentPaddingProperty); set => SetValue(ContentPaddingProperty, value); }
    public object? DialogContent { get => GetValue(DialogContentProperty); set => SetValue(DialogContentProperty, value); }
    public bool IsOpen { get => GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

    public DialogPanel()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        var surface = new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(1) };
        // Brushes come from resource lookups, so they follow theme changes.
        surface.Bind(Border.BackgroundProperty, surface.GetResourceObservable("AppDialogSurfaceBrush"));
        surface.Bind(Border.BorderBrushProperty, surface.GetResourceObservable("AppBorderBrush"));
        surface.Bind(Border.BoxShadowProperty, surface.GetResourceObservable("AppDialogShadow"));
        surface.Bind(Border.PaddingProperty, this.GetObservable(ContentPaddingProperty));
        // Outside content goes in through DialogContent. Content holds the surface, and setting it
        // would replace the card.
        surface.Bind(Border.ChildProperty, this.GetObservable(DialogContentProperty));
        Content = surface;
        // Width follows PanelWidth, 480 by default.
        this.GetObservable(PanelWidthProperty).Subscribe(new Observer<double>(width => Width = width));
        // A closed panel is invisible and takes no room in layout.
        this.GetObservable(IsOpenProperty).Subscribe(new Observer<bool>(open => IsVisible = open));
    }
}

/// <summary>
/// Completion and errors are ignored; only new values are passed on.
/// </summary>
internal sealed class Observer<T>(System.Action<T> onNext) : System.IObserver<T>
{
    public void OnCompleted() { }
    public void OnError(System.Exception error) { }
    public void OnNext(T value) => onNext(value);
}
