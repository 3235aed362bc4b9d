using System;
using System.Windows.Forms;

namespace Acc3D
{
    /// <summary>
    /// X, Y and Z inputs in mg, each within ±MaxRange in steps of StepSize. Value is kept as the
    /// last reading the inputs showed, so that other threads may read it.
    /// </summary>
    public class AccControl : UserControl
    {
        private readonly NumericUpDown[] axes = new NumericUpDown[3];
        private volatile Vector value = new Vector(0, 0, 0);

        public AccControl()
        {
            string[] names = { "X:", "Y:", "Z:" };
            for (int i = 0; i < axes.Length; i++)
            {
                Controls.Add(new Label { Text = names[i], AutoSize = true, Location = new System.Drawing.Point(3, 6 + i * 26) });
                axes[i] = new NumericUpDown { Location = new System.Drawing.Point(30, 3 + i * 26), Size = new System.Drawing.Size(120, 20) };
                axes[i].ValueChanged += axis_ValueChanged;
                Controls.Add(axes[i]);
                Controls.Add(new Label { Text = "mg", AutoSize = true, Location = new System.Drawing.Point(156, 6 + i * 26) });
            }
            MaxRange = 16000;
            StepSize = 1;
        }

        public Vector Value
        {
            get { return value; }
            set
            {
                axes[0].Value = value.X;
                axes[1].Value = value.Y;
                axes[2].Value = value.Z;
            }
        }

        /// <summary>
        /// The limit of each axis in mg; a value beyond it is brought back to it.
        /// </summary>
        public int MaxRange
        {
            get { return (int)axes[0].Maximum; }
            set
            {
                foreach (NumericUpDown axis in axes)
                {
                    axis.Minimum = -value;
                    axis.Maximum = value;
                }
            }
        }

        public int StepSize
        {
            get { return (int)axes[0].Increment; }
            set
            {
                foreach (NumericUpDown axis in axes)
                {
                    axis.Increment = value;
                }
            }
        }

        private void axis_ValueChanged(object sender, EventArgs e)
        {
            value = new Vector((int)axes[0].Value, (int)axes[1].Value, (int)axes[2].Value);
        }
    }
}
