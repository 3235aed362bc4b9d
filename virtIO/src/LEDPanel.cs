/*
 * A digital-output panel made of a row of LEDControls, rebuilt whenever the base panel reports a
 * new count through MaxCountChanged. It stores booleans as 0 or 1 in each control, and UpdateIO
 * redraws all of them at once. GetValue returns false and SetValue does nothing for an index out
 * of range.
 */
using System.Windows.Forms;

namespace virtIO
{
    partial class LEDPanel : IOPanel, IOPanel.IDOPanel
    {
        private LEDControl[] controls;

        #region Constructor
        public LEDPanel()
        {
            InitializeComponent();

            controls = new LEDControl[0];
            SetControls(controls);
            MaxCountChanged += new CountEventHandler(LEDPanel_MaxCountChanged);
        }

        private void LEDPanel_MaxCountChanged(int newCount)
        {
            if (newCount != controls.Length)
            {
                // A new count replaces every LED with a new one that is off, and earlier values
                // are lost.
                controls = new LEDControl[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    controls[i] = new LEDControl();
                    controls[i].Value = 0;
                    // Colours alternate: even indexes are lime and odd indexes are red, so indexes
                    // 0, 2 and 4 are lime.
                    if ((i % 2) == 0)
                        controls[i].Color = System.Drawing.Color.Lime;
                    else controls[i].Color = System.Drawing.Color.Red;
                }
                SetControls(controls);
            }
        }

        #endregion Constructor
        public bool GetValue(int idx)
        {
            if (idx >= 0 && idx < controls.Length)
                return (controls[idx].Value != 0);
            else return false;
        }

        public void SetValue(int idx, bool value)
        {
            if (idx >= 0 && idx < controls.Length)
                controls[idx].Value = (value ? 1 : 0);
        }

        public void UpdateIO()
        {
            foreach (LEDControl c in controls)
            {
                c.UpdateIO();
            }
        }
    }
}
