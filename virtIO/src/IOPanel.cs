/*
 * Base panel for I/O groups: a titled group box holds a top-down flow panel filled with the
 * controls a subclass hands to SetControls, or an "Empty" label when there are none. MaxCount is
 * the number of controls, Count the leading ones that are enabled and VisibleCount how many from
 * the start are shown; SetControls clamps the latter two to MaxCount. Subclasses build new
 * controls when MaxCount changes, and labels come from SetName entries or from the DefaultName
 * format with a 1-based index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Simulator;
using static Simulator.IODevice;

namespace virtIO
{
    public partial class IOPanel : UserControl
    {
        /// <summary>
        /// Read side of a digital input panel, implemented by DIPanel.
        /// </summary>
        public interface IDIPanel
        {
            bool GetValue(int idx);
            void SetName(int idx, List<IOName> name);
        }
        /// <summary>
        /// Read and write side of a digital output panel, implemented by DOPanel.
        /// </summary>
        public interface IDOPanel
        {
            bool GetValue(int idx);
            void SetValue(int idx, bool value);
            void SetName(int idx, List<IOName> name);
        }

        private Control[] controls = new Control[0];
        Label emptyLabel = null;
        int _count = 0;
        // Both start at 0, matching the empty controls, until SetControls supplies them.
        int visible_count = 0;
        int _max_count = 0;
        /// <summary>
        /// Raised by the MaxCount setter with the requested count; the subclass handler calls
        /// SetControls, which is what changes MaxCount.
        /// </summary>
        protected delegate void CountEventHandler(int newCount);
        protected event CountEventHandler MaxCountChanged;

        /// <summary>
        /// Names by control index; entries survive a rebuild of the controls and are shown by the
        /// next updateItems.
        /// </summary>
        Dictionary<int, List<IOName>> names = new Dictionary<int, List<IOName>>();
        /// <summary>
        /// Only stores the names; labels change at the next updateItems, such as after DefaultName
        /// or the control count is set. Indices outside the current controls are ignored, and null
        /// removes the entry.
        /// </summary>
        public void SetName(int idx, List<IOName> name)
        {
            if (idx < 0 || idx >= controls.Length)
                return;
            if (name == null)
            {
                if (names.ContainsKey(idx))
                    names.Remove(idx);
            }
            else
            {
                if (names.ContainsKey(idx))
                    names[idx] = name;
                else
                    names.Add(idx, name);
            }
        }

        /// <summary>
        /// Format string whose {0} receives the 1-based index; setting it relabels all controls at
        /// once.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return defaultName;
            }

            set
            {
                defaultName = value;
                updateItems();
            }
        }

        [Bindable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        EditorBrowsable(EditorBrowsableState.Always),
        Browsable(true)]
        public override string Text
        {
            get
            {
                return groupBox1.Text;
            }
            set
            {
                groupBox1.Text = value;
            }
        }

        string defaultName = "Item {0}";
        public IOPanel()
        {
            InitializeComponent();
            // Built once and reused whenever the panel has no controls.
            emptyLabel = new Label();
            emptyLabel.Text = "Empty";
            emptyLabel.Visible = true;
            updateItems();
        }

        public int Count
        {
            get
            {
                return _count;
            }

            set
            {
                // Values from 0 to MaxCount are accepted; others are ignored.
                if (value >= 0 && value <= _max_count)
                {
                    _count = value;
                    UpdateVisibility();
                }
            }
        }

        public int MaxCount
        {
            get
            {
                return _max_count;
            }
            set
            {
                // Negative values are dropped; _max_count is not set here, so without a handler
                // the count stays as it was.
                if (value < 0)
                    return;
                if (MaxCountChanged != null)
                    MaxCountChanged.Invoke(value);
            }
        }

        public int VisibleCount
        {
            get
            {
                return visible_count;
            }

            set
            {
                if (value <= _max_count)
                {
                    visible_count = value;
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Splits the controls into three ranges: with MaxCount 8, Count 3 and VisibleCount 5,
        /// controls 0–2 are enabled, 3–4 are shown disabled and 5–7 are hidden. If VisibleCount is
        /// below Count, the middle range is empty and everything past Count is hidden.
        /// </summary>
        protected void UpdateVisibility()
        {
            int idx = 0;
            for (; idx < _count; idx++)
            {
                controls[idx].Enabled = true;
                controls[idx].Visible = true;
            }
            for (; idx < visible_count; idx++)
            {
                controls[idx].Enabled = false;
                controls[idx].Visible = true;
            }
            for (; idx < _max_count; idx++)
            {
                controls[idx].Enabled = false;
                controls[idx].Visible = false;
            }
        }

        /// <summary>
        /// A negative count, the default, takes the array length as MaxCount. Controls are labelled
        /// and placed first, then Count and VisibleCount are cut down to fit before visibility is
        /// applied.
        /// </summary>
        protected void SetControls(Control[] list, int count = -1)
        {
            this.controls = list;
            if (count < 0)
                _max_count = list.Length;
            else
                _max_count = count;
            updateItems();
            if (_max_count < visible_count)
                visible_count = _max_count;
            if (_max_count < _count)
                _count = _max_count;
            UpdateVisibility();
        }

        public void updateItems()
        {
            // Clearing and re-adding keeps the flow order equal to the array order.
            flowPanel.Controls.Clear();
            if (controls.Length == 0)
            {
                flowPanel.Controls.Add(emptyLabel);
            }
            else
            {
                for (int i = 0; i < controls.Length; i++)
                {
                    // A name entry is used only when its first name is non-empty; otherwise the
                    // default label applies.
                    if (names.ContainsKey(i) && names[i].Count > 0 && !string.IsNullOrEmpty(names[i][0].Name))
                    {
                        // Several names on one channel show the first with a trailing asterisk,
                        // and the tooltip lists each name with its description indented on the
                        // line below.
                        if (names[i].Count == 1)
                            controls[i].Text = names[i][0].Name;
                        else
                            controls[i].Text = names[i][0].Name + "*";

                        if (controls[i] is IOControl)
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (IOName name in names[i])
                            {
                                sb.AppendLine(name.Name);
                                if (name.Desc != null)
                                {
                                    sb.AppendLine("\t" + name.Desc);
                                }
                            }
                            ((IOControl)controls[i]).ToolTip = sb.ToString();
                        }
                    }
                    else
                    {
                        // Index 0 with the default format "Item {0}" gives "Item 1".
                        controls[i].Text = String.Format(defaultName, i + 1);
                        if (controls[i] is IOControl)
                        {
                            ((IOControl)controls[i]).ToolTip = controls[i].Text;
                        }
                    }
                    flowPanel.Controls.Add(controls[i]);
                }
            }
            flowPanel.Invalidate();
            flowPanel.Refresh();
        }

    }
}
