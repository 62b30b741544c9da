/*
 * Stand-in for the four user32 calls that NumericEdit makes (GetWindowDC, ReleaseDC,
 * TrackMouseEvent, SetWindowPos). Mono's own user32 replacement lacks the first three, so
 * Pelravik.Windows.Forms.dll.config maps user32.dll here when the library runs under Mono.
 * A window handle under Mono's X11 driver is the X id of a control's client window; the frame
 * that holds the spin buttons is its parent window. libX11 and libgdiplus are opened at run
 * time, so only their runtime packages are needed.
 */
#include <dlfcn.h>
#include <stdlib.h>

typedef unsigned long XID;
typedef void Display;

#define SWP_FRAMECHANGED 0x0020

typedef struct
{
    unsigned int cbSize;
    unsigned int dwFlags;
    void *hwndTrack;
    unsigned int dwHoverTime;
} TRACKMOUSEEVENT;

static Display *g_display;
static Display *(*pXOpenDisplay)(const char *);
static int (*pXQueryTree)(Display *, XID, XID *, XID *, XID **, unsigned int *);
static int (*pXFree)(void *);
static int (*pXFlush)(Display *);
static int (*pXClearArea)(Display *, XID, int, int, unsigned int, unsigned int, int);
static int (*pGdipCreateFromXDrawable_linux)(XID, Display *, void **);
static int (*pGdipDeleteGraphics)(void *);

/* Opens the libraries and the display connection once; returns 0 when that failed. */
static int Init(void)
{
    if (g_display)
        return 1;

    void *x11 = dlopen("libX11.so.6", RTLD_NOW);
    void *gdip = dlopen("libgdiplus.so.0", RTLD_NOW);
    if (!x11 || !gdip)
        return 0;

    pXOpenDisplay = dlsym(x11, "XOpenDisplay");
    pXQueryTree = dlsym(x11, "XQueryTree");
    pXFree = dlsym(x11, "XFree");
    pXFlush = dlsym(x11, "XFlush");
    pXClearArea = dlsym(x11, "XClearArea");
    pGdipCreateFromXDrawable_linux = dlsym(gdip, "GdipCreateFromXDrawable_linux");
    pGdipDeleteGraphics = dlsym(gdip, "GdipDeleteGraphics");

    g_display = pXOpenDisplay(NULL);
    return g_display != NULL;
}

/* The frame window around a control's client window, or 0. */
static XID FrameOf(void *hWnd)
{
    XID root, parent = 0, *children = NULL;
    unsigned int count;

    if (!pXQueryTree(g_display, (XID) hWnd, &root, &parent, &children, &count))
        return 0;
    if (children)
        pXFree(children);
    return parent;
}

/* The HDC is a GDI+ graphics on the frame: Mono's Graphics.FromHdc takes it as one. */
void *GetWindowDC(void *hWnd)
{
    void *graphics = NULL;
    XID frame;

    if (!Init() || !(frame = FrameOf(hWnd)))
        return NULL;
    if (pGdipCreateFromXDrawable_linux(frame, g_display, &graphics) != 0)
        return NULL;
    return graphics;
}

int ReleaseDC(void *hWnd, void *hDC)
{
    if (!hDC || !Init())
        return 0;
    pGdipDeleteGraphics(hDC);
    pXFlush(g_display);
    return 1;
}

/* Mono's X11 driver already posts the leave messages, so only the request is checked. */
int TrackMouseEvent(TRACKMOUSEEVENT *lpEventTrack)
{
    return lpEventTrack != NULL && lpEventTrack->cbSize == sizeof(TRACKMOUSEEVENT);
}

/*
 * Mono keeps position, size and Z order itself; a changed frame is exposed again so that Mono
 * sends WM_NCPAINT for it.
 */
int SetWindowPos(void *hWnd, void *hWndInsertAfter, int X, int Y, int cx, int cy, unsigned int uFlags)
{
    XID frame;

    if (!Init() || !(frame = FrameOf(hWnd)))
        return 0;
    if (uFlags & SWP_FRAMECHANGED)
    {
        pXClearArea(g_display, frame, 0, 0, 0, 0, 1);
        pXFlush(g_display);
    }
    return 1;
}
