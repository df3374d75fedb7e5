using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows.Forms;

namespace garmeFen {
	public class FormMain : Form {
		WebView2 webView = new WebView2();
		string settingFile = Path.Combine(Utils.dataFolder(), "setting.json");
		JObject settings;

		public FormMain() {
			Text = "garmeFen";
			webView.Dock = DockStyle.Fill;
			Controls.Add(webView);
			settings = File.Exists(settingFile) ? JObject.Parse(File.ReadAllText(settingFile)) : new JObject();
			Load += FormMain_Load;
		}

		async void FormMain_Load(object sender, EventArgs e) {
			await webView.EnsureCoreWebView2Async();
			webView.CoreWebView2.AddHostObjectToScript("webHost", new WebHost(this));
			webView.CoreWebView2.Navigate(new Uri(Path.Combine(Application.StartupPath, "web", "index.html")).AbsoluteUri);
		}

		public void setArgs(string arg) {
			Utils.LogHelper(Log.INFO, "setArgs:" + arg);
			webView.CoreWebView2.PostWebMessageAsString(arg);
		}

		public void saveSetting(string data) {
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
			throw new NotImplementedException();
		}

		public string getDevice() {
			throw new NotImplementedException();
		}

		public void bindDevice(string deviceID, string bind) {
			throw new NotImplementedException();
		}

		public void setDeviceColor(string deviceID, int index, string color) {
			throw new NotImplementedException();
		}

		public bool groupChange(int deviceID) {
			throw new NotImplementedException();
		}

		public void togglePolling(bool stop) {
			throw new NotImplementedException();
		}

		public void upgradeFW() {
			throw new NotImplementedException();
		}

		public void checkUpgrade() {
			throw new NotImplementedException();
		}

		public void scan() {
			throw new NotImplementedException();
		}
	}
}
