/* Stand-in for the Windows desktop window manager calls of the taskbar thumbnail (dwmapi.dll).
 * There is no taskbar thumbnail under X11: every call succeeds and changes nothing. Mapped by a
 * <dllmap> in Simulator.exe.config. */
#define EXPORT __attribute__((visibility("default")))

EXPORT int DwmSetWindowAttribute(void *hwnd, int attribute, const void *value, int size) { return 0; }
EXPORT int DwmSetIconicThumbnail(void *hwnd, void *hbitmap, int flags) { return 0; }
EXPORT int DwmInvalidateIconicBitmaps(void *hwnd) { return 0; }
