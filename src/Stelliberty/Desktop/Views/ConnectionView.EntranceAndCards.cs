/*
 * Builds the connection page's cards in code and plays its entrance fade.
 * PlayEntranceAnimationAsync hides its controls, then fades them in batch by batch, with the
 * controls in each batch running together. BuildConnectionRow assembles one card. The card's text
 * binds to properties of its own connection item, while its two buttons reach page-level commands
 * through the enclosing ConnectionView and pass the item's Id. Small static helpers share the
 * label, value-styling and theme-brush setup across rows and stats. Render recalculates column
 * widths from the live width while the detail dialog is open.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Automation;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using IconPacks.Avalonia.MingCuteIcons;
using Stelliberty.Desktop.Localization;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop.Views;

/// <summary>
/// 连接列表主页面。
/// </summary>
public sealed partial class ConnectionView : UserControl
{
    /// <summary>
    /// Base rendering runs first. Then, on each render pass while a ConnectionViewModel reports its
    /// detail dialog open, the current width goes to RecalculateColumnMaxWidths, so the columns
    /// follow resizes. Otherwise nothing extra happens.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        base.Render(context);

        if (DataContext is ConnectionViewModel vm)
        {
            if (vm.IsDetailDialogOpen)
            {
                vm.RecalculateColumnMaxWidths(Bounds.Width);
            }
        }
    }

    public async Task PlayEntranceAnimationAsync()
    {
        // Batches play in array order: the background icon alone, then the three cards and the
        // list scroller together. Null entries are skipped here and in the loops below.
        var batches = new[]
        {
            new Control?[]
            {
                BackgroundIcon,
            },
            new Control?[]
            {
                SummaryCard,
                UploadCard,
                DownloadCard,
                ConnectionListScroller,
            },
        };

        // Every batch is set to opacity 0 before the first one plays, so a later batch stays hidden
        // while earlier batches are still playing.
        foreach (var control in batches.SelectMany(batch => batch).Where(control => control != null))
        {
            control!.Opacity = 0;
        }

        foreach (var batch in batches)
        {
            var controls = batch
                .Where(control => control != null)
                .Select(control => control!)
                .ToArray();

            // Awaiting WhenAll means the next batch starts only after every control in this batch
            // has finished. With two batches of 300 ms, the whole entrance takes about 600 ms. A
            // batch left empty after null filtering completes at once.
            await Task.WhenAll(
                Enumerable.Select(controls, control => AnimateOpacityAsync(control, 0, 1, TimeSpan.FromMilliseconds(300)))
            );
        }
    }

    private static Task AnimateOpacityAsync(
        Control control,
        double from,
        double to,
        TimeSpan duration
    )
    {
        // Two key frames run opacity from the from value to the to value with a quadratic
        // ease-out. FillMode.Forward holds the end value after the run. Without it, the control
        // would drop back to the opacity 0 set before the entrance began.
        var animation = new Animation
        {
            Duration = duration,
            Easing = new QuadraticEaseOut(),
            FillMode = FillMode.Forward,
            Children =
            {
                new KeyFrame
                {
                    Cue = new Cue(0),
                    Setters =
                    {
                        new Setter(Visual.OpacityProperty, from),
                    },
                },
                new KeyFrame
                {
                    Cue = new Cue(1),
                    Setters =
                    {
                        new Setter(Visual.OpacityProperty, to),
                    },
                },
            },
        };

        return animation.RunAsync(control);
    }

    /// <summary>
    /// 构建单个连接卡片。
    /// </summary>
    private Border BuildConnectionRow(IServiceProvider? serviceProvider)
    {
        // This button covers the whole card and runs ShowDetailCommand with the item's Id. Clicks
        // on the card's text reach it because the content grid above it has hit testing turned
        // off.
        var hitArea = new Button
        {
            Classes = { "card-hit-area" },
            [!AutomationProperties.AutomationIdProperty] = new Binding("CardAutomationId"),
            [!Button.CommandProperty] = CreatePageCommandBinding("ShowDetailCommand"),
            [!Button.CommandParameterProperty] = new Binding("Id"),
        };

        var hostText = new TextBlock
        {
            [Grid.ColumnProperty] = 1,
            [!TextBlock.TextProperty] = new Binding("HostText"),
            FontWeight = FontWeight.SemiBold,
            FontSize = 14,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        SetForegroundResource(hostText, "AppTextPrimaryBrush");

        // The columns are Auto for the network pill, star for the ellipsis-trimmed host and a
        // fixed 36. The fixed column keeps the host clear of the close button, which is overlaid
        // at the card's top-right corner.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,36"),
            ColumnSpacing = 10,
            Children =
            {
                new Border
                {
                    Classes = { "list-pill" },
                    [!Control.TagProperty] = new Binding("NetworkTag"),
                    Child = new TextBlock
                    {
                        [!AutomationProperties.AutomationIdProperty] = new Binding("NetworkAutomationId"),
                        [!TextBlock.TextProperty] = new Binding("NetworkText"),
                    },
                },
                hostText,
            },
        };

        var processText = new TextBlock { [!TextBlock.TextProperty] = new Binding("ProcessText") };
        SetForegroundResource(processText, "AppTextSecondaryBrush");

        var ruleText = new TextBlock { [!TextBlock.TextProperty] = new Binding("RuleText") };
        SetForegroundResource(ruleText, "AppTextSecondaryBrush");

        var chainText = new TextBlock
        {
            [!AutomationProperties.AutomationIdProperty] = new Binding("ChainAutomationId"),
            [!TextBlock.TextProperty] = new Binding("ChainText"),
        };
        SetForegroundResource(chainText, "AppAccentBrush");

        // Each detail row gives its label a fixed 72-wide column, so the process, rule and chain
        // values line up across the three rows.
        var details = new Grid
        {
            [Grid.RowProperty] = 1,
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            RowSpacing = 7,
            Children =
            {
                CreateDetailRow(0, "Connections.Card.Process", processText),
                CreateDetailRow(1, "Connections.Card.Rule", ruleText),
                CreateDetailRow(2, "Connections.Card.Chain", chainText),
            },
        };

        var uploadText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("UploadText"),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };

        var downloadText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("DownloadText"),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };

        // Consolas is a monospaced font, so each digit of the changing duration takes the same
        // width.
        var durationText = new TextBlock
        {
            [!AutomationProperties.AutomationIdProperty] = new Binding("DurationAutomationId"),
            [!TextBlock.TextProperty] = new Binding("DurationText"),
            FontFamily = new FontFamily("Consolas"),
        };

        var downloadStat = CreateMiniStat("Common.Download", downloadText);
        Grid.SetColumn(downloadStat, 1);

        var durationStat = CreateMiniStat("Connections.Card.Duration", durationText);
        Grid.SetColumn(durationStat, 2);
        // The stats columns are star, star and Auto. Upload and download split the leftover width
        // equally. The duration column sizes to its content but never narrower than 82.
        durationStat.MinWidth = 82;

        var stats = new Grid
        {
            [Grid.RowProperty] = 2,
            ColumnDefinitions = new ColumnDefinitions("*,*,Auto"),
            ColumnSpacing = 8,
            Children =
            {
                CreateMiniStat("Common.Upload", uploadText),
                downloadStat,
                durationStat,
            },
        };

        // The close button comes after the content in the card's grid, so it sits on top of the
        // hit area and takes its own clicks. It runs CloseConnectionCommand with the same Id.
        var closeButton = new Button
        {
            Classes = { "toolbar-icon" },
            Width = 28,
            Height = 28,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 16, 16, 0),
            [!AutomationProperties.AutomationIdProperty] = new Binding("CloseAutomationId"),
            [!Button.CommandProperty] = CreatePageCommandBinding("CloseConnectionCommand"),
            [!Button.CommandParameterProperty] = new Binding("Id"),
            Content = new PackIconMingCuteIcons
            {
                Classes = { "icon" },
                Width = 12,
                Height = 12,
                Kind = PackIconMingCuteIconsKind.CloseLine,
            },
        };

        // All three layers share one cell of a grid with no rows or columns: the hit area, the
        // non-interactive content and the close button. Later children draw above earlier ones.
        return new Border
        {
            Classes = { "surface-card" },
            Child = new Grid
            {
                Children =
                {
                    hitArea,
                    new Grid
                    {
                        Margin = new Thickness(16),
                        RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                        RowSpacing = 12,
                        IsHitTestVisible = false,
                        Children = { header, details, stats },
                    },
                    closeButton,
                },
            },
        };
    }

    private static Binding CreatePageCommandBinding(string commandName)
    {
        // This binds to the page's DataContext through the page itself, so every card reaches the
        // same page command, because a card's own DataContext is the connection item, not the page
        // view model. The card's Id goes in as the CommandParameter.
        return new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ConnectionView) },
        };
    }

    /// <summary>
    /// Sets the given value block's column, font size and trimming in place, so each call needs its
    /// own TextBlock. The row index goes on the returned grid, not on the value.
    /// </summary>
    private static Grid CreateDetailRow(int row, string labelKey, TextBlock value)
    {
        var label = CreateMetricLabel(labelKey);
        label.VerticalAlignment = VerticalAlignment.Center;

        Grid.SetColumn(value, 1);
        value.FontSize = 12;
        value.TextTrimming = TextTrimming.CharacterEllipsis;

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("72,*"),
            ColumnSpacing = 8,
            Children = { label, value },
        };
        Grid.SetRow(grid, row);
        return grid;
    }

    /// <summary>
    /// Restyles the given value block in place and binds its foreground to the primary text brush.
    /// A foreground set on it earlier is replaced.
    /// </summary>
    private static Border CreateMiniStat(string labelKey, TextBlock value)
    {
        value.FontSize = 12;
        value.FontWeight = FontWeight.SemiBold;
        SetForegroundResource(value, "AppTextPrimaryBrush");

        return new Border
        {
            Classes = { "list-mini-stat" },
            Child = new StackPanel
            {
                Spacing = 2,
                Children = { CreateMetricLabel(labelKey), value },
            },
        };
    }

    private static TextBlock CreateMetricLabel(string key)
    {
        var label = new TextBlock { Classes = { "metric-label" } };
        // The extension's provided value is bound to Text rather than assigned once, so the label
        // follows changes to the localized string for this key.
        label.Bind(TextBlock.TextProperty, new LocExtension(key).ProvideValue(null!));
        return label;
    }

    private static void SetForegroundResource(TextBlock textBlock, string resourceKey)
    {
        // Binding to the resource observable, instead of reading the brush once, lets the
        // foreground update whenever the resource under this key changes, for example on a theme
        // switch.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable(resourceKey));
    }

    private void InitializeComponent()
    {
        Build(null, this);
    }
}
