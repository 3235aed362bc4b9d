/*
 * Lets the user browse and edit the media that the FsLib object exposes. A drive list picks a
 * media index, and a background thread (UpdateDirThread) refreshes that media's directory tree
 * through lib, then posts the result to the UI thread, which rebuilds the folder tree and
 * reselects the current path. Selecting a folder binds its files, wrapped as FileVisualizer rows
 * and narrowed by the filter box, to the grid. Single context-menu actions run on short-lived
 * threads guarded by fsLock through Monitor.TryEnter, so an overlapping action reports busy
 * instead of waiting. Bulk import, export and delete run a worker thread with a FileProgressDialog
 * and disable the form until that dialog closes. Up to three SD card image paths are kept in lib
 * settings, and the checked one is mounted on its own thread; EnableFileSystem starts the refresh
 * thread and allows mounting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MessageControls;
using Simulator;

namespace FS
{
    internal partial class FileSystem : GuiBaseForm
    {
        /// <summary>
        /// SDCardEnabled decides whether the card slots can be used at all; when it is false,
        /// InitSDCardGUI forces the None choice and stores 0 as the selected card.
        /// </summary>
        public FileSystem(FsLib fsl, bool SDCardEnabled)
        {

            InitializeComponent();
            // modifyDiskDlg already exists here because field initializers run before the
            // constructor body.
            Common.AddHelpFor(modifyDiskDlg, "20010");

            // lib has to be set before InitSDCardGUI, which reads the card paths and the selected
            // slot from its settings.
            lib = fsl;
            // The grid uses only the designer columns bound to Name, Size and Date;
            // auto-generation would add columns of its own for the FileVisualizer properties.
            fileList.AutoGenerateColumns = false;
            // This fires driveList_SelectedIndexChanged, which does nothing yet because fsEnabled
            // is still false.
            driveList.SelectedIndex = (int) SelectMedia.SDCARD;
            folderTree.Nodes.Clear();
            // Runs last, after every control exists, because checking a radio button here fires
            // sdCard1lbl_CheckedChanged.
            InitSDCardGUI(SDCardEnabled);
        }

        private ModifyDiskDialog modifyDiskDlg = new ModifyDiskDialog();
        #region "Variables and constants"
        /// <summary>
        /// Path of the card image in the checked slot; null means no card is to be mounted.
        /// </summary>
        private string sdCard = null;
        /// <summary>
        /// Path mounted by the last enabled updateSDCard run; comparing it with sdCard decides
        /// whether to unmount first.
        /// </summary>
        private string oldSdCard = null;
        /// <summary>
        /// One image path per slot, null for an empty slot or one whose image failed validation.
        /// </summary>
        private string[] sdCards = new string[3];
        /// <summary>
        /// The radio buttons and change buttons are parallel arrays indexed by slot, and each
        /// control's Tag holds that slot index.
        /// </summary>
        private RadioButton[] sdCardRadio;
        private Button[] sdCardChangeButton;

        /// <summary>
        /// Set by EnableFileSystem; while false, mounting is deferred, drive changes are ignored
        /// and context menus do not open.
        /// </summary>
        private bool fsEnabled = false;
        private bool isRunning = false;
        /// <summary>
        /// True while a bulk-operation progress dialog is open; the form is disabled while it is
        /// set.
        /// </summary>
        private bool isBusy = false;

        /// <summary>
        /// File row under the last right click in the grid, cleared on every mouse press there;
        /// rename acts on it.
        /// </summary>
        private FileVisualizer activeFile = null;
        /// <summary>
        /// Directory under the last right click in the tree, cleared on every mouse press there;
        /// create and delete directory act on it.
        /// </summary>
        private FsLib.FsDirectory activeDir = null;
        /// <summary>
        /// Worked out in ShowDirs from the media root and used to enable the write actions in both
        /// context menus.
        /// </summary>
        private bool mediaWritable = true;

        /// <summary>
        /// Full path of the shown directory; ShowPath uses it to reselect the node after the tree
        /// is rebuilt.
        /// </summary>
        private string currentFolder = "\\";

        /// <summary>
        /// Held by the single-operation threads; they use TryEnter so a second operation fails at
        /// once with a busy message.
        /// </summary>
        private object fsLock = new object();

        /// <summary>
        /// A new thread is created on each enable; the previous one leaves its loop once
        /// updateDirRunning is cleared.
        /// </summary>
        Thread UpdateThread = null;

        private bool sdCardEnabled = true;
        #endregion

        #region "FileVisualizer helper class"
        // Container class for file, for file list table.
        private class FileVisualizer
        {
            private FsLib.FsFile file;
            public FileVisualizer(FsLib.FsFile f)
            {
                file = f;
            }

            /// <summary>
            /// The designer's nameCol binds to this property through DataPropertyName "Name".
            /// </summary>
            public string Name => file.Name;

            /// <summary>
            /// Formatted with DateTime.ToString, so the text follows the current culture.
            /// </summary>
            public string Date => file.Date.ToString();

            /// <summary>
            /// Chooses the unit by decimal thresholds and shows three decimals: 999 gives "999 B",
            /// 1500 gives 1.500 kB and 2500000 gives 2.500 MB, with the culture's decimal
            /// separator.
            /// </summary>
            public string Size
            {
                get
                {
                    if (file.Size < 1000)
                        return $"{file.Size} B";
                    if (file.Size < 1000000)
                        return $"{file.Size/1000.0:F3} kB";
                    if (file.Size < 1000000000)
                        return $"{file.Size/1000000.0:F3} MB";
                    if (file.Size < 1000000000000)
                        return $"{file.Size/1000000000.0:F3} GB";
                    return $"{file.Size/1000000000000.0:F3} TB";
                }
            }

            /// <summary>
            /// Gives back the wrapped FsFile, which delete, export, rename and open pass to lib.
            /// </summary>
            public FsLib.FsFile GetFile()
            {
                return file;
            }
        }
        #endregion
        /// <summary>
        /// Holds every file of the shown directory, not the filtered subset, so that
        /// filter_TextChanged can filter again from the full set.
        /// </summary>
        private List<FileVisualizer> currentFileList = new List<FileVisualizer>();

        /// <summary>
        /// Monitor that pairs TriggerDirUpdate with the wait in UpdateDirThread.
        /// </summary>
        private object updateDirLock = new object();
        /// <summary>
        /// Keeps the refresh loop alive; EnableFileSystem clears it and then pulses the monitor so
        /// the thread leaves.
        /// </summary>
        private bool updateDirRunning = false;
        /// <summary>
        /// Whether the next pass refreshes sub-directories as well; the last trigger decides.
        /// </summary>
        private bool updateDirRecursive = false;
        /// <summary>
        /// Records a trigger that arrives while a pass runs, so the thread does not wait and that
        /// request is not lost.
        /// </summary>
        private bool updateDirRequested = false;

        /// <summary>
        /// Buffer for a file read in chunks; it stays non-null while such a read is in progress,
        /// which blocks opening a second large file.
        /// </summary>
        private byte[] largeFile = null;

        private FsLib lib;

        /// <summary>
        /// Replaces the tree with one node without a Tag, either the root or a "Not present"
        /// marker, depending on whether the selected media is inserted.
        /// </summary>
        private void UpdateFileSystem()
        {
            if (FSCalls.MediaInserted(driveList.SelectedIndex))
            {
                folderTree.Nodes.Clear();
                folderTree.Nodes.Add(new TreeNode("\\"));
            }
            else
            {
                folderTree.Nodes.Clear();
                folderTree.Nodes.Add(new TreeNode("Not present"));
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke and disables the change button of the checked slot,
        /// so that slot's image cannot be swapped while running.
        /// </summary>
        internal void IsStarting()
        {
            Invoke(new Action(() =>
            {
                isRunning = true;
                foreach (RadioButton rb in sdCardRadio)
                {
                    if (rb.Checked)
                    {
                        // noSD is not in sdCardRadio, so a None choice leaves every change button
                        // as it is.
                        sdCardChangeButton[(int)rb.Tag].Enabled = false;
                    }
                }
            }));
        }

        /// <summary>
        /// Called with true to start browsing and with false to stop; Invoke makes the control
        /// changes run on the UI thread whatever thread calls this.
        /// </summary>
        public void EnableFileSystem(bool enable)
        {
            // Set before mounting, because updateSDCard returns at once while fsEnabled is false.
            fsEnabled = enable;
            Invoke(new Action(() =>
            {
                fileList.Enabled = enable;
                driveList.Enabled = enable;
                refreshPanel.Enabled = enable;
            }));
            updateSDCardThread();
            if (enable)
            {
                // curDir must be set before the refresh thread starts, since UpdateCurrentMedia
                // reads curDir.Media at once.
                Invoke(new Action(() => SelectDrive(driveList.SelectedIndex)));
                UpdateThread = new Thread(UpdateDirThread);
                // Set before Start so the new thread's loop condition holds on its first check.
                updateDirRunning = true;
                UpdateThread.Start();
            }
            else
            {
                updateDirRunning = false;
                // The trigger wakes the thread from Monitor.Wait; with updateDirRunning already
                // false it then leaves its loop instead of refreshing again.
                TriggerDirUpdate(false);
                // Sets the cancel flags of bulk jobs that may still be running; the import and
                // export handlers also abort lib's write and read.
                importDialog_OnCancel(null, EventArgs.Empty);
                exportDialog_OnCancel(null, EventArgs.Empty);
                deleteDialog_OnCancel(null, EventArgs.Empty);

                Invoke(new Action(() =>
                {
                    // Change buttons come back only when the SD card feature is on.
                    if (sdCardEnabled)
                    {
                        foreach (Button b in sdCardChangeButton)
                        {
                            b.Enabled = true;
                        }
                    }
                    ClearDirView();
                }));
                isRunning = false;
            }
        }

        /// <summary>
        /// Loads slots "SDCard1" to "SDCard3" from lib settings, drops any path that
        /// ffs_media_validate rejects, then applies "SelectedSD", where 0 means None and 1 to 3
        /// pick a slot; for example "2" checks sdCardRadio[1]. Any other value leaves the
        /// designer's None choice.
        /// </summary>
        private void InitSDCardGUI(bool SDCardEnabled)
        {
            sdCardRadio = new RadioButton[] {sdCard1lbl, sdCard2lbl, sdCard3lbl};
            sdCardChangeButton = new Button[] {changeCard1, changeCard2, changeCard3};
            
            this.sdCardEnabled = SDCardEnabled;

            for (int i = 0; i < sdCards.Length; i++)
            {
                if (sdCardEnabled)
                {
                    sdCards[i] = lib.GetSetting("SDCard" + (i + 1));
                    if (sdCards[i] != null)
                    {
                        int sectorsize;
                        bool readOnly;
                        FS_ERR err = FSCalls.ffs_media_validate(sdCards[i], out sectorsize, out readOnly);
                        if (err != FS_ERR.F_NO_ERROR)
                        {
                            sdCards[i] = null;
                        }
                    }
                }
                else
                {
                    sdCards[i] = null;
                }
                // Tags are set inside this loop, before any slot is checked below, because the
                // CheckedChanged handler casts Tag to the slot index.
                sdCardRadio[i].Tag = i;
                sdCardChangeButton[i].Tag = i;
            }

            if (sdCardEnabled)
            {
                string selectedSetting = lib.GetSetting("SelectedSD");
                int selected;
                if (selectedSetting != null)
                {
                    if (int.TryParse(selectedSetting, out selected))
                    {
                        if (selected == 0)
                        {
                            // Checking a radio fires sdCard1lbl_CheckedChanged, which sets sdCard
                            // and starts a mount thread that returns early while fsEnabled is
                            // false, and saves the setting again.
                            noSD.Checked = true;
                        }
                        else if (selected > 0 && selected <= sdCardRadio.Length)
                        {
                            sdCardRadio[selected - 1].Checked = true;
                            sdCardChangeButton[selected - 1].Enabled = !isRunning;
                        }
                    }
                }
            }
            else
            {
                noSD.Checked = true;
                // With cards turned off, the stored choice is reset so a later start with cards on
                // begins at None.
                lib.SaveSetting("SelectedSD", "0");
            }

            for (int i = 0; i < sdCardRadio.Length; i++)
            {
                if (sdCards[i] != null)
                {
                    // The label shows only the image file name, without folder or extension.
                    sdCardRadio[i].Text = Path.GetFileNameWithoutExtension(sdCards[i]);
                }
                else
                {
                    sdCardRadio[i].Text = "No card";
                    sdCardRadio[i].Enabled = sdCardEnabled;
                    // The &= keeps a change button disabled if it already was, and disables it
                    // when cards are off.
                    sdCardChangeButton[i].Enabled &= sdCardEnabled;
                }
            }
        }

        /// <summary>
        /// Edits the image for the slot held in the clicked button's Tag. An OK with a null
        /// FileName empties the slot, and an image that fails validation empties it with an error
        /// message. If the slot is the checked one, its new path is mounted at once; the path, null
        /// included, is then saved under "SDCard" plus the one-based slot number.
        /// </summary>
        private void changeCard_Click(object sender, EventArgs e)
        {
            int n = (int) ((Button) sender).Tag;
            if (!sdCardEnabled)
            {
                return;
            }

            // The dialog gets the slot index and the current path, which is null for an empty
            // slot.
            if (modifyDiskDlg.ShowDialog(this, n, sdCards[n]) == DialogResult.OK)
            {
                sdCards[n] = modifyDiskDlg.FileName;
                if (sdCards[n] != null)
                {
                    int sz;
                    bool ro;
                    FS_ERR err = FSCalls.ffs_media_validate(sdCards[n], out sz, out ro);
                    if (err != FS_ERR.F_NO_ERROR)
                    {
                        sdCards[n] = null;
                        MessageBox.Show("Could not open media: " + FSCalls.GetError(err));
                    } else
                    {
                         sdCardRadio[n].Text = Path.GetFileNameWithoutExtension(sdCards[n]);
                    }
                }

                if (sdCards[n] == null)
                {
                    sdCardRadio[n].Text = "No card";
                }

                if (sdCardRadio[n].Checked)
                {
                    sdCard = sdCards[n];
                    // Mounting runs on its own thread so the dialog handler returns at once.
                    updateSDCardThread();
                }

                lib.SaveSetting("SDCard" + (n + 1), sdCards[n]);
            }
        }

        /// <summary>
        /// Each call starts a separate thread, so two quick selection changes can mount at the same
        /// time.
        /// </summary>
        private void updateSDCardThread()
        {
            Thread t = new Thread(updateSDCard);
            t.Start();
        }

        /// <summary>
        /// Unmounts when the chosen path differs from the one last mounted, then mounts sdCard, or
        /// unmounts when it is null. oldSdCard is updated even when mounting fails, and a tree
        /// refresh follows only when the current directory is on the SD card media.
        /// </summary>
        private void updateSDCard()
        {
            // oldSdCard is left alone here, so the next enabled call still compares against the
            // path mounted last.
            if (!fsEnabled)
            {
                // The file system is not running, wait with update until it is allowed.
                return;
            }

            if (oldSdCard != sdCard)
            {
                lib.UnmountSDCard();
            }

            if (sdCard != null)
            {
                FS_ERR err = lib.MountSDCard(sdCard);
                if (err != FS_ERR.F_NO_ERROR)
                {
                    if (err == FS_ERR.F_ERR_NOTFOUND)
                    {
                        // A missing image file gets its own message; the call goes through
                        // BeginInvoke because this runs on a worker thread.
                        BeginInvoke(new Action(() => MessageBox.Show(this, "Failed to mount " + sdCard + ": Could not open file", "Mount failed", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    }
                    else
                    {
                        ShowError("Failed to mount " + sdCard, "Mount failed", err);
                    }
                }
            }
            else
            {
                lib.UnmountSDCard();
            }
            oldSdCard = sdCard;
            if (curDir != null && curDir.Media == (int) SelectMedia.SDCARD)
            {
                // Trigger update of things.
                TriggerDirUpdate(false);
            }
        }

        /// <summary>
        /// Shared by all four radio buttons and fired both for the one being unchecked and the one
        /// being checked. noSD has no Tag, so its unchecking is skipped by the Tag test. A checked
        /// slot locks its change button while the file system runs; an unchecked one frees it. The
        /// saved choice is one-based, 0 being None.
        /// </summary>
        private void sdCard1lbl_CheckedChanged(object sender, EventArgs e)
        {
            if (sender == noSD && noSD.Checked)
            {
                sdCard = null;
                updateSDCardThread();
                lib.SaveSetting("SelectedSD", "0");
            } else if (sender is RadioButton && ((RadioButton)sender).Tag != null)
            {
                int n = (int)((RadioButton) sender).Tag;
                if (sdCardRadio[n].Checked)
                {
                    sdCard = sdCards[n];
                    updateSDCardThread();
                    sdCardChangeButton[n].Enabled = !fsEnabled;
                    lib.SaveSetting("SelectedSD", (n+1).ToString());
                }
                else
                {
                    sdCardChangeButton[n].Enabled = true;
                }
            }
        }

        /// <summary>
        /// Empties both views when the file system is stopped.
        /// </summary>
        private void ClearDirView()
        {
            folderTree.Nodes.Clear();
            fileList.DataSource = null;
        }

        /// <summary>
        /// Builds a node for dir and, if dir has no error, nodes for all its sub-directories
        /// recursively, holding a lock on each directory while reading it. The node is added to
        /// parent after its children, and a directory in error gets the error icon and no children.
        /// </summary>
        private void AddDir(TreeNodeCollection parent, FsLib.FsDirectory dir)
        {
            TreeNode node;
            lock (dir)
            {
                node = new TreeNode(dir.Name);
                node.Tag = dir;
                if (dir.Name.Equals("Busy"))
                {
                    node.Tag = dir;
                }
                if (dir.error == FS_ERR.F_NO_ERROR)
                {
                    foreach (FsLib.FsDirectory d in dir.SubDirs)
                    {
                        AddDir(node.Nodes, d);
                    }
                }
                parent.Add(node);
                if (dir.error != FS_ERR.F_NO_ERROR)
                {
                    node.ImageIndex = (int) DirIcons.ERROR;
                    node.SelectedImageIndex = (int) DirIcons.ERROR;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree for a media, so expansion and selection are lost;
        /// UpdateCurrentMedia calls ShowPath right after to restore them.
        /// </summary>
        private void ShowDirs(int media)
        {
            FsLib.FsDirectory dir = lib.GetDir(media);
            // Writes are allowed only on a media whose root is not read-only and loaded without
            // error.
            mediaWritable = !dir.ReadOnly && dir.error == FS_ERR.F_NO_ERROR;

            folderTree.Nodes.Clear();
            AddDir(folderTree.Nodes, dir);
        }

        /// <summary>
        /// Called from worker threads after a bulk job or delete; the refresh runs on the calling
        /// thread and only the view rebuild is posted to the UI.
        /// </summary>
        private void ShowDir(FsLib.FsDirectory dir)
        {
            curDir = dir;
            currentFolder = dir.FullName;
            UpdateCurrentMedia();
        }

        /// <summary>
        /// An empty filter, "*.*" or "*" shows all files sorted by name. Any other text is matched
        /// as a case-sensitive substring of the name, not as a wildcard: "TXT" keeps "A.TXT", while
        /// "*.TXT" keeps only names that contain those literal characters.
        /// </summary>
        private void ApplyFilter(List<FileVisualizer> newList, string filter) {
            List<FileVisualizer> listView;
            if (string.IsNullOrWhiteSpace(filter)) {
                listView = newList.OrderBy(o => o.Name).ToList();
                currentFileList = listView;
                fileList.DataSource = currentFileList;
            } else {
                filter = filter.Trim();
                if (filter.Equals("*.*") || filter.Equals("*")) {
                    listView = newList.OrderBy(o => o.Name).ToList();
                    currentFileList = listView;
                    fileList.DataSource = currentFileList;
                } else {
                    listView = new List<FileVisualizer>(from m in newList
                        where m.Name.Contains(filter)
                        orderby m.Name
                        select m);
                    // The grid shows the filtered list, but currentFileList keeps the full list so
                    // later filter edits start from all files.
                    currentFileList = newList;
                    fileList.DataSource = listView;
                }
            }
        }

        /// <summary>
        /// Binds the files of dir to the grid through the filter and makes dir the current
        /// directory, under a lock on dir so its file list is read as one set.
        /// </summary>
        private void ShowFiles(FsLib.FsDirectory dir)
        {
            lock (dir)
            {
                currentFolder = dir.FullName;
                curDir = dir;

                if (dir.error != FS_ERR.F_NO_ERROR)
                {
                    // No files to show.
                    fileList.DataSource = null;
                    fileList.Enabled = false;
                }

                // Each FsFile is wrapped so the grid can bind to its formatted Name, Size and
                // Date.
                List<FileVisualizer> fileItems = new List<FileVisualizer>(); 
                foreach (var file in dir.Files)
                {
                    fileItems.Add(new FileVisualizer(file));
                }

                ApplyFilter(fileItems, filter.Text);
                fileList.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);

                fileList.Enabled = true;
            }
        }

        // Select applicable nodes in the tree view to show the current path.
        private void ShowPath(string path)
        {
            // A drive prefix is removed first: "A:\LOGS\OLD" becomes "\LOGS\OLD" and then the
            // names LOGS and OLD, which are matched child by child from the root node.
            if (path.Length > 2 && path[1] == ':')
                path = path.Substring(2);

            string[] folders = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            // The first node is the media root built by ShowDirs.
            TreeNode current = folderTree.Nodes[0];

            for (int i = 0; i < folders.Length; i++)
            {
                current.Expand();
                TreeNode newNode = null;
                foreach (TreeNode n in current.Nodes)
                {
                    FsLib.FsDirectory f = (FsLib.FsDirectory) n.Tag;
                    if (f.Name.Equals(folders[i]))
                    {
                        newNode = n;
                        break;
                    }
                }
                if (newNode != null)
                {
                    current = newNode;
                }
                else
                {
                    // Walking stops at the deepest folder that still exists, which is selected
                    // instead.
                    folderTree.SelectedNode = current;
                    return;
                }
            }

            if (current != null)
            {
                current.Expand();
                // Setting SelectedNode fires folderTree_AfterSelect, which fills the file grid.
                folderTree.SelectedNode = current;
            }
        }

        /// <summary>
        /// Returns the row's file only when exactly one row is selected, so a double click with
        /// several rows selected opens nothing.
        /// </summary>
        private FileVisualizer GetSelected()
        {
            if (fileList.SelectedRows.Count == 1)
            {
                var sel = fileList.SelectedRows[0];
                if (sel.DataBoundItem is FileVisualizer)
                {
                    return (FileVisualizer) sel.DataBoundItem;
                }
            }
            return null;
        }

        /// <summary>
        /// The drive list index is passed straight to lib as the media index.
        /// </summary>
        private void SelectDrive(int media)
        {
            curDir = lib.GetDir(media);
            currentFolder = curDir.FullName;
        }

        private void driveList_SelectedIndexChanged(object sender, EventArgs e) {
            // Ignored before the file system is enabled and for the -1 index of an empty
            // selection.
            if (driveList.SelectedIndex >= 0 && fsEnabled) {
                SelectDrive(driveList.SelectedIndex);
                TriggerDirUpdate(false);
            }
        }

        /// <summary>
        /// Placeholder nodes have no Tag and directories in error have nothing to show, so both
        /// gray out the grid.
        /// </summary>
        private void folderTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node != null)
            {
                var dir = (FsLib.FsDirectory) e.Node.Tag;
                if (dir == null || dir.error != FS_ERR.F_NO_ERROR)
                {
                    // No files to show.
                    fileList.DataSource = null;
                    fileList.Enabled = false;
                }
                else
                {
                    ShowFiles(dir);
                    // Files already known are shown at once; the refresh thread then loads the
                    // rest and rebuilds the view.
                    if (!dir.ContentLoaded)
                    {
                        TriggerDirUpdate(false);
                    }
                }
            }
        }

        private void fileList_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Header cells report -1 indexes and are ignored.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                ShowSelectedFile();
            }
        }

        /// <summary>
        /// Runs one refresh pass and then sleeps on updateDirLock until TriggerDirUpdate pulses it.
        /// The first pass runs at once when the thread starts, without a trigger.
        /// </summary>
        private void UpdateDirThread()
        {
            Thread.CurrentThread.Name = "UpdateDirThread";
            while (updateDirRunning)
            {
                UpdateCurrentMedia(updateDirRecursive);
                
                lock (updateDirLock)
                {
                    // A recursive request covers only one pass. The next plain trigger refreshes
                    // non-recursively again; a request made during the pass keeps its own flag.
                    if (!updateDirRequested)
                        updateDirRecursive = false;
                    if (!updateDirRunning)
                        break;
                    // Waiting only when no request is pending means a trigger made during the pass
                    // starts the next pass right away.
                    if (!updateDirRequested)
                        Monitor.Wait(updateDirLock);
                    // The pending request is consumed here; the next pass serves it.
                    updateDirRequested = false;
                }
            }
        }

        /// <summary>
        /// Asks the refresh thread for another pass; when several triggers come before a pass
        /// starts, the last one's recursive flag wins.
        /// </summary>
        private void TriggerDirUpdate(bool recursive)
        {
            lock (updateDirLock)
            {
                updateDirRecursive = recursive;
                updateDirRequested = true;
                Monitor.PulseAll(updateDirLock);
            }
        }

        /// <summary>
        /// Directory whose media the refresh thread reloads; it is written from both the UI thread
        /// and worker threads.
        /// </summary>
        private FsLib.FsDirectory curDir = null;

        /// <summary>
        /// A press with any button clears activeDir; a right click records the directory under the
        /// cursor and opens the menu even over empty space. The root "\" can be created in but not
        /// deleted, and quick format is allowed on a writable media or one reported as unformatted,
        /// judged by curDir's media root.
        /// </summary>
        private void folderTree_MouseDown(object sender, MouseEventArgs e)
        {
            activeDir = null;
            if (e.Button == MouseButtons.Right)
            {
                if (!fsEnabled)
                    return;
                // The point is taken in tree coordinates from the event, which both GetNodeAt and
                // Show accept.
                Point p = new Point(e.X, e.Y);
                TreeNode n = folderTree.GetNodeAt(p);
                if (n == null || n.Tag == null)
                {
                    // No folder under right click.
                    createDirectoryToolStripMenuItem.Enabled = false;
                    deleteDirectoryToolStripMenuItem.Enabled = false;
                }
                else
                {
                    FsLib.FsDirectory dir = (FsLib.FsDirectory) n.Tag;
                    if (dir.error != FS_ERR.F_NO_ERROR)
                    {
                        createDirectoryToolStripMenuItem.Enabled = false;
                        deleteDirectoryToolStripMenuItem.Enabled = false;
                    }
                    else
                    {
                        deleteDirectoryToolStripMenuItem.Enabled = mediaWritable && !dir.Name.Equals("\\");
                        createDirectoryToolStripMenuItem.Enabled = mediaWritable;
                    }
                    activeDir = dir;
                }
                FsLib.FsDirectory media = lib.GetDir(curDir.Media);
                quickFormatMediaToolStripMenuItem.Enabled = mediaWritable || media.error == FS_ERR.F_ERR_NOTFORMATTED;
                dirContext.Show(folderTree, p);
            }
        }

        /// <summary>
        /// A press with any button clears activeFile. A right click on a row that is not selected
        /// selects only that row, while a row already in a multi-row selection keeps that
        /// selection. Export is disabled for names ending in ".vsx", compared case-sensitively, and
        /// delete and rename follow mediaWritable.
        /// </summary>
        private void fileList_MouseDown(object sender, MouseEventArgs e)
        {
            activeFile = null;
            if (e.Button == MouseButtons.Right)
            {
                if (!fsEnabled)
                    return;
                var f = GetSelected();
                Debug.WriteLine("File: {0}", f == null ? "null" : f.Name);
                var hitTest = fileList.HitTest(e.X, e.Y);
                if (hitTest.RowIndex < 0) {
                    // No file under the right click.
                    exportToolStripMenuItem.Enabled = false;
                    deleteFileToolStripMenuItem.Enabled = false;
                    renameFileToolStripMenuItem.Enabled = false;

                    fileContext.Show(fileList, e.X, e.Y);
                } else {
                    // DataBoundItem is the FileVisualizer behind the row, since the grid is bound
                    // to such lists.
                    object o = fileList.Rows[hitTest.RowIndex].DataBoundItem;
                    if (!fileList.Rows[hitTest.RowIndex].Selected) {
                        fileList.ClearSelection();
                        fileList.Rows[hitTest.RowIndex].Selected = true;
                    }
                    if (o is FileVisualizer) {
                        var file = (FileVisualizer) o;
                        exportToolStripMenuItem.Enabled = !file.Name.EndsWith(".vsx");
                        deleteFileToolStripMenuItem.Enabled = mediaWritable;
                        renameFileToolStripMenuItem.Enabled = mediaWritable;
                        activeFile = file;
                    } else {
                        exportToolStripMenuItem.Enabled = false;
                        deleteFileToolStripMenuItem.Enabled = false;
                        renameFileToolStripMenuItem.Enabled = false;
                    }
                    fileContext.Show(fileList, e.X, e.Y);
                }
                importToolStripMenuItem.Enabled = mediaWritable;
            }
        }
        
        /// <summary>
        /// Reloads the current media and posts a rebuild of the tree to the UI thread. A media
        /// whose root is not loaded or in error is reloaded from the root down to the current path;
        /// otherwise only curDir is refreshed, recursively when asked. A failed refresh with curDir
        /// busy is retried, at most three tries with 500 ms sleeps, so it blocks its thread for up
        /// to 1.5 seconds.
        /// </summary>
        private void UpdateCurrentMedia(bool recursive = false)
        {
            for (int i = 0; i < 3; i++)
            {
                bool res = true;
                var media = lib.GetDir(curDir.Media);
                if (!media.ContentLoaded || media.error != FS_ERR.F_NO_ERROR)
                {
                    res = lib.RefreshTree(curDir.Media, curDir.FullName);
                }
                else
                {
                    res = lib.RefreshWrapper(curDir, recursive);
                }
                if (!res && curDir.error == FS_ERR.F_ERR_BUSY)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    break;
                }
            }
            // BeginInvoke lets the worker go on without waiting for the UI.
            BeginInvoke(new Action(() =>
            {
                ShowDirs(curDir.Media);
                // Restore selected path
                ShowPath(currentFolder);
            }));
        }

        #region util functions
        /// <summary>
        /// Counts every file plus one for each directory, the top one included: a directory with 2
        /// files and one sub-directory of 3 files gives 3 + 4 = 7. deleteDir uses it as the
        /// progress total.
        /// </summary>
        private int CountDir(FsLib.FsDirectory dir)
        {
            int n = dir.Files.Count + 1;
            foreach (FsLib.FsDirectory d in dir.SubDirs)
            {
                n += CountDir(d);
            }
            return n;
        }

        /// <summary>
        /// Lets ShowError post itself to the UI thread together with its three arguments.
        /// </summary>
        delegate void ShowErrorDelegate(string msg, string title, FS_ERR err);
        /// <summary>
        /// Off the UI thread it posts the message box and returns, so a worker thread does not wait
        /// for the user to close it.
        /// </summary>
        private void ShowError(string msg, string title, FS_ERR err)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new ShowErrorDelegate(ShowError), msg, title, err);
            }
            else
            {
                MessageBox.Show(this, msg + ": " + FSCalls.GetError(err), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same posting scheme as ShowError, for the busy message shown when fsLock is taken.
        /// </summary>
        private void ShowBusyError()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => ShowBusyError()));
            }
            else
            {
                MessageBox.Show(this, "Can not perform task. File system is busy", "File system is busy", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Picks the question AskPermission shows.
        /// </summary>
        private enum ActionKind
        {
            OVERWRITE,
            DELETE,
            FORMAT,
            DELETE_REC,
        }

        /// <summary>
        /// Asks a yes/no question and returns true only for Yes. Off the UI thread it uses Invoke,
        /// which blocks the worker until the user answers, because the answer is needed. For
        /// example DELETE with "file(s)" and a null path asks "Are you sure that you want to delete
        /// the file(s)?".
        /// </summary>
        private bool AskPermission(ActionKind action, string type, string path)
        {
            string msg = "";
            string title = "";
            switch (action)
            {
                case ActionKind.DELETE:
                    if (path == null)
                        msg = $"Are you sure that you want to delete the {type}?";
                    else
                        msg = $"Are you sure that you want to delete the {type} {path}?";
                    title = $"Delete {path}";
                    break;
                case ActionKind.DELETE_REC:
                    msg = $"The directory {path} is not empty. Are you sure that you want to delete it and all of its contents?";
                    title = $"Delete {path}";
                    break;
                case ActionKind.OVERWRITE:
                    msg = $"A {type} with the name {path} already exists!\nDo you want to overwrite it?";
                    title = $"Overwrite {path}";
                    break;
                case ActionKind.FORMAT:
                    msg = "Are you sure you wish to quick format the media?";
                    title = "Quick format media";
                    break;
            }
            bool res = false;

            if (InvokeRequired)
            {
                Invoke(new Action(delegate() {
                    res = DialogResult.Yes == MessageBox.Show(this, msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                }));
            }
            else
            {
                res = DialogResult.Yes == MessageBox.Show(this, msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            }

            return res;
        }


        /// <summary>
        /// Accepts only 8.3 names: one to eight characters before the first dot and one to three
        /// after it. "README.TXT" passes, with the dot at 6 and 3 characters after;
        /// "LONGERNAME.TXT" has the dot at 10 and fails; a name without a dot gives -1 and fails.
        /// The extension counts all text after the first dot, so "A.B.C" passes with "B.C".
        /// </summary>
        void fileNameValidator(object sender, CancelEventArgs e)
        {
            string name = ((InputDialog)sender).Value;
            int dot = name.IndexOf('.');
            if (dot < 1)
            {
                e.Cancel = true;
            } else if (dot > 8) {
                e.Cancel = true;
            } else
            {
                int extLength = name.Length - dot - 1;
                if (extLength < 1)
                {
                    e.Cancel = true;
                }
                else if (extLength > 3)
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Accepts one to eight characters not starting with a dot; "LOGS" passes, ".HID" and
        /// "NINECHARS" fail.
        /// </summary>
        void dirNameValidator(object sender, CancelEventArgs e)
        {
            string name = ((InputDialog)sender).Value;
            if (name.Length < 1 || name[0] == '.')
            {
                e.Cancel = true;
            }
            else if (name.Length > 8)
            {
                e.Cancel = true;
            }
        }
        #endregion
        #region "FileSystem right click handlers"
        #region "File/dir context"
        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fileList.SelectAll();
        }

        /// <summary>
        /// Also reached through the Delete key. Every selected row is deleted from curDir after a
        /// single confirmation, with a progress dialog.
        /// </summary>
        private void deleteFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (fileList.SelectedRows.Count > 0)
            {
                if (AskPermission(ActionKind.DELETE, "file(s)", null))
                {
                    var files = new List<FsLib.FsFile>();
                    foreach (DataGridViewRow row in fileList.SelectedRows)
                    {
                        var file = (FileVisualizer)row.DataBoundItem;
                        files.Add(file.GetFile());
                    }
                    deleteFiles(curDir, files);
                }
            }
        }

        /// <summary>
        /// Copies the selected files into a host folder picked by the user, with a progress dialog.
        /// </summary>
        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (fileList.SelectedRows.Count > 0)
            {
                if (saveFolder.ShowDialog(this) == DialogResult.OK)
                {
                    string folder = saveFolder.SelectedPath;

                    var files = new List<FsLib.FsFile>();
                    foreach (DataGridViewRow item in fileList.SelectedRows)
                    {
                        var file = (FileVisualizer) item.DataBoundItem;
                        files.Add(file.GetFile());
                    }

                    exportFiles(files, folder);
                }
            }
        }

        /// <summary>
        /// Renames the file recorded by the last right click. The lib call and refresh run on a new
        /// thread so the UI stays free, and TryEnter turns an overlapping operation into a busy
        /// message instead of a wait.
        /// </summary>
        private void renameFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InputDialog inputDlg = new InputDialog();
            inputDlg.Title = "Rename file: " + activeFile.Name;
            inputDlg.Message = "The new file name:";
            inputDlg.Value = null;
            inputDlg.Icon = MessageBoxIcon.Question;
            inputDlg.Validating += fileNameValidator;
            if (inputDlg.Show(this) == DialogResult.OK)
            {
                Thread t = new Thread(() =>
                {
                    if (Monitor.TryEnter(fsLock))
                    {
                        FS_ERR err = lib.RenameFile(activeFile.GetFile(), inputDlg.Value);
                        if (err == FS_ERR.F_NO_ERROR)
                        {
                            // The refresh runs on this same thread while fsLock is still held.
                            UpdateCurrentMedia();
                        }
                        else
                        {
                            ShowError("Rename failed", "Rename failed", err);
                        }
                        Monitor.Exit(fsLock);
                    }
                    else
                    {
                        ShowBusyError();
                    }
                });
                t.Start();
            }
        }

        /// <summary>
        /// Imports all picked host files into curDir; importDlg allows several files at once.
        /// </summary>
        private void importToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (importDlg.ShowDialog(this) == DialogResult.OK) {
                var files = importDlg.FileNames;
                importFiles(files, curDir);
            }
        }
        #endregion

        /// <summary>
        /// Formats curDir's media on a worker thread while this handler pumps messages with
        /// DoEvents, so the window keeps drawing but the handler returns only once the work is
        /// done. The result is read after Join, and the thread also reloads the view of the media
        /// root.
        /// </summary>
        private void quickFormatMediaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (AskPermission(ActionKind.FORMAT, null, null))
            {
                FS_ERR result = FS_ERR.F_ERR_UNKNOWN;
                Thread t = new Thread(() =>
                {
                    result = lib.QuickFormat(curDir.Media);
                    var dir = lib.GetDir(curDir.Media);
                    ShowDir(dir);
                });
                t.Start();
                while (t.IsAlive)
                {
                    Application.DoEvents();
                }
                t.Join();
                if (result == FS_ERR.F_NO_ERROR)
                {
                    MessageBox.Show(this, "Media is formatted", "Quick format media", MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
                    MessageBox.Show(this, "Formatting failed: " + FSCalls.GetError(result), "Quick format media", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The directory is created under the directory that was right-clicked, which can differ
        /// from curDir.
        /// </summary>
        private void createDirectoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InputDialog inputDlg = new InputDialog();
            inputDlg.Title = "New directory";
            inputDlg.Message = "Directory name:";
            inputDlg.Value = null;
            inputDlg.Icon = MessageBoxIcon.Question;
            inputDlg.Validating += dirNameValidator;
            if (inputDlg.Show(this) == DialogResult.OK) {
                // Taken before the thread starts: activeDir is reset by every mouse press on the
                // tree.
                string newDir = activeDir.FullName.TrimEnd('\\') + "\\" + inputDlg.Value;
                Thread t = new Thread(() =>
                {
                    if (Monitor.TryEnter(fsLock))
                    {
                        FS_ERR err = lib.CreateDir(newDir);
                        if (err == FS_ERR.F_NO_ERROR)
                        {
                            // Marking the media root as not loaded makes UpdateCurrentMedia reload
                            // the tree with RefreshTree, so the new directory shows up.
                            var d = lib.GetDir(curDir.Media);
                            d.ContentLoaded = false;
                            UpdateCurrentMedia();
                        }
                        else
                        {
                            ShowError("Failed to create directory", "Create directory failed", err);
                        }
                        Monitor.Exit(fsLock);
                    }
                    else
                    {
                        ShowBusyError();
                    }
                });
                t.Start();
            }
        }

        /// <summary>
        /// Works out whether the right-clicked directory is empty by loading its contents
        /// recursively first, under fsLock and with messages pumped. A non-empty directory is
        /// deleted with a progress dialog after a stronger warning; an empty one is deleted on a
        /// short thread that then shows its parent.
        /// </summary>
        private void deleteDirectoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Thread t;
            // activeDir is reset by every mouse press on the tree, also while the refresh below
            // pumps messages, so the directory is taken once here.
            FsLib.FsDirectory dir = activeDir;
            if (!dir.ContentLoaded)
            {
                if (Monitor.TryEnter(fsLock))
                {
                    t = new Thread(() =>
                    {
                        lib.RefreshWrapper(dir, true);
                    });
                    t.Start();
                    while (t.IsAlive)
                    {
                        Application.DoEvents();
                    }
                    t.Join();
                    Monitor.Exit(fsLock);
                }
                else
                {
                    ShowBusyError();
                    return;
                }
            }

            // The path is taken before deletion, while the directory object still describes it.
            string path = dir.FullName;
            if (dir.Files.Count > 0 || dir.SubDirs.Count > 0)
            {
                if (AskPermission(ActionKind.DELETE_REC, null, path))
                {
                    deleteDir(dir);
                }
            }
            else
            {
                if (AskPermission(ActionKind.DELETE, "directory", path))
                {
                    t = new Thread(() =>
                    {
                        if (Monitor.TryEnter(fsLock))
                        {
                            // The parent is kept because the deleted directory can no longer be
                            // shown.
                            var parent = dir.Parent;
                            FS_ERR err = lib.DeleteDir(path);
                            if (err == FS_ERR.F_NO_ERROR)
                            {
                                ShowDir(parent);
                                UpdateCurrentMedia();
                            }
                            else
                            {
                                ShowError("Failed to delete directory", "Delete directory failed", err);
                            }
                            Monitor.Exit(fsLock);
                        }
                        else
                        {
                            ShowBusyError();
                        }
                    });
                    t.Start();
                }
            }
        }
        #endregion

        #region "File open handlers"
        /// <summary>
        /// Opens the single selected file. Files smaller than FsLib.readBufferSize are read with
        /// one call; larger ones get a buffer of the whole size and are read in chunks through
        /// LargeFileHandler. Only one large file can be open at once because largeFile is shared.
        /// </summary>
        private void ShowSelectedFile()
        {
            var file = GetSelected();
            if (file != null)
            {
                Thread t = new Thread(() =>
                {
                    if (file.GetFile().Size < FsLib.readBufferSize)
                    {
                        lib.Read32kFromFile(file.GetFile(), SmallFileHandler);
                    }
                    else
                    {
                        if (largeFile == null)
                        {
                            largeFile = new byte[file.GetFile().Size];
                            lib.ReadEntireFile(file.GetFile(), LargeFileHandler);
                        }
                        else
                        {
                            BeginInvoke(new Action(() => MessageBox.Show(this, "Can not show more than one file at a time.", "Open file")));
                        }
                    }
                });
                t.Start();
            }
        }

        /// <summary>
        /// Callback for the one-call read; it may run off the UI thread, so the viewer is posted
        /// with BeginInvoke. The viewer gets data.Length bytes, and the viewer's layout settings
        /// are read before and saved after it is shown.
        /// </summary>
        private void SmallFileHandler(FS_ERR result, long pos, FsLib.FsFile file, byte[] data, short size)
        {
            if (result == FS_ERR.F_NO_ERROR && data != null)
            {
                BeginInvoke(new Action(delegate()
                {
                    MessageControls.ShowFileDialog fileViewDlg = new ShowFileDialog();
                    fileViewDlg.LoadSettings(lib.GetSetting("filedialog"));
                    fileViewDlg.Description = file.FullName;
                    fileViewDlg.SetData(data, data.Length);
                    fileViewDlg.ShowDialog(this);
                    lib.SaveSetting("filedialog", fileViewDlg.GetSettings());
                }));
            }
            else
            {
                ShowError("Failed to open file", "Open file", result);
            }
        }

        /// <summary>
        /// Callback for each chunk of a large read; pos is the chunk's offset in the file. A chunk
        /// reaching past the buffer aborts the read: at pos 64000 with 8000 bytes in a 70000-byte
        /// buffer, the end is 72000 and a size error is shown. Any error clears largeFile so
        /// another file can be opened.
        /// </summary>
        private void LargeFileHandler(FS_ERR result, long pos, FsLib.FsFile file, byte[] data, short size)
        {
            if (pos + size > largeFile.Length)
            {
                BeginInvoke(new Action(delegate()
                {
                    MessageBox.Show(this, "Size error");
                }));
                largeFile = null;
            }
            else if (result == FS_ERR.F_NO_ERROR)
            {
                // A chunk shorter than 32000 bytes is taken as the last one, and so is the final
                // call without data after a full last chunk. The dialog then shows the whole
                // buffer and clears largeFile.
                if (data == null || size < FsLib.readBufferSize)
                {
                    // End of file.
                    if (data != null) Array.Copy(data, 0, largeFile, pos, size);
                    BeginInvoke(new Action(delegate()
                    {
                        MessageControls.ShowFileDialog fileViewDlg = new ShowFileDialog();
                        fileViewDlg.LoadSettings(lib.GetSetting("filedialog"));
                        fileViewDlg.Description = file.FullName;
                        fileViewDlg.SetData(largeFile, largeFile.Length);
                        fileViewDlg.ShowDialog(this);
                        lib.SaveSetting("filedialog", fileViewDlg.GetSettings());
                        largeFile = null;
                    }));
                }
                else
                {
                    // A full-size chunk goes into the buffer at its offset, and the read goes on.
                    Array.Copy(data, 0, largeFile, pos, size);
                }
            }
            else
            {
                ShowError("Failed to open file", "Open file", result);
                largeFile = null;
            }
        }
        #endregion

        #region "Delete file handling"
        /// <summary>
        /// Files and parent directory handed from deleteFiles to deleteFileThread, which reads them
        /// on its own thread.
        /// </summary>
        private List<FsLib.FsFile> deleteFileList;
        private FsLib.FsDirectory deleteFilesParentDir = null;
        private FileProgressDialog deleteDialog;
        /// <summary>
        /// Set by the dialog's cancel event or by EnableFileSystem(false), and checked before each
        /// file.
        /// </summary>
        private bool deleteCancel = false;
        /// <summary>
        /// Deletes the files one by one and reports each to the dialog. A failed delete shows an
        /// error, is logged and is left out of the count, so the summary reads, for example, "2/3
        /// files deleted". Cancelled or not, the parent directory is reloaded at the end.
        /// </summary>
        private void deleteFileThread()
        {
            int deleted = 0;
            for (int i = 0; i < deleteFileList.Count; i++)
            {
                if (deleteCancel)
                {
                    deleteDialog.Canceled("*** canceled ***");
                    ShowDir(deleteFilesParentDir);
                    return;
                }
                var f = deleteFileList[i];
                deleteDialog.AddProgress("Deleting " + f.FullName, i);
                FS_ERR err = lib.DeleteFile(f.FullName);
                if (err != FS_ERR.F_NO_ERROR)
                {
                    ShowError("Failed to delete " + f.FullName, "Delete failed", err);
                    deleteDialog.AddProgress("Delete failed: " + FSCalls.GetError(err), i);
                }
                else
                {
                    deleted++;
                }
            }

            deleteDialog.Done("*** " + deleted + "/" + deleteFileList.Count + " files deleted ***");
            ShowDir(deleteFilesParentDir);
        }

        /// <summary>
        /// The thread is started only after the dialog is shown and its events are hooked, so
        /// progress and cancel have a target. The form stays disabled until the dialog's FormClosed
        /// fires.
        /// </summary>
        private void deleteFiles(FsLib.FsDirectory dir, List<FsLib.FsFile> files)
        {
            deleteFileList = files;
            deleteFilesParentDir = dir;
            deleteCancel = false;

            deleteDialog = new FileProgressDialog();
            deleteDialog.Setup("Delete file(s)", files.Count);

            Thread t = new Thread(deleteFileThread);

            deleteDialog.Show(this);
            deleteDialog.FormClosed += progressDialog_FormClosed;
            deleteDialog.OnCancel += deleteDialog_OnCancel;

            isBusy = true;
            Enabled = !isBusy;

            t.Start();
        }

        void deleteDialog_OnCancel(object sender, EventArgs e)
        {
            deleteCancel = true;
        }
        #endregion

        #region "Export file handling"
        /// <summary>
        /// Files and host folder handed from exportFiles to exportFileThread.
        /// </summary>
        List<FsLib.FsFile> exportFileList;
        string exportFolder;
        private FileProgressDialog exportDialog;
        private bool exportCancel = false;
        /// <summary>
        /// Copies each file into the host folder under its own name. An existing host file needs a
        /// Yes to be overwritten; No, or a failed delete of the old file, skips it. Failures are
        /// shown, logged and left out of the count. The media is not refreshed afterwards, since
        /// only host files change.
        /// </summary>
        private void exportFileThread()
        {
            int exported = 0;
            for (int i = 0; i < exportFileList.Count; i++)
            {
                if (exportCancel)
                {
                    exportDialog.Canceled("*** canceled ***");
                    return;
                }
                var f = exportFileList[i];
                exportDialog.AddProgress("Exporting " + f.FullName, i);
                string to = Path.Combine(exportFolder, f.Name);
                if (File.Exists(to))
                {
                    // AskPermission blocks this worker until the user answers, so the loop waits
                    // on each conflict.
                    if (AskPermission(ActionKind.OVERWRITE, "file", f.FullName))
                    {
                        try
                        {
                            File.Delete(to);
                        }
                        catch (Exception ex)
                        {
                            string errMsg = "Failed to overwrite file: " + ex.Message;
                            BeginInvoke(new Action(() => MessageBox.Show(this, errMsg, "Overwrite failed", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                            exportDialog.AddProgress(errMsg, i);
                            continue;
                        }
                    }
                    else
                    {
                        exportDialog.AddProgress("Skipping existing file " + to, i);
                        continue;
                    }
                }

                FS_ERR err = lib.ExportFile(f, to);
                if (err != FS_ERR.F_NO_ERROR)
                {
                    string errMsg = "Failed to export " + f.FullName + ": " + FSCalls.GetError(err);
                    BeginInvoke(new Action(() => MessageBox.Show(this, errMsg, "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    exportDialog.AddProgress(errMsg, i);
                }
                else
                {
                    exported++;
                }
            }
            exportDialog.Done("*** " + exported + "/" + exportFileList.Count + " files exported ***");
        }

        /// <summary>
        /// Same start order as deleteFiles: show the dialog, hook its events, disable the form,
        /// then start the thread.
        /// </summary>
        private void exportFiles(List<FsLib.FsFile> files, string folder)
        {
            exportFileList = files;
            exportFolder = folder;
            exportCancel = false;

            exportDialog = new FileProgressDialog();
            exportDialog.Setup("Export file(s)", files.Count);

            Thread t = new Thread(exportFileThread);

            exportDialog.Show(this);
            exportDialog.FormClosed += progressDialog_FormClosed;
            exportDialog.OnCancel += exportDialog_OnCancel;

            isBusy = true;
            Enabled = !isBusy;

            t.Start();
        }

        /// <summary>
        /// The flag is seen only between files; AbortRead stops the read of the file being copied.
        /// </summary>
        private void exportDialog_OnCancel(object sender, EventArgs e)
        {
            exportCancel = true;
            lib.AbortRead();
        }
        #endregion
        #region "Import file handling"
        private string[] importFileList;
        private FileProgressDialog importDialog;
        private bool importCancel = false;
        private FsLib.FsDirectory importDir = null;
        /// <summary>
        /// Copies each host file into importDir under its file name, then reloads importDir. The
        /// path is built without a doubled separator: root "\" with "A.TXT" gives "\A.TXT", and
        /// "\DATA" gives "\DATA\A.TXT".
        /// </summary>
        private void importFileThread()
        {
            int imported = 0;
            for (int i = 0; i < importFileList.Length; i++)
            {
                if (importCancel)
                {
                    importDialog.Canceled("*** canceled ***");
                    ShowDir(importDir);
                    return;
                }
                var f = importFileList[i];
                var dest = importDir.FullName.TrimEnd('\\') + "\\" + Path.GetFileName(f);

                importDialog.AddProgress("Importing " + f, i);
                FS_ERR err = lib.ImportFile(importDir.Media, dest, f);
                if (err != FS_ERR.F_NO_ERROR)
                {
                    string errMsg = "Failed to import " + f + ": " + FSCalls.GetError(err);
                    BeginInvoke(new Action(() => MessageBox.Show(this, errMsg, "Import failed", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    importDialog.AddProgress(errMsg, i);
                }
                else
                {
                    imported++;
                }
            }
            importDialog.Done("*** " + imported + "/" + importFileList.Length + " files imported ***");
            ShowDir(importDir);
        }

        /// <summary>
        /// importDir is kept here so later clicks on the tree do not change where the running
        /// import writes.
        /// </summary>
        private void importFiles(string[] files, FsLib.FsDirectory parentFolder)
        {
            importFileList = files;
            importDir = parentFolder;
            importCancel = false;

            importDialog = new FileProgressDialog();
            importDialog.Setup("Import file(s)", files.Length);

            Thread t = new Thread(importFileThread);

            importDialog.Show(this);
            importDialog.FormClosed += progressDialog_FormClosed;
            importDialog.OnCancel += importDialog_OnCancel;

            isBusy = true;
            Enabled = !isBusy;

            t.Start();
        }

        /// <summary>
        /// The flag is seen only between files; AbortWrite stops the file being written.
        /// </summary>
        private void importDialog_OnCancel(object sender, EventArgs e)
        {
            importCancel = true;
            lib.AbortWrite();
        }
        #endregion
        #region "Delete dir handling"
        /// <summary>
        /// Directory handed from deleteDir to deleteDirThread; it is cleared once lib returns.
        /// </summary>
        private FsLib.FsDirectory dirToDelete = null;
        private FileProgressDialog deleteDirDialog;
        /// <summary>
        /// Running count for the progress dialog; deleteDir sets the dialog total from CountDir.
        /// </summary>
        private int deleteDirProgressCount = 0;

        /// <summary>
        /// Deletes the directory tree in one lib call that reports each removed path through
        /// DeleteDirProgress. The parent is read first because the directory is gone afterwards,
        /// and it is shown on success and on failure.
        /// </summary>
        private void deleteDirThread()
        {
            var parent = dirToDelete.Parent;
            deleteDirProgressCount = 0;
            FS_ERR err = lib.DeleteDir(dirToDelete, DeleteDirProgress);
            if (err != FS_ERR.F_NO_ERROR)
            {
                ShowError("Delete failed", "Delete failed", err);
                deleteDirDialog.Done("*** delete failed ***");
                dirToDelete = null;
            }
            else
            {
                deleteDirDialog.Done("*** files deleted ***");
                dirToDelete = null;
            }

            ShowDir(parent);
        }

        /// <summary>
        /// Called by lib for each removed entry; the pre-increment numbers them from 1 up to the
        /// CountDir total.
        /// </summary>
        private void DeleteDirProgress(string path)
        {
            deleteDirDialog.AddProgress("Deleting " + path, ++deleteDirProgressCount);
        }

        private void deleteDir(FsLib.FsDirectory dir)
        {
            int count = CountDir(dir);

            dirToDelete = dir;
            deleteDirDialog = new FileProgressDialog();
            deleteDirDialog.Setup("Delete directory", count);

            Thread t = new Thread(deleteDirThread);

            deleteDirDialog.Show(this);
            deleteDirDialog.FormClosed += progressDialog_FormClosed;
            deleteDirDialog.OnCancel += deleteDirDialog_OnCancel;

            isBusy = true;
            Enabled = !isBusy;

            t.Start();
        }

        /// <summary>
        /// No flag is kept here; AbortDelete asks lib to stop the recursive delete.
        /// </summary>
        private void deleteDirDialog_OnCancel(object sender, EventArgs e)
        {
            lib.AbortDelete();
        }
        #endregion
        #region "General file handling"
        /// <summary>
        /// Shared by all four progress dialogs; closing one enables the form again.
        /// </summary>
        void progressDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            isBusy = false;
            Enabled = !isBusy;
        }
        #endregion
        #region "GUI Events"
        /// <summary>
        /// A ticked "Include sub-directories" box makes the next pass refresh recursively.
        /// </summary>
        private void updateButton_Click(object sender, EventArgs e)
        {
            TriggerDirUpdate(recursiveRefresh.Checked);
        }

        private void fileList_EnabledChanged(object sender, EventArgs e)
        {
            // A disabled grid gets the workspace color so it looks empty.
            fileList.BackgroundColor = fileList.Enabled ? Color.White : SystemColors.AppWorkspace;
        }

        /// <summary>
        /// Only the open and closed folder icons swap; nodes with the error icon keep it.
        /// </summary>
        private void folderTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.ImageIndex == (int)DirIcons.CLOSED || e.Node.ImageIndex == (int)DirIcons.UNKNOWN)
            {
                e.Node.ImageIndex = (int) DirIcons.OPEN;
                e.Node.SelectedImageIndex = (int)DirIcons.OPEN;
            }
        }

        private void folderTree_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.ImageIndex == (int)DirIcons.OPEN || e.Node.ImageIndex == (int) DirIcons.UNKNOWN)
            {
                e.Node.ImageIndex = (int) DirIcons.CLOSED;
                e.Node.SelectedImageIndex = (int) DirIcons.CLOSED;
            }
        }

        /// <summary>
        /// Filters again from the full list of the shown directory on each keystroke.
        /// </summary>
        private void filter_TextChanged(object sender, EventArgs e)
        {
            ApplyFilter(currentFileList, filter.Text);
        }

        private void fileList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                deleteFileToolStripMenuItem_Click(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// A hidden form is always enabled; once visible again it follows isBusy, so it stays
        /// disabled while a progress dialog is open.
        /// </summary>
        private void FileSystem_VisibleChanged(object sender, EventArgs e) {
            if (Visible) {
                Enabled = !isBusy;
            } else {
                Enabled = true;
            }
        }
    }
}
