using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

// Pflichtformat für Control-Libs
namespace Simulator
{
	public interface GuiLib
	{
		ushort IntId { get; }
		int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager);
		void StopLibrary();
		/// <summary>
		/// The int result of starting a library is defined by each implementing library.
		/// </summary>
		int run_library();
		bool hasGUI { get; }
		bool hasConfig { get; }
		String ID { get; set; }
		String Bus { get; }
		String LibName { get; }
		void EnableChanged(bool newState);

        /// <summary>
        /// Positions are set and read back so the host can store window placement in the settings
        /// and restore it later.
        /// </summary>
        void SetGUIPos(Point loc, Size size);
        void GetGUIPos(out Point loc, out Size size);
        void SetConfigPos(Point loc, Size size);
        void GetConfigPos(out Point loc, out Size size);

        /// <summary>
        /// zeigt ein Fenster wo alles drinn ist (Form) <br/>
        /// show ist false wenns nur geladen werden soll, bei true soll auch angezeigt werden.
        /// </summary>
		bool ShowGUI(IntPtr handle, bool show, int defaultX, int defaultY);

		bool ShowConfig(IntPtr handle);
		bool CloseConfig(bool save);
		/// <summary>
		/// Both outputs are always assigned, so a caller can read error and warning even when the
		/// check fails.
		/// </summary>
		bool CheckConfig(out string error, out string warning);
    }
}
