/*
 * Builds two settings pages in code. Each is a stack bound to one section of the settings
 * view-model ("AppBehavior." or "Data.") and shown or hidden by that section's IsVisible. The App
 * behaviour page reuses the items panel and item template of the system integration page, so its
 * items look the same. The Data page places the folder's title, subtitle and path beside a button
 * that opens the folder.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Stelliberty.Desktop.Views.Settings;

/// <summary>The App behaviour page: the integration items list.</summary>
public sealed class SettingsAppBehaviorView : UserControl
{
    public SettingsAppBehaviorView()
    {
        // The panel and template are static members of SettingsSystemIntegrationView, shared here
        // so both lists render their items the same way.
        var list = new ItemsControl
        {
            ItemsPanel = SettingsSystemIntegrationView.IntegrationItemsPanel,
            ItemTemplate = SettingsSystemIntegrationView.IntegrationItemTemplate,
            [!ItemsControl.ItemsSourceProperty] = new Binding("AppBehavior.Items"),
        };
        AutomationProperties.SetAutomationId(list, "Settings.AppBehavior.Items");
        Content = new StackPanel
        {
            Spacing = 10,
            [!IsVisibleProperty] = new Binding("AppBehavior.IsVisible"),
            Children = { new TextBlock { Classes = { "surface-group-title" }, [!TextBlock.TextProperty] = new Binding("AppBehavior.GroupTitle") }, list },
        };
    }
}

/// <summary>The Data page: the data folder's path and a button that opens it.</summary>
public sealed class SettingsDataView : UserControl
{
    public SettingsDataView()
    {
        var title = new TextBlock { Classes = { "settings-row-title" }, [!TextBlock.TextProperty] = new Binding("Data.FolderTitle") };
        var subtitle = new TextBlock { Classes = { "settings-row-subtitle" }, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Data.FolderSubtitle") };
        // SelectableTextBlock lets the user select and copy the path; the monospaced font and
        // wrapping keep a long path readable.
        var path = new SelectableTextBlock { FontFamily = new FontFamily("Consolas, monospace"), TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Data.FolderPath") };
        AutomationProperties.SetAutomationId(path, "Settings.Data.FolderPath");
        var open = new Button
        {
            Classes = { "dialog-secondary" },
            VerticalAlignment = VerticalAlignment.Center,
            [!ContentProperty] = new Binding("Data.OpenText"),
            [!Button.CommandProperty] = new Binding("Data.OpenFolderCommand"),
        };
        AutomationProperties.SetAutomationId(open, "Settings.Data.OpenFolderButton");
        // Column 1 is "Auto", so the button keeps its size while the "*" text column takes the
        // rest and wraps.
        Grid.SetColumn(open, 1);
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            Children = { new StackPanel { Spacing = 4, Children = { title, subtitle, path } }, open },
        };
        Content = new StackPanel
        {
            Spacing = 10,
            [!IsVisibleProperty] = new Binding("Data.IsVisible"),
            Children =
            {
                new TextBlock { Classes = { "surface-group-title" }, [!TextBlock.TextProperty] = new Binding("Data.GroupTitle") },
                new Border { Classes = { "surface-group" }, Padding = new Thickness(20, 16), Child = row },
            },
        };
    }
}
