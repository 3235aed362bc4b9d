/*
 * Shows a window of 16 consecutive memory indices as editable entries in two columns of eight,
 * with a numeric box for the first index. The window starts anywhere from 1 to 4081, so it never
 * passes index 4096. UpdateValues reads the whole window through MemIO, and each edited entry is
 * written back under its own index.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MemoryIO
{
    internal partial class MemoryControl : TabPage
    {
        public const int MAX_INDEX = 4096;
        public const int SHOWN_ENTRIES = 16;

        public MIO MemIO;

        private MemoryEntry[] memoryEntries = new MemoryEntry[SHOWN_ENTRIES];

        private bool readOnly = false;

        private int _startValue = 1;

        private EventHandler memoryValueChangedHandler;

        public MemoryControl()
        {
            InitializeComponent();
            memoryValueChangedHandler = new EventHandler(ValueChanged);

            memoryTable.RowCount = SHOWN_ENTRIES / 2;
            memoryTable.ColumnCount = 2;
            foreach (RowStyle rs in memoryTable.RowStyles)
            {
                rs.SizeType = SizeType.AutoSize;
            }
            memoryTable.ColumnStyles[0].SizeType = SizeType.AutoSize;
            memoryTable.ColumnStyles[1].SizeType = SizeType.AutoSize;

            for (int i = 0; i < SHOWN_ENTRIES; ++i)
            {
                memoryEntries[i] = new MemoryEntry();
                memoryEntries[i].Id = i + 1;
                memoryEntries[i].Value = 0;
                memoryEntries[i].ValueChanged += memoryValueChangedHandler;
                // Column is i / 8 and row i % 8, so entries 1 - 8 fill the left column and 9 - 16
                // the right; i = 9 goes to column 1, row 1.
                memoryTable.Controls.Add(memoryEntries[i], i / (SHOWN_ENTRIES / 2), i % (SHOWN_ENTRIES / 2));
            }

            // 4096 - 16 + 1 = 4081, the last start whose window, 4081 - 4096, stays within
            // MAX_INDEX.
            startValue.Maximum = MAX_INDEX - SHOWN_ENTRIES + 1;
        }

        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                // Entries are touched only when the state actually changes.
                if (readOnly != value)
                {
                    readOnly = value;
                    for (int i = 0; i < SHOWN_ENTRIES; ++i)
                    {
                        memoryEntries[i].ReadOnly = value;
                    }
                }
            }
        }

        public int StartValue
        {
            get
            {
                return _startValue;
            }
            set
            {
                // Zero and negative starts clamp to 4081 just like too large ones: -1 and 5000
                // both give 4081, while 17 stays 17 with the title "17 - 32".
                if (value <= 0 || value > MAX_INDEX - SHOWN_ENTRIES + 1)
                {
                    _startValue = MAX_INDEX - SHOWN_ENTRIES + 1;
                }
                else
                {
                    _startValue = value;
                }

                // Changing the box value raises startValue_ValueChanged, which reloads the values.
                startValue.Value = _startValue;
                Text = String.Format("{0} - {1}", _startValue, _startValue + SHOWN_ENTRIES - 1);
            }
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            MemoryEntry me = (MemoryEntry)sender;
            if (MemIO != null)
            {
                // Id is the shown 1-based index, not the entry's slot.
                MemIO.Write(me.Id, (uint)me.Value);
            }
        }

        public void UpdateValues()
        {
            if (MemIO == null) return;
            uint[] data = new uint[SHOWN_ENTRIES];
            MemIO.Read(_startValue, data, SHOWN_ENTRIES);
            for (int i = 0; i < SHOWN_ENTRIES; ++i)
            {
                memoryEntries[i].Id = _startValue + i;
                memoryEntries[i].Value = (int)data[i];
            }
        }

        private void startValue_ValueChanged(object sender, EventArgs e)
        {
            _startValue = (int)startValue.Value;
            Text = String.Format("{0} - {1}", _startValue, _startValue + SHOWN_ENTRIES - 1);
            UpdateValues();
        }
    }
}
