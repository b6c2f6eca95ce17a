/*
 * Controls the game's window through user32 calls: minimize, maximize, restore and the drag each
 * act on whichever window is active when called. Window size and quitting go through Unity's
 * Screen and Application instead.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// 无边框窗口的Windows调用(user32.dll)
/// </summary>
public class Win32Manager
{
    private const int SW_SHOWMINIMIZED = 2;
    private const int SW_SHOWMAXIMIZED = 3;
    private const int SW_RESTORE = 9;
    private const int WM_SYSCOMMAND = 0x0112;
    private const int SC_MOVE = 0xF010;
    private const int HTCAPTION = 0x0002;

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool ReleaseCapture();

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// 最小化
    /// </summary>
    public static void Minimize()
    {
        ShowWindow(GetActiveWindow(), SW_SHOWMINIMIZED);
    }

    /// <summary>
    /// 最大化
    /// </summary>
    public static void Maximize()
    {
        ShowWindow(GetActiveWindow(), SW_SHOWMAXIMIZED);
    }

    /// <summary>
    /// 还原
    /// </summary>
    public static void Restore()
    {
        ShowWindow(GetActiveWindow(), SW_RESTORE);
    }

    /// <summary>
    /// 拖动窗口
    /// </summary>
    public static void DragWindow()
    {
        // Releasing the mouse capture lets Windows take over the pressed button; SC_MOVE combined
        // with HTCAPTION makes Windows run its own move loop as if the title bar were being
        // dragged, so this is meant to be called while the button is held.
        ReleaseCapture();
        SendMessage(GetActiveWindow(), WM_SYSCOMMAND, (IntPtr)(SC_MOVE | HTCAPTION), IntPtr.Zero);
    }

    /// <summary>
    /// 设置窗口大小
    /// </summary>
    public static void SetWindwSize(int width, int height, bool fullScreen)
    {
        Screen.SetResolution(width, height, fullScreen);
    }

    /// <summary>
    /// 退出程序
    /// </summary>
    public static void ExitProgress()
    {
        Application.Quit();
    }
}
