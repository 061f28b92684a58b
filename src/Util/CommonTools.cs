/*
 * Static helpers that pick a media file's extension and start a child process with no shell or
 * window, optionally waiting until it exits.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LecStore.Util
{
	public class CommonTools
	{
		/// <summary>
		/// 媒体名所带的扩展名，没有时为 FMS 录制的格式 .f4v
		/// </summary>
		public static string GetSuffixName(string mediaName)
		{
			string strSuffix = Path.GetExtension(mediaName);
			// Path.GetExtension gives an empty string for a name with no extension, so 'word'
			// yields .f4v and 'talk.mp4' yields .mp4.
			return strSuffix.Length > 0 ? strSuffix : ".f4v";
		}

		/// <summary>
		/// 在 workDir 中启动程序，wait 时等它结束
		/// </summary>
		public static void ExecuteApplication(string file, string workDir, string arguments, bool wait)
		{
			ProcessStartInfo psi = new ProcessStartInfo(file, arguments);
			psi.WorkingDirectory = workDir;
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			using (Process p = Process.Start(psi))
			{
				if (wait) p.WaitForExit();
			}
		}

		/// <summary>
		/// 由 ComSpec 所指的命令解释器执行命令行
		/// </summary>
		public static void ExecuteApplication(string workDir, string command, bool wait)
		{
			// /c makes the interpreter run the one command and exit.
			ExecuteApplication(Environment.GetEnvironmentVariable("ComSpec"), workDir, "/c " + command, wait);
		}
	}
}
