/*
 * Exposes a COM-visible object whose public methods forward to the FormMain instance passed to its
 * constructor. Results pass back through unchanged, except groupChange, which turns a bool into
 * "1" or "0". Three calls catch exceptions and show them in a message box, and one opens a help
 * page through the shell.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace garmeFen {
	/// <summary>
	/// ComVisible(true) lets COM callers reach this class, so every public method below is part of
	/// its callable surface.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class WebHost {
		FormMain formMain;
		public WebHost(FormMain formMain) {
			this.formMain = formMain;
		}

		public void logger(string message) {
			Utils.LogHelper(Log.INFO, "WebHost:" + message);
		}

		public void connectDongle() {
			if(formMain != null) {
				formMain.connectDongle();
			}
		}
		public string getDevices() {
			return formMain.getDevice();
		}

		public void bindDevice(string deviceID, string bind) {
			formMain.bindDevice(deviceID, bind);
		}

		public void setDeviceColor(string deviceID, int index, string color) {
			formMain.setDeviceColor(deviceID, index, color);
		}

		public string groupChange(int deviceID) {
			// A bool result becomes "1" when true and "0" when false.
			if(formMain.groupChange(deviceID)) {
				return "1";
			} else return "0";
		}

		public void togglePolling() {
			// togglePolling on the form is always called with false here.
			formMain.togglePolling(false);
		}

		public void showSettings() {
			formMain.showSettings();
		}

		public void showShowTo() {
			try {
				string url = "https://docs.vendor.example/help/Quick-Start-Guide.1789100042.html";
				// Running cmd's start command opens the URL with the system's default handler; any
				// exception is swallowed.
				System.Diagnostics.Process.Start(new ProcessStartInfo("cmd", @"/c start " + url));
			} catch (System.Exception) { }
		}

		public string getName() {
			return "test";
		}

		public void saveSetting(string data) {
			formMain.saveSetting(data);
		}

		public void upgradeFW() {
			try {
				formMain.upgradeFW();
			} catch(System.Exception ex) {
				// The exception text is shown to the user, prefixed with the method name, instead
				// of reaching the caller; checkUpgrade and scan do the same.
				MessageBox.Show("upgradeFW " + ex.ToString());
			}
		}
		public void checkUpgrade() {
			try {
				formMain.checkUpgrade();
			} catch(System.Exception ex) {
				MessageBox.Show("checkUpgrade " + ex.ToString());
			}
		}
		public void scan() {
			try {
				formMain.scan();
			} catch(System.Exception ex) {
				MessageBox.Show("scan " + ex.ToString());
			}
		}

	}
}
