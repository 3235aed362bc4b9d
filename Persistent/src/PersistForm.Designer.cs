namespace Persistent
{
    partial class PersistForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.flashPage = new System.Windows.Forms.TabPage();
            this.flashLoader = new Persistent.PersistentLoader();
            this.framPage = new System.Windows.Forms.TabPage();
            this.framLoader = new Persistent.PersistentLoader();
            this.xflashPage = new System.Windows.Forms.TabPage();
            this.xflashLoader = new Persistent.PersistentLoader();
            this.tabControl1.SuspendLayout();
            this.flashPage.SuspendLayout();
            this.framPage.SuspendLayout();
            this.xflashPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.flashPage);
            this.tabControl1.Controls.Add(this.framPage);
            this.tabControl1.Controls.Add(this.xflashPage);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(567, 340);
            this.tabControl1.TabIndex = 0;
            // 
            // flashPage
            // 
            this.flashPage.Controls.Add(this.flashLoader);
            this.flashPage.Location = new System.Drawing.Point(4, 22);
            this.flashPage.Name = "flashPage";
            this.flashPage.Size = new System.Drawing.Size(559, 314);
            this.flashPage.TabIndex = 0;
            this.flashPage.Text = "FLASH";
            this.flashPage.UseVisualStyleBackColor = true;
            // 
            // flashLoader
            // 
            this.flashLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flashLoader.Enabled = false;
            this.flashLoader.Location = new System.Drawing.Point(0, 0);
            this.flashLoader.Name = "flashLoader";
            this.flashLoader.Size = new System.Drawing.Size(559, 314);
            this.flashLoader.TabIndex = 0;
            this.flashLoader.Type = Persistent.MemoryType.FLASH;
            // 
            // framPage
            // 
            this.framPage.Controls.Add(this.framLoader);
            this.framPage.Location = new System.Drawing.Point(4, 22);
            this.framPage.Name = "framPage";
            this.framPage.Size = new System.Drawing.Size(559, 314);
            this.framPage.TabIndex = 1;
            this.framPage.Text = "FRAM";
            this.framPage.UseVisualStyleBackColor = true;
            // 
            // framLoader
            // 
            this.framLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.framLoader.Enabled = false;
            this.framLoader.Location = new System.Drawing.Point(0, 0);
            this.framLoader.Name = "framLoader";
            this.framLoader.Size = new System.Drawing.Size(559, 314);
            this.framLoader.TabIndex = 0;
            this.framLoader.Type = Persistent.MemoryType.FRAM;
            // 
            // xflashPage
            // 
            this.xflashPage.Controls.Add(this.xflashLoader);
            this.xflashPage.Location = new System.Drawing.Point(4, 22);
            this.xflashPage.Name = "xflashPage";
            this.xflashPage.Size = new System.Drawing.Size(559, 314);
            this.xflashPage.TabIndex = 2;
            this.xflashPage.Text = "XFLASH";
            this.xflashPage.UseVisualStyleBackColor = true;
            // 
            // xflashLoader
            // 
            this.xflashLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xflashLoader.Enabled = false;
            this.xflashLoader.Location = new System.Drawing.Point(0, 0);
            this.xflashLoader.Name = "xflashLoader";
            this.xflashLoader.Size = new System.Drawing.Size(559, 314);
            this.xflashLoader.TabIndex = 0;
            this.xflashLoader.Type = Persistent.MemoryType.XFLASH;
            // 
            // PersistForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(567, 340);
            this.Controls.Add(this.tabControl1);
            this.Name = "PersistForm";
            this.Text = "Persistent Memory";
            this.tabControl1.ResumeLayout(false);
            this.flashPage.ResumeLayout(false);
            this.framPage.ResumeLayout(false);
            this.xflashPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage flashPage;
        private System.Windows.Forms.TabPage framPage;
        private System.Windows.Forms.TabPage xflashPage;
        private PersistentLoader flashLoader;
        private PersistentLoader framLoader;
        private PersistentLoader xflashLoader;
    }
}
