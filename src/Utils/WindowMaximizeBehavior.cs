/*
 * Keeps a maximized window within the work area of the monitor it is on. EnableWorkAreaMaximize
 * waits for the window's native handle and then hooks WndProc into its messages. On each
 * WM_GETMINMAXINFO, the hook finds the nearest monitor and rewrites the maximized position and
 * size in the structure the message points to. Other messages, and a failed monitor lookup, pass
 * through unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Galretor.Utils;

/// <summary>
/// A borderless window maximizes over the whole monitor, taskbar included; this keeps it to the work area.
/// </summary>
public static class WindowMaximizeBehavior
{
    private const int WmGetMinMaxInfo = 0x0024;
    private const uint MonitorDefaultToNearest = 0x00000002;

    /// <summary>
    /// Call this before the window is shown: the handle exists only after SourceInitialized, which
    /// is raised once, so subscribing later adds no hook.
    /// </summary>
    public static void EnableWorkAreaMaximize(Window window)
    {
        window.SourceInitialized += (s, e) =>
            HwndSource.FromHwnd(new WindowInteropHelper(window).Handle)?.AddHook(WndProc);
    }

    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg != WmGetMinMaxInfo)
            return IntPtr.Zero;

        IntPtr monitor = MonitorFromWindow(hwnd, MonitorDefaultToNearest);
        // GetMonitorInfo needs Size set to the structure's byte size, or the call fails.
        var monitorInfo = new MonitorInfo { Size = Marshal.SizeOf<MonitorInfo>() };
        if (monitor == IntPtr.Zero || !GetMonitorInfo(monitor, ref monitorInfo))
            return IntPtr.Zero;

        // Position is relative to the monitor; left unhandled so WPF still applies MinWidth and MinHeight
        var minMaxInfo = Marshal.PtrToStructure<MinMaxInfo>(lParam);
        RECT work = monitorInfo.Work;
        // Example: a monitor at (1920,0)-(3840,1080) with a 40-pixel taskbar at the bottom has the
        // work area (1920,0)-(3840,1040), giving MaxPosition (0,0) and MaxSize 1920 by 1040.
        minMaxInfo.MaxPosition = new POINT { X = work.Left - monitorInfo.Monitor.Left, Y = work.Top - monitorInfo.Monitor.Top };
        minMaxInfo.MaxSize = new POINT { X = work.Right - work.Left, Y = work.Bottom - work.Top };
        Marshal.StructureToPtr(minMaxInfo, lParam, true);
        return IntPtr.Zero;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// The field order mirrors the native layout that lParam points to; reordering the fields
    /// breaks the copy in and out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MinMaxInfo
    {
        public POINT Reserved;
        public POINT MaxSize;
        public POINT MaxPosition;
        public POINT MinTrackSize;
        public POINT MaxTrackSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MonitorInfo
    {
        public int Size;
        public RECT Monitor;
        public RECT Work;
        public uint Flags;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfo lpmi);
}
