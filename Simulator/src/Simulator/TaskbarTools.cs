using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// The window's taskbar thumbnail through the desktop window manager (dwmapi): the window asks
    /// for its thumbnail with WM_DWMSENDICONICTHUMBNAIL and gets the bitmap set here.
    /// </summary>
    class TaskbarTools
    {
        public const int WM_DWMSENDICONICTHUMBNAIL = 0x0323;
        public const int WM_DWMSENDICONICLIVEPREVIEWBITMAP = 0x0326;

        private const int DWMWA_FORCE_ICONIC_REPRESENTATION = 7;
        private const int DWMWA_HAS_ICONIC_BITMAP = 10;
        private const int DWMWA_DISALLOW_PEEK = 11;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetIconicThumbnail(IntPtr hwnd, IntPtr hbitmap, int flags);
        [DllImport("dwmapi.dll")]
        private static extern int DwmInvalidateIconicBitmaps(IntPtr hwnd);

        private Form form;

        public TaskbarTools(Form form)
        {
            this.form = form;
        }

        private void SetAttribute(int attribute, bool on)
        {
            int value = on ? 1 : 0;
            DwmSetWindowAttribute(form.Handle, attribute, ref value, sizeof(int));
        }

        public void SetIconicThumbnail(IntPtr hBitmap)
        {
            DwmSetIconicThumbnail(form.Handle, hBitmap, 0);
        }

        /// <summary>
        /// The thumbnail shows the window's title.
        /// </summary>
        public void SetTabText(string text)
        {
        }

        public void SetPeekActive(bool active)
        {
            SetAttribute(DWMWA_DISALLOW_PEEK, !active);
        }

        /// <summary>
        /// From now on the window supplies its own thumbnail bitmap.
        /// </summary>
        public void RegisterTab(string text)
        {
            SetAttribute(DWMWA_FORCE_ICONIC_REPRESENTATION, true);
            SetAttribute(DWMWA_HAS_ICONIC_BITMAP, true);
        }

        public void SetInvalidation()
        {
            DwmInvalidateIconicBitmaps(form.Handle);
        }

        public void UnRegisterTab()
        {
            SetAttribute(DWMWA_FORCE_ICONIC_REPRESENTATION, false);
            SetAttribute(DWMWA_HAS_ICONIC_BITMAP, false);
        }
    }
}
