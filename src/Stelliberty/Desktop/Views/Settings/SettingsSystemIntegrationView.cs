/*
 * Builds the system integration settings screen entirely in code: a Grid holds the settings panel
 * and, after it, an overlay dialog for the UWP loopback package list. Every value, label, command
 * and visibility flag comes from a binding path resolved against the inherited DataContext, under
 * its SystemIntegration, Tun and Platform members, so the view keeps no state of its own. The
 * Build methods assemble groups of rows from small static factories that set style classes,
 * automation ids and bindings. The dialog's open state and its buttons are driven only through
 * view model properties and commands.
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
using Stelliberty.Desktop.Controls;
using Stelliberty.Presentation.ViewModels;
namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsSystemIntegrationView : UserControl
{
    /// <summary>
    /// Both children go into the single default cell of a Grid with no row or column definitions,
    /// so they overlap. The dialog overlay is added second, so it is drawn above the settings
    /// panel.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid();
        root.Children.Add(BuildSettingsPanel());
        root.Children.Add(BuildUwpLoopbackDialog());
        Content = root;
    }

    /// <summary>
    /// Produces three titled groups in a fixed order: system proxy, TUN, then UWP loopback.
    /// </summary>
    private static Control BuildSettingsPanel()
    {
        var panel = new StackPanel { Spacing = 10 };
        // The visibility binding hides the whole panel when the bound flag is false. The overlay
        // is a sibling in the root Grid, so its own open binding is not affected.
        panel.Bind(Visual.IsVisibleProperty, new Binding("Platform.IsLinuxDesktop"));

        panel.Children.Add(CreateGroupTitle("SystemIntegration.SystemIntegration"));
        panel.Children.Add(CreateGroup(BuildSystemProxyRows()));
        panel.Children.Add(CreateGroupTitle("Tun.SystemIntegrationTunStackTitle"));
        panel.Children.Add(CreateGroup(BuildTunRows()));
        panel.Children.Add(CreateGroupTitle("SystemIntegration.SystemIntegrationUwpLoopbackTitle"));
        panel.Children.Add(CreateGroup(BuildUwpLoopbackButton()));
        return panel;
    }

    /// <summary>
    /// Returns the system proxy rows in display order. The first two rows are always shown; the
    /// bypass and PAC rows appear or hide according to view model flags.
    /// </summary>
    private static Control[] BuildSystemProxyRows()
    {
        var hostCombo = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetAutomationId(hostCombo, "Settings.ProxyHostComboBox");
        hostCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("SystemIntegration.SystemProxyHostModes"));
        // The selected item is read from and written back to the view model. It shows as selected
        // only when the bound value matches an entry in the ItemsSource collection.
        hostCombo.Bind(SelectingItemsControl.SelectedItemProperty, TwoWay("SystemIntegration.SystemProxyHostMode"));

        var bypassHeader = new StackPanel { Spacing = 3 };
        bypassHeader.Children.Add(CreateRowTitle("SystemIntegration.SystemProxyUseDefaultBypass"));
        // Wrapping lets a long subtitle flow onto more lines inside the star column instead of
        // pushing the reset button out of view.
        var bypassSubtitle = CreateRowSubtitle("SystemIntegration.SystemProxyUseDefaultBypassSubtitle");
        bypassSubtitle.TextWrapping = TextWrapping.Wrap;
        bypassHeader.Children.Add(bypassSubtitle);

        // The bypass header is a title plus a wrapping subtitle, so Top alignment keeps the button
        // level with the title. The PAC reset further down sits beside a single title and is
        // centred.
        var bypassReset = CreateResetButton(
            "Settings.RestoreDefaultSystemProxyBypassButton",
            VerticalAlignment.Top,
            "SystemIntegration.ResetSystemProxyBypassCommand",
            "SystemIntegration.SystemProxyResetText");

        // AcceptsReturn is set by CreateInput for multiline boxes, so bypass entries can be typed
        // one per line. MinLines then keeps three lines visible even when the text is empty.
        var bypassBox = CreateInput("Settings.SystemProxyBypassBox", "SystemIntegration.SystemProxyBypass", multiline: true);
        bypassBox.MinLines = 3;

        var bypassContent = new StackPanel { Spacing = 8 };
        bypassContent.Children.Add(CreateRowGrid("*,Auto", bypassHeader, bypassReset, 12));
        bypassContent.Children.Add(bypassBox);

        var pacReset = CreateResetButton(
            "Settings.RestoreDefaultPacScriptButton",
            VerticalAlignment.Center,
            "SystemIntegration.ResetSystemProxyPacScriptCommand",
            "SystemIntegration.SystemProxyPacResetText");

        var pacBox = CreateInput("Settings.PacScriptBox", "SystemIntegration.SystemProxyPacScriptText", multiline: true);
        pacBox.MinLines = 3;
        // NoWrap keeps each line of the PAC script on one visual line instead of breaking long
        // lines.
        pacBox.TextWrapping = TextWrapping.NoWrap;

        var pacContent = new StackPanel { Spacing = 8 };
        pacContent.Children.Add(CreateRowGrid("*,Auto", CreateRowTitle("SystemIntegration.SystemProxyUseDefaultPac"), pacReset, 12));
        pacContent.Children.Add(pacBox);

        // Each conditional row shares its visibility path with the divider above it. Hiding the
        // row therefore also hides that divider, so no separator is left stranded.
        return
        [
            CreateInlineRow(CreateRowGrid("*,220", CreateRowTitle("SystemIntegration.SystemProxyMode"), hostCombo)),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,Auto",
                CreateRowTitle("SystemIntegration.SystemProxyDirectMode"),
                CreateToggle("Settings.PacModeToggle", "SystemIntegration.SystemProxyPacMode"))),
            CreateDivider("SystemIntegration.SystemProxyVisibility"),
            CreateInlineRow(bypassContent, "SystemIntegration.SystemProxyVisibility"),
            CreateDivider("SystemIntegration.SystemProxyPacModeBelow"),
            CreateInlineRow(pacContent, "SystemIntegration.SystemProxyPacModeBelow")
        ];
    }

    /// <summary>
    /// Returns the TUN rows, with dividers placed between them. Every editor is a two-way text box
    /// or toggle, so edits go straight to the view model.
    /// </summary>
    private static Control[] BuildTunRows()
    {
        var dnsHijack = new StackPanel { Spacing = 8 };
        dnsHijack.Children.Add(CreateRowTitle("Tun.SystemIntegrationTunDnsHijack"));
        dnsHijack.Children.Add(CreateInput("Settings.TunDnsHijackBox", "Tun.TunDnsHijack", multiline: true));

        var routeExclude = new StackPanel { Spacing = 8 };
        routeExclude.Children.Add(CreateRowTitle("Tun.SystemIntegrationTunRouteExcludeAddresses"));
        routeExclude.Children.Add(CreateInput("Settings.TunRouteExcludeAddressesBox", "Tun.TunRouteExcludeAddresses", multiline: true));

        var mtuHeader = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
        mtuHeader.Children.Add(CreateRowTitle("Tun.SystemIntegrationTunMtu"));
        mtuHeader.Children.Add(CreateRowSubtitle("Tun.SystemIntegrationTunMtuSubtitle"));

        // In "*,180" the editor column is fixed and the label takes the rest. For example, with a
        // 600-wide grid and no spacing, the label gets 420 and the text box 180.
        return
        [
            CreateInlineRow(CreateRowGrid("*,180",
                CreateRowTitle("Tun.SystemIntegrationTunStack"),
                CreateInput("Settings.TunStackBox", "Tun.TunStack"))),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,180",
                CreateRowTitle("Tun.SystemIntegrationTunDeviceName"),
                CreateInput("Settings.TunDeviceBox", "Tun.TunDeviceName"))),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,Auto",
                CreateRowTitle("Tun.SystemIntegrationTunAutoRoute"),
                CreateToggle("Settings.TunAutoRouteToggle", "Tun.TunAutoRoute"))),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,Auto",
                CreateRowTitle("Tun.SystemIntegrationTunAutoRedirect"),
                CreateToggle("Settings.TunAutoRedirectToggle", "Tun.TunAutoRedirect"))),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,Auto",
                CreateRowTitle("Tun.SystemIntegrationTunAutoDetectInterface"),
                CreateToggle("Settings.TunAutoDetectInterfaceToggle", "Tun.TunAutoDetectInterface"))),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,Auto",
                CreateRowTitle("Tun.SystemIntegrationTunStrictRoute"),
                CreateToggle("Settings.TunStrictRouteToggle", "Tun.TunStrictRoute"))),
            CreateDivider(),
            CreateInlineRow(dnsHijack),
            CreateDivider(),
            CreateInlineRow(routeExclude),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,Auto",
                CreateRowTitle("Tun.SystemIntegrationTunDisableIcmpForwarding"),
                CreateToggle("Settings.TunDisableIcmpForwardingToggle", "Tun.TunDisableIcmpForwarding"))),
            CreateDivider(),
            CreateInlineRow(CreateRowGrid("*,160",
                mtuHeader,
                CreateInput("Settings.TunMtuBox", "Tun.TunMtu", delay: 500)))
        ];
    }

    /// <summary>
    /// Builds a whole settings row as a single clickable button whose bound command opens the
    /// dialog. It is passed to CreateGroup on its own, so that group holds one row.
    /// </summary>
    private static Button BuildUwpLoopbackButton()
    {
        var header = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(header, 0);
        header.Children.Add(CreateRowTitle("SystemIntegration.SystemIntegrationUwpLoopbackTitle"));

        var content = new Grid();
        content.Children.Add(header);

        var button = new Button { Classes = { "settings-row", "only" }, Content = content };
        AutomationProperties.SetAutomationId(button, "Settings.UwpLoopbackButton");
        button.Bind(Button.CommandProperty, new Binding("SystemIntegration.ShowSystemIntegrationUwpLoopbackCommand"));
        return button;
    }

    /// <summary>
    /// Builds the dialog as three stacked Auto rows: header with search and status, a scrolling
    /// package list, and a footer of actions. Both the dialog and its overlay host take their open
    /// state from the same flag, so they open and close together.
    /// </summary>
    private Control BuildUwpLoopbackDialog()
    {
        var title = new TextBlock { Classes = { "dialog-title" }, VerticalAlignment = VerticalAlignment.Center };
        title.Bind(TextBlock.TextProperty, new Binding("SystemIntegration.SystemIntegrationUwpLoopbackTitle"));

        var closeButton = new Button
        {
            Classes = { "dialog-close" },
            Content = new PackIconMingCuteIcons { Width = 16, Height = 16, Kind = PackIconMingCuteIconsKind.Close }
        };
        Grid.SetColumn(closeButton, 1);
        AutomationProperties.SetAutomationId(closeButton, "Settings.UwpLoopbackDialog.HeaderCloseButton");
        // The header close button and the footer Cancel button bind to the same hide command, so
        // both dismiss the dialog the same way.
        closeButton.Bind(Button.CommandProperty, new Binding("SystemIntegration.HideUwpLoopbackDialogCommand"));

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 12 };
        header.Children.Add(title);
        header.Children.Add(closeButton);

        var searchBox = new TextBox { Classes = { "dialog-input" } };
        AutomationProperties.SetAutomationId(searchBox, "Settings.UwpLoopbackSearchBox");
        searchBox.Bind(TextBox.PlaceholderTextProperty, new Binding("SystemIntegration.SystemIntegrationUwpLoopbackSearch"));
        // The search text is pushed back to the view model, which supplies the filtered list bound
        // below.
        searchBox.Bind(TextBox.TextProperty, TwoWay("SystemIntegration.UwpLoopbackSearchText"));

        var statusText = new TextBlock { Classes = { "settings-row-subtitle" }, TextWrapping = TextWrapping.Wrap };
        AutomationProperties.SetAutomationId(statusText, "Settings.UwpLoopbackStatusText");
        // The status line is shown or hidden by its own flag, separately from its text.
        statusText.Bind(Visual.IsVisibleProperty, new Binding("SystemIntegration.UwpLoopbackStatusVisibility"));
        statusText.Bind(TextBlock.TextProperty, new Binding("SystemIntegration.UwpLoopbackStatus"));

        var top = new StackPanel { Spacing = 12, Margin = new Thickness(24, 24, 24, 0) };
        Grid.SetRow(top, 0);
        top.Children.Add(header);
        top.Children.Add(searchBox);
        top.Children.Add(statusText);

        // The items panel and item visuals come from BuildUwpLoopbackItemsPanel and
        // BuildUwpLoopbackItem. The template ignores both of its arguments and builds a fresh
        // control for each item. Each control then binds against the UwpLoopbackItemViewModel that
        // the ItemsControl sets as its DataContext.
        var packageList = new ItemsControl
        {
            Margin = new Thickness(24, 0, 22, 0),
            ItemsPanel = new FuncTemplate<Panel?>(BuildUwpLoopbackItemsPanel),
            ItemTemplate = new FuncDataTemplate<UwpLoopbackItemViewModel>((_, _) => BuildUwpLoopbackItem())
        };
        AutomationProperties.SetAutomationId(packageList, "Settings.UwpLoopbackPackageList");
        packageList.Bind(ItemsControl.ItemsSourceProperty, new Binding("SystemIntegration.FilteredUwpLoopbackItems"));

        // The fixed 360 height caps the list inside Auto rows. A long package list then scrolls
        // instead of stretching the dialog.
        var packageScroll = new ScrollViewer
        {
            Height = 360,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = packageList
        };
        Grid.SetRow(packageScroll, 1);
        AutomationProperties.SetAutomationId(packageScroll, "Settings.UwpLoopbackPackageScroll");

        // Column 2 is the only star column and holds no button, so it absorbs the spare width.
        // Select all and Invert stay on the left, and Cancel and Save sit at the right edge.
        var footer = new Grid
        {
            Margin = new Thickness(24, 0, 24, 24),
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto"),
            ColumnSpacing = 8
        };
        Grid.SetRow(footer, 2);
        footer.Children.Add(CreateDialogButton(0, "dialog-secondary", "Settings.UwpLoopbackDialog.SelectAllButton",
            "SystemIntegration.SelectAllUwpLoopbackItemsCommand", "SystemIntegration.SystemIntegrationSelectAll"));
        footer.Children.Add(CreateDialogButton(1, "dialog-secondary", "Settings.UwpLoopbackDialog.InvertButton",
            "SystemIntegration.InvertUwpLoopbackItemsCommand", "SystemIntegration.SystemIntegrationInvert"));
        footer.Children.Add(CreateDialogButton(3, "dialog-secondary", "Settings.UwpLoopbackDialog.CancelButton",
            "SystemIntegration.HideUwpLoopbackDialogCommand", "SystemIntegration.SystemIntegrationCancel"));
        footer.Children.Add(CreateDialogButton(4, "dialog-primary", "Settings.UwpLoopbackDialog.SaveButton",
            "SystemIntegration.SaveUwpLoopbackDialogCommand", "SystemIntegration.SystemIntegrationSave"));

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto"), RowSpacing = 16 };
        layout.Children.Add(top);
        layout.Children.Add(packageScroll);
        layout.Children.Add(footer);

        var dialog = new DialogPanel
        {
            PanelWidth = 600,
            ContentPadding = new Thickness(0, 0, 2, 0),
            DialogContent = layout
        };
        AutomationProperties.SetAutomationId(dialog, "Settings.UwpLoopbackDialog");
        dialog.Bind(DialogPanel.IsOpenProperty, new Binding("SystemIntegration.ShowUwpLoopbackDialog"));

        // The overlay and the DialogPanel bind IsOpen to the same path, so clearing the flag
        // closes both.
        var overlay = new OverlayDialogHost { AnimateScale = false, DialogContent = dialog };
        AutomationProperties.SetAutomationId(overlay, "Settings.UwpLoopbackDialogOverlay");
        overlay.Bind(OverlayDialogHost.IsOpenProperty, new Binding("SystemIntegration.ShowUwpLoopbackDialog"));
        return overlay;
    }

    /// <summary>
    /// Builds a binding whose target changes also flow back to the source path, used for every
    /// editable control here.
    /// </summary>
    private static Binding TwoWay(string path) => new(path) { Mode = BindingMode.TwoWay };

    private static TextBlock CreateGroupTitle(string path)
    {
        var title = new TextBlock { Classes = { "surface-group-title" } };
        title.Bind(TextBlock.TextProperty, new Binding(path));
        return title;
    }

    /// <summary>
    /// Rows are added in the order given inside a styled Border. The params form lets one control,
    /// such as the loopback button, be passed without an array.
    /// </summary>
    private static Border CreateGroup(params Control[] rows)
    {
        var content = new StackPanel();
        content.Children.AddRange(rows);
        return new Border { Classes = { "surface-group" }, Child = content };
    }

    /// <summary>
    /// The visibility binding is applied only when a path is given; otherwise the divider stays
    /// visible. Callers pass the same path as the row it separates.
    /// </summary>
    private static Border CreateDivider(string? visibilityPath = null)
    {
        var divider = new Border { Classes = { "settings-row-divider" } };
        if (visibilityPath is not null)
        {
            divider.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        }
        return divider;
    }

    /// <summary>
    /// Wraps a row in the inline row style, with the same optional visibility binding as
    /// CreateDivider.
    /// </summary>
    private static Border CreateInlineRow(Control child, string? visibilityPath = null)
    {
        var row = new Border { Classes = { "settings-inline-row" }, Child = child };
        if (visibilityPath is not null)
        {
            row.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        }
        return row;
    }

    /// <summary>
    /// Sets the Grid.Column attached property on the label and editor passed in, so a control can
    /// only serve one row grid. In "*,Auto" with spacing 12 in a 600-wide grid, an editor measured
    /// at 100 wide leaves 488 for the label.
    /// </summary>
    private static Grid CreateRowGrid(string columns, Control label, Control editor, double columnSpacing = 0)
    {
        Grid.SetColumn(label, 0);
        Grid.SetColumn(editor, 1);
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns), ColumnSpacing = columnSpacing };
        grid.Children.Add(label);
        grid.Children.Add(editor);
        return grid;
    }

    private static TextBlock CreateRowTitle(string path)
    {
        var title = new TextBlock { Classes = { "settings-row-title" } };
        title.Bind(TextBlock.TextProperty, new Binding(path));
        return title;
    }

    private static TextBlock CreateRowSubtitle(string path)
    {
        var subtitle = new TextBlock { Classes = { "settings-row-subtitle" } };
        subtitle.Bind(TextBlock.TextProperty, new Binding(path));
        return subtitle;
    }

    /// <summary>
    /// Binds IsChecked two-way, so flipping the switch writes the bool back to the view model path.
    /// </summary>
    private static ToggleSwitch CreateToggle(string automationId, string path)
    {
        var toggle = new ToggleSwitch();
        AutomationProperties.SetAutomationId(toggle, automationId);
        toggle.Bind(ToggleButton.IsCheckedProperty, TwoWay(path));
        return toggle;
    }

    /// <summary>
    /// Multiline boxes get an extra style class and accept Enter as a newline. A delay of 0, the
    /// default, pushes each text change as it happens; a positive value waits that many
    /// milliseconds after the last change.
    /// </summary>
    private static TextBox CreateInput(string automationId, string path, bool multiline = false, int delay = 0)
    {
        var box = new TextBox { Classes = { "settings-input" } };
        if (multiline)
        {
            box.Classes.Add("multiline");
            box.AcceptsReturn = true;
        }
        AutomationProperties.SetAutomationId(box, automationId);
        var binding = TwoWay(path);
        binding.Delay = delay;
        box.Bind(TextBox.TextProperty, binding);
        return box;
    }

    /// <summary>
    /// The button content is a refresh icon followed by bound text, with the command taken from the
    /// view model path. The alignment is passed in so the button can line up with headers of
    /// different heights.
    /// </summary>
    private static Button CreateResetButton(string automationId, VerticalAlignment verticalAlignment, string commandPath, string textPath)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(textPath));

        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7 };
        content.Children.Add(new PackIconMingCuteIcons { Width = 15, Height = 15, Kind = PackIconMingCuteIconsKind.Refresh4Line });
        content.Children.Add(text);

        var button = new Button
        {
            Classes = { "settings-reset" },
            VerticalAlignment = verticalAlignment,
            Content = content
        };
        AutomationProperties.SetAutomationId(button, automationId);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// The caller chooses the footer column, style class and command path. The button content is
    /// bound to a text path, so the label comes from the view model rather than being fixed here.
    /// </summary>
    private static Button CreateDialogButton(int column, string styleClass, string automationId, string commandPath, string textPath)
    {
        var button = new Button { Classes = { styleClass } };
        Grid.SetColumn(button, column);
        AutomationProperties.SetAutomationId(button, automationId);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        button.Bind(ContentControl.ContentProperty, new Binding(textPath));
        return button;
    }
}
