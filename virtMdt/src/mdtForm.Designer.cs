using System;
using System.Windows.Forms;
using System.Drawing;

namespace virtMdt
{
    partial class mdtForm
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mdtPanel = new NavGui.Gui.MDTPanel();
            this.SuspendLayout();
            // 
            // mdtPanel
            // 
            this.mdtPanel.BackColor = System.Drawing.Color.Black;
            this.mdtPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mdtPanel.LcdColor = System.Drawing.Color.FromArgb(((int)(((byte)(140)))), ((int)(((byte)(189)))), ((int)(((byte)(49)))));
            this.mdtPanel.Location = new System.Drawing.Point(0, 0);
            this.mdtPanel.MenuPanel = true;
            this.mdtPanel.Name = "mdtPanel";
            this.mdtPanel.Size = new System.Drawing.Size(784, 446);
            this.mdtPanel.Standby = true;
            this.mdtPanel.TabIndex = 0;
            this.mdtPanel.SendString += new NavGui.Gui.MDTPanel.SendStringHandler(this.mdtPanel_SendString);
            // 
            // mdtForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 446);
            this.Controls.Add(this.mdtPanel);
            this.MinimumSize = new System.Drawing.Size(360, 360);
            this.Name = "mdtForm";
            this.Text = "MDTForm";
            this.TopicId = "140200";
            this.Load += this.mdtForm_Load;
            this.VisibleChanged += new EventHandler(this.mdtForm_VisibleChanged);
            this.ResumeLayout(false);
        }
    }
}
