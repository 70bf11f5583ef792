using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

// A program of the repository started as the README starts it, its printed lines read in order.
public class Run : IDisposable
{
	public string folder, url;
	public string output = "";
	private Process process;

	public Run(string program, string arguments, params (string, string)[] environment) {
		string path = AppContext.BaseDirectory.Replace("tests/bin", Path.GetDirectoryName(program) + "/bin") + Path.GetFileName(program);
		ProcessStartInfo start = new ProcessStartInfo("dotnet", path + ".dll " + arguments);
		start.RedirectStandardInput = start.RedirectStandardOutput = true;
		foreach ((string name, string value) in environment) {
			start.Environment[name] = value;
		}
		this.process = Process.Start(start);
		// A program that hangs is ended, so that the line awaited never comes.
		Task.Delay(TimeSpan.FromMinutes(5)).ContinueWith(task => this.Dispose());
	}

	// The server stand-in on a free port of 127.0.0.1, with an account, storing in its folder.
	public static Run server(string arguments = "") {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string store = Directory.CreateTempSubdirectory().FullName;
		Run server = new Run("stubs/ActivityLogServer/ActivityLogServer", "--user me@example.com:secret --store " + store + " --port " + port + " " + arguments);
		(server.folder, server.url) = (store, "http://127.0.0.1:" + port);
		server.waitFor("listening");
		return server;
	}

	public void send(params string[] lines) => this.process.StandardInput.Write(string.Join("\n", lines) + "\n");

	// Reads on to the first line that contains text; it fails when the program ends first.
	public string waitFor(string text) {
		while (true) {
			string line = this.process.StandardOutput.ReadLine() ?? "(exited)";
			this.output += line + "\n";
			if (line.Contains(text)) {
				return line;
			}
			Assert.NotEqual("(exited)", line);
		}
	}

	// Every outlet's state, as the command show prints it; cancelButton is the last outlet.
	public string show() {
		int start = this.output.Length;
		this.send("show");
		this.waitFor("cancelButton: ");
		return this.output.Substring(start);
	}

	public void Dispose() => this.process.Kill(true);
}
