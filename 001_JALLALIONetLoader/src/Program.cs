/*
 * Starts the GUILoader form with visual styles on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace JALLALIO.NetLoader {
	static class Program {
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.Run(new GUILoader());
		}
	}
}
