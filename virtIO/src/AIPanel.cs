/*
 * An analog-input panel that holds a row of AIControls and rebuilds it whenever the base panel
 * reports a new count through MaxCountChanged. Each control gets its index as ID and shares one
 * handler. That handler passes each user change on as ValueChanged(id, raw value). GetValue and
 * SetValue ignore indexes out of range, and AnalogResolution passes its value on to every control.
 */
using System;
using System.Windows.Forms;

namespace virtIO
{
    partial class AIPanel: IOPanel
    {
        public delegate void AiValueChangedEvent(int id, int value);
        public event AiValueChangedEvent ValueChanged;
        private AIControl[] controls;
        private EventHandler aiChangedEvent;
        int analogResolution = 10;
        #region Constructor
        public AIPanel()
        {
            InitializeComponent();
            controls = new AIControl[0];
            // A single delegate instance is subscribed to every control, and the sender tells them
            // apart.
            aiChangedEvent = new EventHandler(AIValueChanged);
            SetControls(controls);
            MaxCountChanged += new CountEventHandler(AIPanel_MaxCountChanged);
        }

        #region Resize helpers

        private void AIPanel_MaxCountChanged(int newCount)
        {
            // If the count is the same, the existing controls and their values are kept. Any other
            // count replaces every control with a new one at 0.
            if (newCount != controls.Length)
            {
                controls = new AIControl[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    controls[i] = new AIControl();
                    controls[i].AnalogResolution = analogResolution;
                    controls[i].Value = 0;
                    controls[i].ID = i;
                    controls[i].ValueChanged += aiChangedEvent;
                }
                SetControls(controls);
            }
        }
        #endregion Resize helpers
        #endregion Constructor

        public int GetValue(int idx)
        {
            if (idx >= 0 && idx < controls.Length)
                return controls[idx].Value;
            else return 0;
        }

        public void SetValue(int idx, int value)
        {
            if (idx >= 0 && idx < controls.Length)
                controls[idx].Value = value;
        }

        public int AnalogResolution
        {
            get { return analogResolution; }
            set
            {
                // The panel stores any number, but each control keeps its old resolution unless
                // the value is 8 to 16.
                analogResolution = value;
                foreach (AIControl c in controls)
                {
                    c.AnalogResolution = analogResolution;
                }
            }
        }

        private void AIValueChanged(object sender, EventArgs e)
        {
            AIControl control = (AIControl)sender;
            // Reports the raw 0 to 65535 value, not the value scaled to the current resolution.
            if (ValueChanged != null) ValueChanged(control.ID, control.Value);
        }
    }
}
