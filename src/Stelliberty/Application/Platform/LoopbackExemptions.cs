using System;
using System.Collections.Generic;

namespace Stelliberty.Application.Platform;

/// <summary>An app container: its id (SID), display name, package name, and whether it is exempt from the loopback block.</summary>
public sealed record AppContainer(string Sid, string DisplayName, string PackageName, bool IsExempt);

/// <summary>The two OS calls behind the UWP loopback dialog.</summary>
public interface ILoopbackExemptions
{
    IReadOnlyList<AppContainer> Read();

    void Save(IReadOnlyCollection<string> exemptSids);
}

/// <summary>Systems without app containers: nothing can be read.</summary>
public sealed class NoAppContainers : ILoopbackExemptions
{
    public IReadOnlyList<AppContainer> Read() => throw new PlatformNotSupportedException("This system has no app containers.");

    public void Save(IReadOnlyCollection<string> exemptSids) => throw new PlatformNotSupportedException("This system has no app containers.");
}
