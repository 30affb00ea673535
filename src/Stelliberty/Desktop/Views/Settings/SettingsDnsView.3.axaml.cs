using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsDnsView : UserControl
{
}
