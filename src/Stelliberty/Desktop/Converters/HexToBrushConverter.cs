using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Stelliberty.Desktop.Converters;

/// <summary>"#RRGGBB" (or any colour text) to a solid brush; anything else gives no brush.</summary>
public sealed class HexToBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string text && Color.TryParse(text.Trim(), out var color) ? new SolidColorBrush(color) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is ISolidColorBrush brush ? brush.Color.ToString() : null;
}
