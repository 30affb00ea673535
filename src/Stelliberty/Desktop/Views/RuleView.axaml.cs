using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Stelliberty.Desktop.Views
{
    public sealed partial class RuleView : UserControl
    {
        public RuleView()
        {
            // Loads RuleView.axaml; without it the page has no controls.
            InitializeComponent(loadXaml: true);
        }
    }
}
