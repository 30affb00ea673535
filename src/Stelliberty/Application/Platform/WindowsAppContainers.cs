/*
 * Wraps the firewall's network-isolation functions for app containers. Read first gathers the SIDs
 * in the loopback-exemption config into a case-insensitive set. It then enumerates all app
 * containers and marks each one exempt when its SID is in that set, returning them sorted by
 * display name. Save converts SID strings to native SIDs and passes them as the complete new list.
 * Native buffers are released in finally blocks, and nonzero results become
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Stelliberty.Application.Platform;

/// <summary>
/// The Windows firewall's app-container network isolation API: lists the app containers and which
/// of them are exempt from the loopback block, and sets that list.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsAppContainers : ILoopbackExemptions
{
    public IReadOnlyList<AppContainer> Read()
    {
        var exempt = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Check throws before the try, so the buffer is released only once the call has succeeded.
        Check(NetworkIsolationGetAppContainerConfig(out var configCount, out var configSids));
        try
        {
            var size = Marshal.SizeOf<SidAndAttributes>();
            for (var i = 0; i < configCount; i++)
                exempt.Add(SidText(Marshal.PtrToStructure<SidAndAttributes>(configSids + i * size).Sid));
        }
        finally
        {
            if (configSids != IntPtr.Zero)
                Marshal.FreeHGlobal(configSids);
        }

        Check(NetworkIsolationEnumAppContainers(1, out var count, out var containers));
        try
        {
            var size = Marshal.SizeOf<FirewallAppContainer>();
            var list = new List<AppContainer>();
            for (var i = 0; i < count; i++)
            {
                var container = Marshal.PtrToStructure<FirewallAppContainer>(containers + i * size);
                var sid = SidText(container.AppContainerSid);
                // The display name falls back to the container name and then to the SID; the
                // package name falls back to the container name and then to "".
                list.Add(new AppContainer(sid, container.DisplayName ?? container.AppContainerName ?? sid,
                    container.PackageFullName ?? container.AppContainerName ?? "", exempt.Contains(sid)));
            }
            // Sorted by display name using the current culture, ignoring case.
            return list.OrderBy(c => c.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
        }
        finally
        {
            NetworkIsolationFreeAppContainers(containers);
        }
    }

    public void Save(IReadOnlyCollection<string> exemptSids)
    {
        // Each string becomes a native SID with Attributes left at 0; a malformed SID string
        // throws Win32Exception carrying the last OS error.
        var sids = exemptSids.Select(text =>
        {
            if (!ConvertStringSidToSid(text, out var sid))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return new SidAndAttributes { Sid = sid };
        }).ToArray();
        try
        {
            // The array is the whole exemption list; an empty collection sends a count of 0.
            Check(NetworkIsolationSetAppContainerConfig((uint)sids.Length, sids));
        }
        finally
        {
            // The converted SIDs are released with LocalFree after the call, whether or not it
            // succeeded.
            foreach (var sid in sids)
                LocalFree(sid.Sid);
        }
    }

    /// <summary>
    /// A nonzero return is a Win32 error code; its system message becomes the exception text.
    /// </summary>
    private static void Check(uint result)
    {
        if (result != 0)
            throw new InvalidOperationException(new Win32Exception((int)result).Message);
    }

    private static string SidText(IntPtr sid)
    {
        if (!ConvertSidToStringSid(sid, out var text))
            throw new Win32Exception(Marshal.GetLastWin32Error());
        try
        {
            // The native UTF-16 text is copied to a managed string before the finally block frees
            // it.
            return Marshal.PtrToStringUni(text)!;
        }
        finally
        {
            LocalFree(text);
        }
    }

    /// <summary>
    /// Sequential layout keeps the native field order so PtrToStructure and the array passed to the
    /// set call line up with the OS structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SidAndAttributes
    {
        public IntPtr Sid;
        public uint Attributes;
    }

    /// <summary>
    /// CharSet.Unicode makes the string fields marshal as UTF-16 pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct FirewallAppContainer
    {
        public IntPtr AppContainerSid;
        public IntPtr UserSid;
        public string? AppContainerName;
        public string? DisplayName;
        public string? Description;
        public uint CapabilityCount;
        public IntPtr Capabilities;
        public uint BinaryCount;
        public IntPtr Binaries;
        public string? WorkingDirectory;
        public string? PackageFullName;
    }

    [DllImport("FirewallAPI.dll")]
    private static extern uint NetworkIsolationEnumAppContainers(uint flags, out uint count, out IntPtr containers);

    [DllImport("FirewallAPI.dll")]
    private static extern uint NetworkIsolationFreeAppContainers(IntPtr containers);

    [DllImport("FirewallAPI.dll")]
    private static extern uint NetworkIsolationGetAppContainerConfig(out uint count, out IntPtr sids);

    [DllImport("FirewallAPI.dll")]
    private static extern uint NetworkIsolationSetAppContainerConfig(uint count, SidAndAttributes[] sids);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool ConvertSidToStringSid(IntPtr sid, out IntPtr text);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool ConvertStringSidToSid(string text, out IntPtr sid);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr memory);
}
