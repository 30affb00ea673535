using System;
using Avalonia.Data;

namespace Stelliberty.Desktop.Localization;

/// <summary>
/// {loc:Loc Key}: a one-way binding to the key's text in the current language. It needs no
/// service, so code may call ProvideValue(null!).
/// </summary>
public sealed class LocExtension(string key)
{
    public string Key { get; } = key;

    public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
        new Binding(nameof(Localizer.Entry.Value)) { Source = Localizer.Instance.GetEntry(Key), Mode = BindingMode.OneWay };
}
