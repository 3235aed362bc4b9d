/*
 * A digital-input panel that holds a row of SWControls and rebuilds it whenever the base panel
 * reports a new count through MaxCountChanged. Each control gets its index as ID and subscribes
 * one shared handler. That handler reports changes as ValueChanged(id, value), so listeners know
 * which input moved. GetValue returns false and SetValue does nothing for an index out of range.
 */
using System;
using System.Windows.Forms;

namespace virtIO
{
    partial class SWPanel : IOPanel, IOPanel.IDIPanel
    {
        public delegate void SwValueChangedEvent(int id, bool value);
        public event SwValueChangedEvent ValueChanged;
        private SWControl[] controls;
        private EventHandler swChangedEvent;

        #region Constructor
        public SWPanel()
        {
            InitializeComponent();

            controls = new SWControl[0];
            // A single delegate instance is shared by all controls, and the sender tells them
            // apart.
            swChangedEvent = new EventHandler(SWValueChanged);
            SetControls(controls);
            MaxCountChanged += new CountEventHandler(SWPanel_MaxCountChanged);
        }
        #region Resize helpers

        private void SWPanel_MaxCountChanged(int newCount)
        {
            // If the count is the same, the existing controls and their values are kept. Any other
            // count replaces them all with new controls set to false.
            if (newCount != controls.Length)
            {
                controls = new SWControl[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    controls[i] = new SWControl();
                    controls[i].Value = false;
                    // The ID set here is the index that SWValueChanged reports.
                    controls[i].ID = i;
                    controls[i].ValueChanged += swChangedEvent;
                }
                SetControls(controls);
            }
        }
        #endregion Resize helpers
        #endregion Constructor

        public bool GetValue(int idx)
        {
            if (idx >= 0 && idx < controls.Length)
                return controls[idx].Value;
            else return false;
        }

        public void SetValue(int idx, bool value)
        {
            if (idx >= 0 && idx < controls.Length)
                controls[idx].Value = value;
        }

        private void SWValueChanged(object sender, EventArgs e)
        {
            // The cast works because only SWControls created by this panel are subscribed to this
            // handler.
            SWControl control = (SWControl)sender;
            if (ValueChanged != null) ValueChanged(control.ID, control.Value);
        }
    }
}
