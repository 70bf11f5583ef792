// Stand-in for the web service at www.activitylog.example, which can't be had here: accounts, tokens,
// uploads and the version check, on 127.0.0.1, computed from the requests. A line per request answered.
using System.Net;
using System.Text.Json;
using System.Web;

Dictionary<string, string> options = new() { ["--port"] = "5000", ["--latest"] = "1.0", ["--upgrade"] = "optional", ["--token-lifetime"] = "3600", ["--store"] = "uploads" };
Dictionary<string, string> users = new();
for (int i = 0; i + 1 < args.Length; i += 2) {
	string[] user = args[i + 1].Split(':', 2);
	if (args[i] == "--user") {
		users[user[0]] = user[1];
	} else {
		options[args[i]] = args[i + 1];
	}
}
Directory.CreateDirectory(options["--store"]);
// Access tokens with their expiry; a refresh token is used once.
Dictionary<string, DateTime> accessTokens = new();
HashSet<string> refreshTokens = new();
int uploads = 0;
HttpListener listener = new();
listener.Prefixes.Add("http://127.0.0.1:" + options["--port"] + "/");
listener.Start();
Console.WriteLine("listening on http://127.0.0.1:" + options["--port"] + "/");
while (true) {
	HttpListenerContext context = listener.GetContext();
	HttpListenerRequest request = context.Request;
	string path = request.HttpMethod + " " + request.Url.AbsolutePath, note = "";
	(int status, object answer) = (404, new { error = "not found" });
	if (path == "POST /api/oauth/token") {
		var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
		bool password = form["grant_type"] == "password";
		(status, answer) = (password ? 401 : 400, new { error = "invalid_grant" });
		if (password ? form["password"] != null && users.GetValueOrDefault(form["username"] ?? "") == form["password"] : refreshTokens.Remove(form["refresh_token"] ?? "")) {
			string accessToken = Guid.NewGuid().ToString("N"), refreshToken = Guid.NewGuid().ToString("N");
			accessTokens[accessToken] = DateTime.UtcNow.AddSeconds(double.Parse(options["--token-lifetime"]));
			refreshTokens.Add(refreshToken);
			(status, answer) = (200, new { access_token = accessToken, refresh_token = refreshToken });
		}
	} else if (path == "POST /api/uploads") {
		(status, answer) = (401, new { error = "invalid_token" });
		if (accessTokens.GetValueOrDefault((request.Headers["Authorization"] ?? "").Replace("Bearer ", "")) > DateTime.UtcNow) {
			string id = (++uploads).ToString(), name = Path.GetFileName(request.QueryString["filename"] ?? "upload");
			using (FileStream file = File.Create(Path.Combine(options["--store"], name))) {
				request.InputStream.CopyTo(file);
				note = " upload " + id + " " + name + " " + file.Length + " bytes";
			}
			(status, answer) = (200, new { id = id });
		}
	} else if (path == "GET /Downloads/versionCheck.json") {
		(status, answer) = (200, new { error = "product and version are required" });
		if (request.QueryString["product"] != null && Version.TryParse(request.QueryString["version"], out Version version)) {
			answer = version < Version.Parse(options["--latest"]) ? new { status = "newer", upgrade = options["--upgrade"] } : new { status = "latest" };
		}
	}
	string json = JsonSerializer.Serialize(answer);
	Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " " + status + " " + json + note);
	context.Response.StatusCode = status;
	using (StreamWriter writer = new(context.Response.OutputStream)) {
		writer.Write(json);
	}
}
