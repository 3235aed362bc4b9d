/*
 * A simulator plug-in that shows the IO bus in an IOForm window. InitLibrary creates the form,
 * makes it the IOCore view and shows optional parts picked by config bits. run_library subscribes
 * to IOCore internal writes and routes three ids to the form. StopLibrary clears the view.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace virtIO
{    
    public class VirtIO : Simulator.GuiLibBase, Simulator.ILibLoader
    {
        IOForm form;

        public VirtIO()
        {
            IntId = 0x0b;
            Bus = "IO";
            LibName = "virtio";
        }

        public override int InitLibrary(ushort config, Dictionary<string, string> settings, Simulator.ILibManager manager)
        {
            form = new IOForm(this, manager);

            AddGUIForm(form);

            Simulator.IOCore.Instance.SetIOView(form);

            // Each of config bits 1, 2 and 3 switches one optional part; for example, config 6
            // passes true, true, false.
            form.ShowMisc((config & 2) != 0, (config & 4) != 0,(config & 8) != 0);

            return base.InitLibrary(config,settings,manager);
        }

       	public override void StopLibrary()
		{
			Simulator.IOCore.Instance.SetIOView(null);
			base.StopLibrary();
		}

        public override int run_library()
        {
            // Removing the handler before adding it keeps a single subscription if run_library is
            // called more than once.
            Simulator.IOCore.Instance.InternalWritten -= IntWrite;
            Simulator.IOCore.Instance.InternalWritten += new Simulator.IOCore.IntWrittenHandler(IntWrite);

            form.EnableOutput();

            return 0;
        }

        public Simulator.GuiLib GetInstance(ushort config, int idx)
        {
            // Only index 0 yields this instance; any other index gets null.
            return (idx == 0) ? this : null;
        }

        private void IntWrite(int id, bool val)
        {
            // Ids other than 258, 259 and 260 are ignored.
            switch (id)
            {
                case 258:
                    form.SetS0(val);
                    break;
                case 259:
                    form.SetDCOut(0, val);
                    break;
                case 260:
                    form.SetDCOut(1, val);
                    break;
            }
        }

    }
}
