// Stand-in for the WebView2 control, which needs the Edge runtime that this machine lacks. It shows
// no page: it prints the page's address and the messages posted to it, and runs each line of
// standard input, "method arg1 arg2 ...", as a call that the page's script makes on the host object.
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core {
	public class CoreWebView2 {
		Control owner;
		public CoreWebView2(Control owner) {
			this.owner = owner;
		}

		public void Navigate(string uri) {
			Console.WriteLine("page: " + uri);
		}

		public void PostWebMessageAsString(string message) {
			Console.WriteLine("message: " + message);
		}

		public void AddHostObjectToScript(string name, object rawObject) {
			new Thread(() => {
				string line;
				while((line = Console.ReadLine()) != null) {
					string[] words = line.Trim().Split(new[] { ' ' }, 2);
					if(words[0] != "") {
						owner.Invoke((Action)(() => Console.WriteLine(call(rawObject, words))));
					}
				}
			}) { IsBackground = true }.Start();
		}

		// The arguments are converted to the parameter types; the last one takes the rest of the line.
		static string call(object target, string[] words) {
			try {
				MethodInfo method = target.GetType().GetMethod(words[0]);
				if(method == null) {
					throw new MissingMethodException(target.GetType().Name, words[0]);
				}
				ParameterInfo[] parameters = method.GetParameters();
				string[] args = words.Length > 1 ? words[1].Split(new[] { ' ' }, parameters.Length) : new string[0];
				object[] values = new object[parameters.Length];
				for(int i = 0; i < values.Length; i++) {
					values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType);
				}
				return words[0] + ": " + method.Invoke(target, values);
			} catch(Exception ex) {
				return words[0] + " failed: " + (ex is TargetInvocationException ? ex.InnerException : ex).Message;
			}
		}
	}
}

namespace Microsoft.Web.WebView2.WinForms {
	public class WebView2 : Control {
		public CoreWebView2 CoreWebView2 { get; private set; }

		public Task EnsureCoreWebView2Async() {
			CoreWebView2 = new CoreWebView2(this);
			return Task.FromResult(0);
		}
	}
}
