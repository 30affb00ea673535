using System;
using Avalonia;
using Avalonia.Controls;

namespace Stelliberty.Desktop.Controls;

/// <summary>
/// Lays its children out in rows of equal-width cells: as many columns of at least MinItemWidth
/// as fit the width, each row ItemHeight tall, with the given spacing and outer padding.
/// </summary>
public class VirtualizingWrapPanel : Panel
{
    public static readonly StyledProperty<double> MinItemWidthProperty =
        AvaloniaProperty.Register<VirtualizingWrapPanel, double>(nameof(MinItemWidth), 200d);
    public static readonly StyledProperty<double> ItemHeightProperty =
        AvaloniaProperty.Register<VirtualizingWrapPanel, double>(nameof(ItemHeight), 100d);
    public static readonly StyledProperty<double> ColumnSpacingProperty =
        AvaloniaProperty.Register<VirtualizingWrapPanel, double>(nameof(ColumnSpacing));
    public static readonly StyledProperty<double> RowSpacingProperty =
        AvaloniaProperty.Register<VirtualizingWrapPanel, double>(nameof(RowSpacing));
    public static readonly StyledProperty<double> EdgePaddingProperty =
        AvaloniaProperty.Register<VirtualizingWrapPanel, double>(nameof(EdgePadding));

    static VirtualizingWrapPanel()
    {
        AffectsMeasure<VirtualizingWrapPanel>(MinItemWidthProperty, ItemHeightProperty, ColumnSpacingProperty,
            RowSpacingProperty, EdgePaddingProperty);
    }

    public double MinItemWidth { get => GetValue(MinItemWidthProperty); set => SetValue(MinItemWidthProperty, value); }
    public double ItemHeight { get => GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
    public double ColumnSpacing { get => GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
    public double RowSpacing { get => GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
    public double EdgePadding { get => GetValue(EdgePaddingProperty); set => SetValue(EdgePaddingProperty, value); }

    private (int Columns, double ItemWidth) Columns(double width)
    {
        var inner = double.IsInfinity(width) ? MinItemWidth : Math.Max(0, width - 2 * EdgePadding);
        var columns = Math.Max(1, (int)((inner + ColumnSpacing) / (MinItemWidth + ColumnSpacing)));
        return (columns, Math.Max(0, (inner - (columns - 1) * ColumnSpacing) / columns));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var (columns, itemWidth) = Columns(availableSize.Width);
        foreach (var child in Children)
            child.Measure(new Size(itemWidth, ItemHeight));
        var rows = (Children.Count + columns - 1) / columns;
        var height = rows == 0 ? 0 : rows * ItemHeight + (rows - 1) * RowSpacing + 2 * EdgePadding;
        var width = double.IsInfinity(availableSize.Width) ? columns * itemWidth + 2 * EdgePadding : availableSize.Width;
        return new Size(width, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var (columns, itemWidth) = Columns(finalSize.Width);
        for (var i = 0; i < Children.Count; i++)
        {
            var x = EdgePadding + i % columns * (itemWidth + ColumnSpacing);
            var y = EdgePadding + i / columns * (ItemHeight + RowSpacing);
            Children[i].Arrange(new Rect(x, y, itemWidth, ItemHeight));
        }
        return finalSize;
    }
}
