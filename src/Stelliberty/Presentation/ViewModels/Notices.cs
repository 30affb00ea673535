using System;

namespace Stelliberty.Presentation.ViewModels;

public enum NoticeKind
{
    Information,
    Success,
    Warning,
    Error,
}

/// <summary>Notices for the user; the main window shows them as window notifications.</summary>
public static class Notices
{
    public static event Action<string, string, NoticeKind>? Shown;

    public static void Show(string title, string message, NoticeKind kind) => Shown?.Invoke(title, message, kind);
}
