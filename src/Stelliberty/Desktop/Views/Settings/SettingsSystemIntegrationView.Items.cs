/*
 * Builds the row controls and list panels for the system integration settings in code instead of
 * markup. IntegrationItemTemplate ignores its parameters and calls BuildIntegrationItem for each
 * item. Every binding in a row is a bare property path, so it resolves against the DataContext
 * that the templated item gives the row. CreateSubtitle supplies the optional text lines for
 * integration rows. The loopback builders follow the same pattern with a check box in place of a
 * switch.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using IconPacks.Avalonia.MingCuteIcons;

namespace Stelliberty.Desktop.Views.Settings;

// 系统集成设置视图
public sealed partial class SettingsSystemIntegrationView : UserControl
{
  /// <summary>
  /// The icon kind is cast from a raw enum value and shared, so every integration row shows the
  /// same icon.
  /// </summary>
  private const PackIconMingCuteIconsKind IntegrationItemIconKind = (PackIconMingCuteIconsKind)2146;

  // 集成项列表的面板模板
  public static FuncTemplate<Panel?> IntegrationItemsPanel { get; } = new(() => new VirtualizingStackPanel());

  // 集成项的数据模板
  public static FuncDataTemplate<object> IntegrationItemTemplate { get; } = new((_, _) => BuildIntegrationItem());

  public SettingsSystemIntegrationView()
  {
    // Loads the markup half of this partial class; the static templates and builders do not depend
    // on it.
    InitializeComponent();
  }

  /// <summary>
  /// Lays out three grid columns: the badge in the first (Auto), the texts in the second (star,
  /// taking the remaining width) and the switch in the third (Auto).
  /// </summary>
  private static Control BuildIntegrationItem()
  {
    var icon = new PackIconMingCuteIcons
    {
      Width = 18,
      Height = 18,
      Kind = IntegrationItemIconKind,
      HorizontalAlignment = HorizontalAlignment.Center,
      VerticalAlignment = VerticalAlignment.Center
    };

    // No column is set, so the badge falls into column 0.
    var badge = new Border { Child = icon };
    badge.Classes.Add("surface-card-badge");

    var title = new TextBlock();
    title.Classes.Add("settings-row-title");
    title.Bind(TextBlock.TextProperty, new Binding("Title"));
    // Ellipsis trimming only applies because the star column limits the width of the text.
    title.TextTrimming = TextTrimming.CharacterEllipsis;

    var texts = new StackPanel
    {
      Spacing = 4,
      VerticalAlignment = VerticalAlignment.Center
    };
    Grid.SetColumn(texts, 1);
    texts.Children.Add(title);
    // Each subtitle is shown only while its flag property is true, so an item with HasWarningText
    // false shows no warning line.
    texts.Children.Add(CreateSubtitle("HasDescription", "Description"));
    texts.Children.Add(CreateSubtitle("HasStatusText", "StatusText"));
    texts.Children.Add(CreateSubtitle("HasWarningText", "WarningText"));

    var toggle = new ToggleSwitch();
    Grid.SetColumn(toggle, 2);
    // UI automation locates the switch by the row's description text.
    toggle.Bind(AutomationProperties.AutomationIdProperty, new Binding("Description"));
    // TwoWay mode writes each flip of the switch back to the item's IsEnabled.
    toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsEnabled") { Mode = BindingMode.TwoWay });
    toggle.VerticalAlignment = VerticalAlignment.Center;

    var grid = new Grid
    {
      ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
      ColumnSpacing = 12
    };
    grid.Children.Add(badge);
    grid.Children.Add(texts);
    grid.Children.Add(toggle);

    var border = new Border
    {
      Margin = new Thickness(0, 0, 0, 4),
      Child = grid
    };
    border.Classes.Add("surface-panel");
    border.Classes.Add("list");

    return border;
  }

  // The UWP loopback dialog's list: the plainest vertical panel.
  private static Panel? BuildUwpLoopbackItemsPanel() => new StackPanel { Spacing = 4 };

  /// <summary>
  /// One app container of the UWP loopback dialog: its display name and package name, with a check
  /// box bound to whether it is exempt from the loopback block.
  /// </summary>
  private static Control BuildUwpLoopbackItem()
  {
    var title = new TextBlock();
    title.Classes.Add("settings-row-title");
    title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
    title.TextTrimming = TextTrimming.CharacterEllipsis;

    var texts = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
    Grid.SetColumn(texts, 1);
    texts.Children.Add(title);
    var package = new TextBlock();
    package.Classes.Add("settings-row-subtitle");
    package.Bind(TextBlock.TextProperty, new Binding("PackageName"));
    package.TextTrimming = TextTrimming.CharacterEllipsis;
    texts.Children.Add(package);

    // The check box gets no column, so it sits in column 0, left of the texts.
    var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
    check.Bind(AutomationProperties.AutomationIdProperty, new Binding("PackageName"));
    // TwoWay mode writes the check state back to IsExempt.
    check.Bind(ToggleButton.IsCheckedProperty, new Binding("IsExempt") { Mode = BindingMode.TwoWay });

    var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 12 };
    grid.Children.Add(check);
    grid.Children.Add(texts);

    // Thickness(12, 8) pads 12 units left and right and 8 units top and bottom.
    var border = new Border { Padding = new Thickness(12, 8), Child = grid };
    border.Classes.Add("surface-panel");
    border.Classes.Add("list");
    return border;
  }

  /// <summary>
  /// The visibility path should name a bool property, because it is bound straight to IsVisible.
  /// </summary>
  private static TextBlock CreateSubtitle(string visibilityPath, string textPath)
  {
    var subtitle = new TextBlock();
    subtitle.Classes.Add("settings-row-subtitle");
    subtitle.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
    subtitle.Bind(TextBlock.TextProperty, new Binding(textPath));
    subtitle.TextTrimming = TextTrimming.CharacterEllipsis;
    return subtitle;
  }
}
