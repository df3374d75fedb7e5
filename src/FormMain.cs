/*
 * Hosts a web page in a WebView2 window and drives a serial dongle on its behalf. On load it
 * registers a WebHost built on this form as the page's host object, and setArgs forwards strings
 * to the page as web messages. Every dongle exchange goes through send, which writes one command
 * line and reads one reply line, so connectDongle must run before scan, bind, colour, poll or
 * firmware calls. The robots map, keyed and ordered by id, is the shared state that scan fills,
 * that bind, colour, group and polling calls update, and that getDevice returns as JSON.
 */
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace garmeFen {
	public class FormMain : Form {
		WebView2 webView = new WebView2();
		/// <summary>
		/// Read once in the constructor and rewritten by saveSetting; the keys used here are "port"
		/// and "update".
		/// </summary>
		string settingFile = Path.Combine(Utils.dataFolder(), "setting.json");
		JObject settings;
		SerialPort port;
		SortedDictionary<int, Robot> robots = new SortedDictionary<int, Robot>();
		/// <summary>
		/// Starts disabled; only togglePolling turns it on.
		/// </summary>
		Timer polling = new Timer { Interval = 500 };

		class Robot {
			public int id;
			public bool bind;
			public bool group;
			public string[] colors;
			/// <summary>
			/// -1 means no press has been reported since the robot was scanned; polling_Tick
			/// overwrites it.
			/// </summary>
			public int key = -1;
		}

		public FormMain() {
			Text = "garmeFen";
			webView.Dock = DockStyle.Fill;
			Controls.Add(webView);
			// With no file, settings start empty, so connectDongle falls back to the first system
			// port and the update URL is null.
			settings = File.Exists(settingFile) ? JObject.Parse(File.ReadAllText(settingFile)) : new JObject();
			Load += FormMain_Load;
			polling.Tick += polling_Tick;
		}

		async void FormMain_Load(object sender, EventArgs e) {
			// CoreWebView2 exists only after this completes, so registering the host object and
			// navigating must follow it.
			await webView.EnsureCoreWebView2Async();
			webView.CoreWebView2.AddHostObjectToScript("webHost", new WebHost(this));
			// Uri turns the local path into a file: URL.
			webView.CoreWebView2.Navigate(new Uri(Path.Combine(Application.StartupPath, "web", "index.html")).AbsoluteUri);
		}

		public void setArgs(string arg) {
			Utils.LogHelper(Log.INFO, "setArgs:" + arg);
			webView.CoreWebView2.PostWebMessageAsString(arg);
		}

		public void saveSetting(string data) {
			// Parsing comes first, so text that is not a JSON object throws before the file is
			// touched, leaving both the file and settings unchanged.
			JObject parsed = JObject.Parse(data);
			File.WriteAllText(settingFile, parsed.ToString());
			settings = parsed;
		}

		public void showSettings() {
			using(Form dialog = new Form()) {
				TextBox text = new TextBox { Multiline = true, Dock = DockStyle.Fill, Text = settings.ToString() };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
				dialog.Text = "Settings";
				dialog.Controls.AddRange(new Control[] { text, new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom }, cancel });
				dialog.CancelButton = cancel;
				// A failed save is reported in a message box, and the dialog closes without
				// changing anything.
				if(dialog.ShowDialog(this) == DialogResult.OK) {
					try {
						saveSetting(text.Text);
					} catch(Exception ex) {
						MessageBox.Show("Settings not saved: " + ex.Message);
					}
				}
			}
		}

		public void connectDongle() {
			if(port != null && port.IsOpen) {
				port.Close();
			}
			// Any open port is closed first; with no "port" setting the first name from
			// GetPortNames is used, and an empty list throws here.
			port = new SerialPort((string)settings["port"] ?? SerialPort.GetPortNames()[0], 115200) { NewLine = "\n", ReadTimeout = 2000 };
			port.Open();
		}

		string send(string command) {
			if(port == null || !port.IsOpen) {
				throw new InvalidOperationException("Dongle is not connected");
			}
			Utils.LogHelper(Log.INFO, "dongle< " + command);
			port.WriteLine(command);
			// Blocks for up to 2000 ms and throws TimeoutException if no line arrives.
			string reply = port.ReadLine();
			Utils.LogHelper(Log.INFO, "dongle> " + reply);
			// The reply itself becomes the message, so callers skip their local update when the
			// dongle refuses.
			if(reply.StartsWith("ERROR")) {
				throw new Exception(reply);
			}
			return reply;
		}

		// Row id % rows of a ClassMDM index table, each value an index into palette.
		static string[] colorsOf(int id, string table, Color[] palette) {
			JArray rows = JArray.Parse(table);
			// For example, with 8 rows, id 17 picks row 1, and each number in that row selects a
			// palette colour that is written as HTML.
			return rows[id % rows.Count].Select(v => ColorTranslator.ToHtml(palette[(int)v])).ToArray();
		}

		public void scan() {
			// The reply is a comma list such as "3,17,42"; an empty reply adds nothing, and ids
			// already present keep their bind, group, key and colours.
			foreach(string id in send("SCAN").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
				int n = int.Parse(id);
				if(!robots.ContainsKey(n)) {
					robots[n] = new Robot { id = n, colors = colorsOf(n, ClassMDM.ID_COLOR_INDEX, ClassMDM.Table_COLORS) };
				}
			}
		}

		public string getDevice() {
			// Public fields serialize, and the sorted map yields robots in ascending id order.
			return JsonConvert.SerializeObject(robots.Values);
		}

		public void bindDevice(string deviceID, string bind) {
			send("BIND " + deviceID + " " + bind);
			// The dongle is told first, so a refused command leaves the robot untouched; only the
			// exact string "1" counts as bound.
			robots[int.Parse(deviceID)].bind = bind == "1";
		}

		public void setDeviceColor(string deviceID, int index, string color) {
			send("COLOR " + deviceID + " " + index + " " + color);
			robots[int.Parse(deviceID)].colors[index] = color;
		}

		public bool groupChange(int deviceID) {
			Robot robot = robots[deviceID];
			// The flag is flipped first, then each colour is sent and stored in turn by
			// setDeviceColor, so calling this twice restores the code colours.
			robot.group = !robot.group;
			string[] colors = robot.group ? colorsOf(deviceID, ClassMDM.ID_GROUP_INDEX, ClassMDM.Table_GROUPS) : colorsOf(deviceID, ClassMDM.ID_COLOR_INDEX, ClassMDM.Table_COLORS);
			for(int i = 0; i < colors.Length; i++) {
				setDeviceColor(deviceID.ToString(), i, colors[i]);
			}
			return robot.group;
		}

		public void togglePolling(bool stop) {
			// stop true always turns polling off; stop false flips it, off to on or on to off.
			polling.Enabled = !stop && !polling.Enabled;
		}

		void polling_Tick(object sender, EventArgs e) {
			try {
				// A reply such as "17:2,3:0" sets key 2 on robot 17 and key 0 on robot 3; ids that
				// were never scanned are ignored.
				foreach(string press in send("POLL").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
					string[] parts = press.Split(':');
					Robot robot;
					if(robots.TryGetValue(int.Parse(parts[0]), out robot)) {
						robot.key = int.Parse(parts[1]);
					}
				}
			} catch(Exception ex) {
				// Stopping on the first failure means the error is logged once rather than on
				// every tick.
				polling.Stop();
				Utils.LogHelper(Log.ERROR, "polling: " + ex.Message);
			}
		}

		Version latestVersion(WebClient client) {
			// "update" is a base URL that must end in a slash, because "version.txt" is appended
			// directly; Trim drops the trailing newline before a string such as "1.2" is parsed.
			return new Version(client.DownloadString((string)settings["update"] + "version.txt").Trim());
		}

		public void checkUpgrade() {
			Version latest;
			using(WebClient client = new WebClient()) {
				latest = latestVersion(client);
			}
			Version dongle = new Version(send("VER"));
			// Version compares field by field, so 1.2 is greater than 1.0.
			MessageBox.Show(latest > dongle ? "Version " + latest + " is available (the dongle has " + dongle + ")." : "Version " + dongle + " is up to date.");
		}

		public void upgradeFW() {
			// Passing true always disables the timer, and it stays off after the upgrade.
			togglePolling(true);
			using(WebClient client = new WebClient()) {
				Version version = latestVersion(client);
				// The firmware travels base64-encoded on one command line after the version; the
				// bytes 1, 2, 3 become "AQID".
				send("FW " + version + " " + Convert.ToBase64String(client.DownloadData((string)settings["update"] + "firmware.bin")));
				MessageBox.Show("The dongle now runs version " + version + ".");
			}
		}
	}
}
