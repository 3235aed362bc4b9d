using System;
using System.Drawing;
using System.Windows.Forms;
using LcdControl;

namespace LcdExample
{
    /// <summary>
    /// Example of the LCD control: text at a position, a bitmap on the graphics layer, clear,
    /// display size, back colour and standby.
    /// </summary>
    class LcdExampleForm : Form
    {
        private LCD lcd = new LCD();
        private TextBox text = new TextBox() { Text = "Hello, LCD!", Width = 120 };
        private NumericUpDown column = new NumericUpDown() { Minimum = 1, Maximum = 40, Value = 1, Width = 45 };
        private NumericUpDown row = new NumericUpDown() { Minimum = 1, Maximum = 10, Value = 1, Width = 45 };

        // A 16x16 bitmap for the graphics layer, rows of two bytes, most significant bit first.
        private static readonly byte[] Smiley = {
            0x07, 0xE0, 0x18, 0x18, 0x20, 0x04, 0x40, 0x02, 0x4C, 0x32, 0x8C, 0x31, 0x80, 0x01, 0x80, 0x01,
            0x80, 0x01, 0x88, 0x11, 0x44, 0x22, 0x43, 0xC2, 0x20, 0x04, 0x18, 0x18, 0x07, 0xE0, 0x00, 0x00 };

        public LcdExampleForm()
        {
            Text = "LCD example";
            lcd.Size = new Size(432, 96);
            lcd.Dock = DockStyle.Top;
            lcd.BackColor = Color.YellowGreen;
            lcd.ForeColor = Color.Black;
            // The graphics layer takes a new back colour when it is cleared.
            lcd.Clear();
            lcd.LoadPredefinedChars(' ', Glyphs(' ', '~'));

            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Fill, AutoSize = true };
            buttons.Controls.AddRange(new Control[] {
                new Label() { Text = "Col", AutoSize = true }, column,
                new Label() { Text = "Row", AutoSize = true }, row, text,
                Button("Write", () => { lcd.GoTo((int)column.Value, (int)row.Value); lcd.Write(text.Text); }),
                Button("Graphics", () => { lcd.grpSetPos(7, 8); lcd.grpWrite(Smiley, 16, 16); }),
                Button("Clear", () => lcd.Clear()),
                Button("Size 144x32", () => lcd.LcdSize = new Size(144, 32)),
                Button("Size 192x64", () => lcd.LcdSize = new Size(192, 64)),
                Button("Back colour", () => { lcd.BackColor = lcd.BackColor == Color.White ? Color.YellowGreen : Color.White; lcd.Clear(); }),
                Button("Standby", () => lcd.Standby = !lcd.Standby) });
            Controls.Add(buttons);
            Controls.Add(lcd);
            ClientSize = new Size(432, 200);
            Load += (s, e) => { lcd.GoTo(1, 1); lcd.Write("Hello, LCD!"); };
        }

        private static Button Button(string text, Action click)
        {
            Button b = new Button() { Text = text, AutoSize = true };
            b.Click += (s, e) => click();
            return b;
        }

        /// <summary>
        /// The LCD has no font of its own: the glyphs of the characters first..last, 8x16 pixels,
        /// are drawn from a monospace font.
        /// </summary>
        private static int[][] Glyphs(char first, char last)
        {
            int[][] glyphs = new int[last - first + 1][];
            using (Font font = new Font(FontFamily.GenericMonospace, 13f, GraphicsUnit.Pixel))
            using (Bitmap bmp = new Bitmap(8, 16))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                for (char c = first; c <= last; c++)
                {
                    g.Clear(Color.White);
                    g.DrawString(c.ToString(), font, Brushes.Black, -2, 0);
                    int[] rows = new int[16];
                    for (int y = 0; y < 16; y++)
                        for (int x = 0; x < 8; x++)
                            if (bmp.GetPixel(x, y).GetBrightness() < 0.5f) rows[y] |= 0x80 >> x;
                    glyphs[c - first] = rows;
                }
            }
            return glyphs;
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new LcdExampleForm());
        }
    }
}
