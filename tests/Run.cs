using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// A program of the repository started as the README starts it, its printed lines gathered.
public class Run : IDisposable
{
	public string folder = Directory.CreateTempSubdirectory().FullName;
	public string url;
	private Process process = new Process();
	private List<string> lines = new List<string>();
	private int shows;

	public Run(string program, string arguments, params (string, string)[] environment) {
		string output = AppContext.BaseDirectory.Replace("tests/bin", Path.GetDirectoryName(program) + "/bin");
		this.process.StartInfo = new ProcessStartInfo("dotnet", output + Path.GetFileName(program) + ".dll " + arguments.Replace("FOLDER", this.folder));
		this.process.StartInfo.RedirectStandardInput = this.process.StartInfo.RedirectStandardOutput = true;
		foreach ((string name, string value) in environment) {
			this.process.StartInfo.Environment[name] = value;
		}
		this.process.OutputDataReceived += (sender, e) => {
			lock (this.lines) {
				this.lines.Add(e.Data ?? "(exited)");
				Monitor.PulseAll(this.lines);
			}
		};
		this.process.Start();
		this.process.BeginOutputReadLine();
	}

	// The server stand-in on a free port of 127.0.0.1, with an account, storing in its folder.
	public static Run server(string arguments = "") {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Run server = new Run("stubs/ActivityLogServer/ActivityLogServer", "--user me@example.com:secret --store FOLDER --port " + port + " " + arguments);
		server.url = "http://127.0.0.1:" + port;
		server.waitFor("listening");
		return server;
	}

	public void send(params string[] lines) => this.process.StandardInput.Write(string.Join("\n", lines) + "\n");

	// The nth line that contains text; it fails when the program ends without it.
	public string waitFor(string text, int nth = 1) {
		lock (this.lines) {
			while (this.lines.Count(line => line.Contains(text)) < nth) {
				if (this.lines.Contains("(exited)") || !Monitor.Wait(this.lines, 60000)) {
					throw new Exception("no line with " + text + " in:\n" + this.output);
				}
			}
			return this.lines.Where(line => line.Contains(text)).ElementAt(nth - 1);
		}
	}

	// An outlet's state, as the command show prints it.
	public string show(string outlet) {
		this.send("show");
		return this.waitFor(outlet + ": ", ++this.shows);
	}

	public string output {
		get { lock (this.lines) return string.Join("\n", this.lines); }
	}

	public void Dispose() => this.process.Kill(true);
}
