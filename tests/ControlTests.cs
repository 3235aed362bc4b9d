/*
 * Drives the UI controls directly and checks the results. CoordinateBox validation runs by calling
 * the protected OnValidating through reflection and reading the Cancel flag. The GPS example form
 * is shown so that focus changes and handler exceptions can be watched. SatelliteData counters are
 * checked across Reset and changes of system; they are shared across instances, so the tests that
 * read them call Reset first. LCD and LED controls are painted into bitmaps, and single pixels are
 * sampled as cell-by-cell evidence.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GPS;
using LcdControl;
using Xunit;

namespace Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Returns true when the text is accepted. It assigns Text, then raises validation with a
        /// fresh CancelEventArgs, and the box signals a rejection by setting Cancel.
        /// </summary>
        private static bool Validate(CoordinateBox box, string text)
        {
            box.Text = text;
            var e = new CancelEventArgs();
            // OnValidating is protected, so it is reached through reflection. Invoking Control's
            // virtual method still dispatches to any override in CoordinateBox.
            typeof(Control).GetMethod("OnValidating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { e });
            return !e.Cancel;
        }

        [Fact]
        public void CoordinateBoxTakesALongitudeOver90AndFractionalMinutes()
        {
            var box = new CoordinateBox() { Type = CoordinateBox.CoordinateType.LONGITUDE };
            // Longitudes may exceed 90 degrees. Accepted text is rewritten with four decimal
            // places of minutes, and DecMin holds those four digits as an integer: 5.3 becomes
            // 5.3000, so DecMin is 3000.
            Assert.True(Validate(box, "120 5.3E"));
            Assert.Equal("120° 5.3000'E", box.Text);
            Assert.Equal(3000, box.Value.DecMin);
            // 181 degrees is out of range, and five decimal places of minutes are refused.
            Assert.False(Validate(box, "181 0.0E"));
            Assert.False(Validate(box, "10 0.12345E"));

            var lat = new CoordinateBox() { Type = CoordinateBox.CoordinateType.LATITUDE };
            // A latitude refuses 91 degrees and also an east/west hemisphere letter.
            Assert.False(Validate(lat, "91 0.0N"));
            Assert.False(Validate(lat, "45 0.0E"));
            // Assigning Value formats Text. The false flag renders as S for a latitude.
            lat.Value = new CoordinateBox.DecimalMinutesData(55, 40, 1234, false);
            Assert.Equal("55° 40.1234'S", lat.Text);
        }

        [Fact]
        public void GpsExampleTabsOnFromACorrectedCoordinate()
        {
            // Exceptions raised while WinForms handles messages are delivered to
            // Application.ThreadException instead of failing the test. This handler records them
            // so Assert.Null can see them.
            Exception thrown = null;
            ThreadExceptionEventHandler caught = (s, e) => thrown = e.Exception;
            Application.ThreadException += caught;
            try
            {
                using (var form = new GpsExample.GpsExampleForm())
                {
                    form.Show();
                    // The second top-level control holds the coordinate boxes. The longitude box
                    // is picked by its Type, not its position.
                    CoordinateBox longitude = form.Controls[1].Controls.OfType<CoordinateBox>().Single(b => b.Type == CoordinateBox.CoordinateType.LONGITUDE);
                    longitude.Focus();
                    longitude.Text = "181 0.0E";
                    // With 181 degrees in the box, moving focus runs validation, validation
                    // cancels, and focus stays put.
                    form.SelectNextControl(longitude, true, true, true, true);
                    Assert.True(longitude.Focused);
                    longitude.Text = "45 5.3E";
                    form.SelectNextControl(longitude, true, true, true, true);
                    // Pumps the queued messages so that focus events and any handler exception
                    // take effect before the asserts.
                    Application.DoEvents();
                    Assert.Null(thrown);
                    Assert.False(longitude.Focused);
                }
            }
            finally
            {
                // ThreadException is a static event. Removing the handler keeps later tests from
                // writing into this test's closure.
                Application.ThreadException -= caught;
            }
        }

        [Fact]
        public void GpsExampleOffersOnlyFormatsTheBoxChecks()
        {
            using (var form = new GpsExample.GpsExampleForm())
            {
                ComboBox format = form.Controls[1].Controls.OfType<ComboBox>().Single();
                CoordinateBox longitude = form.Controls[1].Controls.OfType<CoordinateBox>().Single(b => b.Type == CoordinateBox.CoordinateType.LONGITUDE);
                // Each format in the combo is selected in turn. Whatever format is selected, the
                // box must still refuse 181 degrees east.
                foreach (object system in format.Items)
                {
                    format.SelectedItem = system;
                    Assert.False(Validate(longitude, "181 0.0E"));
                }
            }
        }

        [Fact]
        public void ResetClearsTheCountsOfEverySystem()
        {
            // The counts outlive instances and tests, so they start from zero here.
            SatelliteData.Reset();
            var galileo = new SatelliteData() { Type = SatelliteData.SatelliteType.GALILEO };
            var gps = new SatelliteData() { Type = SatelliteData.SatelliteType.GPS };
            // Setting Used alone counts the Galileo row both in use and in view. TotalInView spans
            // systems: one Galileo plus one GPS gives 2.
            galileo.Used = true;
            gps.InView = true;
            Assert.Equal(1, SatelliteData.SatelliteType.GALILEO.InUse);
            Assert.Equal(1, SatelliteData.SatelliteType.GALILEO.InView);
            Assert.Equal(2, gps.TotalInView);
            gps.InView = false;
            Assert.Equal(1, gps.TotalInView);
            // Reset zeroes the per-system counts, and the total read through an existing instance
            // drops to 0 as well.
            SatelliteData.Reset();
            Assert.Equal(0, SatelliteData.SatelliteType.GALILEO.InUse);
            Assert.Equal(0, SatelliteData.SatelliteType.GALILEO.InView);
            Assert.Equal(0, galileo.TotalUsed);
        }

        /// <summary>
        /// Renders the whole control at its current size. The caller owns the returned bitmap.
        /// </summary>
        private static Bitmap Paint(LCD lcd)
        {
            var bmp = new Bitmap(lcd.Width, lcd.Height);
            lcd.DrawToBitmap(bmp, new Rectangle(0, 0, lcd.Width, lcd.Height));
            return bmp;
        }

        [Fact]
        public void LcdDrawsTextUpToTheLastCellOfEachSize()
        {
            using (var form = new Form())
            {
                // At the default font, cell (18,2) reaches pixel (143,31), so the 144 by 32
                // control holds 18 by 2 cells of 8 by 16 pixels. The pixel checks show the
                // 'F'-filled glyph paints entirely in ForeColor.
                var lcd = new LCD() { Size = new Size(144, 32), BackColor = Color.White, ForeColor = Color.Black };
                form.Controls.Add(lcd);
                lcd.Clear();
                lcd.DefineChar('#', new string('F', 32));
                lcd.GoTo(18, 2);
                lcd.Write("##");
                // The second '#' lies past column 18. The cursor reads 19, and (135,31) in cell 17
                // stays white, so nothing wraps back into the row.
                Assert.Equal(19, lcd.GetX());
                Bitmap bmp = Paint(lcd);
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(143, 31).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(135, 31).ToArgb());

                // A 288 by 64 LCD drawn into the same 144 by 32 control still puts cell (36,4) at
                // (143,31). Cells are then 4 by 8 pixels, and (139,27) lies in column 35 of row 4.
                lcd.LcdSize = new Size(288, 64);
                lcd.GoTo(36, 4);
                lcd.Write("#");
                bmp = Paint(lcd);
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(143, 31).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(139, 27).ToArgb());

                // No pixel is checked here; painting only has to complete with LcdScale at 2.
                lcd.LcdScale = 2;
                Paint(lcd);
            }
        }

        [Fact]
        public void LcdWritesIntoTheGridOfANewFontSizeAndOncePerPairedColumn()
        {
            using (var form = new Form())
            {
                var lcd = new LCD() { Size = new Size(144, 32), BackColor = Color.White, ForeColor = Color.Black };
                form.Controls.Add(lcd);
                lcd.FontSize = new Point(8, 8);
                lcd.DefineChar('#', new string('F', 16));
                lcd.GoTo(1, 4);
                lcd.Write("#");
                // With 8 by 8 cells the control holds 18 by 4 cells. Row 4 starts at y 24, so
                // (0,31) lies in cell (1,4).
                Assert.Equal(Color.Black.ToArgb(), Paint(lcd).GetPixel(0, 31).ToArgb());

                // Paired, column 2 starts at cell 2, and a second Write goes on from cell 3.
                lcd.Paired = true;
                lcd.GoTo(2, 1);
                lcd.Write("#");
                lcd.Write("#");
                // (31,0) is the right edge of the fourth cell of row 1, which spans x 24 to 31.
                Assert.Equal(Color.Black.ToArgb(), Paint(lcd).GetPixel(31, 0).ToArgb());
            }
        }

        [Fact]
        public void LcdDrawsHighlightUnderlineAndTheCursorInAPartialRepaint()
        {
            using (var form = new Form())
            {
                var lcd = new LCD() { Size = new Size(144, 32), BackColor = Color.White, ForeColor = Color.Black, UseTextFormat = true };
                form.Controls.Add(lcd);
                lcd.Clear();
                // The pixel checks show this glyph paints nothing itself. Any black pixel in these
                // cells therefore comes from highlight, underline or the cursor.
                lcd.DefineChar('o', new string('0', 32));
                lcd.GoTo(10, 1);
                lcd.Write("\\Ho\\h\\Uo\\u");
                lcd.ShowCursor = true;
                var bmp = new Bitmap(144, 32);
                using (Graphics g = Graphics.FromImage(bmp))
                    typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lcd, new object[] { new PaintEventArgs(g, new Rectangle(72, 0, 72, 16)) });
                // Cell 10 (from x 72) is highlighted, cell 11 underlined, and the cursor is in cell 12.
                int black = Color.Black.ToArgb(), white = Color.White.ToArgb();
                Assert.Equal(black, bmp.GetPixel(76, 4).ToArgb());
                Assert.Equal(white, bmp.GetPixel(84, 4).ToArgb());
                Assert.Equal(black, bmp.GetPixel(84, 15).ToArgb());
                Assert.Equal(white, bmp.GetPixel(92, 4).ToArgb());
                Assert.Equal(black, bmp.GetPixel(92, 15).ToArgb());
                Assert.Equal(white, bmp.GetPixel(100, 15).ToArgb());
            }
        }

        [Fact]
        public void ARowTakesItsCountsAlongWhenItsSystemChanges()
        {
            SatelliteData.Reset();
            var sat = new SatelliteData() { Type = SatelliteData.SatelliteType.GPS };
            sat.Used = true;
            // Changing Type moves the row's counts: the in-view and in-use counts leave GPS and
            // land on GLONASS.
            sat.Type = SatelliteData.SatelliteType.GLONASS;
            Assert.Equal(0, SatelliteData.SatelliteType.GPS.InView);
            Assert.Equal(0, SatelliteData.SatelliteType.GPS.InUse);
            Assert.Equal(1, SatelliteData.SatelliteType.GLONASS.InView);
            Assert.Equal(1, SatelliteData.SatelliteType.GLONASS.InUse);
            // Clearing InView also removes the row from the in-use count, so an unseen satellite
            // is not counted as used.
            sat.InView = false;
            Assert.Equal(0, SatelliteData.SatelliteType.GLONASS.InView);
            Assert.Equal(0, SatelliteData.SatelliteType.GLONASS.InUse);
            Assert.Equal(0, sat.TotalInView);
        }

        [Fact]
        public void AnLedPaintsItsLampBeforeAnyResize()
        {
            // The LED is never shown or resized. It has to paint its lamp from the size it was
            // constructed with.
            using (var led = new ControlLibrary.LED() { Value = 1 })
            using (var bmp = new Bitmap(led.Width, led.Height))
            {
                led.DrawToBitmap(bmp, new Rectangle(0, 0, led.Width, led.Height));
                // Samples the horizontal centre at three quarters of the height and expects a
                // strong red with little green. The colour goes into the failure message.
                Color lamp = bmp.GetPixel(led.Width / 2, led.Height * 3 / 4);
                Assert.True(lamp.R > 128 && lamp.G < 64, lamp.ToString());
            }
        }
    }
}
