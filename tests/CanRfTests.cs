using System;
using System.Linq;
using System.Windows.Forms;
using MessageControls;
using Xunit;

namespace Tests
{
    public class CanRfTests
    {
        public CanRfTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void ViewerShowsHexAndTextAndKeepsItsLayout()
        {
            string layout;
            using (var dlg = new ShowFileDialog())
            {
                dlg.LoadSettings(null);
                dlg.Description = "A:/x.txt";
                dlg.SetData(new byte[] { 0x41, 0x0A, 0x00, 0x42, 0xFF }, 4);
                dlg.Show();
                Assert.Equal("0000  41 0A 00 42" + new string(' ', 38) + "A..B\r\n", TestEnv.Field<TextBox>(dlg, "hexView").Text);
                Assert.Equal("A\r\n.B", TestEnv.Field<TextBox>(dlg, "textView").Text);
                dlg.LoadSettings("800;500;300");
                layout = dlg.GetSettings();
                Assert.Equal("800;500;300", layout);
                dlg.LoadSettings("not a layout");
                Assert.Equal(layout, dlg.GetSettings());
            }
        }
    }
}
