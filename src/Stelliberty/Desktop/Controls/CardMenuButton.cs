using Avalonia.Controls;

namespace Stelliberty.Desktop.Controls;

/// <summary>The icon button on a card that opens the card's menu; its look comes from the toolbar-icon style.</summary>
public class CardMenuButton : Button
{
}
