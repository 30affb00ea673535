// Stand-in for the IconPacks.Avalonia.MingCuteIcons package, which the registry does not serve.
// It keeps the control and the kind names the program uses; every icon draws as a blank
// placeholder of the control's size.
using Avalonia;
using Avalonia.Controls.Primitives;

namespace IconPacks.Avalonia.MingCuteIcons;

public enum PackIconMingCuteIconsKind
{
    None,
    BoxEmptyLine,
    Close,
    CloseFill,
    CloseLine,
    ConnectionLine,
    CpuLine,
    DeleteLine,
    FilterClean,
    GithubLine,
    InformationLine,
    LoadingFill,
    PaletteLine,
    PauseLine,
    PlayLine,
    Refresh,
    Refresh3,
    Refresh4Line,
    RefreshLine,
    RightLine,
    Search,
    Search3Line,
    ServerLine,
    StorageLine,
    TelegramLine,
    ToggleRightLine,
    TranslateLine,
}

public class PackIconMingCuteIcons : TemplatedControl
{
    public static readonly StyledProperty<PackIconMingCuteIconsKind> KindProperty =
        AvaloniaProperty.Register<PackIconMingCuteIcons, PackIconMingCuteIconsKind>(nameof(Kind));

    public PackIconMingCuteIconsKind Kind
    {
        get => GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize) =>
        new(double.IsNaN(Width) ? 16 : Width, double.IsNaN(Height) ? 16 : Height);
}
