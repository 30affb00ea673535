using System.Diagnostics.CodeAnalysis;

namespace Stelliberty.Desktop.Views.Settings {
  public sealed partial class SettingsDnsView : global::Avalonia.Controls.UserControl {
    /// <summary>
    /// Loads the layout from the markup file; child controls defined there exist only after this
    /// constructor returns.
    /// </summary>
    public SettingsDnsView() {
      InitializeComponent();
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true) {
      if (loadXaml) {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
      }
    }
  }
}
