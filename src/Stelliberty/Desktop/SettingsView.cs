/*
 * Builds the whole settings screen in code. It uses a two-row grid: the header (back button and
 * page title) sits on top, and below it a scroll viewer holds a single Panel with every settings
 * page stacked in the same cell, so only the pages whose visibility binding is true show. The
 * custom accent editor overlay is added to the grid last. Every binding resolves against the
 * SettingsViewModel passed in, except on the Language and Dns pages, which get sub-view-models as
 * their DataContext. Most pages bind their own visibility; the update and system-integration pages
 * get it here by comparing CurrentPage with a page key.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using IconPacks.Avalonia.MingCuteIcons;
using Stelliberty.Desktop.Controls;
using Stelliberty.Desktop.Views.Settings;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop;

/// <summary>
/// Hosts the settings pages: a header with the page's title and a back button, and every settings
/// view, each showing itself while its page is the current one.
/// </summary>
public sealed class SettingsView : UserControl
{
    public SettingsView(SettingsViewModel settings)
    {
        // Every binding path below, including the "Theme." paths in the accent editor and the
        // section paths inside the page views, inherits this object unless a child sets its own
        // DataContext.
        DataContext = settings;

        var back = new Button
        {
            Classes = { "settings-back" },
            Content = new PackIconMingCuteIcons { Classes = { "icon" }, Width = 18, Height = 18 },
            [!IsVisibleProperty] = new Binding(nameof(SettingsViewModel.CanGoBack)),
            [!Button.CommandProperty] = new Binding(nameof(SettingsViewModel.GoBackCommand)),
        };
        // A fixed automation id gives UI tests a stable handle that does not depend on the
        // localized text.
        AutomationProperties.SetAutomationId(back, "Settings.BackButton");
        var title = new TextBlock
        {
            Classes = { "dialog-title" },
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding(nameof(SettingsViewModel.PageTitle)),
        };
        AutomationProperties.SetAutomationId(title, "Settings.PageTitle");
        // The left and right margins (8 and 25) match the pages panel below, so the title lines up
        // with the page content.
        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, Margin = new Thickness(8, 0, 25, 16), Children = { back, title } };

        var update = new SettingsUpdateView();
        // PageIs("update") yields true only while CurrentPage equals "update". For example,
        // CurrentPage "network" hides this page and "update" shows it.
        update.Bind(IsVisibleProperty, new Binding(nameof(SettingsViewModel.CurrentPage)) { Converter = PageIs("update") });
        var systemIntegration = new SettingsSystemIntegrationView();
        systemIntegration.Bind(IsVisibleProperty, new Binding(nameof(SettingsViewModel.CurrentPage)) { Converter = PageIs("systemIntegration") });

        // A Panel overlaps all its children in one cell, so the page switch relies on exactly one
        // page being visible; two visible pages would draw on top of each other.
        var pages = new Panel
        {
            Margin = new Thickness(8, 0, 25, 24),
            Children =
            {
                new SettingsRootView(),
                new SettingsThemeView(),
                new SettingsLanguageView { DataContext = settings.Language },
                new SettingsClashFeaturesView(),
                new SettingsAppBehaviorView(),
                new SettingsAboutView(),
                new SettingsDataView(),
                update,
                new SettingsNetworkView(),
                new SettingsPortControlView(),
                systemIntegration,
                new SettingsDnsView { DataContext = settings.Dns },
                new SettingsPerformanceView(),
                new SettingsCoreLogView(),
            },
        };
        var scroller = new ScrollViewer { Content = pages };
        // Row 1 is the "*" row, so the scroller takes all remaining height while the header keeps
        // its natural "Auto" height.
        Grid.SetRow(scroller, 1);
        // The accent editor has no Grid.Row, so it sits in row 0; being added last, it draws above
        // the other children in that cell.
        Content = new Grid { RowDefinitions = new RowDefinitions("Auto,*"), Children = { header, scroller, BuildAccentEditor() } };
    }

    /// <summary>The custom accent editor: one hex text box, Save and Cancel; a value that is not a colour is refused.</summary>
    private static Control BuildAccentEditor()
    {
        // Every path here starts with "Theme.", so the editor reads and drives the settings
        // view-model's Theme section.
        var title = new TextBlock { Classes = { "dialog-title" }, [!TextBlock.TextProperty] = new Binding("Theme.EditTitle") };
        var input = new TextBox
        {
            Classes = { "dialog-input" },
            [!TextBox.TextProperty] = new Binding("Theme.AccentDraft") { Mode = BindingMode.TwoWay },
        };
        AutomationProperties.SetAutomationId(input, "Settings.AccentHexBox");
        var error = new TextBlock
        {
            Classes = { "dialog-error" },
            [!TextBlock.TextProperty] = new Binding("Theme.AccentError"),
        };
        var cancel = new Button { Classes = { "dialog-secondary" }, [!ContentProperty] = new Binding("Theme.CancelText"), [!Button.CommandProperty] = new Binding("Theme.CancelCustomAccentCommand") };
        var save = new Button { Classes = { "dialog-primary" }, [!ContentProperty] = new Binding("Theme.SaveText"), [!Button.CommandProperty] = new Binding("Theme.SaveCustomAccentCommand") };
        var footer = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { cancel, save } };
        var dialog = new DialogPanel
        {
            PanelWidth = 380,
            ContentPadding = new Thickness(24),
            DialogContent = new StackPanel { Spacing = 14, Children = { title, input, error, footer } },
            [!DialogPanel.IsOpenProperty] = new Binding("Theme.IsEditingAccent"),
        };
        // The host and the inner panel are both bound to IsEditingAccent, so the overlay and the
        // dialog open and close together.
        return new OverlayDialogHost { DialogContent = dialog, [!OverlayDialogHost.IsOpenProperty] = new Binding("Theme.IsEditingAccent") };
    }

    /// <summary>
    /// Compares the bound CurrentPage with the page key; a null CurrentPage gives false, so the
    /// page stays hidden.
    /// </summary>
    private static Avalonia.Data.Converters.FuncValueConverter<string, bool> PageIs(string page) => new(current => current == page);
}
