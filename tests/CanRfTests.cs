using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MessageControls;
using Simulator;
using Xunit;

namespace Tests
{
    public class CanRfTests
    {
        public CanRfTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// A device folder, the firmware stand-in and the IO callbacks as the host sets them up;
        /// Run starts the firmware's loop on a thread of its own, as the host's thSim does.
        /// </summary>
        sealed class Device : IDisposable
        {
            public readonly LibraryManager Manager = new LibraryManager();
            private Thread loop;

            public Device(uint serial)
            {
                TestEnv.Init();
                string folder = Path.Combine(TestEnv.Devices, serial.ToString("D9"));
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                Common.SetProfilePath(TestEnv.NewDevice(serial));
                Assert.True(Common.SetSingleLib("libfirmware.so"));
                FWCalls.Init();
                IOCore.Instance.InitIO(Manager);
                IOCore.Instance.RunIO();
            }

            public void Run()
            {
                loop = new Thread(() => FWCalls.RtcuStart());
                loop.Start();
            }

            public void Stop()
            {
                Manager.OnEmuSetRunning(false);
                FWCalls.RtcuStop();
                loop.Join();
            }

            public void Dispose()
            {
                if (loop != null && loop.IsAlive) Stop();
                IOCore.Instance.StopIO();
                Common.UnloadSingleLib();
            }
        }

        /// <summary>
        /// Acts on the modal dialog of type T once it is shown.
        /// </summary>
        static void WhenShown<T>(Action<T> act) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dlg == null) return;
                timer.Dispose();
                act(dlg);
            };
            timer.Start();
        }

        /// <summary>
        /// Adds a packet with the list's Add... button and editor, and selects it.
        /// </summary>
        static void AddPacket(MessageControl outgoing, Action<PacketEditForm> fill)
        {
            WhenShown<PacketEditForm>(dlg =>
            {
                fill(dlg);
                TestEnv.Call(dlg, "ok_Click", null, EventArgs.Empty);
            });
            TestEnv.Field<Button>(outgoing, "add").PerformClick();
        }

        static void Set<T>(Form dlg, string field, Action<T> set)
        {
            set(TestEnv.Field<T>(dlg, field));
        }

        static bool SendingEnabled(MessageControl outgoing)
        {
            return TestEnv.Field<bool>(outgoing, "sendingEnabled");
        }

        [Fact]
        public void CanMessageSentComesBackIsGreyInMonitorModeAndTheListIsKept()
        {
            using (var dev = new Device(505999101))
            {
                var can = new CAN.virtCAN();
                can.InitLibrary(1, new Dictionary<string, string>(), dev.Manager);
                var form = TestEnv.Field<CAN.CanForm>(can, "form");
                form.Show();
                var outgoing = TestEnv.Field<MessageControl>(form, "messageControl1");
                AddPacket(outgoing, dlg =>
                {
                    Set<NumericUpDown>(dlg, "id", id => id.Value = 0x1A3);
                    Set<TextBox>(dlg, "data", data => data.Text = "11 22 33");
                });
                can.run_library();
                dev.Run();
                var send = TestEnv.Field<Button>(outgoing, "send");
                Assert.True(TestEnv.WaitFor(() => send.Enabled));

                var incoming = TestEnv.Field<BindingList<PacketVisualization>>(form, "incomingList");
                send.PerformClick();
                Assert.True(TestEnv.WaitFor(() => incoming.Count == 1));
                Assert.Equal("0x1A3", incoming[0].ID);
                Assert.Equal("11 22 33", incoming[0].DataString);

                TestEnv.Field<CheckBox>(form, "monitorCheck").Checked = true;
                send.PerformClick();
                Assert.True(TestEnv.WaitFor(() => incoming.Count == 2));
                var rows = TestEnv.Field<DataGridView>(form, "incomingListView").Rows;
                Assert.Equal(Color.LightGray, rows[1].DefaultCellStyle.BackColor);
                Assert.NotEqual(Color.LightGray, rows[0].DefaultCellStyle.BackColor);

                TestEnv.Field<Button>(form, "clearIncoming").PerformClick();
                Assert.Empty(incoming);

                using (var again = new CAN.CanForm(can))
                {
                    var kept = TestEnv.Field<List<PacketData>>(TestEnv.Field<MessageControl>(again, "messageControl1"), "packets");
                    Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0, 0, 0, 0, 0 }, kept.Single().Data);
                    Assert.Equal(3, kept[0].Len);
                    Assert.Equal(0x1A3u, kept[0].ID);
                }
                can.StopLibrary();
            }
        }

        [Fact]
        public void AutoSenderRepeatsAMessageAtItsPeriodOnlyWhileSendingIsOn()
        {
            using (var outgoing = new MessageControl())
            {
                var packets = TestEnv.Field<List<PacketData>>(outgoing, "packets");
                packets.Add(new PacketData(new byte[] { 1 }, 1, true) { Period = 100 });
                packets.Add(new PacketData(new byte[] { 2 }, 1, true));
                var sent = new List<PacketData>();
                outgoing.SendPacket += (s, p) => sent.Add(p);

                outgoing.AutoSenderEnabled = true;
                TestEnv.WaitFor(() => false, 300);
                Assert.Empty(sent);

                outgoing.EnableSending(true);
                TestEnv.WaitFor(() => false, 450);
                Assert.InRange(sent.Count, 3, 6);
                Assert.All(sent, p => Assert.Same(packets[0], p));

                outgoing.AutoSenderEnabled = false;
                int count = sent.Count;
                TestEnv.WaitFor(() => false, 300);
                Assert.Equal(count, sent.Count);
            }
        }

        [Fact]
        public void LegacyCanFileLoadsIntoTheOutgoingList()
        {
            string file = Path.Combine(TestEnv.Home, "legacy.xml");
            File.WriteAllText(file, "<ArrayOfLegacyCan>"
                + "<LegacyCan name=\"Speed\"><time>250</time><type>1</type><ID>0x18FEF100</ID><size>2</size><data>0A0B</data></LegacyCan>"
                + "<LegacyCan name=\"Door\"><time>0</time><type>0</type><ID>0x2A0</ID><size>1</size><data>55</data></LegacyCan>"
                + "</ArrayOfLegacyCan>");
            using (var outgoing = new MessageControl())
            {
                Assert.True(outgoing.ImportLegacy(file));
                var packets = TestEnv.Field<List<PacketData>>(outgoing, "packets");
                Assert.Equal(new[] { "Speed", "Door" }, packets.Select(p => p.Name));
                Assert.Equal(new[] { 0x18FEF100u, 0x2A0u }, packets.Select(p => p.ID));
                Assert.Equal(new[] { true, false }, packets.Select(p => p.ExtId));
                Assert.Equal(new[] { 250, 0 }, packets.Select(p => p.Period));
                Assert.Equal(new byte[] { 0x0A, 0x0B }, packets[0].Data);
                Assert.Equal(2, TestEnv.Field<ListView>(outgoing, "list").Items.Count);
                Assert.False(outgoing.ImportLegacy(Path.Combine(TestEnv.Home, "none.xml")));
            }
        }

        [Fact]
        public void RfPackageComesBackSwappedAndOpensInTheViewerWhoseLayoutIsKept()
        {
            using (var dev = new Device(505999102))
            {
                var rf = new RF.RFbase();
                rf.InitLibrary(1, new Dictionary<string, string>(), dev.Manager);
                var form = TestEnv.Field<RF.RFForm>(rf, "form");
                form.Show();
                var outgoing = TestEnv.Field<MessageControl>(form, "messageControl1");
                AddPacket(outgoing, dlg =>
                {
                    Set<NumericUpDown>(dlg, "from", from => from.Value = 4);
                    Set<NumericUpDown>(dlg, "receiver", to => to.Value = 9);
                    Set<TextBox>(dlg, "data", data => data.Text = "41 42 43");
                });
                rf.run_library();
                dev.Run();
                var send = TestEnv.Field<Button>(outgoing, "send");
                Assert.True(TestEnv.WaitFor(() => send.Enabled));
                send.PerformClick();

                var incoming = TestEnv.Field<IncomingMessages>(form, "incomingMessages1");
                var received = TestEnv.Field<BindingList<PacketVisualization>>(incoming, "packets");
                Assert.True(TestEnv.WaitFor(() => received.Count == 1));
                Assert.Equal(9, received[0].Packet.Sender);
                Assert.Equal(4, received[0].Packet.Receiver);

                string description = null, hex = null, layout = null;
                WhenShown<ShowFileDialog>(dlg =>
                {
                    description = dlg.Description;
                    hex = (string)TestEnv.Field<ListBox>(dlg, "hexView").Items[0];
                    dlg.LoadSettings("700;300;250");
                    dlg.Close();
                });
                var cell = new DataGridViewCellEventArgs(0, 0);
                TestEnv.Call(incoming, "grid_CellDoubleClick", null, cell);
                Assert.Matches(@"^Sender: +9\nReceiver: +4\n$", description);
                Assert.StartsWith("0000  41 42 43", hex);
                Assert.Equal("700;300;250", rf.GetSetting("showMessage"));

                WhenShown<ShowFileDialog>(dlg =>
                {
                    layout = dlg.GetSettings();
                    dlg.Close();
                });
                TestEnv.Call(incoming, "grid_CellDoubleClick", null, cell);
                Assert.Equal("700;300;250", layout);
                rf.StopLibrary();
            }
        }

        [Fact]
        public void SendingIsOffWhileTheFirmwareIsStoppedAndOnWhileItRuns()
        {
            using (var dev = new Device(505999103))
            {
                var can = new CAN.virtCAN();
                var rf = new RF.RFbase();
                can.InitLibrary(1, new Dictionary<string, string>(), dev.Manager);
                rf.InitLibrary(1, new Dictionary<string, string>(), dev.Manager);
                var canSend = TestEnv.Field<MessageControl>(TestEnv.Field<CAN.CanForm>(can, "form"), "messageControl1");
                var rfSend = TestEnv.Field<MessageControl>(TestEnv.Field<RF.RFForm>(rf, "form"), "messageControl1");
                for (int run = 0; run < 2; run++)
                {
                    Assert.False(SendingEnabled(canSend) || SendingEnabled(rfSend));
                    can.run_library();
                    rf.run_library();
                    dev.Run();
                    Assert.True(TestEnv.WaitFor(() => SendingEnabled(canSend) && SendingEnabled(rfSend)));
                    Assert.True(canSend.AutoSenderEnabled && rfSend.AutoSenderEnabled);
                    dev.Stop();
                    Assert.False(canSend.AutoSenderEnabled || rfSend.AutoSenderEnabled);
                }
                Assert.Single(TestEnv.Field<Delegate>(IOCore.Instance, "InternalWritten").GetInvocationList());
                Assert.True(TestEnv.WaitFor(() => !SendingEnabled(canSend) && !SendingEnabled(rfSend)));
                can.StopLibrary();
                rf.StopLibrary();
            }
        }

        [Fact]
        public void EditorCutsDataToMaxLengthAndPadsFixedLengthPackets()
        {
            using (var outgoing = new MessageControl { MaxLength = 4, FixedLength = true, ShowID = true })
            {
                using (var dlg = new PacketEditForm(outgoing, new PacketData(new byte[0], 0, true)))
                {
                    Set<CheckBox>(dlg, "extId", ext => ext.Checked = true);
                    Set<NumericUpDown>(dlg, "id", id => id.Value = 0x1FFFFFFF);
                    Set<TextBox>(dlg, "data", data => data.Text = "01-02 03:04 05");
                    TestEnv.Call(dlg, "ok_Click", null, EventArgs.Empty);
                    Assert.Equal(new byte[] { 1, 2, 3, 4 }, dlg.Packet.Data);
                    Assert.Equal(4, dlg.Packet.Len);
                    Assert.Equal("0x1FFFFFFF", new PacketVisualization(dlg.Packet).ID);

                    Set<CheckBox>(dlg, "extId", ext => ext.Checked = false);
                    Set<TextBox>(dlg, "data", data => data.Text = "0A");
                    TestEnv.Call(dlg, "ok_Click", null, EventArgs.Empty);
                    Assert.Equal(new byte[] { 0x0A, 0, 0, 0 }, dlg.Packet.Data);
                    Assert.Equal(1, dlg.Packet.Len);
                    Assert.Equal(0x7FFu, dlg.Packet.ID);
                }
                outgoing.FixedLength = false;
                using (var dlg = new PacketEditForm(outgoing, new PacketData(new byte[] { 0x41, 0x42 }, 2, true)))
                {
                    Set<CheckBox>(dlg, "binary", binary => binary.Checked = false);
                    Assert.Equal("AB", TestEnv.Field<TextBox>(dlg, "data").Text);
                    Set<TextBox>(dlg, "data", data => data.Text = "Hello");
                    TestEnv.Call(dlg, "ok_Click", null, EventArgs.Empty);
                    Assert.Equal(new byte[] { 0x48, 0x65, 0x6C, 0x6C }, dlg.Packet.Data);
                    Assert.Equal("Hell", new PacketVisualization(dlg.Packet).DataString);
                }
            }
        }

        [Fact]
        public void ViewerShowsHexAndTextAndKeepsItsLayout()
        {
            using (var dlg = new ShowFileDialog())
            {
                dlg.LoadSettings(null);
                dlg.Description = "A:/x.txt";
                dlg.SetData(new byte[] { 0x41, 0x0A, 0x00, 0x42, 0xFF }, 4);
                dlg.Show();
                Assert.Equal(new object[] { "0000  41 0A 00 42" + new string(' ', 38) + "A..B" }, TestEnv.Field<ListBox>(dlg, "hexView").Items.Cast<object>());
                Assert.True(TestEnv.WaitFor(() => TestEnv.Field<TextBox>(dlg, "textView").Text == "A\r\n.B"));
                dlg.LoadSettings("800;500;300");
                Assert.Equal("800;500;300", dlg.GetSettings());
                dlg.LoadSettings("not a layout");
                Assert.Equal("800;500;300", dlg.GetSettings());
            }
        }
    }
}
