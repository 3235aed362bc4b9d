/*
 * Emulates a character LCD with a bitmap graphics layer underneath it, as a Windows Forms control.
 * Text goes through Write into `display`, a grid of LcdPoint cells (a character plus flag bits)
 * guarded by displayPointsLock. Graphics go through grpSetPos and grpWrite into graphicsBuffer,
 * which is guarded by grpLock. On paint, DrawImage copies graphicsBuffer into drawBuffer and
 * drawText toggles glyph and cursor pixels on top of it; OnPaint then stretches drawBuffer over
 * the control with nearest-neighbour sampling. A character shows pixels only if a glyph for it was
 * registered through DefineChar or LoadPredefinedChars.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;


namespace LcdControl
{
	public class LCD : System.Windows.Forms.Control
	{
		/// <summary>
		/// Glyph table indexed by character code 0 to 255. Each entry holds one int per font row,
		/// and the lowest FONT_WIDTH bits of each int are that row's pixels, with the highest of
		/// those bits on the left. A null entry draws nothing.
		/// </summary>
		private int[][] customChars = new int[256][];
		
		/// <summary>
		/// BLINK1 and BLINK2 are separate bits, and ANIMATED is both of them (0x04 | 0x08). Write's
		/// parser never sets both blink bits at once.
		/// </summary>
		[Flags]
		private enum CharState: byte
		{
			None = 0,
	        CHAR_FLAG_HIGHLIGHT = 0x01,
	        CHAR_FLAG_UNDERLINE = 0x02,
	        CHAR_FLAG_BLINK1 = 0x04,
	        CHAR_FLAG_BLINK2 = 0x08,
	        CHAR_FLAG_ANIMATED = 0x0C
		}
		
		/// <summary>
		/// A default cell has c == '\0', which drawText treats as empty.
		/// </summary>
		private struct LcdPoint
		{
			public char c;
			public CharState flags;
		};
		
		/// <summary>
		/// States of Write's escape parser. A backslash enters CTRL; 'B' or 'b' then expects 'L' or
		/// 'l', and a following '1' or '2' picks the blink bit.
		/// </summary>
		private enum TextState
		{
			STATE_CHAR,
		    STATE_CTRL,
		    STATE_CTRL_B1,
		    STATE_CTRL_B2,
		    STATE_CTRL_L1,
		    STATE_CTRL_L2
		}
		
		public bool ShowCursor 
		{
			get { return cursor; }
			// Turning the cursor on forces cursorBlink so the cursor is drawn at once instead of
			// waiting for the next blink toggle; Update repaints synchronously.
			set {
				if (value) cursorBlink = true;
				cursor = value;
				this.Invalidate(xPos, yPos);
				this.Update();
			}
		}

		// LCD Size in pixels
		private Size	lcdSize = new Size(144, 32);
		public Size LcdSize 
		{
			get { return lcdSize; }
			// The cell counts must be set before Clear, because txtClear allocates `display` from
			// HEIGHT and WIDTH. For example, 144x32 with the 8x16 font gives 18 columns and 2
			// rows; OnResize then recomputes the scale against the new size.
			set { 
				lcdSize = value;
				HEIGHT = lcdSize.Height / FONT_HEIGHT;
				WIDTH = lcdSize.Width / FONT_WIDTH;
				newBuffers();
				OnResize(EventArgs.Empty);
				Clear();
			}
		}

		/// <summary>
		/// Picks the largest whole-number zoom that fits on both axes, with a minimum of 1. For
		/// example, a proposed 500x100 on a 144x32 LCD gives scales 3.47 and 3.125, so zoom 3 and a
		/// size of 432x96.
		/// </summary>
		private Size GetAutoSize(System.Drawing.Size proposedSize)
		{
			double scaleX = (double)proposedSize.Width / (double)lcdSize.Width;
			double scaleY = (double)proposedSize.Height / (double)lcdSize.Height;
			double scale = Math.Min(scaleX, scaleY);

			int zoom = (int)Math.Floor(scale);
			if (zoom < 1) zoom = 1;

			return new Size(lcdSize.Width * zoom, lcdSize.Height * zoom);
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			return GetAutoSize(proposedSize);
		}

		private bool standby = false;
		public bool Standby
		{
			get { return standby; }
			set { standby = value; Refresh(); }
		}

		/// <summary>
		/// Fills consecutive glyph slots starting at offset. For example, offset 'A' with three
		/// arrays fills slots 65, 66 and 67.
		/// </summary>
		public void LoadPredefinedChars(char offset, int[][] data)
		{
			for (int i = 0; i < data.Length; i++) {
				customChars[offset + i] = data[i];
			}
		}

		// Grid on which to base draws
		Point gridSize = new Point(16, 1);

		// Font character cell size in display pixels
		Point fontSize = new Point(8, 16);
		public Point FontSize 
		{
			get { return fontSize; }
			// The bitmaps depend only on lcdSize, so only the cell grid is rebuilt here, not the
			// buffers.
			set {
				fontSize = value;
				FONT_HEIGHT = value.Y;
				FONT_WIDTH = value.X;

				// Same cell-count rule as LcdSize, and Clear() reallocates the text grid to match.
				HEIGHT = lcdSize.Height/FONT_HEIGHT;
				WIDTH = lcdSize.Width/FONT_WIDTH;
				Clear();
			}
		}

		// Server-side data: the text cells of the default 144x32 LCD with an 8x16 font
		int WIDTH = 18;
		int	HEIGHT = 2;
		int	FONT_HEIGHT = 16;
		int	FONT_WIDTH = 8;
		Font font = new Font(FontFamily.GenericMonospace, 12, FontStyle.Regular);
		int xScale = 1;


		int yScale = 1;
		/// <summary>
		/// Values of zero or less are ignored. drawBuffer is recomposed only while the control is
		/// visible and has a nonzero size.
		/// </summary>
		public int LcdScale 
		{
			get { return xScale; }
			set {
				if (value > 0) {
					xScale = value;
					yScale = value;
					this.OnResize(EventArgs.Empty);
					if (Visible && this.Height > 0 && this.Width > 0) {
						DrawImage();
					}
				}
			}
		}
		
		// Whether to use the LCD text protocol, detailed here:
		// http://lcdproc.sourceforge.net/docs/current-dev.html#server-to-lcdd
		public bool UseTextFormat = false;
		
		// When the LCD is in "paired" mode, drawing at pixel (x, y) is treated as
		// drawing at (2x, y), (2x + 1, y)
		public bool Paired = false;
		
		private bool textDirty = true;	// If the text was modified
		/// <summary>
		/// Control pixels per LCD bitmap pixel, set in OnResize. For example, a 432-pixel-wide
		/// control over a 144-pixel LCD gives 3.0.
		/// </summary>
		private double realScaleX = 1.0;
		private double realScaleY = 1.0;
		
		private object displayPointsLock = new object();
		/// <summary>
		/// Indexed as display[row][column]: HEIGHT rows of WIDTH cells. txtClear replaces it whole,
		/// and ScrollUp, ScrollDown and ClearLine replace single rows, all under displayPointsLock.
		/// </summary>
		private LcdPoint[][] display;
		/// <summary>
		/// Guards graphicsBuffer between grpWrite, grpClear, newBuffers and DrawImage.
		/// </summary>
		private object grpLock = new object();
		
		// bitmap handling
		int	bm_x = 0;
		/// <summary>
		/// Together with bm_x, holds the origin for the next grpWrite in LCD pixels, as set by
		/// grpSetPos.
		/// </summary>
		int	bm_y = 0;
		
		/// <summary>
		/// Zero-based cursor cell. xPos can equal WIDTH after a row is filled, so GoTo,
		/// DrawAnimation and drawText clamp it to WIDTH-1 before using it as a cell.
		/// </summary>
		int	xPos = 0;
		int	yPos = 0;
		private bool cursor = false;
		/// <summary>
		/// Flipped by ToggleBlink; while the cursor is shown, DrawAnimation sets cursorBlink to the
		/// opposite of this value.
		/// </summary>
		private bool blinkState = false;
		private bool cursorBlink = false;
		
		// drawing
		private Bitmap drawBuffer;
		private Bitmap textBuffer;
		/// <summary>
		/// Like the other two buffers, sized in LCD pixels, not control pixels. drawBuffer is the
		/// composite that OnPaint stretches; graphicsBuffer holds grpWrite pixels.
		/// </summary>
		private Bitmap graphicsBuffer;
		SolidBrush foregroundBrush = new SolidBrush(System.Drawing.Color.Black);
		SolidBrush backgroundBrush = new SolidBrush(System.Drawing.Color.White);
		private StringFormat stringFormat = new StringFormat();
		
		/// <summary>
		/// Lets DrawAnimation pass itself to Invoke when it is called off the UI thread.
		/// </summary>
		private delegate void InvokeDelegate();

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public LCD()
		{
			// The buffers must exist before Clear, which paints into textBuffer and
			// graphicsBuffer.
			newBuffers();
			this.stringFormat.Alignment = StringAlignment.Center;
			this.stringFormat.LineAlignment = StringAlignment.Center;
			Clear();
		}

		private void newBuffers()
		{
			drawBuffer = new Bitmap(lcdSize.Width, lcdSize.Height);
			textBuffer = new Bitmap(lcdSize.Width, lcdSize.Height);
			lock (grpLock) {
				graphicsBuffer = new Bitmap(lcdSize.Width, lcdSize.Height);
			}
		}

		/// <summary>
		/// Writes demonstration text with each escape code at one-based positions, defines a glyph
		/// from a hex string and draws an 11x11 bit blob at the graphics origin. The escapes take
		/// effect only when UseTextFormat is true.
		/// </summary>
		private void Sample1() 
		{
			ShowCursor = true;
			this.GoTo(5,1);
			this.Write("123 0");
			this.GoTo(5,2);
			this.Write("Highlight \\Htest\\h text");
			this.GoTo(5,4);
			this.Write("Underline \\Utest\\u text");
			this.GoTo(5,6);
            this.Write("Blink 1   \\BL1test\\bl1 text");
			this.GoTo(5,8);
            this.Write("Blink 2   \\BL2test\\bl2 text");
			DefineChar('0', "0000000003F03F0618CCCD2CC2CD2CCCC6183F03F0000000000000000000");
			this.GoTo(5,10);
			this.Write("123 0 $012345678901234567");
			this.GoTo(1,3);
			this.Write("123456789012345678\\BL19\\bl10123456");

			this.grpSetPos(0, 0);
			this.grpWrite(new byte[] {
			   0x1F,	0x00,	0x20,	0x80,
			   0x60,	0xC0,	0x91,	0x20,
			   0x8A,	0x20,	0x84,	0x20,
			   0x8A,	0x20,	0x91,	0x20,
			   0x60,	0xC0,	0x20,	0x80,
			   0x1F,	0x00
			}, 11, 11);

		}

		// Append a string onto the end of the text and draw it.
		public void Write(String str)
		{
			// Flags start at None on every call, so an escape affects only the rest of this
			// string. For example, "a\\Hb\\hc" writes b highlighted and a and c plain. "\\\\"
			// writes one backslash, an unknown escape letter is dropped, and "\\BL1" and "\\bl1"
			// set and clear blink 1.
			TextState textState = TextState.STATE_CHAR;
			CharState charFlags = CharState.None;

			// Writing characters never changes yPos, so this is the row all the text lands on.
			int y = yPos;

			for (int i = 0; i < str.Length; i++) {
				if (UseTextFormat) {
					switch (textState) {
						case TextState.STATE_CHAR:
							if (str[i] == '\\') textState = TextState.STATE_CTRL;
							else Write(str[i], charFlags);
							break;
						case TextState.STATE_CTRL:
							if (str[i] == '\\') {
								textState=TextState.STATE_CHAR;
								Write(str[i], charFlags);
							} else if (str[i] == 'H') {
								charFlags |= CharState.CHAR_FLAG_HIGHLIGHT;
								textState = TextState.STATE_CHAR;
							} else if (str[i] == 'h') {
								charFlags &= ~CharState.CHAR_FLAG_HIGHLIGHT;
								textState = TextState.STATE_CHAR;
							} else if (str[i] == 'U') {
								charFlags |= CharState.CHAR_FLAG_UNDERLINE;
								textState = TextState.STATE_CHAR;
							} else if (str[i] == 'u') {
								charFlags &= ~CharState.CHAR_FLAG_UNDERLINE;
								textState = TextState.STATE_CHAR;
							}

							else if (str[i] == 'B') textState = TextState.STATE_CTRL_B1;
							else if (str[i] == 'b') textState = TextState.STATE_CTRL_B2;

							else {
								textState = TextState.STATE_CHAR;
							}
							break;
						case TextState.STATE_CTRL_B1:
							if (str[i] == 'L') textState = TextState.STATE_CTRL_L1;
							else {
								textState = TextState.STATE_CHAR;
							}
							break;
						case TextState.STATE_CTRL_B2:
							if (str[i] == 'l') textState = TextState.STATE_CTRL_L2;
							else {
								textState = TextState.STATE_CHAR;
							}
							break;
						case TextState.STATE_CTRL_L1:
							if (str[i] == '1') {
								// A blink bit is set only if the other one is clear, so BLINK1 and
								// BLINK2 never coexist.
								if ((charFlags & CharState.CHAR_FLAG_BLINK2) == 0) charFlags |= CharState.CHAR_FLAG_BLINK1;
							} else if (str[i] == '2') {
								if ((charFlags & CharState.CHAR_FLAG_BLINK1) == 0) charFlags |= CharState.CHAR_FLAG_BLINK2;
							}
							textState = TextState.STATE_CHAR;
							break;
						case TextState.STATE_CTRL_L2:
							if (str[i] == '1') charFlags &= ~CharState.CHAR_FLAG_BLINK1;
							else if (str[i] == '2') charFlags &= ~CharState.CHAR_FLAG_BLINK2;
							textState = TextState.STATE_CHAR;
							break;
					}
				} else {
					// No control chars
					Write(str[i], CharState.None);
				}
			}

			// Invalidate the line the text was written on.
			this.Invalidate(new Rectangle(0, RealY(y)-1, this.Width, RealY(1)+2));
		}

		/// <summary>
		/// Ignores x and invalidates the full-width band of row y, 2 pixels above and below. For
		/// example, at realScaleY 3 with 16-pixel rows, y=1 gives top 46 and height 52.
		/// </summary>
		private void Invalidate(int x, int y) 
		{
			int textOverlap = 2;
			this.Invalidate(new Rectangle(0, RealY(y)-textOverlap, this.Width, 2*textOverlap+RealY(1)));
		}

		private void InvalidatePixels(Rectangle rect) 
		{
			// Maps an LCD-pixel rectangle to control pixels. For example, (0,0,11,11) at scale 3
			// becomes (0,0,33,33).
			this.Invalidate(new Rectangle((int)(rect.X*realScaleX), (int)(rect.Y*realScaleY), (int)(rect.Width*realScaleX), (int)(rect.Height*realScaleY)));
		}

		// Go to point x,y
		public void GoTo(int x, int y)
		{
			// Coordinates are one-based, and positions outside the grid are ignored without moving
			// the cursor.
			if (x > 0 && x <= this.WIDTH && y > 0 && y <= this.HEIGHT) 
			{
				int oldX = xPos;
				int oldY = yPos;
				this.xPos = x - 1;
				this.yPos = y - 1;
				// Paired, the column is doubled here once, so that a further Write goes on from
				// where the last one ended.
				if (Paired) xPos *= 2;
				if (cursor) {
					cursorBlink = true;
					// The old column can be WIDTH after a full row, so it is clamped to the last
					// cell.
					if (oldX >= this.WIDTH) oldX = WIDTH-1;
					this.Invalidate(oldX, oldY);
					this.Invalidate(xPos, yPos);
					this.Update();
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// These ratios feed RealX, RealY, IdxX, IdxY and InvalidatePixels, so they must be
			// current before anything is invalidated.
			realScaleX = this.Width / (lcdSize.Width * 1.0);
			realScaleY = this.Height / (lcdSize.Height * 1.0);
			base.OnResize(e);
			this.Invalidate();
		}

		private void ToggleBlink(object o) 
		{
			// Flips the blink phase, then redraws the cursor and every cell that has a blink flag.
			blinkState = (!blinkState);
			this.DrawAnimation();
		}

		private void DrawAnimation() 
		{
			if (this.InvokeRequired) {
				// Execute the same method, but this time on the GUI thread
				this.Invoke(new InvokeDelegate(this.DrawAnimation));
			} else {
				if (cursor) {
					cursorBlink = !blinkState;
					int x = (xPos < WIDTH) ? xPos : WIDTH - 1;
					this.Invalidate(x, yPos);
				}
				lock (displayPointsLock) {
					for (int y = 0; y < HEIGHT; y++) {
						for (int x = 0; x < WIDTH; x++) {
							// Invalidate(x, y) covers the whole row, so several blinking cells in
							// one row repeat the same rectangle.
							if ((display[y][x].flags & (CharState.CHAR_FLAG_BLINK1 | CharState.CHAR_FLAG_BLINK2)) != 0) Invalidate(x, y);
						}
					}
				}
				this.Update();
			}
		}

		public override Color ForeColor {
			get {
				return base.ForeColor;
			}
			set {
				// The brush is replaced only when the color actually changes. drawText compares
				// pixels against ForeColor's red channel.
				if (!base.ForeColor.Equals(value)) {
					base.ForeColor = value;
					foregroundBrush = new SolidBrush(value);
					this.Invalidate();
				}
			}
		}

		public override Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				if (!base.BackColor.Equals(value)) {
					base.BackColor = value;
					backgroundBrush = new SolidBrush(value);
					this.Invalidate();
				}
			}
		}

		// Return the current Cursor X position
		public int GetX() 
		{
			// Converts back to the one-based column that GoTo takes; after a full row this returns
			// WIDTH+1.
			return xPos + 1;
		}

		// Return the current Cursor Y position
		public int GetY() 
		{
			return yPos + 1;
		}
		
		// Bitmap pixels of a text cell; the bitmaps are LcdSize and OnPaint stretches them.
		private int TextX(int col)
		{
			return col * FONT_WIDTH;
		}
		
		private int TextY(int ln)
		{
			return ln * FONT_HEIGHT;
		}
		
		private int RealX(int col) 
		{
			// Converts a cell index to control pixels. For example, column 2 with an 8-pixel font
			// at scale 3 gives 48.
			return (int)(this.TextX(col) * realScaleX);
		}

		private int RealY(int ln) 
		{
			return (int)(this.TextY(ln) * realScaleY);
		}

		// Convert real-scale x,y into array indexes (x, y)
		private int IdxX(int x) 
		{
			// The inverse of RealX, truncated. For example, control x 50 at scale 3 is 50/24, so
			// cell 2.
			return (int)(x / (realScaleX * FONT_WIDTH));
		}

		private int IdxY(int y) 
		{
			return (int)(y / (realScaleY * FONT_HEIGHT));
		}
		
		// Clear current line
		public void ClearLine() 
		{
			lock (displayPointsLock) {
				// Replaces the current row with empty cells; the cursor stays on the same row and
				// returns to column 0.
				display[yPos] = new LcdPoint[WIDTH];
			}
			this.Invalidate(new Rectangle(0, RealY(yPos) - 2, RealX(WIDTH)+1, RealY(1)+42));
			xPos = 0;
			this.Update();
		}
		
		// Clear display
		public void Clear() 
		{
			// txtClear rebuilds the grid from the current WIDTH and HEIGHT, which is how LcdSize
			// and FontSize changes take effect. Refresh repaints synchronously.
			txtClear();
			grpClear();
			xPos = 0;
			yPos = 0;
			Refresh();
		}
		
		private void DrawImage() 
		{
			DrawImage(0, 0, WIDTH, HEIGHT);
		}

		/// <summary>
		/// drawBuffer is cleared whole but only cells inside the range get their text back, so only
		/// that region is correct afterwards. OnPaint relies on its clip region limiting what
		/// reaches the screen.
		/// </summary>
		private void DrawImage(int minX, int minY, int maxX, int maxY)
		{
			if (maxX > WIDTH) maxX = WIDTH;
			if (maxY > HEIGHT) maxY = HEIGHT;

			Graphics g2 = Graphics.FromImage(drawBuffer);

			g2.Clear(this.BackColor);
			// Draw bg image
			lock (this.grpLock) {
				Graphics g3 = Graphics.FromImage(graphicsBuffer);
				// The graphics layer goes down first, so the text pixels toggle over it.
				g2.DrawImage(graphicsBuffer, new Point(0,0));

				// Draw text over it
				drawText(minX, maxX, minY, maxY, drawBuffer);
				g3.Dispose();
			}
			g2.Dispose();
		}
		// Scroll whole display up 1 line
		public void ScrollUp() 
		{
			// Moves row references up and appends an empty last row; the cursor position is
			// unchanged.
			lock (displayPointsLock) {
				for (int row = 1; row < HEIGHT; row++) {
					display[row - 1] = display[row];
				}
				display[HEIGHT - 1] = new LcdPoint[WIDTH];
			}
			this.Refresh();
		}
		
		public void ScrollDown()
		{
			lock (displayPointsLock) {
				for (int row = HEIGHT - 1; row > 0; row--) {
					display[row] = display[row - 1];
				}
				display[0] = new LcdPoint[WIDTH];
			}
			this.Refresh();
		}
		
		public void Beep()
		{
		}

		// Append char at (xPos, yPos)
		private void Write(char c, CharState flags) 
		{
			// Codes above 255 are dropped without advancing, because customChars has 256 slots.
			if (c > 255) return;
			// There is no wrapping: once xPos reaches WIDTH, further characters on the row are
			// dropped.
			if (xPos < WIDTH) {
				LcdPoint p = new LcdPoint();
				p.c = c;
				p.flags = flags;
				lock (displayPointsLock) {
					display[yPos][xPos] = p;
				}
				xPos++;
				textDirty = true;
			}
		}

		// Define char at position `c' using the string `def'
		public void DefineChar(char c, String def) 
		{
			// Needs two hex digits per font row, so 32 characters for a 16-row font; any other
			// length is ignored. Each row becomes one byte, with the leftmost digit shifted high.
			// For example, "3F" gives 63, lighting the six rightmost of 8 pixels. A non-hex digit
			// makes byte.Parse throw.
			if (def.Length == FONT_HEIGHT * 2) {
				int[] data = new int[FONT_HEIGHT];
				for (int i = 0; i < FONT_HEIGHT; i++) {
					int b = 0;
					for (int j = 0; j < 2; j++) {
						b <<= 4;
						b += byte.Parse(def.Substring(i * 2 + j, 1), NumberStyles.HexNumber);
					}
					data[i] = b;
				}
				customChars[c] = data;
			}
		}

		// Draw all text onto the bitmap.
		private void drawText(int minX, int maxX, int minY, int maxY, Bitmap bmp)
		{
			for (int y = minY; y < maxY; y++) {
				for (int x = minX; x < maxX; x++) {
					SolidBrush foreground = foregroundBrush;
					SolidBrush background = backgroundBrush;

					LcdPoint point;
					lock (displayPointsLock) {
						point = display[y][x];
					}

					// Empty cells draw nothing, but they still get the cursor check below.
					if (point.c != 0) {
						if (customChars[point.c] != null) {
							int[] data = customChars[point.c];
							int xStart = TextX(x);
							int yStart = TextY(y);
							// A glyph whose row count differs from the current FONT_HEIGHT is
							// skipped, so glyphs defined before a FontSize change may stop
							// drawing.
							if (data.Length == FONT_HEIGHT) {
								for (int line = 0; line < FONT_HEIGHT; line++) {
									// Underline sets the bottom pixel row, and highlight inverts
									// the cell.
									int bits = data[line];
									// -1 sets every bit. Under highlight, ~(-1) is 0, so a cell
									// that is both underlined and highlighted has an empty bottom
									// row.
									if ((point.flags & CharState.CHAR_FLAG_UNDERLINE) != 0 && line == FONT_HEIGHT - 1) bits = -1;
									if ((point.flags & CharState.CHAR_FLAG_HIGHLIGHT) != 0) bits = ~bits;
									if (bits == 0) continue;
									for (int j = 0; j < FONT_WIDTH; j++) {
										if ((bits & (1 << (FONT_WIDTH - j - 1))) != 0) {
											int pixelX = xStart + j;
											int pixelY = yStart + line;
											// Toggles the pixel against whatever the graphics
											// layer put there, deciding by the red channel alone.
											if (bmp.GetPixel(pixelX, pixelY).R == this.ForeColor.R)
												bmp.SetPixel(pixelX, pixelY, this.BackColor);
											else bmp.SetPixel(pixelX, pixelY, this.ForeColor);
										}
									}
								}
							}
						}
					}
					// The cursor, in the last cell once the row is full, toggles the bottom pixel
					// row of its cell.
					if (cursor && cursorBlink && y == this.yPos && x == Math.Min(this.xPos, WIDTH - 1)) {
						// The cursor uses the cell's bottom pixel row and toggles its pixels like
						// glyph pixels.
						int cursorY = TextY(y) + FONT_HEIGHT - 1;
						for (int j = 0; j < FONT_WIDTH; j++) {
							if (bmp.GetPixel(TextX(x) + j, cursorY).R == this.ForeColor.R)
								bmp.SetPixel(TextX(x) + j, cursorY, this.BackColor);
							else bmp.SetPixel(TextX(x) + j, cursorY, this.ForeColor);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills an xScale by yScale rectangle for each set glyph bit, using the same bit order as
		/// drawText.
		/// </summary>
		private void DrawCustomChar(int[] p, Graphics g, Brush b, int xStart, int yStart)
		{
			if (p.Length == this.FONT_HEIGHT) {
				for (int line = 0; line < FONT_HEIGHT; line++) {
					for (int j = 0; j < FONT_WIDTH; j++) {
						if ((p[line] & (1 << (FONT_WIDTH - j - 1))) != 0)
							g.FillRectangle(b, xStart + j * xScale, yStart + line * yScale, xScale, yScale);
					}
				}
			}   
		} 

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//! NoOp because of freaky flickering, we're just gonna do our own background drawing instead...
		}

		// Draw the control.
		protected override void OnPaint(PaintEventArgs e) 
		{
			// Without a parent, nothing is painted.
			if (this.Parent != null) {
				Graphics g2 = e.Graphics;

				//! Turn off bicubic interpolation. NearestNeighbor is good because we don't want pixels to blend together
				g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

				// Standby only covers the display; the text and graphics contents are kept and
				// return when Standby is turned off.
				if (standby) {
					g2.FillRectangle(Brushes.DarkGray, e.ClipRectangle);
				} else {
					double scaleX = this.Width / ((double)this.RealX(WIDTH) * 1.0);
					double scaleY = this.Height / ((double)this.RealY(HEIGHT) * 1.0);
					int x = (int)(e.ClipRectangle.Left / scaleX);
					int y = (int)(e.ClipRectangle.Top / scaleY);
					int width = (int)(e.ClipRectangle.Width / scaleX);
					int height = (int)(e.ClipRectangle.Height / scaleY);
					if (height < 0) height = 0;
					if (width < 0) width = 0;

					// Converts the clip to a cell range with one extra cell on each far edge. For
					// example, on a 432x96 control the clip (50,0,30,48) gives columns 2 to 3 and
					// rows 0 to 1.
					this.DrawImage(this.IdxX(x), this.IdxY(y), this.IdxX(x+width)+1, this.IdxY(y+height)+1);
					
					// The whole buffer is stretched over the control; the clip limits what is
					// actually written.
					g2.DrawImage(drawBuffer, 
					 new Rectangle(
									0,
									0,
									this.Width,
									this.Height),
					 new Rectangle(
									0,
									0,
									drawBuffer.Width,
									drawBuffer.Height),
					 GraphicsUnit.Pixel);

				}
			}
		}

		// To clear the displayed bitmap
		public void grpClear() 
		{
			lock (grpLock) {
				if (graphicsBuffer != null) {
					Graphics g = Graphics.FromImage(graphicsBuffer);
					g.Clear(this.BackColor);
					g.Dispose();
				}
			}
			this.Invalidate();
		}

		// Set bitmap position
		public void grpSetPos(int x, int y) 
		{
			// Positions are in gridSize units of 16x1 LCD pixels. For example, (2,5) becomes pixel
			// (32,5). An out-of-range position keeps the previous origin.
			if (x < 0 || x >= lcdSize.Width / gridSize.X) return;
			if (y < 0 || y >= lcdSize.Height / gridSize.Y) return;
			bm_x = x * gridSize.X;
			bm_y = y * gridSize.Y;
		}
		
		/// <summary>
		/// Rows are padded to whole bytes, most significant bit first. For example, with cx=11 each
		/// row is 2 bytes, so (9,1) reads byte 3 with mask 0x40. Coordinates outside cx by cy read
		/// as false.
		/// </summary>
		private bool bitmapGetBit(byte[] bits, int cx, int cy, int x, int y) 
		{
			if (x < 0 || x >= cx) return false;
			if (y < 0 || y >= cy) return false;
			
			// cx is in bits. Convert to bytes, rounding up.
			int rowByteSize = cx/8;
			if ((cx % 8) > 0) rowByteSize++;
			
			int byteNum = y * rowByteSize + x/8;
			int subByteNum = x%8 + 1;

			// Copy the bit value to our grid
			byte mask = (byte)(1 << (8-subByteNum));
			return (bits[byteNum] & mask) > 0;
		}
		// Write a blob of bits to the bitmap
		public void grpWrite(byte[] data, int cx, int cy) 
		{
			// Every bit paints one LCD pixel, foreground for 1 and background for 0, so zero bits
			// erase what was there before.
			Rectangle bounds = new Rectangle(bm_x, bm_y, cx, cy);
			
			lock (grpLock) {
				SolidBrush foregroundBrush = new SolidBrush(this.ForeColor);
				SolidBrush backgroundBrush = new SolidBrush(this.BackColor);
				
				Graphics g = Graphics.FromImage(graphicsBuffer);

				int height = cy, width = cx;
				// For each row...
				for (int y = 0; y < height; y++) {
					// Go to next row in image data section
					for (int x = 0; x < width; x++) {
						// Calculate virtual pixel position
						int ypos = bounds.Top + y;
						int xpos = bounds.Left + x;
						Brush brush;
						if (this.bitmapGetBit(data, cx, cy, x, y)) brush = foregroundBrush;
						else brush = backgroundBrush;
						g.FillRectangle(brush, xpos, ypos, 1, 1);
					}
				}
				g.Dispose();
				foregroundBrush.Dispose();
				backgroundBrush.Dispose();
			}
			this.InvalidatePixels(bounds);
		}
		
		// Methods required for the LCDProc server
		public void txtClear() 
		{
			lock (displayPointsLock) {
				// Allocates fresh rows from the current HEIGHT and WIDTH, which is how a size
				// change reaches the text grid.
				display = new LcdPoint[HEIGHT][];
				for (int i=0; i < HEIGHT; i++) {
					display[i] = new LcdPoint[WIDTH];
				}
			}
			using (Graphics g = Graphics.FromImage(textBuffer)) g.Clear(this.BackColor);
			this.Invalidate();
		}
		public void txtSetPos(int X, int Y) 
		{
			// Converts zero-based coordinates to GoTo's one-based ones.
			GoTo(X+1, Y+1);
		}
		public void txtWrite(String text, int len) 
		{
			Write(text);
		}

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			this.Name = "LCD";
			this.ResumeLayout(false);
		}
		#endregion
		
	}
}
