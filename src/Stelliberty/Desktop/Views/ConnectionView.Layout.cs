/*
 * Builds the whole connections page in code and attaches it to the view. The page is a two-row
 * grid. The top row is a toolbar with the visible count, direct/proxy/speed stats, filter chips, a
 * search box and icon action buttons. The bottom row is a single cell that stacks an empty-state
 * panel, a scrolling connection list and a detail dialog overlay. Data-driven parts bind to
 * ConnectionViewModel through compiled bindings, resolved from the DataContext that pageRoot takes
 * from the view, and fixed text comes from LocExtension bindings. Several built controls are
 * stored on the view, and pageRoot is registered in a name scope once everything exists.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using IconPacks.Avalonia.MingCuteIcons;
using Stelliberty.Desktop.Controls;
using Stelliberty.Desktop.Localization;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop.Views;

public sealed partial class ConnectionView : UserControl
{
    /// <summary>
    /// Creates every control and binding of the page with rootObject as the owner. The
    /// serviceProvider is used only for Loc bindings and is forwarded to the list-panel, row and
    /// detail-group builders that the item templates call.
    /// </summary>
    private static void Build(IServiceProvider? serviceProvider, ConnectionView rootObject)
    {
        // Each call makes a fresh LocExtension and returns the binding it provides. The
        // null-forgiving operator forwards serviceProvider as given, without checking it.
        BindingBase Loc(string key) => new LocExtension(key).ProvideValue(serviceProvider!);

        // Binding to the resource observable rather than reading the resource once means the
        // property picks up a new value whenever the named resource changes, for example after a
        // theme switch.
        static void BindResource(Control target, AvaloniaProperty property, string key) =>
            target.Bind(property, target.GetResourceObservable(key));

        // Builds one label/value stat card. valueAutomationId doubles as a switch: when it is
        // non-null the value also gets the "small" class and that automation id, and the card gets
        // a minimum width. The direct/proxy counts pass null; the upload/download speed cards pass
        // an id.
        Border CreateStat(string labelKey, BindingBase valueBinding, string? valueAutomationId)
        {
            var label = new TextBlock { Classes = { "list-stat-label" } };
            label.Bind(TextBlock.TextProperty, Loc(labelKey));

            var value = new TextBlock { Classes = { "list-stat-value" } };
            if (valueAutomationId != null)
            {
                value.Classes.Add("small");
                AutomationProperties.SetAutomationId(value, valueAutomationId);
            }
            value.Bind(TextBlock.TextProperty, valueBinding);

            var stat = new Border
            {
                Classes = { "list-stat" },
                Child = new StackPanel { Spacing = 3, Children = { label, value } },
            };
            // A floor width of 112 gives the speed cards a size that does not depend only on the
            // length of their current text.
            if (valueAutomationId != null)
            {
                stat.MinWidth = 112;
            }
            return stat;
        }

        // Builds one filter chip. The "selected" class is toggled by the isSelected binding, so
        // styles can mark the active filter, and clicking runs the bound command that switches the
        // filter.
        Button CreateFilterChip(string automationId, BindingBase isSelected, BindingBase command, string contentKey)
        {
            var chip = new Button { Classes = { "list-chip" } };
            chip.BindClass("selected", isSelected, null);
            AutomationProperties.SetAutomationId(chip, automationId);
            chip.Bind(Button.CommandProperty, command);
            chip.Bind(ContentControl.ContentProperty, Loc(contentKey));
            return chip;
        }

        // Builds an icon-only toolbar button. The tooltip is a binding, so callers can pass either
        // a Loc binding or a view-model text that changes with state.
        Button CreateToolbarButton(string automationId, BindingBase command, BindingBase toolTip, PackIconMingCuteIcons icon)
        {
            var button = new Button { Classes = { "toolbar-icon" } };
            AutomationProperties.SetAutomationId(button, automationId);
            button.Bind(Button.CommandProperty, command);
            button.Bind(ToolTip.TipProperty, toolTip);
            button.Content = icon;
            return button;
        }

        // Builds one label/value pair for the detail summary row and places it in the given column
        // of the caller's three-column grid. The value uses a monospaced font so changing numbers
        // keep a steady shape.
        StackPanel CreateSummaryMetric(int column, string labelKey, string automationId, BindingBase valueBinding)
        {
            var label = new TextBlock { Classes = { "dialog-label" } };
            label.Bind(TextBlock.TextProperty, Loc(labelKey));

            var value = new TextBlock
            {
                FontFamily = new FontFamily("Consolas"),
                FontWeight = FontWeight.SemiBold,
            };
            BindResource(value, TextBlock.ForegroundProperty, "AppTextPrimaryBrush");
            AutomationProperties.SetAutomationId(value, automationId);
            value.Bind(TextBlock.TextProperty, valueBinding);

            var metric = new StackPanel { Spacing = 2, Children = { label, value } };
            Grid.SetColumn(metric, column);
            return metric;
        }

        InputDefocusBehavior.SetIsEnabled(rootObject, true);
        // In Avalonia a null background is not hit-testable, so a transparent brush makes pointer
        // input on empty areas of the view reach it.
        rootObject.Background = new ImmutableSolidColorBrush(Colors.Transparent);

        var pageRoot = new Grid
        {
            Name = "ConnectionPageRoot",
            RowDefinitions = new RowDefinitions("Auto,*"),
            RowSpacing = 16,
        };
        // Binding pageRoot's DataContext explicitly to the view's DataContext makes every
        // ConnectionViewModel binding below resolve against whatever object the view currently
        // holds.
        pageRoot.Bind(StyledElement.DataContextProperty, CompiledBinding.Create((ConnectionView view) => view.DataContext, rootObject));
        rootObject.Content = pageRoot;

        // Toolbar
        var toolbar = new Border
        {
            Classes = { "surface-header" },
            Margin = new Thickness(8, 0, 25, 0),
        };
        AutomationProperties.SetAutomationId(toolbar, "Connections.Toolbar");
        // The toolbar border is exposed to the rest of the view as SummaryCard.
        rootObject.SummaryCard = toolbar;
        pageRoot.Children.Add(toolbar);

        // Row 0 holds the title and stats header, row 1 holds the filter/search/actions bar.
        var toolbarGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 16,
        };
        toolbar.Child = toolbarGrid;

        // The title column takes the remaining width, and the stats column sizes to its cards at
        // the right.
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 14,
        };
        toolbarGrid.Children.Add(headerGrid);

        var titleStack = new StackPanel
        {
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(titleStack, 0);
        headerGrid.Children.Add(titleStack);

        var eyebrowText = new TextBlock { Classes = { "list-eyebrow" } };
        eyebrowText.Bind(TextBlock.TextProperty, Loc("Connections.Header.Eyebrow"));
        titleStack.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { new Border { Classes = { "signal-dot" } }, eyebrowText },
        });

        var countText = new TextBlock { Classes = { "list-count" } };
        // FilteredCount follows the active filter and search text, so the big number shows what
        // the list below shows.
        countText.Bind(TextBlock.TextProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.FilteredCount));
        var countUnitText = new TextBlock { Classes = { "list-count-unit" } };
        countUnitText.Bind(TextBlock.TextProperty, Loc("Connections.Count.Unit"));
        titleStack.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
            Children = { countText, countUnitText },
        });

        var statsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(statsPanel, 1);
        headerGrid.Children.Add(statsPanel);

        // The direct and proxy counts pass null as the automation id, so they stay plain cards
        // without the "small" class or minimum width.
        statsPanel.Children.Add(CreateStat(
            "Connections.Stat.Direct",
            CompiledBinding.Create((ConnectionViewModel vm) => vm.DirectCount),
            null));
        statsPanel.Children.Add(CreateStat(
            "Connections.Stat.Proxy",
            CompiledBinding.Create((ConnectionViewModel vm) => vm.ProxyCount),
            null));
        // The assignment inside the call stores each speed card on the view as UploadCard and
        // DownloadCard while also adding it to the panel.
        statsPanel.Children.Add(rootObject.UploadCard = CreateStat(
            "Common.Upload",
            CompiledBinding.Create((ConnectionViewModel vm) => vm.TotalUploadSpeedText),
            "Connections.TotalUploadSpeedText"));
        statsPanel.Children.Add(rootObject.DownloadCard = CreateStat(
            "Common.Download",
            CompiledBinding.Create((ConnectionViewModel vm) => vm.TotalDownloadSpeedText),
            "Connections.TotalDownloadSpeedText"));

        // Chips size to content on the left, the search box lives in the star column, and action
        // buttons size to content on the right.
        var filterGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 12,
        };
        Grid.SetRow(filterGrid, 1);
        toolbarGrid.Children.Add(filterGrid);

        // Each chip has its own selected flag and command on the view model. The chips do not
        // coordinate with each other; which one shows selected depends on those flags alone.
        filterGrid.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Children =
            {
                CreateFilterChip(
                    "Connections.Filter.AllButton",
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.IsAllFilterSelected),
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.SetAllFilterCommand),
                    "Common.Filter.All"),
                CreateFilterChip(
                    "Connections.Filter.DirectButton",
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.IsDirectFilterSelected),
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.SetDirectFilterCommand),
                    "Connections.Filter.Direct"),
                CreateFilterChip(
                    "Connections.Filter.ProxyButton",
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.IsProxyFilterSelected),
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.SetProxyFilterCommand),
                    "Connections.Filter.Proxy"),
            },
        });

        var searchBox = new TextBox { Classes = { "list-search" } };
        Grid.SetColumn(searchBox, 1);
        AutomationProperties.SetAutomationId(searchBox, "Connections.SearchBox");
        searchBox.Bind(TextBox.PlaceholderTextProperty, Loc("Connections.Search.Placeholder"));
        var searchBinding = CompiledBinding.Create((ConnectionViewModel vm) => vm.SearchText);
        // TwoWay makes typing write SearchText back to the view model, and makes changes the view
        // model makes to SearchText appear in the box.
        searchBinding.Mode = BindingMode.TwoWay;
        searchBox.Bind(TextBox.TextProperty, searchBinding);
        // The box is held between 220 and 360 wide and right-aligned inside its star column, so it
        // sits next to the action buttons instead of stretching across the bar.
        searchBox.MinWidth = 220;
        searchBox.MaxWidth = 360;
        searchBox.HorizontalAlignment = HorizontalAlignment.Right;
        var searchIcon = new PackIconMingCuteIcons
        {
            Width = 14,
            Height = 14,
            Kind = PackIconMingCuteIconsKind.Search,
        };
        BindResource(searchIcon, TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush");
        // The search glyph sits inside the box on the left, with padding separating it from the
        // typed text.
        searchBox.InnerLeftContent = new Border
        {
            Padding = new Thickness(10, 0, 4, 0),
            Child = searchIcon,
        };
        filterGrid.Children.Add(searchBox);

        var actionsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        Grid.SetColumn(actionsPanel, 2);
        filterGrid.Children.Add(actionsPanel);

        actionsPanel.Children.Add(CreateToolbarButton(
            "Connections.RefreshButton",
            CompiledBinding.Create((ConnectionViewModel vm) => vm.RefreshCommand),
            Loc("Connections.Action.Refresh"),
            new PackIconMingCuteIcons
            {
                Classes = { "icon" },
                Width = 15,
                Height = 15,
                Kind = PackIconMingCuteIconsKind.Refresh3,
            }));

        // Unlike the other toolbar icons, no Kind is set here. The "paused" class, bound to
        // IsPaused, is what lets styles tell the two states apart.
        var pauseIcon = new PackIconMingCuteIcons { Classes = { "icon", "pause-toggle-icon" } };
        pauseIcon.BindClass("paused", CompiledBinding.Create((ConnectionViewModel vm) => vm.IsPaused), null);
        pauseIcon.Width = 15;
        pauseIcon.Height = 15;
        // The tooltip comes from PauseToggleTooltip on the view model rather than a fixed Loc key,
        // so it can change along with the paused state.
        actionsPanel.Children.Add(CreateToolbarButton(
            "Connections.TogglePauseButton",
            CompiledBinding.Create((ConnectionViewModel vm) => vm.TogglePauseCommand),
            CompiledBinding.Create((ConnectionViewModel vm) => vm.PauseToggleTooltip),
            pauseIcon));

        actionsPanel.Children.Add(CreateToolbarButton(
            "Connections.CloseAllButton",
            CompiledBinding.Create((ConnectionViewModel vm) => vm.CloseAllCommand),
            Loc("Connections.Action.CloseAll"),
            new PackIconMingCuteIcons
            {
                Classes = { "icon" },
                Width = 15,
                Height = 15,
                Kind = PackIconMingCuteIconsKind.CloseLine,
            }));

        // Content
        var contentGrid = new Grid();
        // All children of contentGrid share one cell and overlap. They are drawn in the order
        // added, so the dialog host, added last, lies above the empty state and the list.
        Grid.SetRow(contentGrid, 1);
        pageRoot.Children.Add(contentGrid);

        var emptyState = new Border { Classes = { "list-empty" } };
        AutomationProperties.SetAutomationId(emptyState, "Connections.EmptyText");
        // The empty panel shows when EmptyStateVisible is true. The list scroller below binds to
        // its negation, so exactly one of the two is visible at a time.
        emptyState.Bind(Visual.IsVisibleProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.EmptyStateVisible));

        var emptyText = new TextBlock { Classes = { "list-empty-text" } };
        // The main empty message comes from the view model, so it can differ by situation, while
        // the hint under it is a fixed localized string.
        emptyText.Bind(TextBlock.TextProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.EmptyText));
        var emptyHint = new TextBlock { Classes = { "list-empty-hint" } };
        emptyHint.Bind(TextBlock.TextProperty, Loc("Connections.Empty.Hint"));

        emptyState.Child = new StackPanel
        {
            Spacing = 18,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new Panel
                {
                    // A Panel overlays its children, so the halo border and the icon stack on top
                    // of each other, centered above the text.
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new Border { Classes = { "list-empty-halo" } },
                        (rootObject.BackgroundIcon = new PackIconMingCuteIcons
                        {
                            Classes = { "list-empty-icon" },
                            Kind = PackIconMingCuteIconsKind.ConnectionLine,
                        }),
                    },
                },
                new StackPanel { Spacing = 7, Children = { emptyText, emptyHint } },
            },
        };
        contentGrid.Children.Add(emptyState);

        var listScroll = new ScrollViewer();
        AutomationProperties.SetAutomationId(listScroll, "Connections.ListScroll");
        // The scroller is stored on the view as ConnectionListScroller.
        rootObject.ConnectionListScroller = listScroll;
        listScroll.Bind(Visual.IsVisibleProperty, CompiledBinding.Create((ConnectionViewModel vm) => !vm.EmptyStateVisible));
        // With horizontal scrolling disabled, the list is measured to the viewport width, so rows
        // wrap or trim instead of widening the content.
        listScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        listScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        contentGrid.Children.Add(listScroll);

        var connectionList = new ItemsControl();
        AutomationProperties.SetAutomationId(connectionList, "Connections.List");
        // The left and right margins match the toolbar's 8 and 25, so list rows line up with the
        // header above. The extra 15 at the bottom keeps the last row off the edge.
        connectionList.Margin = new Thickness(8, 0, 25, 15);
        connectionList.Bind(ItemsControl.ItemsSourceProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.FilteredConnections));
        // The factory runs when the ItemsControl creates its panel. The panel's layout comes
        // entirely from BuildConnectionListPanel.
        connectionList.ItemsPanel = new FuncTemplate<Panel?>(() => BuildConnectionListPanel(serviceProvider));
        // The template ignores the item and name-scope arguments and builds one row per item. The
        // ItemsControl then sets the item, a ConnectionRowViewModel, as that row's DataContext, so
        // the row's own bindings resolve against it.
        connectionList.ItemTemplate = new FuncDataTemplate<ConnectionRowViewModel>((_, _) => rootObject.BuildConnectionRow(serviceProvider));
        listScroll.Content = connectionList;

        // Detail dialog
        var dialogHost = new OverlayDialogHost();
        AutomationProperties.SetAutomationId(dialogHost, "Connections.DialogOverlay");
        // The host and the panel inside it both follow IsDetailDialogOpen, so opening or closing
        // the detail dialog is driven only by that flag.
        dialogHost.Bind(OverlayDialogHost.IsOpenProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.IsDetailDialogOpen));
        contentGrid.Children.Add(dialogHost);

        var detailPanel = new DialogPanel
        {
            PanelWidth = 520,
            ContentPadding = new Thickness(0, 0, 2, 0),
        };
        AutomationProperties.SetAutomationId(detailPanel, "Connections.DetailPanel");
        detailPanel.Bind(DialogPanel.IsOpenProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.IsDetailDialogOpen));
        dialogHost.DialogContent = detailPanel;

        // Header and footer are Auto rows and the body is the star row, so only the body scrolls
        // while the title and close buttons stay in place.
        var detailGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 14,
        };
        detailPanel.DialogContent = detailGrid;

        var detailHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            Margin = new Thickness(24, 24, 24, 0),
        };
        Grid.SetRow(detailHeader, 0);
        detailGrid.Children.Add(detailHeader);

        var detailTitle = new TextBlock { Classes = { "dialog-title" } };
        detailTitle.Bind(TextBlock.TextProperty, Loc("Connections.Detail.Title"));
        detailTitle.VerticalAlignment = VerticalAlignment.Center;
        detailHeader.Children.Add(detailTitle);

        var detailCloseButton = new Button { Classes = { "dialog-close" } };
        Grid.SetColumn(detailCloseButton, 1);
        AutomationProperties.SetAutomationId(detailCloseButton, "Connections.Detail.CloseButton");
        // The header close button and the footer close button both run CloseDetailDialogCommand,
        // so both close paths behave the same way.
        detailCloseButton.Bind(Button.CommandProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.CloseDetailDialogCommand));
        detailCloseButton.Content = new PackIconMingCuteIcons
        {
            Width = 16,
            Height = 16,
            Kind = PackIconMingCuteIconsKind.CloseFill,
        };
        detailHeader.Children.Add(detailCloseButton);

        var detailScroll = new ScrollViewer();
        Grid.SetRow(detailScroll, 1);
        AutomationProperties.SetAutomationId(detailScroll, "Connections.Detail.ScrollViewer");
        // Capping the body at 560 makes long detail content scroll inside the dialog instead of
        // growing the dialog past that height.
        detailScroll.MaxHeight = 560;
        detailScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        detailGrid.Children.Add(detailScroll);

        var detailStack = new StackPanel
        {
            Spacing = 12,
            Margin = new Thickness(24, 0, 22, 0),
        };
        detailScroll.Content = detailStack;

        // The summary section shows the chain, the rule, and the upload/download/duration metrics,
        // all read from DetailSummary properties on the page view model rather than from a row
        // item.
        var summaryStack = new StackPanel { Spacing = 10 };
        detailStack.Children.Add(new Border
        {
            Classes = { "dialog-section" },
            Child = summaryStack,
        });

        var chainIcon = new PackIconMingCuteIcons
        {
            Width = 16,
            Height = 16,
            Kind = PackIconMingCuteIconsKind.ConnectionLine,
        };
        BindResource(chainIcon, TemplatedControl.ForegroundProperty, "AppAccentBrush");
        chainIcon.VerticalAlignment = VerticalAlignment.Center;
        var chainTitle = new TextBlock { Classes = { "dialog-section-title" } };
        chainTitle.Bind(TextBlock.TextProperty, Loc("Connections.Card.Chain"));
        summaryStack.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { chainIcon, chainTitle },
        });

        var chainText = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
        };
        BindResource(chainText, TextBlock.ForegroundProperty, "AppAccentBrush");
        // Wrapping lets a long chain break across lines instead of being clipped at the dialog's
        // width.
        chainText.TextWrapping = TextWrapping.Wrap;
        AutomationProperties.SetAutomationId(chainText, "Connections.Detail.SummaryChain");
        chainText.Bind(TextBlock.TextProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.DetailSummaryChain));
        summaryStack.Children.Add(chainText);

        var ruleLabel = new TextBlock { Classes = { "dialog-label" } };
        ruleLabel.Bind(TextBlock.TextProperty, Loc("Connections.Card.Rule"));
        var ruleText = new TextBlock();
        BindResource(ruleText, TextBlock.ForegroundProperty, "AppTextPrimaryBrush");
        ruleText.Bind(TextBlock.TextProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.DetailSummaryRule));
        ruleText.TextWrapping = TextWrapping.Wrap;
        AutomationProperties.SetAutomationId(ruleText, "Connections.Detail.SummaryRule");

        var ruleBox = new Border();
        BindResource(ruleBox, Border.BackgroundProperty, "AppInputBrush");
        ruleBox.CornerRadius = new CornerRadius(10);
        ruleBox.Padding = new Thickness(12, 8, 12, 8);
        ruleBox.Child = new StackPanel { Spacing = 3, Children = { ruleLabel, ruleText } };
        summaryStack.Children.Add(ruleBox);

        // Three equal star columns give upload, download and duration the same width whatever
        // their text.
        summaryStack.Children.Add(new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            ColumnSpacing = 8,
            Children =
            {
                CreateSummaryMetric(
                    0,
                    "Common.Upload",
                    "Connections.Detail.SummaryUpload",
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.DetailSummaryUpload)),
                CreateSummaryMetric(
                    1,
                    "Common.Download",
                    "Connections.Detail.SummaryDownload",
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.DetailSummaryDownload)),
                CreateSummaryMetric(
                    2,
                    "Connections.Card.Duration",
                    "Connections.Detail.SummaryDuration",
                    CompiledBinding.Create((ConnectionViewModel vm) => vm.DetailSummaryDuration)),
            },
        });

        var detailGroups = new ItemsControl();
        AutomationProperties.SetAutomationId(detailGroups, "Connections.Detail.Groups");
        // Detail groups come from DetailGroups on the view model. Each
        // ConnectionDetailGroupViewModel is rendered by BuildDetailGroup inside the panel from
        // BuildDetailGroupsPanel.
        detailGroups.Bind(ItemsControl.ItemsSourceProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.DetailGroups));
        detailGroups.ItemsPanel = new FuncTemplate<Panel?>(() => BuildDetailGroupsPanel(serviceProvider));
        detailGroups.ItemTemplate = new FuncDataTemplate<ConnectionDetailGroupViewModel>((_, _) => BuildDetailGroup(serviceProvider));
        detailStack.Children.Add(detailGroups);

        var footer = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(24, 4, 24, 24),
        };
        Grid.SetRow(footer, 2);
        detailGrid.Children.Add(footer);

        var footerCloseButton = new Button { Classes = { "dialog-secondary" } };
        AutomationProperties.SetAutomationId(footerCloseButton, "Connections.Detail.CloseFooterButton");
        footerCloseButton.Bind(Button.CommandProperty, CompiledBinding.Create((ConnectionViewModel vm) => vm.CloseDetailDialogCommand));
        footerCloseButton.Bind(ContentControl.ContentProperty, Loc("Common.Close"));
        footer.Children.Add(footerCloseButton);

        // The name set on pageRoot only becomes findable once it is registered in a scope attached
        // to the view. Registration has to happen before Complete, which closes the scope to
        // further registrations.
        var nameScope = new NameScope();
        nameScope.Register("ConnectionPageRoot", pageRoot);
        NameScope.SetNameScope(rootObject, nameScope);
        nameScope.Complete();
    }
}
