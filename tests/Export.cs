using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace LecStore.Tests
{
	/// <summary>
	/// LecStore.exe started as a user starts it, with the stand-ins, saving to a folder of its own, against a web
	/// server of the test's on ServerIP that serves a streams folder and records the names asked of it
	/// </summary>
	public class Export : IDisposable
	{
		static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
		public static readonly string Root = Path.GetFullPath(Path.Combine(BaseDir, "../../../.."));
		public static readonly string ExeDir = Path.Combine(Root, "src/bin", Path.GetFileName(Path.GetDirectoryName(BaseDir)), "net48");
		public static readonly Configuration Config = ConfigurationManager.OpenExeConfiguration(Path.Combine(ExeDir, "LecStore.exe"));
		public static readonly string Streams = Path.Combine(Root, "stubs/streams/_definst_");

		public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
		/// <summary>Where set: every file is sent in two halves, the second once Stall is signalled</summary>
		public ManualResetEvent Stall;
		/// <summary>FMS_STREAMS, the media server's streams folder; null leaves it unset</summary>
		public string FmsStreams;
		/// <summary>LANG, the user's locale; null leaves it as the tests run</summary>
		public string Lang;

		readonly string served;
		readonly HttpListener listener = new HttpListener();
		Process process;

		public Export(string streams)
		{
			served = FmsStreams = streams;
			Directory.CreateDirectory(Folder);
			listener.Prefixes.Add("http://" + Config.AppSettings.Settings["ServerIP"].Value + "/_definst_/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		/// <summary>LecStore.exe MediaName ChapterNum RecordType MediaID Folder</summary>
		public void Start(string arguments)
		{
			ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(ExeDir, "LecStore.exe"), arguments + " " + Folder);
			psi.UseShellExecute = false;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["ComSpec"] = Path.Combine(Root, "stubs/cmd.exe");
			psi.EnvironmentVariables.Remove("FMS_STREAMS");
			if (FmsStreams != null) psi.EnvironmentVariables["FMS_STREAMS"] = FmsStreams;
			if (Lang != null) psi.EnvironmentVariables["LANG"] = Lang;
			process = Process.Start(psi);
		}

		public string In(string name)
		{
			return Path.Combine(Folder, name);
		}

		public static bool WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 600 && !done(); i++) Thread.Sleep(100);
			Thread.Sleep(500);
			return done();
		}

		/// <summary>Clicks the dialog's button (btnCancel in FrmExport.resx)</summary>
		public void ClickButton()
		{
			Process.Start("sh", "-c \"xdotool mousemove --window $(timeout 30 xdotool search --sync --name '^Export$' | head -1) 370 109 click 1\"").WaitForExit();
		}

		/// <summary>True where the program ends within 10 s</summary>
		public bool Ends()
		{
			return process.WaitForExit(10000);
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				string name = Path.GetFileName(context.Request.Url.AbsolutePath);
				Requests.Enqueue(name);
				string path = Path.Combine(served, name);
				if (File.Exists(path))
				{
					byte[] data = File.ReadAllBytes(path);
					int half = Stall == null ? 0 : data.Length / 2;
					context.Response.ContentLength64 = data.Length;
					context.Response.OutputStream.Write(data, 0, half);
					context.Response.OutputStream.Flush();
					if (Stall != null) Stall.WaitOne();
					context.Response.OutputStream.Write(data, half, data.Length - half);
				}
				else context.Response.StatusCode = 404;
				context.Response.Close();
			}
		}

		/// <summary>Ends the program and the web server; the folder stays</summary>
		public void Close()
		{
			if (process != null && !process.HasExited) process.Kill();
			if (listener.IsListening) listener.Close();
		}

		public void Dispose()
		{
			Close();
			Directory.Delete(Folder, true);
		}
	}
}
