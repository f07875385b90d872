namespace FTDIService.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;

	// Starts the built program as the README's start does, on a FIFO and an event log folder of its own.
	public sealed class Device : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		private readonly List<string> keys = new List<string>();

		private readonly Process process;

		public Device()
		{
			Directory.CreateDirectory(this.dir);
			Process.Start("mkfifo", this.Fifo).WaitForExit();
			ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FTDIService.exe"));
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["FTDI_PORT"] = this.Fifo;
			info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(this.dir, "log");
			this.process = Process.Start(info);
			this.process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (this.keys) this.keys.Add(e.Data); };
			this.process.BeginOutputReadLine();
		}

		private string Fifo
		{
			get { return Path.Combine(this.dir, "port"); }
		}

		// Opening the FIFO for writing plugs the device in; closing it unplugs it.
		public FileStream Plug()
		{
			return new FileStream(this.Fifo, FileMode.Open, FileAccess.Write);
		}

		// Each frame goes in a write of its own: Form1 takes one frame per read.
		public void Send(FileStream port, params byte[] bytes)
		{
			port.Write(bytes, 0, bytes.Length);
			port.Flush();
			Thread.Sleep(300);
		}

		// The key events printed so far, once there are at least count of them or the wait is over.
		public string[] Keys(int count)
		{
			return this.WaitFor(count, () => { lock (this.keys) return this.keys.ToArray(); });
		}

		// The event log entries as "id type message", once there are at least count of them.
		public string[] Log(int count)
		{
			string folder = Path.Combine(this.dir, "log", "Application");
			return this.WaitFor(count, () => !Directory.Exists(folder) ? new string[0] : Directory.GetFiles(folder, "*.log")
				.OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
				.Select(f => File.ReadAllLines(f))
				.Select(l => l[0].Substring(12) + " " + (EventLogEntryType)int.Parse(l[1].Substring(11)) + " " + l.Last().TrimEnd((char)0))
				.ToArray());
		}

		private string[] WaitFor(int count, Func<string[]> read)
		{
			DateTime until = DateTime.Now.AddSeconds(20);
			string[] found = read();
			while (found.Length < count && DateTime.Now < until)
			{
				Thread.Sleep(100);
				found = read();
			}
			return found;
		}

		public void Dispose()
		{
			this.process.Kill();
			Directory.Delete(this.dir, true);
		}
	}
}
