// Stand-in for the REST service that the connector is pointed at: in-memory collections seeded from a JSON data file,
// where a collection is any path ("/projects", "/projects/1/tasks"). Lists are paged by page and pageSize and given as
// XML when format=xml is asked; items are created, updated and deleted by id, with JSON or XML bodies. Optional
// API key, Basic credentials, or OAuth2 tokens from POST /token guard the collections.
//
// Usage: RestService PORT DATA_FILE [--api-key NAME=VALUE] [--basic USER:PASSWORD] [--oauth CLIENT:SECRET] [--token-lifetime SECONDS]
// With --oauth the collections want "Bearer TOKEN"; the password grant takes the --basic user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var options = new Dictionary<string, string>();
for (var i = 2; i + 1 < args.Length; i += 2)
	options[args[i]] = args[i + 1];
string Option(string name) => options.TryGetValue(name, out var value) ? value : null;

var collections = JsonConvert.DeserializeObject<Dictionary<string, List<JObject>>>(File.ReadAllText(args[1]));
var tokens = new Dictionary<string, DateTime>();
var refreshTokens = new HashSet<string>();
var tokenLifetime = int.Parse(Option("--token-lifetime") ?? "3600");

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"Serving {string.Join(", ", collections.Keys)} on http://127.0.0.1:{args[0]}/");

while (true)
{
	var context = listener.GetContext();
	var request = context.Request;
	var response = context.Response;
	var body = new StreamReader(request.InputStream).ReadToEnd();
	var path = request.Url.AbsolutePath.TrimEnd('/');
	var xml = request.QueryString["format"] == "xml" || body.TrimStart().StartsWith("<");
	var (status, answer) = path == "/token" && Option("--oauth") != null ? Token() : !Authorized() ? (401, null) : Handle();
	Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} {status}");
	response.StatusCode = status;
	if (status == 401 && Option("--basic") != null && Option("--oauth") == null)
		response.AddHeader("WWW-Authenticate", "Basic realm=\"RestService\"");
	if (answer != null)
	{
		response.ContentType = xml ? "application/xml" : "application/json";
		response.OutputStream.Write(Encoding.UTF8.GetBytes(xml ? ToXml(answer) : answer.ToString()));
	}
	response.Close();

	bool Authorized()
	{
		var authorization = request.Headers["Authorization"] ?? "";
		if (Option("--api-key")?.Split('=', 2) is [var name, var key] && request.Headers[name] != key)
			return false;
		if (Option("--oauth") != null)
			return authorization.StartsWith("Bearer ") && tokens.TryGetValue(authorization[7..], out var expires) && expires > DateTime.UtcNow;
		return Option("--basic") == null || authorization == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Option("--basic")));
	}

	(int, JToken) Token()
	{
		var form = HttpUtility.ParseQueryString(body);
		var client = (request.Headers["Authorization"] ?? "").StartsWith("Basic ")
			? Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers["Authorization"][6..]))
			: $"{form["client_id"]}:{form["client_secret"]}";
		var granted = client == Option("--oauth") && form["grant_type"] switch
		{
			"client_credentials" => true,
			"password" => $"{form["username"]}:{form["password"]}" == Option("--basic"),
			"refresh_token" => refreshTokens.Remove(form["refresh_token"] ?? ""),
			_ => false
		};
		// A wrong client, an unknown grant type, and a bad user or refresh token all give 400
		// invalid_grant here. OAuth 2.0 instead answers failed client authentication with
		// invalid_client and an unknown grant type with unsupported_grant_type.
		if (!granted)
			return (400, new JObject { ["error"] = "invalid_grant" });
		var token = Guid.NewGuid().ToString("N");
		var refresh = Guid.NewGuid().ToString("N");
		tokens[token] = DateTime.UtcNow.AddSeconds(tokenLifetime);
		refreshTokens.Add(refresh);
		return (200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = tokenLifetime, ["refresh_token"] = refresh });
	}

	(int, JToken) Handle()
	{
		var slash = path.LastIndexOf('/');
		var (parent, id) = slash > 0 ? (path[..slash], path[(slash + 1)..]) : ("", "");
		var item = collections.TryGetValue(parent, out var siblings) ? siblings.FirstOrDefault(i => (string)i["id"] == id) : null;
		switch (request.HttpMethod)
		{
			case "GET":
				var list = collections.TryGetValue(path, out var all) ? all : new List<JObject>();
				var size = int.Parse(request.QueryString["pageSize"] ?? "10");
				var page = request.QueryString["page"] is string number ? list.Skip((int.Parse(number) - 1) * size).Take(size) : list;
				return (200, new JArray(page));
			case "POST":
				var created = Parse();
				if (!collections.TryGetValue(path, out var target))
					collections[path] = target = new List<JObject>();
				created["id"] ??= (target.Select(i => int.TryParse((string)i["id"], out var n) ? n : 0).DefaultIfEmpty().Max() + 1).ToString();
				target.Add(created);
				return (201, created);
			case "PUT" when item != null:
				item.Merge(Parse());
				item["id"] = id;
				return (200, item);
			case "DELETE" when item != null:
				siblings.Remove(item);
				return (204, null);
			default:
				return (404, null);
		}
	}

	JObject Parse() => xml
		? JObject.Parse(JsonConvert.SerializeXNode(XElement.Parse(body), Formatting.None, true))
		: JObject.Parse(body);
}

static string ToXml(JToken token) => token is JArray array
	? JsonConvert.DeserializeXNode(new JObject { ["item"] = array }.ToString(), "items").ToString()
	: JsonConvert.DeserializeXNode(token.ToString(), "item").ToString();
