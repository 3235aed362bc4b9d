/*
 * Builds a column of DIControls, gives each its index as ID and forwards their changes as
 * ValueChanged(id, value), so a listener learns which input changed without holding the controls.
 * One input may be flagged as ignition, and the flag is kept across a rebuild when its index is
 * still below the new count.
 */
using System;
using System.Windows.Forms;

namespace virtIO
{
    public partial class DIPanel : IOPanel, IOPanel.IDIPanel
    {
        public delegate void DiValueChangedEvent(int id, bool value);
        public event DiValueChangedEvent ValueChanged;
        DIControl[] controls = null;

        /// <summary>
        /// One handler instance, created in the constructor, is attached to every control the count
        /// handler builds.
        /// </summary>
        EventHandler diChangedEvent = null;

        /// <summary>
        /// -1 means no input is marked as ignition.
        /// </summary>
        int ignition = -1;

        public DIPanel()
        {
            InitializeComponent();

            this.diChangedEvent = new System.EventHandler(this.DIValueChanged);

            controls = new DIControl[0];
            this.SetControls(controls);
            this.MaxCountChanged += new CountEventHandler(this.DIPanel_MaxCountChanged);
        }

        void DIPanel_MaxCountChanged(int newCount)
        {
            if (newCount != controls.Length)
            {
                // An ignition channel past the new count is dropped; one within it is marked again
                // on its new control.
                if (ignition >= newCount) ignition = -1;
                controls = new DIControl[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    controls[i] = new DIControl();
                    controls[i].Value = false;
                    // DIValueChanged reports this ID, so it has to equal the control's position in
                    // the array.
                    controls[i].ID = i;
                    controls[i].Ignition = (i == ignition);
                    controls[i].ValueChanged += this.diChangedEvent;
                }
                SetControls(controls);
            }
        }

        /// <summary>
        /// Accepts -1 through MaxCount - 1 and ignores anything else; with MaxCount 8, moving from
        /// 2 to 5 returns input 2 to a regular font and italicises input 5.
        /// </summary>
        public int Ignition
        {
            get
            {
                return ignition;
            }
            set
            {
                if (ignition != value && value >= -1 && value < this.MaxCount)
                {
                    if (ignition >= 0)
                    {
                        controls[ignition].Ignition = false;
                    }
                    ignition = value;
                    if (ignition >= 0)
                    {
                        controls[ignition].Ignition = true;
                    }
                }
            }
        }

        public bool GetValue(int idx)
        {
            if (idx >= 0 && idx < controls.Length)
            {
                return controls[idx].Value;
            }
            return false;
        }

        public void SetValue(int idx, bool value)
        {
            if (idx >= 0 && idx < controls.Length)
            {
                controls[idx].Value = value;
            }
        }

        void DIValueChanged(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to DIControls.
            DIControl c = (DIControl)sender;
            if (ValueChanged != null)
            {
                ValueChanged.Invoke(c.ID, c.Value);
            }
        }
    }
}
