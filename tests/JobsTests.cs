/*
 * xUnit tests drive FormMain, mostly through WebHost, and check the results in the log, the
 * settings file, and the console output of launched processes. Dongle tests take the port from the
 * DONGLE_PORT variable and queue button presses by appending to the file named by PRESSES.
 * WinForms timers only tick while a message loop runs, so withDialogs relies on the loop of each
 * modal dialog, and pump runs one explicitly. Log checks count the existing lines first so that
 * only lines written by the current test are compared.
 */
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace garmeFen {
	public class JobsTests {
		static string folder;

		static JobsTests() {
			// Keeps the tests' settings and log out of the user's data folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "garmeFen-tests"));
			// Read only after the variable is set, so it names the same folder that FormMain and
			// Utils write to.
			folder = Utils.dataFolder();
		}

		static string nextLine(Process process) {
			var line = process.StandardOutput.ReadLineAsync();
			// Waits up to 20 s, so a silent process fails the test instead of hanging it.
			Assert.True(line.Wait(20000), "no output");
			return line.Result;
		}

		static Process start(string args) {
			// Redirected streams let the test read the window's "page:" and "message:" lines.
			return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "garmeFen.exe") + "\" " + args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
		}

		// Runs call while a WinForms Timer hands each dialog it opens to onDialog, then closes it.
		static void withDialogs(Action call, Action<Form> onDialog) {
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) => {
				// ToList copies the list before closing, because closing a form changes OpenForms.
				foreach(Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) {
					onDialog(dialog);
					dialog.Close();
				}
			};
			timer.Start();
			try {
				call();
			} finally {
				timer.Dispose();
			}
		}

		// A window joined to the stand-in dongle, with the robots in range listed.
		static WebHost scanned(string settings) {
			WebHost host = new WebHost(new FormMain());
			// Extra settings are spliced in before the closing brace, so callers pass text that
			// starts with a comma; saving comes first because connectDongle reads "port".
			host.saveSetting("{\"port\": \"" + Environment.GetEnvironmentVariable("DONGLE_PORT") + "\"" + settings + "}");
			host.connectDongle();
			host.scan();
			return host;
		}

		static JToken robot(WebHost host, int id) {
			return JArray.Parse(host.getDevices()).First(r => (int)r["id"] == id);
		}

		// Runs the message loop, so WinForms timers tick, until done or three seconds have passed.
		static void pump(Func<bool> done) {
			// Thirty rounds of 100 ms give the three-second limit.
			for(int i = 0; i < 30 && !done(); i++) {
				Application.DoEvents();
				System.Threading.Thread.Sleep(100);
			}
		}

		static List<string> logLines() {
			return File.ReadAllLines(Path.Combine(folder, "log.txt")).ToList();
		}

		[Fact]
		public void SettingsSavedFromThePageAreInForceInANewWindow() {
			// One window saves, and a second window reads the file in its constructor.
			new WebHost(new FormMain()).saveSetting("{\"port\": \"x\"}");
			string shown = null;
			withDialogs(new WebHost(new FormMain()).showSettings, dialog => shown = dialog.Controls.OfType<TextBox>().First().Text);
			Assert.Equal("x", (string)JObject.Parse(shown)["port"]);
		}

		[Fact]
		public void TextThatIsNotAJsonObjectIsNotSaved() {
			WebHost host = new WebHost(new FormMain());
			host.saveSetting("{\"port\": \"y\"}");
			// A JSON array is rejected, and the file still holds "y".
			Assert.ThrowsAny<Exception>(() => host.saveSetting("[\"port\"]"));
			Assert.Equal("y", (string)JObject.Parse(File.ReadAllText(Path.Combine(folder, "setting.json")))["port"]);
		}

		[Fact]
		public void PageMessagesAreLogged() {
			new WebHost(null).logger("hello");
			Assert.EndsWith("INFO WebHost:hello", logLines().Last());
		}

		[Fact]
		public void SecondLaunchHandsItsArgumentToTheFirstWindow() {
			using(Process first = start("")) {
				try {
					// Waiting for the first page line makes sure the first instance is running
					// before the second starts.
					Assert.StartsWith("page: file:", nextLine(first));
					start("hello").WaitForExit(20000);
					Assert.Equal("message: hello", nextLine(first));
				} finally {
					first.Kill();
				}
			}
		}

		[Fact]
		public void CertificateIsSavedWithItsKeyAndOpensOnlyWithThePassword() {
			string file = Path.Combine(folder, "server.pfx");
			AsymmetricCipherKeyPair kp;
			CertificateGenerator.SaveToFile(CertificateGenerator.GenerateCertificate("localhost", out kp), kp, file, "server", "secret");
			Pkcs12Store store;
			using(FileStream stream = File.OpenRead(file)) {
				store = new Pkcs12Store(stream, "secret".ToCharArray());
			}
			Assert.Equal(kp.Private, store.GetKey("server").Key);
			var certificate = store.GetCertificate("server").Certificate;
			Assert.Equal("CN=localhost", certificate.SubjectDN.ToString());
			Assert.Equal("SHA-256withRSA", certificate.SigAlgName);
			Assert.Equal(2048, ((RsaKeyParameters)certificate.GetPublicKey()).Modulus.BitLength);
			Assert.Contains(KeyPurposeID.IdKPServerAuth.Id, certificate.GetExtendedKeyUsage().Cast<object>().Select(o => o.ToString()));
			using(FileStream stream = File.OpenRead(file)) {
				// The same file must refuse a wrong password.
				Assert.ThrowsAny<Exception>(() => new Pkcs12Store(stream, "wrong".ToCharArray()));
			}
		}

		[Fact]
		public void ScanListsTheRobotsInRangeWithTheirCodeColours() {
			WebHost host = scanned("");
			// Ids come back in ascending order.
			Assert.Equal(new[] { 3, 17, 42 }, JArray.Parse(host.getDevices()).Select(r => (int)r["id"]));
			Assert.Equal(new[] { "#FFFF00", "#FFFF00", "#FFFF00", "#00FFFF", "#00FFFF", "#00FFFF" }, robot(host, 17)["colors"].ToObject<string[]>());
			Assert.Equal(-1, (int)robot(host, 3)["key"]);
		}

		[Fact]
		public void PollingSetsTheLastButtonPressedOnABoundRobot() {
			WebHost host = scanned("");
			host.bindDevice("17", "1");
			File.AppendAllText(Environment.GetEnvironmentVariable("PRESSES"), "17:2\n");
			host.togglePolling();
			// Waits until the press shows up or three seconds pass; the second toggle then stops
			// polling.
			pump(() => (int)robot(host, 17)["key"] == 2);
			host.togglePolling();
			Assert.Equal(2, (int)robot(host, 17)["key"]);
			Assert.True((bool)robot(host, 17)["bind"]);
		}

		[Fact]
		public void GroupChangeLightsTheGroupColoursThenTheCodeColoursBack() {
			WebHost host = scanned("");
			string code = robot(host, 17)["colors"].ToString();
			// WebHost reports the new group state as "1" or "0".
			Assert.Equal("1", host.groupChange(17));
			Assert.Equal(new[] { "#48BA00", "#000000", "#48BA00", "#000000", "#48BA00", "#000000" }, robot(host, 17)["colors"].ToObject<string[]>());
			Assert.Equal("0", host.groupChange(17));
			Assert.Equal(code, robot(host, 17)["colors"].ToString());
		}

		[Fact]
		public void DongleFailuresReachTheCallerOrStopPolling() {
			FormMain unconnected = new FormMain();
			Assert.Equal("Dongle is not connected", Assert.Throws<InvalidOperationException>(() => unconnected.scan()).Message);
			int start = logLines().Count;
			new WebHost(unconnected).togglePolling();
			// The full three seconds allow several ticks, yet only one error line is expected
			// because the first failure stops the timer.
			pump(() => false);
			Assert.Single(logLines().Skip(start), line => line.EndsWith("ERROR polling: Dongle is not connected"));
			WebHost host = scanned("");
			// Id 9 was never scanned, so the dongle refuses it and the robot list gains no entry.
			Assert.StartsWith("ERROR", Assert.ThrowsAny<Exception>(() => host.bindDevice("9", "1")).Message);
			Assert.DoesNotContain(JArray.Parse(host.getDevices()), r => (int)r["id"] == 9);
		}

		[Fact]
		public void FirmwareUpgradeBringsTheDongleUpToDate() {
			string update = Directory.CreateDirectory(Path.Combine(folder, "update")).FullName;
			File.WriteAllText(Path.Combine(update, "version.txt"), "1.2\n");
			File.WriteAllBytes(Path.Combine(update, "firmware.bin"), new byte[] { 1, 2, 3 });
			// The trailing slash lets "version.txt" and "firmware.bin" be appended to the URL.
			WebHost host = scanned(", \"update\": \"" + new Uri(update).AbsoluteUri + "/\"");
			int start = logLines().Count, dialogs = 0;
			withDialogs(() => {
				host.checkUpgrade();
				host.upgradeFW();
				host.checkUpgrade();
			}, dialog => dialogs++);
			// Cutting at "dongle" strips the timestamp and level.
			List<string> sent = logLines().Skip(start).Select(line => line.Substring(line.IndexOf("dongle"))).ToList();
			Assert.Equal(new[] { "dongle< VER", "dongle> 1.0", "dongle< FW 1.2 AQID", "dongle> OK", "dongle< VER", "dongle> 1.2" }, sent);
			// Two check results and one upgrade confirmation make three dialogs.
			Assert.Equal(3, dialogs);
		}
	}
}
