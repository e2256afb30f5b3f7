// Stand-in for the ASP.NET SignalR 2 server (not served here): the classic protocol the app's SignalR client speaks under
// /signalR/signalr (negotiate; connect and start over server-sent events; send for hub calls; abort; ping) and hub groups.
using System.Collections.Concurrent;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public sealed class SignalR
{
    const string Root = "/signalR/signalr/";

    // The hub methods RegisterFor<Group> and UnregisterFrom<Group> of each hub.
    static readonly Dictionary<string, string> Hubs = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ProjectBoardHub"] = "Board", ["ProjectHub"] = "Project", ["CompanyHub"] = "Company", ["UserCompanyHub"] = "UserCompany",
    };

    readonly ConcurrentDictionary<string, Channel<string>> _connections = new();
    readonly Dictionary<string, HashSet<string>> _groups = new(StringComparer.OrdinalIgnoreCase);
    int _messageId;

    public static SignalR Map(WebApplication app)
    {
        var hub = new SignalR();
        app.MapGet(Root + "negotiate", () =>
        {
            // One plain GUID serves as both connection token and connection id here, whereas
            // ASP.NET SignalR 2 issues a protected token that carries the connection id.
            var token = Guid.NewGuid().ToString("N");
            hub._connections[token] = Channel.CreateUnbounded<string>();
            return Answer(new JObject
            {
                ["Url"] = Root.TrimEnd('/'), ["ConnectionToken"] = token, ["ConnectionId"] = token, ["KeepAliveTimeout"] = null,
                ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = false, ["ProtocolVersion"] = "2.1",
                ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0,
            });
        });
        // Only the server-sent events stream is served here, whatever transport the client names
        // in its query, and no reconnect endpoint is mapped; ASP.NET SignalR 2 also offers
        // WebSockets, long polling and forever frame, and accepts reconnect requests.
        app.MapGet(Root + "connect", h => hub.Stream(h, app.Lifetime.ApplicationStopping));
        app.MapGet(Root + "start", (HttpContext h) => hub.Known(h) ? Answer(new JObject { ["Response"] = "started" }) : Results.BadRequest());
        app.MapPost(Root + "send", (Func<HttpContext, Task<IResult>>)hub.Invoke);
        app.MapPost(Root + "abort", (HttpContext h) =>
        {
            if (hub._connections.TryRemove(Token(h), out var channel))
                channel.Writer.TryComplete();
            lock (hub._groups)
                foreach (var members in hub._groups.Values)
                    members.Remove(Token(h));
            return Results.Ok();
        });
        app.MapGet(Root + "ping", () => Answer(new JObject { ["Response"] = "pong" }));
        return hub;
    }

    /// <summary>
    /// Calls the client method of this hub on every connection in the group of that id.
    /// </summary>
    public void Send(string hub, int? id, string method, params object[] args)
    {
        var message = new JObject
        {
            ["C"] = $"d-{Interlocked.Increment(ref _messageId)}",
            ["M"] = new JArray(new JObject { ["H"] = hub, ["M"] = method, ["A"] = JArray.FromObject(args) }),
        }.ToString(Newtonsoft.Json.Formatting.None);
        lock (_groups)
            foreach (var token in _groups.GetValueOrDefault($"{Hubs[hub]}/{id}", new HashSet<string>()))
                if (_connections.TryGetValue(token, out var channel))
                    channel.Writer.TryWrite(message);
    }

    static string Token(HttpContext h) => h.Request.Query["connectionToken"];

    static IResult Answer(JObject body) => Api.Json(200, body);

    bool Known(HttpContext h) => Token(h) is { } token && _connections.ContainsKey(token);

    async Task Stream(HttpContext h, CancellationToken stopping)
    {
        if (!Known(h))
        {
            h.Response.StatusCode = 400;
            return;
        }
        var messages = _connections[Token(h)].Reader;
        h.Features.Get<IHttpResponseBodyFeature>().DisableBuffering();
        h.Response.ContentType = "text/event-stream";
        using var ended = CancellationTokenSource.CreateLinkedTokenSource(h.RequestAborted, stopping);
        try
        {
            await Event(h, "initialized");
            await Event(h, "{\"C\":\"s-0\",\"S\":1,\"M\":[]}");
            await foreach (var message in messages.ReadAllAsync(ended.Token))
                await Event(h, message);
        }
        catch (OperationCanceledException)
        {
        }
    }

    static async Task Event(HttpContext h, string data)
    {
        await h.Response.WriteAsync($"data: {data}\n\n");
        await h.Response.Body.FlushAsync();
    }

    async Task<IResult> Invoke(HttpContext h)
    {
        // The client posts data=<call> as a form, without naming its content type.
        var call = Store.Parse(QueryHelpers.ParseQuery(await new StreamReader(h.Request.Body).ReadToEndAsync())["data"]);
        var method = (string)call["M"];
        var group = Hubs.GetValueOrDefault((string)call["H"] ?? "");
        var join = method == "RegisterFor" + group;
        if (!Known(h) || group == null || !join && method != "UnregisterFrom" + group || call["A"] is not JArray { Count: > 0 } args)
            return Answer(new JObject { ["I"] = call["I"], ["E"] = $"'{method}' is not a method of hub '{call["H"]}'." });
        lock (_groups)
        {
            var key = $"{group}/{args[0]}";
            if (join)
                (_groups.TryGetValue(key, out var members) ? members : _groups[key] = new HashSet<string>()).Add(Token(h));
            else
                _groups.GetValueOrDefault(key)?.Remove(Token(h));
        }
        return Answer(new JObject { ["I"] = call["I"] });
    }
}
