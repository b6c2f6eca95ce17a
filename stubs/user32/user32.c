/* Stand-in of Windows' user32.dll for Win32Manager: there is one window, and each call prints
   what it does to it and returns as Windows would. */
#include <stdint.h>
#include <stdio.h>

#define SW_SHOWMINIMIZED 2
#define SW_SHOWMAXIMIZED 3
#define SW_RESTORE 9

static int nShow = SW_RESTORE;

static void Say(const char *what)
{
    printf("user32: window %s\n", what);
    fflush(stdout);
}

void *GetActiveWindow(void)
{
    return (void *)1;
}

/* Returns whether the window was visible before, which it always is. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    nShow = nCmdShow;
    Say(nCmdShow == SW_SHOWMINIMIZED ? "minimized" : nCmdShow == SW_SHOWMAXIMIZED ? "maximized" : "restored");
    return 1;
}

int IsIconic(void *hWnd)
{
    return nShow == SW_SHOWMINIMIZED;
}

int IsZoomed(void *hWnd)
{
    return nShow == SW_SHOWMAXIMIZED;
}

int ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(void *hWnd, int wMsg, intptr_t wParam, intptr_t lParam)
{
    if (wMsg == 0x0112 && (wParam & 0xFFF0) == 0xF010)
    {
        Say("dragged");
    }
    return 0;
}
