/*
 * Builds a demo window with eight satellite rows, two per satellite system, and a latitude and a
 * longitude box that share one format list. Each row's in-view and used events call ShowCounts.
 * ShowCounts rewrites one label from totals read through the first row and from per-system counts
 * read off the SatelliteType values, so a change in any row shows up there. The reset button calls
 * the static SatelliteData.Reset and then refreshes the label itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GPS;

namespace GpsExample
{
    /// <summary>
    /// Example of the GPS controls: satellite rows of each system with their shared counts, and a
    /// latitude and a longitude box in each coordinate format the box converts.
    /// </summary>
    class GpsExampleForm : Form
    {
        private Label counts = new Label() { AutoSize = true };
        /// <summary>
        /// Kept as a field because ShowCounts reads the totals through its first element.
        /// </summary>
        private SatelliteData[] sats;

        public GpsExampleForm()
        {
            Text = "GPS example";
            FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            var systems = new[] { SatelliteData.SatelliteType.GPS, SatelliteData.SatelliteType.SBAS,
                SatelliteData.SatelliteType.GLONASS, SatelliteData.SatelliteType.GALILEO };
            // Two rows per system, so eight rows for the four systems listed.
            sats = new SatelliteData[systems.Length * 2];
            for (int i = 0; i < sats.Length; i++)
            {
                // Integer division pairs rows with systems: i = 0 and 1 give GPS, 2 and 3 SBAS, 4
                // and 5 GLONASS, and 6 and 7 GALILEO.
                SatelliteData.SatelliteType type = systems[i / 2];
                // For i = 5 this gives Index 6, the second GLONASS id (MinId + 1), elevation 50,
                // azimuth 200 and SNR 35.
                sats[i] = new SatelliteData() { Index = i + 1, Type = type, Id = type.MinId + i % 2, Elevation = 10 * i, Azimuth = 40 * i, SNR = 30 + i };
                sats[i].TotalInViewChanged += (s, e) => ShowCounts();
                sats[i].TotalUsedChanged += (s, e) => ShowCounts();
                panel.Controls.Add(sats[i]);
            }
            Button reset = new Button() { Text = "Reset counts", AutoSize = true };
            reset.Click += (s, e) => { SatelliteData.Reset(); ShowCounts(); };
            panel.Controls.Add(counts);
            panel.Controls.Add(reset);

            CoordinateBox latitude = new CoordinateBox() { Type = CoordinateBox.CoordinateType.LATITUDE, Width = 150 };
            CoordinateBox longitude = new CoordinateBox() { Type = CoordinateBox.CoordinateType.LONGITUDE, Width = 150 };
            latitude.Value = new CoordinateBox.DecimalMinutesData(55, 40, 1234, true);
            longitude.Value = new CoordinateBox.DecimalMinutesData(120, 5, 3000, true);
            ComboBox format = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
            format.Items.AddRange(new object[] { CoordinateBox.CoordinateSystem.DegreeDecimalMinutes });
            // Attached before SelectedIndex is set below, so selecting the first item applies its
            // format to both boxes.
            format.SelectedIndexChanged += (s, e) =>
            {
                latitude.System = (CoordinateBox.CoordinateSystem)format.SelectedItem;
                longitude.System = latitude.System;
            };
            format.SelectedIndex = 0;
            FlowLayoutPanel coords = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            // The format box follows the coordinates: under Mono a refused Tab into a satellite row
            // (a UserControl) leaves the row holding the coordinate box, and entering it later throws.
            coords.Controls.AddRange(new Control[] { new Label() { Text = "Latitude", AutoSize = true }, latitude,
                new Label() { Text = "Longitude", AutoSize = true }, longitude,
                new Label() { Text = "Format", AutoSize = true }, format });

            // The Fill panel is added before the Top strip: Windows Forms docks the last added
            // control first, so the coordinate strip takes the top and the panel fills what is
            // left.
            Controls.Add(panel);
            Controls.Add(coords);
            ClientSize = new Size(640, 480);
            // Sample states: one GPS row used, one SBAS row in view and one GALILEO row used.
            sats[0].Used = true;
            sats[2].InView = true;
            sats[6].Used = true;
            ShowCounts();
        }

        private void ShowCounts()
        {
            // Totals come through sats[0], and each system's pair reads "in view/in use".
            counts.Text = string.Format("In view {0}, used {1} (GPS {2}/{3}, SBAS {4}/{5}, GLONASS {6}/{7}, GALILEO {8}/{9})",
                sats[0].TotalInView, sats[0].TotalUsed,
                SatelliteData.SatelliteType.GPS.InView, SatelliteData.SatelliteType.GPS.InUse,
                SatelliteData.SatelliteType.SBAS.InView, SatelliteData.SatelliteType.SBAS.InUse,
                SatelliteData.SatelliteType.GLONASS.InView, SatelliteData.SatelliteType.GLONASS.InUse,
                SatelliteData.SatelliteType.GALILEO.InView, SatelliteData.SatelliteType.GALILEO.InUse);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new GpsExampleForm());
        }
    }
}
