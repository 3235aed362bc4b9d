/*
 * Creates the board libraries one per call, scanning the low three config bits with a cursor kept
 * between calls.
 */
using Simulator;

namespace BoardLib
{
    public class LibLoader : ILibLoader
    {
        public ushort IntId
        {
            get { return 12; }
        }

        private int currentCheck = 0;

        /// <summary>
        /// Index 0 restarts at bit 0, and later indexes resume after the last bit tried; with
        /// config 5, index 0 gives BoardLib, index 1 skips bit 1 and gives Intrusion, and index 2
        /// gives null.
        /// </summary>
        public GuiLib GetInstance(ushort config, int idx)
        {
            if (idx == 0)
                currentCheck = 0;
            else
                currentCheck++;
            for (; currentCheck < 3; currentCheck++)
            {
                if ((config & (1 << currentCheck)) != 0)
                {
                    switch (currentCheck)
                    {
                        case 0:
                            return new BoardLib();
                        case 2:
                            return new Intrusion();
                        default:
                            return null;
                    }
                }
            }
            return null;
        }
    }
}
