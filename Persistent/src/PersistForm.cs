using System;

namespace Persistent
{
    /// <summary>
    /// The persistent memory window: one page per kind of memory. Its members may be called from
    /// any thread (the firmware's start and stop, its notifications).
    /// </summary>
    internal partial class PersistForm : Simulator.GuiBaseForm
    {
        private PersistentAccess persistentMem;

        /// <summary>
        /// Indexed by MemoryType.
        /// </summary>
        private PersistentLoader[] loaders;

        public PersistForm(PersistentAccess persistentMem)
        {
            InitializeComponent();
            this.persistentMem = persistentMem;
            loaders = new PersistentLoader[] { flashLoader, framLoader, xflashLoader };
            foreach (PersistentLoader loader in loaders)
            {
                loader.PersistentMem = persistentMem;
            }
        }

        /// <summary>
        /// Each page gets the number of entries the firmware has and fetches them.
        /// </summary>
        public void InitPersist()
        {
            foreach (PersistentLoader loader in loaders)
            {
                loader.MaxRange = persistentMem.PersistentSize(loader.Type);
                loader.Fetch();
            }
        }

        /// <summary>
        /// The pages can be used, and show the firmware's changes, only while it runs.
        /// </summary>
        public void SetRunning(bool running)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(SetRunning), running);
                return;
            }
            foreach (PersistentLoader loader in loaders)
            {
                loader.Enabled = running;
                loader.AutoUpdate = running;
            }
        }

        public void EntryChanged(MemoryType type, PersistentEntry entry)
        {
            loaders[(int)type].EntryChanged(entry);
        }
    }
}
