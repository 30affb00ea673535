using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Stelliberty.Desktop.Localization;

namespace Stelliberty.Presentation.ViewModels;

/// <summary>A view model whose labels come from the string tables and follow the language.</summary>
public abstract class ViewModelBase : ObservableObject
{
    protected ViewModelBase()
    {
        Localizer.Instance.LanguageChanged += () =>
        {
            OnLanguageChanged();
            OnPropertyChanged(string.Empty);
        };
    }

    protected static string L(string key) => Localizer.Instance[key];

    protected virtual void OnLanguageChanged()
    {
    }
}

/// <summary>One choice of a combo box: a value and its label in the current language.</summary>
public interface ISelectionOption
{
    string Value { get; }

    string DisplayName { get; }
}

public sealed class SelectionOption(string value, string labelKey) : ViewModelBase, ISelectionOption
{
    public string Value { get; } = value;

    public string DisplayName => Localizer.Instance[labelKey];

    public override string ToString() => DisplayName;

    public static List<ISelectionOption> List(string keyPrefix, params string[] values)
    {
        var options = new List<ISelectionOption>();
        foreach (var value in values)
            options.Add(new SelectionOption(value, keyPrefix + value));
        return options;
    }
}
