/*
 * Gives a form a taskbar thumbnail: it keeps the application and device labels, scales a bundled
 * icon bitmap to the size the shell asks for, and passes it with a "device - application" caption
 * to a TaskbarTools helper. SetApplication and SetDevice mark the thumbnail as stale.
 * RegisterThumbnails either registers the tab with the current target name and invalidates it, or
 * unregisters it.
 */
using System;
using System.Windows.Forms;

namespace Simulator
{
    class TaskbarThumbnail
    {
        private string appName;
        private string targetName;
        private System.Drawing.Bitmap taskbarIcon;
        private TaskbarTools dwmHelpers;

        private bool updateThumb = false;

        public TaskbarThumbnail(Form taskForm)
        {
            dwmHelpers = new TaskbarTools(taskForm);
            taskbarIcon = new System.Drawing.Bitmap(Properties.Resources.RTCU_tray);
        }

        public void SendIconThumbnail(IntPtr size)
        {
            if (this.taskbarIcon == null) return;
            // The size value packs the width into the low 16 bits and the height into the high 16
            // bits, so 0x00C80140 gives 320 by 200.
            int width = size.ToInt32() & 0xFFFF;
            int height = size.ToInt32() >> 16;
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(taskbarIcon, width, height))
            {
                dwmHelpers.SetIconicThumbnail(bmp.GetHbitmap());
            }
            updateThumb = false;
            dwmHelpers.SetTabText(targetName + " - " + appName);
        }

        public void ShowLivePreview()
        {
            dwmHelpers.SetPeekActive(true);
        }

        public void SetApplication(string name, ushort version)
        {
            if (string.IsNullOrEmpty(name))
            {
                this.appName = "Unknown application";
            }
            else
            {
                // The version is in hundredths, so 123 is shown as "v1.23".
                this.appName = string.Format("{0} v{1:0.00}", name, version / 100.0);
            }
            updateThumb = true;
        }
        public void SetDevice(Simulator.data.Device dev)
        {
            if (dev == null)
            {
                this.targetName = "No device";
            }
            else
            {
                this.targetName = dev.Name;
            }
            updateThumb = true;
        }

        public void RegisterThumbnails(bool doRegister)
        {
            if (doRegister)
            {
                // The tab takes the target name at the time of this call, so SetDevice should run
                // first.
                dwmHelpers.RegisterTab(this.targetName);
                dwmHelpers.SetInvalidation();
            }
            else
            {
                dwmHelpers.UnRegisterTab();
            }
        }
    }
}
