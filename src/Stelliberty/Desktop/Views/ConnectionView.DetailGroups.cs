/*
 * Builds in code the Avalonia controls that show connection details as titled sections of
 * label/value rows. A section binds its heading to "Title" and its list to "Rows", and
 * CreateDetailRow renders each row item. No binding names a source, so each resolves against the
 * DataContext the control inherits.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop.Views;

public sealed partial class ConnectionView : UserControl
{
    private static Panel BuildDetailGroupsPanel(System.IServiceProvider? serviceProvider)
    {
        var panel = new StackPanel();
        // Template priority lets a local Spacing value set later override this 10-pixel default.
        panel.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
        return panel;
    }

    private static Control BuildDetailGroup(System.IServiceProvider? serviceProvider)
    {
        var title = new TextBlock();
        title.Classes.Add("dialog-section-title");
        title.Bind(TextBlock.TextProperty, new Binding("Title"));

        // The template ignores its arguments; each row reads its data through its inherited
        // DataContext.
        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ConnectionDetailRowViewModel>((_, _) => CreateDetailRow())
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));

        var content = new StackPanel { Spacing = 8d };
        content.Children.Add(title);
        content.Children.Add(rows);

        var section = new Border { Child = content };
        section.Classes.Add("dialog-section");
        return section;
    }

    private static Control CreateDetailRow()
    {
        var label = new TextBlock();
        label.Classes.Add("dialog-label");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));

        var value = new TextBlock();
        Grid.SetColumn(value, 1);
        value.Classes.Add("connection-detail-value");
        value.Bind(Control.TagProperty, new Binding("Tag"));
        value.Bind(TextBlock.TextProperty, new Binding("Value"));

        // A fixed 104-pixel label column keeps values aligned across rows, while the star column
        // gives values the remaining width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(104d, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1d, GridUnitType.Star))
            },
            ColumnSpacing = 12d
        };
        // The label has no Grid.Column set, so it sits in column 0.
        grid.Children.Add(label);
        grid.Children.Add(value);

        var row = new Border { Child = grid };
        row.Classes.Add("connection-detail-row");
        row.Classes.Add("dense");
        return row;
    }
}
