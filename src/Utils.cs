/*
 * Supplies the per-user data folder, created on every call, and appends timestamped, level-tagged
 * lines to log.txt inside it.
 */
using System;
using System.IO;

namespace garmeFen {
	public enum Log {
		INFO,
		ERROR
	}

	public static class Utils {
		public static string dataFolder() {
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "garmeFen");
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static void LogHelper(Log level, string message) {
			File.AppendAllText(Path.Combine(dataFolder(), "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
		}
	}
}
