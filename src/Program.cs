/*
 * Enables visual styles and runs MainWnd as the application's main window.
 */
using System;
using System.Windows.Forms;
namespace eWS3600 {
	static class Program {

		
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainWnd());
		}
	}
}
