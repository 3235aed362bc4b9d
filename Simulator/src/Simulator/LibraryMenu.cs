/*
 * Shows a bus or one of its child libraries as a toggle button with a config button and a
 * right-click menu for switching among the children. The constructor sorts the bus's libraries,
 * picks the active one and calls updateModule, which builds the menu and writes the active flag
 * into each Library entry. childMenuClick moves the active flag to another child and raises
 * OnSwitchChild, while the toggle and the config button raise OnCheckedChanged and OnShowConfig.
 * Bus status changes arrive through LibStatusChanged, which runs updateStatus on the UI thread,
 * and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace Simulator
{
    // Böngészõs menükre emlékeztetõ menü
    public class LibraryMenu : UserControl
    {
        /// <summary>
        /// Backing field for Lock; it only tracks the state, and the Lock setter applies it to the
        /// menu and config button.
        /// </summary>
        bool locked;
        // eseménykezelõ függvények definiálása

        public delegate void CheckedChangedHandler(LibraryMenu menu, LibImpl lib, bool check);
        /// <summary>
        /// Raised from checkBox1_CheckedChanged, so it fires whenever code sets the checkbox too
        /// (Checked setter, updateModule, childMenuClick), not only on user clicks.
        /// </summary>
        public event CheckedChangedHandler OnCheckedChanged;

        public delegate void ShowConfigHandler(LibraryMenu menu, LibImpl lib);
        public event ShowConfigHandler OnShowConfig;

        public delegate void SwitchChildHandler(LibraryMenu menu, LibImpl oldChild, LibImpl newChild);
        public event SwitchChildHandler OnSwitchChild;

        /// <summary>
        /// One delegate instance is attached to every child menu item, so each click arrives at
        /// childMenuClick with the item as sender.
        /// </summary>
        EventHandler childMenuClickHandler;

        private System.ComponentModel.IContainer components = null;
        private ToolTip toolTip1;
        private ContextMenuStrip contextMenuStrip1;
        private CheckBox checkBox1;
        private Button cfgButton;
        private ImageList imageList1;
        private ErrorProvider errorProvider1;
        private ErrorProvider warningProvider;

        public bool Checked
        {
            get
            {
                return checkBox1.Checked;
            }

            set
            {
                checkBox1.Checked = value;
            }
        }

        Bus bus;
        /// <summary>
        /// Keyed by LibImpl.name, and every child of the bus is looked up by that name without a
        /// check, so a missing name throws KeyNotFoundException.
        /// </summary>
        Dictionary<String, Library> libraries = null;
        List<LibImpl> sortedChildren = null;

        /// <summary>
        /// Reapplies the title and the error or warning icon from the current lib, for callers that
        /// changed its error or warning text.
        /// </summary>
        public void RefreshErrors()
        {
            UpdateName();
        }

        LibImpl activeChild = null;
        LibImpl oldChild = null;

        /// <summary>
        /// Library entry matching activeChild; it stays null when the bus has no children, and
        /// UpdateName then clears both icons.
        /// </summary>
        Library lib = null;

        // default konstruktor
        public LibraryMenu()
        {
            // Leaves bus, libraries and the handler null, so updateModule is never run and Dispose
            // skips the unsubscribe.
            InitializeComponent();
        }

        public LibraryMenu(Bus bus, Dictionary<String, Library> libs)
        {
            InitializeComponent();
            childMenuClickHandler = new EventHandler(childMenuClick);
            this.bus = bus;
            libraries = libs;
            activeChild = null;
            oldChild = null;
            sortedChildren = new List<LibImpl>(bus.libraries.Count);
            // If several entries are flagged active, the last one enumerated wins; updateModule
            // later clears the flag on the others.
            foreach(LibImpl child in bus.libraries.Values)
            {
                if (libs[child.name].active)
                {
                    activeChild = child;
                }
                sortedChildren.Add(child);
            }
            // Orders by Order, then by title, e.g. (Order 2,"B"), (1,"C"), (1,"A") becomes A, C,
            // B.
            sortedChildren.Sort((LibImpl l1, LibImpl l2) =>
            {
                int result = l1.Order.CompareTo(l2.Order);
                if (result == 0)
                {
                    result = l1.title.CompareTo(l2.title);
                }
                return result;
            });
            // With no active flag set, the first child in sorted order becomes active.
            if (activeChild == null && sortedChildren.Count > 0)
            {
                activeChild = sortedChildren[0];
            }
            // Paired with the unsubscribe in Dispose.
            bus.StatusChanged += LibStatusChanged;
            updateModule();
        }

        void updateStatus()
        {
            // CANNOT_CONNECT leaves the image as it was and shows a warning icon on the config
            // button instead.
            switch(bus.Status) {
                case Simulator.Status.RUNNING:
                    checkBox1.Image = Simulator.Properties.Resources.system;
                    break;
                case Simulator.Status.CANNOT_CONNECT:
                    toolTip1.SetToolTip(this, String.Empty);
                    warningProvider.SetError(cfgButton, "Failed to open port");
                    break;
                default:
                    checkBox1.Image = null;
                    break;
            }
        }

        void LibStatusChanged(object sender, EventArgs e)
        {
            // StatusChanged may be raised off the UI thread; Invoke runs updateStatus on the
            // control's thread and waits for it.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(updateStatus));
            }
            else
            {
                updateStatus();
            }
        }

        /// <summary>
        /// Title rule: no active child shows the bus, a single child shows only its own title,
        /// otherwise both, e.g. bus "COM" with child "Motor" gives "COM: Motor".
        /// </summary>
        private void UpdateName()
        {
            if (activeChild == null)
            {
                SetMainText(bus.title, bus.desc);
            }
            else if (sortedChildren.Count == 1)
            {
                SetMainText(activeChild.title, activeChild.desc);
            }
            else
            {
                SetMainText(String.Format("{0}: {1}", bus.title, activeChild.title), activeChild.desc);
            }
            // An error wins over a warning, and the other provider is cleared so only one icon
            // shows on cfgButton.
            if ((lib != null) && (lib.error != null))
            {
                toolTip1.SetToolTip(this, String.Empty);
                warningProvider.SetError(cfgButton, String.Empty);
                errorProvider1.SetError(cfgButton, lib.error);
            }
            else
            {
                if ((lib == null) || (lib.warning == null))
                {
                    warningProvider.SetError(cfgButton, String.Empty);
                    errorProvider1.SetError(cfgButton, String.Empty);
                    // A port that failed to open keeps its warning.
                    if (bus.Status == Simulator.Status.CANNOT_CONNECT) updateStatus();
                }
                else
                {
                    toolTip1.SetToolTip(this, String.Empty);
                    errorProvider1.SetError(cfgButton, String.Empty);
                    warningProvider.SetError(cfgButton, lib.warning);
                }
            }
        }

        /// <summary>
        /// Locking disables the child menu and config button and switches the button to image 1 of
        /// imageList1.
        /// </summary>
        public bool Lock
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
                contextMenuStrip1.Enabled = !locked;
                cfgButton.Enabled = !locked;
                cfgButton.ImageIndex = locked ? 1 :0;
            }
        }

        /// <summary>
        /// The same description is set on the control, the checkbox and the button so hovering
        /// anywhere shows it.
        /// </summary>
        void SetMainText(string title, string desc)
        {
            checkBox1.Text = title;
            toolTip1.SetToolTip(this, desc);
            toolTip1.SetToolTip(checkBox1, desc);
            toolTip1.SetToolTip(cfgButton, desc);
        }

        /// <summary>
        /// Returns the displayed title, which UpdateName can change after a child switch.
        /// </summary>
        public string ComparableText
        {
            get
            {
                return checkBox1.Text;
            }
        }
 
        /// <summary>
        /// Builds menu items only when there are two or more children; with one child the menu
        /// stays empty and that child is simply active. Setting checkBox1.Checked here raises
        /// CheckedChanged, but from the constructor no handler is attached yet.
        /// </summary>
        void updateModule()
        {
            contextMenuStrip1.Items.Clear();
            if (bus != null)
            {
                if(sortedChildren.Count > 1)
                {
                    // Overwritten by UpdateName below, which adds the active child's title.
                    SetMainText(bus.title, bus.desc);
                    foreach (LibImpl child in sortedChildren)
                    {
                        Library library = libraries[child.name];
                        ToolStripMenuItem childMenu = new ToolStripMenuItem(child.title);
                        childMenu.Tag = child;
                        childMenu.Click += childMenuClickHandler;
                        if (child == activeChild)
                        {
                            childMenu.Checked = true;
                            // Clearing the flag on every other child keeps exactly one Library
                            // marked active.
                            library.active = true;
                            cfgButton.Visible = library.HasConfig;
                            checkBox1.Enabled = library.HasGui;
                            checkBox1.Checked = library.guiVisible;
                            lib = library;
                            updateStatus();
                        }
                        else
                        {
                            library.active = false;
                            childMenu.Checked = false;
                        }
                        contextMenuStrip1.Items.Add(childMenu);
                    }
                }
                else if(sortedChildren.Count == 1)
                {
                    LibImpl child = sortedChildren[0];
                    Library library = libraries[child.name];
                    SetMainText(child.title, child.desc);
                    activeChild = child;
                    library.active = true;
                    lib = library;
                    cfgButton.Visible = library.HasConfig;
                    checkBox1.Enabled = library.HasGui;
                    checkBox1.Checked = library.guiVisible;
                    updateStatus();
                }
                else
                {
                    lib = null;
                }
                UpdateName();
            }
            else
            {
                SetMainText("", "");
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (OnCheckedChanged != null)
            {
                OnCheckedChanged(this, activeChild, checkBox1.Checked);
            }
        }

        public void UncheckOtherToolStripMenuItems(ToolStripMenuItem selectedMenuItem)
        {
            selectedMenuItem.Checked = true;

            var otherMenuItems =
                from item in selectedMenuItem.Owner.Items.Cast<object>() // select all the items in this strip
                let a = new { item, ltoolStripMenuItem = item as ToolStripMenuItem } // distinguish between menu items and other items (like horizontal lines)
                where
                    a.ltoolStripMenuItem != null // filter out the menu items
                    && !a.item.Equals(selectedMenuItem) // filter out the menu item we selected; we want to leave this one as Checked
                select a.ltoolStripMenuItem // select the menu items
                ;

            foreach (var toolStripMenuItem in otherMenuItems) // uncheck the other items
            {
                toolStripMenuItem.Checked = false;
            }
        }

        /// <summary>
        /// Clicking the already checked item does nothing. The old lib is deactivated before lib is
        /// replaced, since afterwards the reference to it is gone.
        /// </summary>
        private void childMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem selectedMenuItem = (ToolStripMenuItem)sender;
            if (!selectedMenuItem.Checked)
            {
                LibImpl child = (LibImpl)(selectedMenuItem.Tag);
                oldChild = activeChild;
                Library library = libraries[child.name];
                lib.active = false; // we just checked another one in contextmenu so mark it as inactive
                activeChild = child;
                selectedMenuItem.Checked = true;
                library.active = true;
                lib = library;
                // Runs after lib is replaced so the error or warning shown belongs to the new
                // child.
                UpdateName();
                UncheckOtherToolStripMenuItems(selectedMenuItem);

                if (libraries[child.name].HasGui)
                {
                    checkBox1.Enabled = true;
                }
                else
                {
                    checkBox1.Enabled = false;
                    // This raises OnCheckedChanged with the new activeChild, because activeChild
                    // was already reassigned above.
                    checkBox1.Checked = false;
                }
                cfgButton.Visible = libraries[child.name].HasConfig;
                // Raised last, once the flags, menu checks and buttons all reflect the new child.
                if (OnSwitchChild != null)
                {
                    OnSwitchChild(this, oldChild, activeChild);
                }
            }
        }

        /// <summary>
        /// Toggles the checkbox only while it is enabled, that is while the active library has a
        /// GUI.
        /// </summary>
        private void nameLabel_Click(object sender, EventArgs e)
        {
            if (checkBox1.Enabled)
            {
                checkBox1.Checked = !checkBox1.Checked;
            }
        }

        /// <summary>
        /// Passes the currently active child, which may be null when the bus has no children.
        /// </summary>
        private void cfgButton_Click(object sender, EventArgs e)
        {
            if (OnShowConfig != null)
            {
                OnShowConfig(this, activeChild);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Without this the bus would keep a reference to the control and call LibStatusChanged
            // on it after disposal.
            if (disposing && (bus != null))
            {
                bus.StatusChanged -= LibStatusChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The checkbox uses button appearance so it works as a toggle button, and the same context
        /// menu is attached to both the control and the checkbox. Images 0 and 1 of the image list
        /// are the ones the Lock setter switches between, and neither error provider blinks.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryMenu));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.cfgButton = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.warningProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // checkBox1
            // 
            this.checkBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBox1.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.checkBox1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBox1.Location = new System.Drawing.Point(0, 0);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(178, 24);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "dfg";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "gears.png");
            this.imageList1.Images.SetKeyName(1, "gears_dis.png");
            // 
            // cfgButton
            // 
            this.cfgButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cfgButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cfgButton.ImageIndex = 0;
            this.cfgButton.ImageList = this.imageList1;
            this.cfgButton.Location = new System.Drawing.Point(179, 0);
            this.cfgButton.Name = "cfgButton";
            this.cfgButton.Size = new System.Drawing.Size(22, 24);
            this.cfgButton.TabIndex = 1;
            this.cfgButton.UseVisualStyleBackColor = true;
            this.cfgButton.Click += new System.EventHandler(this.cfgButton_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // warningProvider
            // 
            this.warningProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.warningProvider.ContainerControl = this;
            this.warningProvider.Icon = ((System.Drawing.Icon)(resources.GetObject("warningProvider.Icon")));
            // 
            // LibraryMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.cfgButton);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "LibraryMenu";
            this.Size = new System.Drawing.Size(217, 24);
            this.toolTip1.SetToolTip(this, "Description of the library");
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
