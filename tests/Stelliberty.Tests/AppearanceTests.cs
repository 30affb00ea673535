/*
 * Tests that theme mode, accent colour and language settings take effect on the running app at
 * once and are restored from the stored settings when services are built again, plus the rule for
 * which accent texts count as hex colours. Each fact builds its app on an empty data folder of its
 * own, so no settings from an earlier test are read back.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using Stelliberty.Application.Settings;
using Stelliberty.Desktop.Localization;
using Stelliberty.Presentation.ViewModels;
using Xunit;

namespace Stelliberty.Tests;

public class AppearanceTests
{
    /// <summary>
    /// Pointing DataFolder.Path at a new temporary folder before CreateServices makes the services
    /// read and write a settings file that no other test has touched.
    /// </summary>
    private static Desktop.App FreshApp()
    {
        DataFolder.Path = Directory.CreateTempSubdirectory("stelliberty-").FullName;
        var app = TestApp.Started();
        app.CreateServices();
        return app;
    }

    /// <summary>
    /// The cast expects AppAccentBrush to hold a solid colour brush, so it throws if any other
    /// brush is stored there.
    /// </summary>
    private static Color Accent(Desktop.App app) => ((ISolidColorBrush)app.Resources["AppAccentBrush"]!).Color;

    [AvaloniaFact]
    public void Theme_mode_and_accent_apply_at_once_and_at_the_next_start()
    {
        var app = FreshApp();
        var theme = app.Settings!.Theme;
        theme.SelectedThemeMode = theme.ThemeModeOptions.Single(o => o.Value == "Dark");
        Assert.Equal(ThemeVariant.Dark, app.RequestedThemeVariant);
        theme.SelectedAccentMode = theme.AccentModeOptions.Single(o => o.Value == "Violet");
        Assert.Equal(Color.Parse("#8B5CF6"), Accent(app));

        theme.SelectedAccentMode = theme.AccentModeOptions.Single(o => o.Value == "Custom");
        Assert.True(theme.IsCustomAccent);
        theme.EditCustomAccentCommand.Execute(null);
        // "Z" is not a hex digit, so saving is refused: the editor stays open and AccentError is
        // filled, while the applied accent is unchanged.
        theme.AccentDraft = "#12AB3Z";
        theme.SaveCustomAccentCommand.Execute(null);
        Assert.True(theme.IsEditingAccent);
        Assert.NotEmpty(theme.AccentError);
        theme.AccentDraft = "#12ab34";
        theme.SaveCustomAccentCommand.Execute(null);
        Assert.False(theme.IsEditingAccent);
        Assert.Equal(Color.Parse("#12AB34"), Accent(app));
        theme.SelectedThemeMode = theme.ThemeModeOptions.Single(o => o.Value == "Light");

        // Overwriting the variant and the brush before CreateServices proves that the values
        // checked next come from the stored settings and not from what was left on the app.
        app.RequestedThemeVariant = ThemeVariant.Default;
        app.Resources["AppAccentBrush"] = Brushes.Black;
        app.CreateServices();
        Assert.Equal(ThemeVariant.Light, app.RequestedThemeVariant);
        Assert.Equal(Color.Parse("#12AB34"), Accent(app));
        Assert.Equal("#12AB34", app.Settings.Theme.CustomAccentHex);
    }

    [AvaloniaFact]
    public void Language_switches_every_text_at_once_and_is_kept()
    {
        var app = FreshApp();
        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new LocExtension("Nav.Home").ProvideValue(null!));
        var window = new Window { Content = label };
        window.Show();
        var changed = new List<string?>();
        app.Settings!.Network.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        try
        {
            Assert.Equal("Home", label.Text);
            var language = app.Settings.Language;
            language.SelectedOption = language.Options.Single(o => o.Value == "zh-CN");
            Assert.Equal("首页", label.Text);
            Assert.Equal("允许局域网连接", app.Settings.Network.AllowLanTitle);
            // An empty property name in PropertyChanged signals that every property changed, which
            // is how the Network section's bound texts get refreshed.
            Assert.Contains(string.Empty, changed);
            Assert.Equal("zh-CN", Preferences.Load().Language);
            Assert.Equal("语言", language.Title);
        }
        finally
        {
            // Switching back to English in finally keeps later tests, which expect English texts,
            // correct even when an assertion above fails.
            app.Settings.Language.SelectedOption = app.Settings.Language.Options.Single(o => o.Value == "en");
            window.Close();
        }
    }

    /// <summary>
    /// Accepted are the six-digit, the three-digit short form and the eight-digit form with alpha,
    /// each after '#'. Refused are a missing '#', five digits and non-hex letters.
    /// </summary>
    [Theory]
    [InlineData("#3B82F6", true)]
    [InlineData("#fff", true)]
    [InlineData("#803B82F6", true)]
    [InlineData("3B82F6", false)]
    [InlineData("#3B82F", false)]
    [InlineData("#GGGGGG", false)]
    public void Only_hex_colours_are_accepted(string text, bool accepted) => Assert.Equal(accepted, ThemeSection.IsHexColor(text));
}
