using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior (DisableTestParallelization = true)]

namespace AroundMe.Tests
{
	/// <summary>
	/// Runs the app as the README does: the web service stand-in on a free loopback port, and the
	/// device with a fresh data folder, its http_proxy pointing at the stand-in.
	/// </summary>
	public sealed class WebServiceRun : IDisposable
	{
		static readonly string Bin = Path.GetFullPath (Path.Combine (AppContext.BaseDirectory, "../../../../../stubs/{0}/bin",
			new DirectoryInfo (AppContext.BaseDirectory.TrimEnd ('/')).Parent.Name, "net10.0"));
		readonly Process _process;

		public int Port { get; }

		public WebServiceRun (int delayMs = 0, string dataFile = null)
		{
			Port = FreePort ();
			_process = Start ("WebServices", $"--urls http://127.0.0.1:{Port} --delay {delayMs}" + (dataFile == null ? "" : $" --data \"{dataFile}\""), null);
			using var http = new HttpClient ();
			for (int i = 0; i < 100; i++) {
				try {
					http.GetAsync ($"http://127.0.0.1:{Port}/").Wait ();
					return;
				} catch (AggregateException) {
					Thread.Sleep (100);
				}
			}
		}

		public void Dispose ()
		{
			if (!_process.HasExited)
				_process.Kill ();
			_process.Dispose ();
		}

		/// <summary>
		/// Types the commands into the device, then quits it, and gives what the device printed.
		/// With no web service the proxy points at a port where nothing listens.
		/// </summary>
		public static string Device (WebServiceRun ws, string dataFolder, params string[] commands)
		{
			var env = new Dictionary<string, string> { ["http_proxy"] = $"http://127.0.0.1:{ws?.Port ?? FreePort ()}", ["no_proxy"] = "" };
			using var p = Start ("Device", $"--data \"{dataFolder}\"", env);
			var output = p.StandardOutput.ReadToEndAsync ();
			p.StandardError.ReadToEndAsync ();
			try {
				foreach (var c in commands)
					p.StandardInput.WriteLine (c);
				p.StandardInput.WriteLine ("quit");
				p.StandardInput.Close ();
			} catch (IOException) {
			}
			if (!p.WaitForExit (180000))
				p.Kill ();
			return output.Result;
		}

		// The screens printed by one device run, each from its "SCREEN:" line on.
		public static string[] Screens (string output)
		{
			return output.Split ("SCREEN: ").Skip (1).ToArray ();
		}

		// The stand-in's own data file, which a test may copy and change.
		public static string DataFile => Path.Combine (string.Format (Bin, "WebServices"), "data.xml");

		public static string NewDataFolder ()
		{
			return Directory.CreateTempSubdirectory ("aroundme-").FullName;
		}

		static Process Start (string project, string args, Dictionary<string, string> env)
		{
			var info = new ProcessStartInfo ("dotnet", $"\"{string.Format (Bin, project)}/{project}.dll\" {args}") {
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
			};
			foreach (var e in env ?? new Dictionary<string, string> ())
				info.Environment [e.Key] = e.Value;
			return Process.Start (info);
		}

		internal static int FreePort ()
		{
			var l = new TcpListener (IPAddress.Loopback, 0);
			l.Start ();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop ();
			return port;
		}
	}
}
