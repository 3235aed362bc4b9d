/*
 * Shows debug messages sent by a native library in a scrolling window. WrapMisc looks up the
 * native registerGUI export and, in run_library, hands it a callback. That callback turns each raw
 * byte buffer into text, optionally prefixes a time, and passes it to DebMsgForm.AddText.
 * DebMsgForm moves the text onto its UI thread, caps the list length, and offers clear, save and
 * copy actions. StringList is a custom-drawn list that paints only the rows in view into an
 * off-screen bitmap, tracks selection by item id, and follows the newest line until the user
 * selects an earlier one. InitLibrary must run before run_library, because it creates the delegate
 * that run_library registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Simulator;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace WrapMiscDLL
{
	/// <summary>
	/// Adapts the native message source to the simulator's GUI library model, exposing one form for
	/// the "debmsg" bus.
	/// </summary>
	public class WrapMisc : GuiLibBase, ILibLoader
	{
		private DebMsgForm form;
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
		private delegate void registerGUI(CallbackDelegate cb);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
		private delegate void CallbackDelegate(IntPtr msg, int len, int linsec);
		private registerGUI RegisterGUI;
		private void LoadCalls()
		{
			RegisterGUI = Common.FindFunction<registerGUI>("registerGUI");
		}
		/// <summary>
		/// Held in a field so the managed delegate stays reachable while native code keeps its
		/// function pointer; a delegate referenced only from native code can be collected by the
		/// garbage collector.
		/// </summary>
		CallbackDelegate printHandler;
		/// <summary>
		/// Base that linsec is added to when timestamps are shown.
		/// </summary>
		DateTime epoch = new DateTime(1980, 1, 1);

		/// <summary>
		/// When true, print prefixes each message with its time of day.
		/// </summary>
		private bool printTime = true;

		public WrapMisc()
		{
			Bus = "debmsg";
			LibName = "debmsg";
		}

		/// <summary>
		/// The export is resolved and the form and callback are created before the base
		/// initialisation runs, so run_library can register printHandler without further setup.
		/// </summary>
		public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
		{
			LoadCalls();
			form = new DebMsgForm();
			AddGUIForm(form);
			printHandler = new CallbackDelegate(print);
			return base.InitLibrary(config, settings, manager);
		}

		/// <summary>
		/// RegisterGUI is dropped here, so a later run_library needs InitLibrary again to reload
		/// it.
		/// </summary>
		public override void StopLibrary()
		{
			base.StopLibrary();
			RegisterGUI = null;
		}

		public override int run_library()
		{
			RegisterGUI(printHandler);

			return 0;
		}

		/// <summary>
		/// Runs on whatever thread the native library calls from. It copies exactly len bytes out
		/// of native memory before decoding, so it does not depend on a terminator. For example,
		/// linsec 3661 adds 1 h 1 min 1 s to epoch, and the prefix reads that time of day in the
		/// current culture's long format.
		/// </summary>
		private void print(IntPtr msg, int len, int linsec)
		{
			var msgBytes = new byte[len];
			Marshal.Copy(msg, msgBytes, 0, len);
			var text = Common.ArrToString(msgBytes, Encoding.Default, len);
			if (printTime)
			{
				var time = epoch.AddSeconds(linsec);
				form.AddText(time.ToLongTimeString() + " -> " + text);
			}
			else
			{
				form.AddText(text);
			}
		}

		/// <summary>
		/// Only index 0 yields an instance, and it is this object itself; the library exposes a
		/// single GUI.
		/// </summary>
		public GuiLib GetInstance(ushort config, int idx)
		{
			if (idx == 0)
				return this;
			return null;
		}
	}

	/// <summary>
	/// Window hosting the message list. AddText may be called from any thread, and the buttons act
	/// on the list's full contents.
	/// </summary>
	class DebMsgForm : GuiBaseForm
	{
		/// <summary>
		/// Cap on stored lines. Once Count exceeds it, the oldest 100 are dropped before adding: at
		/// 100001 lines the next AddText leaves 99902.
		/// </summary>
		private const int MAX_LINES = 100000;

		public delegate void stringDelegate(String str);
		stringDelegate addTextDelegate;
		Button disableButton;
		private Button copyButton;
		private Button saveButton;
		private Button clearButton;
		private FlowLayoutPanel flowLayoutPanel1;
		private SaveFileDialog saveDialog;
		private StringList stringList1;
		private System.Windows.Forms.Panel panel1;

		private System.ComponentModel.IContainer components = null;

		public DebMsgForm()
			: base()
		{
			InitializeComponent();
			addTextDelegate = AddText;
			// The handle is forced here because InvokeRequired returns false while no handle
			// exists. Without it, calls from the native thread before the window is shown would
			// touch the control directly.
			if (!IsHandleCreated)
				CreateHandle();
		}

		public void AddText(String str)
		{
			if (!stringList1.IsDisposed)
			{
				// Invoke is synchronous, so the calling native thread waits until the UI thread
				// has stored the line.
				if (InvokeRequired)
				{
					Invoke(addTextDelegate, str);
				}
				else
				{
					if (stringList1.Count() > MAX_LINES)
					{
						stringList1.RemoveRange(0, 100);
					}
					stringList1.Add(str);
				}
			}
		}



		/// <summary>
		/// Ctrl+C copies the selected lines in the order they were selected, joined with CRLF.
		/// Ctrl+A selects every line.
		/// </summary>
		private void stringList1_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Modifiers == Keys.Control)
			{
				if (e.KeyCode == Keys.C && stringList1.GetSelectedData().Length > 0)
				{
					Clipboard.SetText(string.Join("\r\n", stringList1.GetSelectedData()));
				}
				if (e.KeyCode == Keys.A)
				{
					stringList1.SelectAll();
				}
			}
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			stringList1.Clear();
		}

		/// <summary>
		/// Copies every line, not just the selection. The clipboard is cleared when the list is
		/// empty, because SetText does not accept an empty string.
		/// </summary>
		private void copyButton_Click(object sender, EventArgs e)
		{
			var allData = stringList1.GetAllData();
			if (allData.Length > 0)
			{
				Clipboard.SetText(string.Join(Environment.NewLine, allData), TextDataFormat.UnicodeText);
			}
			else
			{
				Clipboard.Clear();
			}
		}

		/// <summary>
		/// Writes one line per list entry. An IOException is reported in a message box instead of
		/// escaping the click handler.
		/// </summary>
		private void saveButton_Click(object sender, EventArgs e)
		{
			if (saveDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					System.IO.File.WriteAllLines(saveDialog.FileName, stringList1.GetAllData());
				}
				catch (System.IO.IOException)
				{
					MessageBox.Show("Failed to save file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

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
			this.disableButton = new System.Windows.Forms.Button();
			this.copyButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.saveDialog = new System.Windows.Forms.SaveFileDialog();
			this.stringList1 = new StringList();
			this.panel1 = new System.Windows.Forms.Panel();
			this.flowLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// disableButton
			// 
			this.disableButton.AutoSize = true;
			this.disableButton.Location = new System.Drawing.Point(3, 33);
			this.disableButton.Name = "disableButton";
			this.disableButton.Size = new System.Drawing.Size(64, 24);
			this.disableButton.TabIndex = 3;
			this.disableButton.Text = "Disable";
			this.disableButton.UseVisualStyleBackColor = true;
			this.disableButton.Visible = false;
			// 
			// copyButton
			// 
			this.copyButton.AutoSize = true;
			this.copyButton.Location = new System.Drawing.Point(158, 3);
			this.copyButton.Name = "copyButton";
			this.copyButton.Size = new System.Drawing.Size(99, 24);
			this.copyButton.TabIndex = 2;
			this.copyButton.Text = "Copy to clipboard";
			this.copyButton.UseVisualStyleBackColor = true;
			this.copyButton.Click += new System.EventHandler(this.copyButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.AutoSize = true;
			this.saveButton.Location = new System.Drawing.Point(73, 3);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(79, 24);
			this.saveButton.TabIndex = 1;
			this.saveButton.Text = "Save to file...";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// clearButton
			// 
			this.clearButton.AutoSize = true;
			this.clearButton.Location = new System.Drawing.Point(3, 3);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(64, 24);
			this.clearButton.TabIndex = 0;
			this.clearButton.Text = "Clear List";
			this.clearButton.UseVisualStyleBackColor = true;
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.Controls.Add(this.clearButton);
			this.flowLayoutPanel1.Controls.Add(this.saveButton);
			this.flowLayoutPanel1.Controls.Add(this.copyButton);
			this.flowLayoutPanel1.Controls.Add(this.disableButton);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 243);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(307, 60);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// saveDialog
			// 
			this.saveDialog.Filter = ".txt|*.txt|All files|*.*";
			// 
			// stringList1
			// 
			this.stringList1.BackColor = System.Drawing.SystemColors.Window;
			this.stringList1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stringList1.Font = new System.Drawing.Font("Courier New", 9F);
			this.stringList1.Location = new System.Drawing.Point(0, 0);
			this.stringList1.MultiSelect = true;
			this.stringList1.Name = "stringList1";
			this.stringList1.SelectedIndex = -1;
			this.stringList1.Size = new System.Drawing.Size(305, 241);
			this.stringList1.TabIndex = 2;
			this.stringList1.Text = "stringList1";
			this.stringList1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.stringList1_KeyUp);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.stringList1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(307, 243);
			this.panel1.TabIndex = 3;
			// 
			// DebMsgForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(307, 303);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.MinimumSize = new System.Drawing.Size(220, 200);
			this.Name = "DebMsgForm";
			this.Text = "Debug Messages";
			this.TopicId = "170000";
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
	/// <summary>
	/// Owner-drawn list of strings with its own scrollbars. vs counts rows, with LargeChange being
	/// the rows that fit, while hs counts pixels of horizontal offset.
	/// </summary>
	public class StringList : Control
	{
		/// <summary>
		/// Equality and hashing use only id, so two messages with the same text stay distinct in
		/// HashSet lookups and selectedItems.Contains.
		/// </summary>
		private class StringData : IEquatable<StringData>
		{
			public long id;
			public string str;
			/// <summary>
			/// Text with CR, LF and tab removed, so each message draws and measures as a single
			/// row.
			/// </summary>
			public string trimmed_str;
			public bool selected;
			/// <summary>
			/// Pixel width of trimmed_str; -1 means not yet measured, and DrawItem fills it in
			/// lazily.
			/// </summary>
			public int width;

			public StringData(long id, string s)
			{
				this.id = id;
				str = s;
				trimmed_str = s.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty);
				selected = false;
				width = -1;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;

				StringData sd = obj as StringData;
				if (sd == null)
					return false;
				else
					return Equals(sd);
			}

			public override int GetHashCode()
			{
				return id.GetHashCode();
			}

			public bool Equals(StringData sd)
			{
				if (sd == null)
					return false;
				else
					return (id == sd.id);
			}

			public override string ToString()
			{
				return str;
			}
		}

		private const int DRAW_OFFSET = 5;

		/// <summary>
		/// First guesses a length in proportion to the overflow, then shortens one character at a
		/// time until the text plus "..." fits. For example, a string measuring 300 px cut to 150
		/// starts at half its length and then steps down.
		/// </summary>
		public static string GetTrimmedString(string s, int width, Graphics g, Font font)
		{
			if (g.MeasureString(s, font).Width > width)
			{
				int sub_len = (int)(s.Length * (double)(width / g.MeasureString(s, font).Width));
				while (g.MeasureString(s.Substring(0, sub_len) + "...", font).Width > (double)width)
				{
					--sub_len;
				}
				return s.Substring(0, sub_len) + "...";
			}
			else
			{
				return s;
			}
		}

		private Bitmap offScreen;

		/// <summary>
		/// Indicates if list items are being dynamically added/removed widths should be recalculated
		/// </summary>
		private bool dirtyItems = true;
		/// <summary>
		/// True while the last row is the selected one; Add, RemoveRange and ResizeItems then keep
		/// the newest line selected and scrolled into view.
		/// </summary>
		private bool autoScroll = true;
		private VScrollBar vs;
		private HScrollBar hs;
		private int itemHeight = 20;
		private int selectedIndex = -1;
		private int maxItemWidth = 0;
		private int offsetX = 0;

		private List<StringData> items;
		private List<StringData> selectedItems;
		private object msgLock = new object();
		/// <summary>
		/// Increased with Interlocked before use, so the first item gets id 2; ids only have to be
		/// unique.
		/// </summary>
		private long nextMsgId = 1;

		private bool multiSelect = false;
		public bool MultiSelect
		{
			get
			{
				return multiSelect;
			}
			set
			{
				multiSelect = value;
			}
		}

		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Both scrollbars start disabled and are sized and enabled later by ResizeItems once the
		/// control has a real size.
		/// </summary>
		public StringList()
		{
			vs = new VScrollBar();
			vs.Parent = this;
			vs.Visible = true;
			vs.Enabled = false;
			vs.SmallChange = 1;
			vs.LargeChange = 1;
			vs.Minimum = 0;
			vs.Maximum = 1;
			vs.Value = 0;
			vs.ValueChanged += new EventHandler(ScrollValueChanged);

			hs = new HScrollBar();
			hs.Parent = this;
			hs.Visible = true;
			hs.Enabled = false;
			hs.SmallChange = 1;
			hs.LargeChange = 10;
			hs.Minimum = 0;
			hs.Maximum = 0;
			hs.Value = 0;
			hs.ValueChanged += new EventHandler(ScrollValueChanged);

			// Row height is the font height plus 1.5, truncated; a 13.6 px font gives 15.
			itemHeight = (int)(this.Font.GetHeight() + 1.5);
			BackColor = Color.FromKnownColor(KnownColor.Window);
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			items = new List<StringData>();
			selectedItems = new List<StringData>();
			ResizeItems();
		}

		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				itemHeight = (int)(this.Font.GetHeight() + 1.5);
				foreach (var item in items)
				{
					item.width = -1;
				}
			}
		}

		/// <summary>
		/// Must be called on the UI thread, as DebMsgForm.AddText ensures. With autoScroll on, the
		/// selection moves to the new row and ResizeItems scrolls to the end.
		/// </summary>
		public void Add(String o)
		{
			var id = Interlocked.Increment(ref nextMsgId);
			var sd = new StringData(id, o);
			sd.width = -1;
			items.Add(sd);
			var added_idx = items.Count - 1;

			if (autoScroll)
			{
				setSelected(selectedIndex, false);
				selectedIndex = added_idx;
				setSelected(selectedIndex, true);
			}

			ResizeItems();
			if (vs.Value == -1)
			{
				vs.Value = 0;
			}
			// A repaint is needed only when the new row falls within the visible range.
			if (IdxVisible(added_idx))
				Refresh();
		}

		/// <summary>
		/// Selected entries are purged by id before the rows go, so selectedItems never holds
		/// removed items.
		/// </summary>
		public void RemoveRange(int start, int count)
		{
			var removed = new HashSet<StringData>(items.GetRange(start, count));
			selectedItems.RemoveAll(removed.Contains);
			items.RemoveRange(start, count);
			if (autoScroll)
			{
				SetSelectedIndex(items.Count - 1);
			}
			else
			{
				if (selectedIndex == -1 || selectedIndex >= start)
				{
					if (vs.Value > count)
						vs.Value -= count;
					else
						vs.Value = 0;
					if (selectedIndex > count)
						selectedIndex -= count;
					else
						selectedIndex = -1;
				}
			}
			ResizeItems();
			Refresh();
		}

		/// <summary>
		/// Assigning SelectedIndex -1 also clears the selection flags and scrolls to the top.
		/// </summary>
		public void Clear()
		{
			items.Clear();
			selectedItems.Clear();
			SelectedIndex = -1;
			ResizeItems();
			Refresh();
		}

		public int Count()
		{
			return items.Count;
		}

		public string Get(int idx)
		{
			if (idx < 0 || idx >= items.Count)
				return null;
			return items[idx].str;
		}

		protected Bitmap OffScreen
		{
			get
			{
				return offScreen;
			}
		}

		protected VScrollBar VScrollBar
		{
			get
			{
				return vs;
			}
		}

		public event EventHandler SelectedIndexChanged;
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndexChanged != null)
			{
				SelectedIndexChanged(this, e);
			}
		}

		/// <summary>
		/// The clicked row is the first visible row plus Y / ItemHeight: with vs.Value 40, Y 47 and
		/// ItemHeight 15 it is 43. Ctrl toggles one row, Shift selects from the previous
		/// selectedIndex to the click inclusive, and a plain click selects only that row.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			int idx = vs.Value + (e.Y / ItemHeight);
			if (e.Button == MouseButtons.Left && idx < items.Count)
			{
				if (multiSelect)
				{
					if (Control.ModifierKeys == Keys.Control)
					{
						toggleSelected(idx);
					}
					else if (Control.ModifierKeys == Keys.Shift)
					{
						var anchor = selectedIndex;
						if (anchor >= 0 && anchor < items.Count)
						{
							var dir = anchor > idx ? -1 : 1;
							for (var i = anchor; i != idx; i += dir)
							{
								setSelected(i, true);
							}
							setSelected(idx, true);
						}
					}
					else
					{
						ClearSelection();
						setSelected(idx, true);
					}
				}
				else
				{
					setSelected(selectedIndex, false);
					setSelected(idx, true);
				}
				selectedIndex = idx;
				// Clicking the last row turns following of new lines back on; any other row stops
				// it.
				autoScroll = (idx == (items.Count - 1));
				Refresh();
			}
		}

		/// <summary>
		/// A MouseWheelScrollLines value of -1 means the system scrolls a page per notch, so
		/// DrawCount rows are used. Otherwise one notch (Delta 120) at 3 lines moves up 3 rows,
		/// clamped so the last page stays full.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			int newIndex;
			if (SystemInformation.MouseWheelScrollLines == -1)
			{
				if (e.Delta < 0)
				{
					newIndex = Math.Min(items.Count - 1, vs.Value + DrawCount);
					newIndex = Math.Max(0, newIndex);
					vs.Value = newIndex;
				}
				else if (e.Delta > 0)
				{
					newIndex = Math.Max(vs.Minimum, vs.Value - DrawCount);
					vs.Value = newIndex;
				}
			}
			else
			{
				int listMove = (e.Delta / SystemInformation.MouseWheelScrollDelta) * SystemInformation.MouseWheelScrollLines;
				if (listMove != 0)
				{
					newIndex = Math.Max(vs.Minimum, vs.Value - listMove);
					newIndex = Math.Min(items.Count - vs.LargeChange, newIndex);
					newIndex = Math.Max(0, newIndex);
					vs.Value = newIndex;
				}
			}
			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Keeps each item's selected flag and the selectedItems list in step. Indices out of
		/// range, including -1, are ignored.
		/// </summary>
		void setSelected(int idx, bool selected)
		{
			if (idx >= 0 && idx < items.Count)
			{
				var sd = items[idx];
				sd.selected = selected;
				if (selected)
				{
					if (!selectedItems.Contains(sd))
					{
						selectedItems.Add(sd);
					}
				}
				else
				{
					selectedItems.Remove(sd);
				}
			}
		}

		void toggleSelected(int idx)
		{
			if (idx >= 0 && idx < items.Count)
			{
				setSelected(idx, !items[idx].selected);
			}
		}

		public void ClearSelection()
		{
			foreach (var sd in selectedItems)
			{
				sd.selected = false;
			}
			selectedItems.Clear();
		}

		/// <summary>
		/// Same bookkeeping as setSelected but public, and it repaints.
		/// </summary>
		public void Select(int idx, bool selected)
		{
			if (idx >= 0 && idx < items.Count)
			{
				items[idx].selected = selected;
				var sd = items[idx];
				if (selected)
				{
					if (!selectedItems.Contains(sd))
					{
						selectedItems.Add(items[idx]);
					}
				}
				else
				{
					selectedItems.Remove(items[idx]);
				}
				Refresh();
			}
		}

		public void SelectAll()
		{
			selectedItems.Clear();
			selectedItems.AddRange(items);
			foreach(var sd in selectedItems){
				sd.selected = true;
			}
			Refresh();
		}

		public string[] GetSelectedData(){
			return selectedItems.Select(item => item.ToString()).ToArray();
		}

		public string[] GetAllData()
		{
			return items.Select(item => item.ToString()).ToArray();
		}

		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
			set
			{
				SetSelectedIndex(value);
			}
		}

		/// <summary>
		/// Accepts -1, which clears the selection; other out-of-range values are ignored. It resets
		/// the selection to the one row, decides autoScroll, scrolls it into view, and raises
		/// SelectedIndexChanged.
		/// </summary>
		private void SetSelectedIndex(int index)
		{
			if (index < -1 || index >= items.Count)
				return;

			ClearSelection();
			setSelected(index, true);
			selectedIndex = index;
			autoScroll = (index == (items.Count - 1));
			EnsureVisible(selectedIndex);
			if (SelectedIndexChanged != null)
			{
				SelectedIndexChanged(this, EventArgs.Empty);
			}
		}

		public Object SelectedItem
		{
			get
			{
				if (selectedIndex < 0 || selectedIndex >= items.Count)
					return null;
				else
					return items[selectedIndex].str;
			}
		}

		protected void ScrollValueChanged(object o, EventArgs e)
		{
			Refresh();
		}

		// This isn't a DP - only accessible from this class or derived classes
		protected virtual int ItemHeight
		{
			get
			{
				return itemHeight;
			}
			set
			{
				itemHeight = value;
			}
		}

		/// <summary>
		/// True when idx lies within the DrawCount rows starting at the scroll position.
		/// </summary>
		public bool IdxVisible(int idx)
		{
			if (idx >= vs.Value && idx < (vs.Value + DrawCount))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Scrolls as little as possible: with vs.Value 0, DrawCount 10 and index 15, vs.Value
		/// becomes 6, so rows 6 to 15 are shown.
		/// </summary>
		public void EnsureVisible(int index)
		{
			// negative index - (stop exception in scroll)
			if (index < 0)
			{
				vs.Value = 0;
			}
			// index to left of scroll
			else if (index < vs.Value)
			{
				vs.Value = index;
				// force redraw
				Refresh();
			}
			// index to right of scroll
			else if (index >= (vs.Value + DrawCount))
			{
				// scroll to the bottom of the list
				if ((index - DrawCount + 1) > vs.Maximum)
				{
					vs.Value = vs.Maximum;
				}
				else
				{
					// scroll to current index
					vs.Value = index - DrawCount + 1;
				}
				// force redraw
				Refresh();
			}
		}

		protected override void OnClick(EventArgs e)
		{
			Focus();
			base.OnClick(e);
		}

		/// <summary>
		/// Navigation keys are handled here and return true, so they reach the list instead of
		/// moving focus. Down with no selection picks the first row, and Up picks the last.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Down:
					if (SelectedIndex == -1 && items.Count > 0)
					{
						SelectedIndex = 0;
						Refresh();
						return true;
					}
					if (SelectedIndex >= vs.Minimum && SelectedIndex < (items.Count - 1))
					{
						SelectedIndex = ++SelectedIndex;
						EnsureVisible(SelectedIndex);
						Refresh();
					}
					return true;
				case Keys.Up:
					if (SelectedIndex == -1 && items.Count > 0)
					{
						SelectedIndex = items.Count - 1;
						Refresh();
						return true;
					}
					if (SelectedIndex > vs.Minimum && SelectedIndex < items.Count)
					{
						SelectedIndex = --SelectedIndex;
						EnsureVisible(SelectedIndex);
						Refresh();
					}
					return true;
				case Keys.Left:
					if (hs.Enabled) {
						if (hs.Value > hs.SmallChange) {
							hs.Value -= hs.SmallChange;
						}
						else {
							hs.Value = 0;
						}
					}
					return true;
				case Keys.Right:
					if (hs.Enabled) {
						// Right is clamped at Maximum - LargeChange, the far end of the horizontal
						// range.
						if (hs.Value + hs.SmallChange < (hs.Maximum - hs.LargeChange)) {
							hs.Value += hs.SmallChange;
						}
						else {
							hs.Value = hs.Maximum - hs.LargeChange;
						}
					}
					return true;
				case Keys.PageDown:
					SelectedIndex = Math.Min(items.Count - 1, SelectedIndex + DrawCount);
					EnsureVisible(SelectedIndex);
					Refresh();
					return true;
				case Keys.PageUp:
					SelectedIndex = Math.Max(vs.Minimum, SelectedIndex - DrawCount);
					EnsureVisible(SelectedIndex);
					Refresh();
					return true;
				case Keys.Home:
					SelectedIndex = 0;
					EnsureVisible(SelectedIndex);
					Refresh();
					return true;
				case Keys.End:
					SelectedIndex = items.Count - 1;
					EnsureVisible(SelectedIndex);
					Refresh();
					return true;
				default:
					return base.ProcessCmdKey(ref msg, keyData);
			}
		}

		/// <summary>
		/// Width is measured once per item and cached, and the widest visible row feeds the
		/// horizontal scrollbar. Text is drawn at DRAW_OFFSET - offsetX, so an hs value of 30 draws
		/// at x = -25.
		/// </summary>
		protected void DrawItem(Graphics g, Rectangle itemRect, int offsetX, int idx)
		{
			if (idx < 0 || idx >= items.Count)
				return;

			Brush fgBrush;
			var item = items[idx];
			if (item.selected)
			{
				// Draw the background of the ListBox control for each item.
				g.FillRectangle(
					SystemBrushes.Highlight, // Pick brush based on selection
					itemRect);
				fgBrush = SystemBrushes.HighlightText;
			}
			else
			{
				fgBrush = SystemBrushes.ControlText;
			}

			if (item.width < 0)
			{
				item.width = (int)(g.MeasureString(item.trimmed_str, this.Font).Width + 0.5);
			}
			var width = item.width;
			if (width > maxItemWidth)
			{
				maxItemWidth = width;
			}
			g.DrawString(item.trimmed_str,               // String to draw.
				this.Font,       // Font
				 fgBrush, // Pick brush based on selection // Brush to use for drawing.
				(float)DRAW_OFFSET - (float)offsetX, // X position to draw at minus HOffset
				itemRect.Top);         // Y position to draw at
		}

		/// <summary>
		/// Rows are painted into the offScreen bitmap and then copied to the screen in one step.
		/// ResizeItems runs first if an earlier call found the control hidden.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (dirtyItems)
			{
				ResizeItems();
			}
			Graphics g = Graphics.FromImage(OffScreen);

			int currentTop = 0;
			int actualWidth = ClientSize.Width - (VScrollBar.Visible ? VScrollBar.Width : 2);
			Rectangle adjustedBounds = new Rectangle(ClientRectangle.X,
				ClientRectangle.Y,
				actualWidth,
				ClientRectangle.Height - hs.Height);

			// draw frame
			g.FillRectangle(SystemBrushes.Control, ClientRectangle);

			// prepare for drawing
			using (var back = new SolidBrush(this.BackColor))
				g.FillRectangle(back, adjustedBounds);

			// Reset so that only rows painted in this pass decide the horizontal range.
			maxItemWidth = 0;
			offsetX = hs.Value;
			for (int i = VScrollBar.Value; i < VScrollBar.Value + DrawCount; i++)
			{
				Rectangle drawItemBounds = new Rectangle(1,
					currentTop + 1,
					actualWidth,
					ItemHeight);
				// Draw item
				DrawItem(g, drawItemBounds, offsetX, i);
				currentTop += ItemHeight;
			}

			e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
			e.Graphics.DrawImage(OffScreen, 0, 0);
			g.Dispose();
			// resize horizontal scroll area
			if (maxItemWidth > (actualWidth - 2))
			{
				hs.LargeChange = actualWidth - 2;
				hs.Maximum = maxItemWidth + 2;
				hs.Enabled = true;
				offsetX = hs.Value;
			}
			else
			{
				hs.Enabled = false;
				hs.Value = 0;
				offsetX = 0;
			}
		}

		/// <summary>
		/// Rows to draw from the current scroll position: LargeChange normally, fewer near the end.
		/// With Maximum 99, LargeChange 16 and Value 90 it gives 10.
		/// </summary>
		protected int DrawCount
		{
			get
			{
				if ((vs.Value + vs.LargeChange) > vs.Maximum)
					return vs.Maximum - vs.Value + 1;
				else
					return vs.LargeChange;
			}
		}
		/// <summary>
		/// Lays out the scrollbars, derives the rows that fit, and keeps offScreen the size of the
		/// client area. For a 241 px high area with a 17 px horizontal bar and 15 px rows, 14 rows
		/// fit. With 100 items and autoScroll, vs.Value becomes 99 - 14 + 1 = 86, showing rows 86
		/// to 99.
		/// </summary>
		private void ResizeItems()
		{
			if (Visible && Height > 0 && this.Width > 0)
			{
				int scrollWidth = vs.Visible ? vs.Width : 0;
				int hScrollHeight = hs.Visible ? hs.Height : 0;
				int currentHeight = ClientSize.Height;
				int currentWidth = ClientSize.Width;
				bool bitmapReplaced = false;
				dirtyItems = false;
				int potentialItemCount = (currentHeight - hScrollHeight) / ItemHeight;

				vs.Bounds = new Rectangle(currentWidth - scrollWidth, 1, vs.Width, currentHeight - hScrollHeight - 1);
				hs.Bounds = new Rectangle(1, currentHeight - hScrollHeight, currentWidth - scrollWidth - 1, hs.Height);
				vs.Maximum = items.Count > 0 ? items.Count - 1 : 0;
				if (items.Count > potentialItemCount)
				{
					vs.Enabled = true;
					vs.LargeChange = potentialItemCount;
					if (autoScroll)
					{
						vs.Value = vs.Maximum - vs.LargeChange + 1;
					}
					if (currentWidth > 0 && currentHeight > 0)
					{
						if (offScreen == null ||
								(offScreen.Width != currentWidth) ||
								(offScreen.Height != currentHeight))
						{
							if (offScreen != null)
							{
								offScreen.Dispose();
							}
							offScreen = new Bitmap(currentWidth, currentHeight);
							// Only the scrolling branch sets bitmapReplaced, so only there does a new
							// bitmap force an extra Invalidate.
							bitmapReplaced = true;
						}
					}
				}
				else
				{
					vs.Enabled = false;
					vs.LargeChange = items.Count;
					if (currentWidth > 0 && currentHeight > 0)
					{
						if (offScreen == null ||
								(offScreen.Width != currentWidth) ||
								(offScreen.Height != currentHeight))
						{
							if (offScreen != null)
							{
								offScreen.Dispose();
							}
							offScreen = new Bitmap(currentWidth, currentHeight);
						}
					}
				}
				if (bitmapReplaced)
				{
					Invalidate();
				}
			}
			else
			{
				// While hidden or zero-sized, the layout is deferred to the next OnPaint, and a
				// 2x2 bitmap gives OnPaint something to draw into.
				dirtyItems = true;
				if (offScreen == null)
				{
					offScreen = new Bitmap(2, 2);
				}
			}

		}

		/// <summary>
		/// Layout is recomputed on every size change so the row count and bitmap match the new
		/// client area.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			ResizeItems();
			base.OnResize(e);
		}

	}
}
