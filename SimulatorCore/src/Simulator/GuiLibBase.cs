/*
 * Default GuiLib behaviour that library classes extend. InitLibrary stores the manager and
 * settings, and a subclass registers one window and one configuration window with AddGUIForm and
 * AddConfigForm. The host moves these windows with the Set and Get position methods and shows them
 * through ShowGUI and ShowConfig. A placed flag per window decides whether a stored position or
 * the host's default point is used on the first show. After StopLibrary, hasGUI and hasConfig are
 * false, the show calls return false, and the position calls set nothing and report empty values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// Base of every library: keeps the manager and settings handed to InitLibrary, and shows,
    /// hides and places the library's window and configuration window for the host.
    /// </summary>
    public class GuiLibBase : GuiLib
    {
        public ushort IntId { get; protected set; }
        public string Bus { get; protected set; }
        public string LibName { get; protected set; }
        public string ID { get; set; }

        /// <summary>
        /// This field is protected internal so that ConfigForm can reach the manager. It is null
        /// until InitLibrary runs.
        /// </summary>
        protected internal ILibManager storedManager;
        protected Dictionary<string, string> storedSettings;

        private GuiBaseForm guiForm;
        private ConfigForm configForm;
        // A window is placed at the host's default location the first time it is shown, unless a
        // stored position was set.
        private bool guiPlaced;
        private bool configPlaced;

        public bool hasGUI
        {
            get { return guiForm != null; }
        }

        public bool hasConfig
        {
            get { return configForm != null; }
        }

        /// <summary>
        /// The window's handle is created here, so the library may BeginInvoke on it at once.
        /// </summary>
        protected void AddGUIForm(GuiBaseForm form)
        {
            guiForm = form;
            // Manual start position lets a Location set by SetGUIPos or by the default placement
            // take effect, instead of Windows choosing the position when the form is first shown.
            form.StartPosition = FormStartPosition.Manual;
            IntPtr handle = form.Handle;
        }

        protected void AddConfigForm(ConfigForm form)
        {
            configForm = form;
            // This back link lets the form's buttons and close box reach this library's manager.
            form.Library = this;
            form.StartPosition = FormStartPosition.Manual;
            IntPtr handle = form.Handle;
        }

        public virtual int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
        {
            // An overriding library should call this base method so that storedManager is set;
            // ConfigForm's buttons do nothing while it is null.
            storedManager = manager;
            storedSettings = settings;
            return 0;
        }

        public virtual void StopLibrary()
        {
            // The null checks make a second StopLibrary call do nothing.
            if (guiForm != null)
            {
                guiForm.Dispose();
                guiForm = null;
            }
            if (configForm != null)
            {
                configForm.Dispose();
                configForm = null;
            }
        }

        public virtual int run_library()
        {
            return 0;
        }

        public virtual void EnableChanged(bool newState)
        {
        }

        /// <summary>
        /// The default accepts any configuration and reports no messages.
        /// </summary>
        public virtual bool CheckConfig(out string error, out string warning)
        {
            error = null;
            warning = null;
            return true;
        }

        private static void SetPos(Form form, Point loc, Size size, ref bool placed)
        {
            // An empty size, as GetPos reports for a missing window, counts as no stored position.
            // In that case the placed flag stays false, so Show still applies the host's default
            // point.
            if (form == null || size.IsEmpty) return;
            form.Location = loc;
            form.Size = size;
            placed = true;
        }

        private static void GetPos(Form form, out Point loc, out Size size)
        {
            loc = form == null ? Point.Empty : form.Location;
            size = form == null ? Size.Empty : form.Size;
        }

        public void SetGUIPos(Point loc, Size size)
        {
            SetPos(guiForm, loc, size, ref guiPlaced);
        }

        public void GetGUIPos(out Point loc, out Size size)
        {
            GetPos(guiForm, out loc, out size);
        }

        public void SetConfigPos(Point loc, Size size)
        {
            SetPos(configForm, loc, size, ref configPlaced);
        }

        public void GetConfigPos(out Point loc, out Size size)
        {
            GetPos(configForm, out loc, out size);
        }

        private static void Show(Form form, IntPtr parent, int defaultX, int defaultY, ref bool placed)
        {
            if (!placed)
            {
                // The default point is applied only once. After that, the form keeps wherever it
                // was moved or placed, even across hiding and showing.
                form.Location = new Point(defaultX, defaultY);
                placed = true;
            }
            // Showing an already visible form is skipped. Control.FromHandle gives null for a
            // handle that is not a control of this process, and the form is then shown without an
            // owner. With an owner, the window stays above the owner and minimises with it.
            if (!form.Visible)
            {
                form.Show(Control.FromHandle(parent));
            }
        }

        /// <summary>
        /// Returns whether the window is visible afterwards.
        /// </summary>
        public bool ShowGUI(IntPtr handle, bool show, int defaultX, int defaultY)
        {
            if (guiForm == null) return false;
            if (show)
            {
                Show(guiForm, handle, defaultX, defaultY, ref guiPlaced);
            }
            else
            {
                guiForm.Hide();
            }
            // Visible is read back after the call, so a hide request returns false.
            return guiForm.Visible;
        }

        public virtual bool ShowConfig(IntPtr handle)
        {
            if (configForm == null) return false;
            // Example: for a host form whose Right is 800 and Top is 100, a configuration window
            // not yet placed opens at (800, 100), against the host's right edge. Without an owning
            // Form, the window opens at (0, 0).
            Form owner = Control.FromHandle(handle) as Form;
            Show(configForm, handle, owner == null ? 0 : owner.Right, owner == null ? 0 : owner.Top, ref configPlaced);
            return true;
        }

        /// <summary>
        /// The base version ignores save, only hides the window and always returns true.
        /// </summary>
        public virtual bool CloseConfig(bool save)
        {
            if (configForm != null)
            {
                configForm.Hide();
            }
            return true;
        }
    }
}
