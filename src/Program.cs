/*
 * Builds the main window and hands it, with the command-line arguments, to ApplicationController.
 */
using System;

namespace garmeFen {
	static class Program {
		[STAThread]
		static void Main() {
			FormMain form = new FormMain();
			new ApplicationController(form).Run(Environment.GetCommandLineArgs());
		}
	}
}
