// Заглушка портала завода Радан (stand-in for the meter maker's portal): not the real portal, a small
// HTTP server that answers the calls ZennedorApp makes from a JSON data file, re-read at each request.
// Start: dotnet run -- <port> <data file>; strBaseURL = http://127.0.0.1:<port>/<any base path>/
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"RadanPortal: http://127.0.0.1:{args[0]}/, data {args[1]}");
var tokens = new HashSet<string>();

while (true)
{
    var context = listener.GetContext();
    try
    {
        var query = context.Request.QueryString;
        var path = context.Request.Url!.AbsolutePath.TrimEnd('/');
        var data = JsonNode.Parse(File.ReadAllText(args[1]))!;
        var status = 200;
        JsonNode? answer;

        if (context.Request.HttpMethod == "POST" && path.EndsWith("/login"))
        {
            answer = new JsonObject { ["message"] = "Invalid credentials" };
            if (query["email"] == (string?)data["email"] && query["password"] == (string?)data["password"])
            {
                var token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                answer = new JsonObject { ["api_token"] = token };
            }
        }
        else if (!tokens.Contains(query["api_token"] ?? ""))
        {
            (status, answer) = (401, new JsonObject { ["message"] = "Unauthenticated." });
        }
        else if (path.EndsWith("/consumers"))
        {
            answer = data["consumers"];
        }
        else if (path.EndsWith("/devices/gas_sensors") || path.EndsWith("/devices/gas_adapters"))
        {
            answer = data[path[(path.LastIndexOf('/') + 1)..]];
        }
        else if (path.Contains("/devices/gas_sensors/archives/"))
        {
            // записи прибора sn с датой от start до end включительно; пустой фильтр не применяется
            var records = data[path[(path.LastIndexOf('/') + 1)..]]?[query["sn"] ?? ""]?.AsArray() ?? new JsonArray();
            answer = new JsonArray(records
                .Where(r => InRange(DateTime.Parse((string)r!["date_time"]!).Date, query["start"], query["end"]))
                .Select(r => r!.DeepClone()).ToArray());
        }
        else
        {
            (status, answer) = (404, new JsonObject { ["message"] = "Not found" });
        }

        var body = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "[]");
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }
    catch (Exception error)
    {
        Console.WriteLine(error.Message);
    }
}

static bool InRange(DateTime date, string? start, string? end)
{
    return (string.IsNullOrEmpty(start) || date >= DateTime.Parse(start).Date)
        && (string.IsNullOrEmpty(end) || date <= DateTime.Parse(end).Date);
}
