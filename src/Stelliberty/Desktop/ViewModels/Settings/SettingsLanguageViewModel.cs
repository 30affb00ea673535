/*
 * Backs the Language page as a selection list. The selected option is looked up from the stored
 * preference. Choosing a different option writes it to the preferences, saves them, and switches
 * the localizer at once.
 */
using System.Collections.Generic;
using System.Linq;
using Stelliberty.Desktop.Localization;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop.ViewModels.Settings;

/// <summary>The Language page: the language of every text, switched at once and kept in the preferences.</summary>
public sealed class SettingsLanguageViewModel : SettingsSection
{
    public SettingsLanguageViewModel(SettingsViewModel owner) : base(owner)
    {
        LanguageSection = new PageSection(owner, "language", "Settings.Page.language");
    }

    public PageSection LanguageSection { get; }

    /// <summary>
    /// Returning itself lets a binding path that begins with "Language." resolve when this object
    /// is the DataContext.
    /// </summary>
    public SettingsLanguageViewModel Language => this;

    public string Title => L("Settings.Language.Title");

    public IReadOnlyList<ISelectionOption> Options { get; } = SelectionOption.List("Settings.Language.", Localizer.Languages);

    public ISelectionOption? SelectedOption
    {
        // Gives null when the stored language matches none of the options, leaving nothing
        // selected.
        get => Options.FirstOrDefault(o => o.Value == P.Language);
        set
        {
            // A null choice or the language already in use returns early, so no redundant save or
            // language switch happens.
            if (value == null || value.Value == P.Language)
                return;
            P.Language = value.Value;
            P.Save();
            Localizer.Instance.SetLanguage(value.Value);
        }
    }
}
