/*
 * Lists the simulated devices stored as subfolders of a device folder (each holding a device.xml)
 * and lets the user load, create, edit, clone or delete one. The constructor reads the list from
 * disk through LoadDevices, which runs again after every confirmed add, edit, clone or delete.
 * Before deleting, editing or cloning the device the owner marked as CurrentDev, the form asks the
 * user and raises CloseCurrentDevice so the owner can close it or refuse. Before loading,
 * deleting, editing or cloning, IsDevOpen probes a lock file. Loading sets SelectedDevice and ends
 * the dialog with OK, and the owner-drawn list relies on MeasureItem to size the columns that
 * DrawItem paints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Simulator
{
    public class LoadDeviceForm : Form
    {
        private System.Windows.Forms.Button loadButton;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button editButton;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button cloneButton;
        private System.Windows.Forms.Button newDevButton;
        /// <summary>
        /// Resolves each loaded device's target by name and is handed to every AddDevice dialog.
        /// </summary>
        private data.Targets targets;
        private IContainer components = null;
        private List<data.Device> devices = new List<data.Device>();
        /// <summary>
        /// Assigned before the lock check in the load paths, so it only names the chosen device
        /// when the dialog ends with DialogResult.OK.
        /// </summary>
        data.Device selectedDevice = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The two fonts are created in the constructor and are not in components, so this form
            // disposes them itself.
            if (disposing)
            {
                boldFont?.Dispose();
                italicFont?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.loadButton = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.deleteButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.cloneButton = new System.Windows.Forms.Button();
            this.newDevButton = new System.Windows.Forms.Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // loadButton
            // 
            this.loadButton.Enabled = false;
            this.loadButton.Location = new System.Drawing.Point(98, 3);
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new System.Drawing.Size(75, 23);
            this.loadButton.TabIndex = 1;
            this.loadButton.Text = "Load";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // listBox1
            // 
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(500, 176);
            this.listBox1.TabIndex = 0;
            this.listBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox1_DrawItem);
            this.listBox1.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.listBox1_MeasureItem);
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.listBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseDoubleClick);
            // 
            // deleteButton
            // 
            this.deleteButton.Enabled = false;
            this.deleteButton.Location = new System.Drawing.Point(341, 3);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(75, 23);
            this.deleteButton.TabIndex = 4;
            this.deleteButton.Text = "Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(422, 3);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 5;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // editButton
            // 
            this.editButton.Enabled = false;
            this.editButton.Location = new System.Drawing.Point(179, 3);
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(75, 23);
            this.editButton.TabIndex = 2;
            this.editButton.Text = "Edit";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.closeButton);
            this.flowLayoutPanel1.Controls.Add(this.deleteButton);
            this.flowLayoutPanel1.Controls.Add(this.cloneButton);
            this.flowLayoutPanel1.Controls.Add(this.editButton);
            this.flowLayoutPanel1.Controls.Add(this.loadButton);
            this.flowLayoutPanel1.Controls.Add(this.newDevButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 176);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(500, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // cloneButton
            // 
            this.cloneButton.Enabled = false;
            this.cloneButton.Location = new System.Drawing.Point(260, 3);
            this.cloneButton.Name = "cloneButton";
            this.cloneButton.Size = new System.Drawing.Size(75, 23);
            this.cloneButton.TabIndex = 3;
            this.cloneButton.Text = "Clone";
            this.cloneButton.UseVisualStyleBackColor = true;
            this.cloneButton.Click += new System.EventHandler(this.cloneButton_Click);
            // 
            // newDevButton
            // 
            this.newDevButton.Location = new System.Drawing.Point(17, 3);
            this.newDevButton.Name = "newDevButton";
            this.newDevButton.Size = new System.Drawing.Size(75, 23);
            this.newDevButton.TabIndex = 0;
            this.newDevButton.Text = "New";
            this.newDevButton.UseVisualStyleBackColor = true;
            this.newDevButton.Click += new System.EventHandler(this.newDevButton_Click);
            // 
            // LoadDeviceForm
            // 
            this.AcceptButton = this.loadButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(500, 205);
            this.ControlBox = false;
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(430, 34);
            this.Name = "LoadDeviceForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Devices";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        /// <summary>
        /// Defaults to a "devices" folder beside the executable; the constructor replaces it when a
        /// folder is passed.
        /// </summary>
        string DeviceFolder = Path.Combine(Application.StartupPath, "devices");
        /// <summary>
        /// InitializeComponent must run before LoadDevices, because LoadDevices fills listBox1,
        /// which it creates.
        /// </summary>
        public LoadDeviceForm(data.Targets targets, string deviceFolder = null)
        {
            this.targets = targets;
            InitializeComponent();
            if (deviceFolder != null) DeviceFolder = deviceFolder;
            LoadDevices(DeviceFolder);
            boldFont = new Font(listBox1.Font, FontStyle.Bold);
            italicFont = new Font(listBox1.Font, FontStyle.Italic);
        }
        public data.Device SelectedDevice
        {
            get { return selectedDevice; }
        }

        /// <summary>
        /// Rebuilds devices from each immediate subfolder that contains device.xml, skipping files
        /// that load as null. A target name that targets.Get cannot resolve leaves trg null, and
        /// such rows are drawn as "Invalid device".
        /// </summary>
        private void LoadDevices(string folder)
        {
            devices.Clear();
            if (!Directory.Exists(folder)) return;
            foreach (string dir in Directory.EnumerateDirectories(folder))
            {
                if (File.Exists(Path.Combine(dir , "device.xml")))
                {
                    data.Device device = Common.LoadData<data.Device>(Path.Combine(dir , "device.xml"));
                    if (device != null)
                    {
                        device.trg = targets.Get(device.target);
                        devices.Add(device);
                    }
                }
            }
            listBox1.Items.Clear();
            listBox1.Items.AddRange(devices.ToArray());
        }
        private void loadButton_Click(object sender, EventArgs e)
        {
            // With nothing selected the click does nothing; the button itself stays enabled in
            // that case.
            if (listBox1.SelectedIndex < 0) return;
            selectedDevice = (data.Device)listBox1.SelectedItem;
            // IsDevOpen shows its own warning, so the dialog simply stays open.
            if (IsDevOpen(selectedDevice)) return;
            DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Handlers close the owner's open device and set Cancel to refuse.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler CloseCurrentDevice;
        /// <summary>
        /// Returns true when no handler is attached; a refusal warns the user and returns false.
        /// </summary>
        bool OnCloseCurrentDevice()
        {
            if (CloseCurrentDevice != null)
            {
                System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs(false);
                CloseCurrentDevice(this, e);
                if (e.Cancel)
                {
                    MessageBox.Show(this, "Failed to close device", "Close failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The action word completes the prompt, for example "deleted" gives "...before it can be
        /// deleted."
        /// </summary>
        bool reqCloseCurrentDev(string action)
        {
            if (MessageBox.Show(this, "The current device must be closed before it can be " + action + ".\nContinue?", "Close current device", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                if (OnCloseCurrentDevice())
                {
                    // With CurrentDev cleared, the selected row is repainted so it loses the
                    // italic font used for the open device.
                    CurrentDev = null;
                    listBox1.Invalidate(listBox1.GetItemRectangle(listBox1.SelectedIndex), true);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The lock file lives in a folder named by the serial padded to nine digits, for example
        /// serial 42 gives "000000042". Locking byte 0 throws if another process holds it, and any
        /// exception, including a missing folder, leads to the warning and a true result.
        /// </summary>
        bool IsDevOpen(data.Device dev)
        {
            try
            {
                // Determine if the device is in use
                string dir = Path.Combine(DeviceFolder , dev.Serial.ToString("D9"));
                FileStream fs = File.Open(Path.Combine(dir , "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // Another instance holds a lock on the first byte (see LibraryManager.LoadSettings).
                using (fs) fs.Lock(0, 1);
                // Leaving the using block disposes the stream, which releases the probe lock.
                return false;
            }
            catch (Exception)
            {
            }
            MessageBox.Show(this, "The device is in use. Please close any Emulator that is using it and try again.", "The device is in use", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return true;
        }
        /// <summary>
        /// Runs in order: close the current device if it is selected, probe the lock, confirm, then
        /// delete the folder and reload.
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0) return;
            data.Device dev = (data.Device)listBox1.SelectedItem;
            if (CurrentDev != null && CurrentDev.Serial == dev.Serial)
            {
                if (!reqCloseCurrentDev("deleted")) return;
            }
            if (IsDevOpen(dev)) return;
            // Confirm
            if (MessageBox.Show("Are you sure you want to delete the device " + dev.Name + "(" + dev.Serial + ")", "Delete device", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                string dir = Path.Combine(DeviceFolder, dev.Serial.ToString("D9"));
                if (Directory.Exists(dir))
                {
                    try
                    {
                        // Determine if the device is in use
                        FileStream fs = File.Open(Path.Combine(dir, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        // Opening the lock file for read and write before the recursive delete
                        // reports a file still held elsewhere as "in use".
                        fs.Close();
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch (IOException ex)
                        {
                            MessageBox.Show("Could not delete device.\n" + ex.Message, "Could not delete", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    catch (IOException)
                    {
                        MessageBox.Show("Device is in use and can not be deleted.", "Delete failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // Reloads even when the delete failed, so the list matches what is on disk.
                LoadDevices(DeviceFolder);
            }
            else
            {
                // Button states are refreshed because the close step may already have cleared
                // CurrentDev.
                listBox1_SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        private void listBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The open device cannot be reloaded by double-click; otherwise this matches
            // loadButton_Click.
            if (listBox1.SelectedIndex < 0 || (CurrentDev != null && ((data.Device)listBox1.SelectedItem).Serial == CurrentDev.Serial)) return;
            selectedDevice = (data.Device)listBox1.SelectedItem;
            if (IsDevOpen(selectedDevice)) return;
            DialogResult = DialogResult.OK;
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool selected = listBox1.SelectedIndex >= 0;
            bool isCurrent = selected && (CurrentDev != null && ((data.Device)listBox1.SelectedItem).Serial == CurrentDev.Serial);
            deleteButton.Enabled = selected;
            editButton.Enabled = selected;
            cloneButton.Enabled = selected;
            // Load stays enabled with no selection because isCurrent is false then; the click
            // handlers check the index.
            loadButton.Enabled = !isCurrent;
        }

        /// <summary>
        /// Same close-then-probe sequence as delete, then AddDevice edits the listed Device object
        /// in modify mode.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0) return;
            data.Device dev = (data.Device)listBox1.SelectedItem;
            if (CurrentDev != null && CurrentDev.Serial == dev.Serial)
            {
                // Confirm
                if (!reqCloseCurrentDev("edited")) return;
            }
            if (IsDevOpen(dev)) return;
            // Edit device
            AddDevice ad = new AddDevice();
            ad.DeviceFolder = DeviceFolder;
            ad.Device = dev;
            ad.Targets = targets;
            ad.Modify = true;
            ad.Clone = false;
            if (ad.ShowDialog(this) == DialogResult.OK)
            {
                LoadDevices(DeviceFolder);
            }
            else
            {
                // On cancel only the buttons are refreshed, since CurrentDev may have been cleared
                // along the way.
                listBox1_SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Paints three columns: bold target type, nine-digit serial, then name. With r.Left 0,
        /// margin 2 and maxTargetWidth 60, the serial starts at 62 and the name at 66 plus the
        /// serial's width.
        /// </summary>
        private void DrawItem(data.Device dev, Graphics g, Brush brush, Rectangle r)
        {
            if (dev == null || dev.trg == null)
            {
                g.DrawString("Invalid device", italicFont, brush, r.Left + margin, r.Top +margin);
                return;
            }
            string type = dev.trg.Type;

            SizeF size = g.MeasureString("M", boldFont);
            float x = r.Left;
            Font font = Font;
            // The device the owner has open is shown in italic.
            if (CurrentDev != null && dev.Serial == CurrentDev.Serial)
            {
                font = italicFont;
            }
            g.DrawString(type, boldFont, brush, x, r.Top + margin);
            x += margin + maxTargetWidth;
            g.DrawString(dev.Serial.ToString("D9"), font, brush, x, r.Top + margin);
            SizeF serialSize = g.MeasureString(dev.Serial.ToString("D9"), Font);
            x += 2 * margin + serialSize.Width;
            g.DrawString(dev.Name, font, brush, x, r.Top + margin);
        }
        /// <summary>
        /// Index is negative when the list is empty, so there is nothing to draw. Selected rows use
        /// the system highlight-text brush; other rows get a brush in the item's fore color,
        /// disposed after drawing.
        /// </summary>
        private void listBox1_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0) return;
            ListBox listBox = (ListBox)sender;
            data.Device dev = (data.Device)listBox.Items[e.Index];

            e.DrawBackground();
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                DrawItem(dev, e.Graphics, SystemBrushes.HighlightText, e.Bounds);
            }
            else
            {
                using (Brush brush = new SolidBrush(e.ForeColor))
                {
                    DrawItem(dev, e.Graphics, brush, e.Bounds);
                }
            }
        }

        /// <summary>
        /// Only ever grows as MeasureItem sees wider type names, so DrawItem's name and serial
        /// columns line up across all rows.
        /// </summary>
        float maxTargetWidth = 0;
        int margin = 2;
        Font boldFont;
        Font italicFont;
        /// <summary>
        /// Height is the taller of the bold type text and an "M" in the form font, plus a margin
        /// above and below, so a 13-pixel line gives 17. The cast truncates fractions.
        /// </summary>
        private void listBox1_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            data.Device dev = (data.Device)listBox.Items[e.Index];
            
            SizeF mSize = e.Graphics.MeasureString("M", Font);

            SizeF size;
            if (dev.trg != null)
            {
                size = e.Graphics.MeasureString(dev.trg.Type, boldFont);
            }
            else
            {
                size = mSize;
            }
            if (size.Width > maxTargetWidth)
            {
                maxTargetWidth = size.Width;
            }
            if (size.Height > mSize.Height)
            {
                e.ItemHeight = (int)(size.Height + margin * 2) ;
            }
            else
            {
                e.ItemHeight = (int)(mSize.Height + margin * 2);
            }
        }
        data.Device currentDev;
        /// <summary>
        /// Set by the owner to the device it already has open; matched against list entries by
        /// Serial, not by reference.
        /// </summary>
        public data.Device CurrentDev { get => currentDev; set => currentDev = value; }

        /// <summary>
        /// Same close-then-probe sequence as edit, but AddDevice receives a copy from dev.Clone()
        /// with Clone set, leaving the listed device untouched.
        /// </summary>
        private void cloneButton_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0) return;
            data.Device dev = (data.Device)listBox1.SelectedItem;
            if (CurrentDev != null && CurrentDev.Serial == dev.Serial)
            {
                // Confirm
                if (!reqCloseCurrentDev("cloned")) return;
            }
            if (IsDevOpen(dev)) return;
            // Clone device
            data.Device clone = dev.Clone();
            AddDevice ad = new AddDevice();
            ad.DeviceFolder = DeviceFolder;
            ad.Device = clone;
            ad.Targets = targets;
            ad.Modify = true;
            ad.Clone = true;
            if (ad.ShowDialog() == DialogResult.OK)
            {
                LoadDevices(DeviceFolder);
            }
            else
            {
                listBox1_SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens AddDevice on a blank Device without setting Modify or Clone; on cancel nothing on
        /// disk has changed, so the list is left as is.
        /// </summary>
        private void newDevButton_Click(object sender, EventArgs e)
        {
            AddDevice ad = new AddDevice();
            Common.AddHelpFor(ad, "10011");
            ad.DeviceFolder = DeviceFolder;
            ad.Device = new data.Device();
            ad.Targets = targets;
            if (ad.ShowDialog(this) == DialogResult.OK)
            {
                LoadDevices(DeviceFolder);
            }
        }
    }
}
