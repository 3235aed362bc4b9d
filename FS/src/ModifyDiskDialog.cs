/*
 * Edits which image file an SD card slot uses. ShowDialog loads the slot's image through SetFile,
 * which also reads the image's write protection into the checkbox. Open and New replace the image
 * and Clear empties the slot. FileName is the result for the caller. ok_Click writes a changed
 * write protection back to the image before closing with OK, and the dialog stays open if that
 * fails. Cancel closes without touching the write protection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FS
{
    /// <summary>
    /// The image file of an SD card slot: choose an image, create a new one, or clear the slot
    /// (FileName null). The write protection of the image is set when the dialog is closed with OK.
    /// </summary>
    internal class ModifyDiskDialog : Form
    {
        private const string Filter = "SD card images (*.img)|*.img|All files|*.*";
        /// <summary>
        /// The size list offers these in the same order, so size.SelectedIndex indexes this array;
        /// index 1, 64 MB, is preselected.
        /// </summary>
        private static readonly int[] SizesMB = { 16, 64, 256, 1024 };

        private TextBox file = new TextBox();
        private Button browse = new Button();
        private Button create = new Button();
        private Button clear = new Button();
        private ComboBox size = new ComboBox();
        private CheckBox writeProtect = new CheckBox();
        private Button ok = new Button();
        private Button cancel = new Button();

        public string FileName { get; private set; }

        public ModifyDiskDialog()
        {
            var fileLabel = new Label { Text = "Image file:", Location = new Point(12, 15), AutoSize = true };
            file.Location = new Point(90, 12);
            file.Width = 300;
            file.ReadOnly = true;
            browse.Text = "Open...";
            browse.Location = new Point(90, 42);
            browse.Click += browse_Click;
            create.Text = "New...";
            create.Location = new Point(170, 42);
            create.Click += create_Click;
            clear.Text = "Clear";
            clear.Location = new Point(250, 42);
            clear.Click += (s, e) => SetFile(null);
            var sizeLabel = new Label { Text = "New size:", Location = new Point(12, 83), AutoSize = true };
            size.Location = new Point(90, 80);
            // DropDownList keeps the selection on one of the listed sizes, so create_Click always
            // has a valid index.
            size.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (int mb in SizesMB) size.Items.Add(mb + " MB");
            size.SelectedIndex = 1;
            writeProtect.Text = "Write protected";
            writeProtect.Location = new Point(90, 110);
            writeProtect.AutoSize = true;
            ok.Text = "OK";
            ok.Location = new Point(234, 145);
            ok.Click += ok_Click;
            cancel.Text = "Cancel";
            cancel.Location = new Point(315, 145);
            cancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { fileLabel, file, browse, create, clear, sizeLabel, size, writeProtect, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(402, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Shows the image of slot (0..2); image is the slot's current file or null.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner, int slot, string image)
        {
            // The title numbers slots from 1, so slot 0 shows "SD card 1".
            Text = "SD card " + (slot + 1);
            SetFile(image);
            return ShowDialog(owner);
        }

        private void SetFile(string image)
        {
            FileName = image;
            // A null image is shown as an empty box, and the checkbox falls back to unchecked when
            // there is no image.
            file.Text = image ?? "";
            bool wp = false;
            if (image != null) FSCalls.ffs_media_getwriteprotect(image, out wp);
            writeProtect.Checked = wp;
        }

        private void browse_Click(object sender, EventArgs e)
        {
            // The open dialog starts at the current image, if there is one.
            using (var dlg = new OpenFileDialog { Filter = Filter, FileName = FileName })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK) SetFile(dlg.FileName);
            }
        }

        private void create_Click(object sender, EventArgs e)
        {
            using (var dlg = new SaveFileDialog { Filter = Filter, DefaultExt = "img" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // The new image gets the write protection currently checked; 64 MB becomes 64 *
                // 1024 * 1024 = 67,108,864 bytes, worked out in long.
                FS_ERR err = FSCalls.CreateNew(dlg.FileName, writeProtect.Checked, SizesMB[size.SelectedIndex] * 1024L * 1024L);
                if (err == FS_ERR.F_NO_ERROR)
                {
                    SetFile(dlg.FileName);
                }
                else
                {
                    // On failure the slot keeps its previous image.
                    MessageBox.Show(this, "Could not create " + dlg.FileName + ": " + FSCalls.GetError(err), "New SD card image", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            bool wp;
            // Protection is written only when there is an image, its current state could be read,
            // and that state differs from the checkbox.
            if (FileName != null && FSCalls.ffs_media_getwriteprotect(FileName, out wp) == FS_ERR.F_NO_ERROR && wp != writeProtect.Checked)
            {
                FS_ERR err = FSCalls.ffs_media_setwriteprotect(FileName, writeProtect.Checked);
                if (err != FS_ERR.F_NO_ERROR)
                {
                    MessageBox.Show(this, "Could not change the write protection of " + Path.GetFileName(FileName) + ": " + FSCalls.GetError(err), "SD card", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Returning without setting DialogResult leaves the dialog open for another
                    // try or Cancel.
                    return;
                }
            }
            // Setting DialogResult closes the modal dialog, and ShowDialog returns OK.
            DialogResult = DialogResult.OK;
        }
    }
}
