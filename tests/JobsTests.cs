using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using System;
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
			folder = Utils.dataFolder();
		}

		static string nextLine(Process process) {
			var line = process.StandardOutput.ReadLineAsync();
			Assert.True(line.Wait(20000), "no output");
			return line.Result;
		}

		static Process start(string args) {
			return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "garmeFen.exe") + "\" " + args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
		}

		[Fact]
		public void SettingsSavedFromThePageAreInForceInANewWindow() {
			new WebHost(new FormMain()).saveSetting("{\"port\": \"x\"}");
			string shown = null;
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) => {
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Settings");
				if(dialog != null) {
					timer.Stop();
					shown = dialog.Controls.OfType<TextBox>().First().Text;
					dialog.Close();
				}
			};
			timer.Start();
			new WebHost(new FormMain()).showSettings();
			Assert.Equal("x", (string)JObject.Parse(shown)["port"]);
		}

		[Fact]
		public void TextThatIsNotAJsonObjectIsNotSaved() {
			WebHost host = new WebHost(new FormMain());
			host.saveSetting("{\"port\": \"y\"}");
			Assert.ThrowsAny<Exception>(() => host.saveSetting("[\"port\"]"));
			Assert.Equal("y", (string)JObject.Parse(File.ReadAllText(Path.Combine(folder, "setting.json")))["port"]);
		}

		[Fact]
		public void PageMessagesAreLogged() {
			new WebHost(null).logger("hello");
			Assert.EndsWith("INFO WebHost:hello", File.ReadAllLines(Path.Combine(folder, "log.txt")).Last());
		}

		[Fact]
		public void SecondLaunchHandsItsArgumentToTheFirstWindow() {
			using(Process first = start("")) {
				try {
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
			Assert.Contains(KeyPurposeID.IdKPServerAuth.Id, certificate.GetExtendedKeyUsage().Cast<object>().Select(o => o.ToString()));
			using(FileStream stream = File.OpenRead(file)) {
				Assert.ThrowsAny<Exception>(() => new Pkcs12Store(stream, "wrong".ToCharArray()));
			}
		}
	}
}
