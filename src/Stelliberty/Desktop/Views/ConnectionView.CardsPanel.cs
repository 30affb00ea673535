/*
 * Supplies one shared template that creates the virtualizing wrap panel laying out connection
 * cards, with fixed minimum width, card height, spacing and edge padding.
 */
namespace Stelliberty.Desktop.Views;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Stelliberty.Desktop.Controls;

// 连接视图
public sealed partial class ConnectionView : UserControl {
  // 连接卡片列表的虚拟化换行面板模板
  private static readonly ITemplate<Panel?> _connectionCardsPanelTemplate =
    new FuncTemplate<Panel?>(() => BuildConnectionListPanel(null));

  // 创建连接卡片面板（最小宽度/卡片高度/行距/列距/边距）
  private static Panel? BuildConnectionListPanel(System.IServiceProvider? serviceProvider) {
    // The template factory passes null for the service provider, and this method never reads it.
    var panel = new VirtualizingWrapPanel();
    // Each value is set at Template priority, so a local value set on the panel can still override
    // these defaults.
    panel.SetValue(
      VirtualizingWrapPanel.MinItemWidthProperty,
      344d,
      BindingPriority.Template
    );
    panel.SetValue(
      VirtualizingWrapPanel.ItemHeightProperty,
      182d,
      BindingPriority.Template
    );
    panel.SetValue(
      VirtualizingWrapPanel.ColumnSpacingProperty,
      12d,
      BindingPriority.Template
    );
    panel.SetValue(
      VirtualizingWrapPanel.RowSpacingProperty,
      12d,
      BindingPriority.Template
    );
    panel.SetValue(
      VirtualizingWrapPanel.EdgePaddingProperty,
      0d,
      BindingPriority.Template
    );
    return panel;
  }
}
