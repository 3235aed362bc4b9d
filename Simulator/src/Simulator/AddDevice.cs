/*
 * Builds the dialog in code: the caller sets DeviceFolder, Targets, Device and optionally Modify
 * or Clone before showing it. OnLoad fills the type list from Targets and the fields from the
 * device. The OK handler checks the chosen type and the serial, writes the fields into the same
 * device object, and saves it with Save or SaveClone. When saving fails, the old values go back
 * into the device and the dialog stays open, so the caller's object is changed only on success.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// Creates a device, or edits or clones one (Modify, Clone): target, name and serial. The
    /// device is changed and saved in DeviceFolder only when OK succeeds; an edit with a new
    /// serial moves the device's folder, a clone copies it.
    /// </summary>
    public class AddDevice : Form
    {
        public string DeviceFolder;
        public data.Targets Targets;
        public bool Modify = false;
        public bool Clone = false;

        private data.Device device;
        private uint originalSerial;
        private ComboBox targetBox = new ComboBox();
        private PictureBox picture = new PictureBox();
        private Label description = new Label();
        private TextBox nameBox = new TextBox();
        private TextBox serialBox = new TextBox();

        public data.Device Device
        {
            get { return device; }
            // The serial is recorded before any editing, so Save and SaveClone can still find the
            // device's existing folder after the serial changes; a null value throws here.
            set
            {
                device = value;
                originalSerial = value.Serial;
            }
        }

        public AddDevice()
        {
            Label targetLabel = new Label() { Text = "Type:", Location = new Point(12, 15), AutoSize = true };
            targetBox.DropDownStyle = ComboBoxStyle.DropDownList;
            targetBox.Location = new Point(80, 12);
            targetBox.Width = 232;
            targetBox.SelectedIndexChanged += targetBox_SelectedIndexChanged;
            picture.Location = new Point(12, 42);
            picture.Size = new Size(64, 64);
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            description.Location = new Point(80, 42);
            description.Size = new Size(232, 64);
            Label nameLabel = new Label() { Text = "Name:", Location = new Point(12, 117), AutoSize = true };
            nameBox.Location = new Point(80, 114);
            nameBox.Width = 232;
            Label serialLabel = new Label() { Text = "Serial:", Location = new Point(12, 145), AutoSize = true };
            serialBox.Location = new Point(80, 142);
            serialBox.Width = 100;
            // Nine characters matches the nine-digit limit that ok_Click checks.
            serialBox.MaxLength = 9;
            // OK has no DialogResult of its own: ok_Click sets it only after a successful save, so
            // a failed check keeps the dialog open.
            Button ok = new Button() { Text = "OK", Location = new Point(156, 176) };
            ok.Click += ok_Click;
            Button cancel = new Button() { Text = "Cancel", Location = new Point(237, 176), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { targetLabel, targetBox, picture, description, nameLabel, nameBox, serialLabel, serialBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(324, 211);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text = Clone ? "Clone device" : (Modify ? "Edit device" : "New device");
            // A hidden target is listed only when it is the device's current profile, so editing a
            // device of a hidden type keeps its type selectable.
            foreach (data.Target t in Targets.targets)
            {
                if (!t.Hidden || t.Profile == device.target)
                {
                    targetBox.Items.Add(new TargetItem(t));
                    if (t.Profile == device.target) targetBox.SelectedIndex = targetBox.Items.Count - 1;
                }
            }
            // When the device's profile is not in the list, the first target is chosen.
            if (targetBox.SelectedIndex < 0 && targetBox.Items.Count > 0) targetBox.SelectedIndex = 0;
            nameBox.Text = device.Name;
            // New devices and clones start with an empty serial, so the user must type one. Edits
            // show the current serial padded to nine digits, for example 42 as 000000042.
            serialBox.Text = Modify ? device.Serial.ToString("D9") : "";
        }

        private class TargetItem
        {
            public data.Target Target;
            public TargetItem(data.Target t) { Target = t; }
            public override string ToString()
            {
                // Shows the family and type joined by a space, or the type alone when the family
                // is empty.
                return string.IsNullOrEmpty(Target.Family) ? Target.Type : Target.Family + " " + Target.Type;
            }
        }

        private void targetBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            data.Target t = ((TargetItem)targetBox.SelectedItem).Target;
            description.Text = t.Description;
            // A missing image file leaves the picture empty instead of failing.
            picture.Image = File.Exists(t.Img.Path) ? Image.FromFile(t.Img.Path) : null;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            uint serial;
            if (targetBox.SelectedItem == null)
            {
                MessageBox.Show(this, "Choose the type of the device.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only 1 to 999999999 passes: "0", an empty box or non-digits are rejected.
            if (!uint.TryParse(serialBox.Text, out serial) || serial == 0 || serial > 999999999)
            {
                MessageBox.Show(this, "The serial must be a number of up to 9 digits.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // This copy lets a failed save restore the three edited fields.
            data.Device old = device.Clone();
            device.target = ((TargetItem)targetBox.SelectedItem).Target.Profile;
            device.Name = nameBox.Text;
            device.Serial = serial;
            data.Device.SaveResult res;
            if (Clone)
            {
                // The original serial tells SaveClone which device folder to copy.
                res = device.SaveClone(DeviceFolder, originalSerial);
            }
            else if (Modify)
            {
                // An unchanged serial rewrites the device in its own folder.
                res = device.Save(DeviceFolder, serial == originalSerial, originalSerial);
            }
            else
            {
                res = device.Save(DeviceFolder, false);
            }
            // On failure the device gets its old target, name and serial back, and the dialog
            // stays open for another try.
            if (res != data.Device.SaveResult.SUCCESS)
            {
                device.target = old.target;
                device.Name = old.Name;
                device.Serial = old.Serial;
                MessageBox.Show(this, data.Device.GetError(res, "save"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
