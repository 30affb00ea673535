using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace Stelliberty.Desktop.Controls;

/// <summary>While IsEnabled, a press outside a text box takes the keyboard focus away from it.</summary>
public static class InputDefocusBehavior
{
    public static readonly AttachedProperty<bool> IsEnabledProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("IsEnabled", typeof(InputDefocusBehavior));

    static InputDefocusBehavior()
    {
        // The handler is added or removed on each change. It tunnels, so it sees a press before
        // any child can handle it.
        IsEnabledProperty.Changed.AddClassHandler<Control>((control, args) =>
        {
            if (args.GetNewValue<bool>())
                control.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
            else
                control.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
        });
    }

    public static bool GetIsEnabled(Control control) => control.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(Control control, bool value) => control.SetValue(IsEnabledProperty, value);

    private static void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // A press on or inside a TextBox keeps the focus there. A source that is not a Visual is
        // treated as outside.
        if (sender is not Control control || e.Source is Visual source && source.FindAncestorOfType<TextBox>(includeSelf: true) != null)
            return;
        // Focusing the top level takes the keyboard focus away from the text box.
        TopLevel.GetTopLevel(control)?.Focus();
    }
}
