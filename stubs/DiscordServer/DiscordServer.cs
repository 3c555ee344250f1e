// A stand-in for Discord's server (gateway and REST) on this machine: lines typed as "owner: text" or "owner +▶"
// reach the bot as a message or a reaction to its last message, and what the bot sends is printed.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Serves one fixed guild over a single WebSocket and a few REST routes. Identify gets a READY
/// payload and heartbeats get an ack. Message posts and edits are printed and queued in sent, and
/// Post turns typed lines into MESSAGE_CREATE or reaction-add events. Only the latest socket is
/// kept, and events carry an increasing sequence number.
/// </summary>
public static class DiscordServer
{
    const string Ready = """{"user":{"id":"1","username":"bot"},"private_channels":[],"guilds":[{"id":"100","owner_id":"10","roles":[{"id":"100","name":"@everyone","permissions":"0"},{"id":"300","name":"Scribe","permissions":"0"}],"channels":[{"id":"200","name":"general"}],"members":[{"user":{"id":"10","username":"owner"},"roles":[]},{"user":{"id":"11","username":"member"},"roles":["300"]}],"presences":[],"voice_states":[],"threads":[],"guild_scheduled_events":[]}]}""";
    public static BlockingCollection<string> sent = new BlockingCollection<string>();
    static WebSocket _socket;
    static int _sequence, _id = 1000;
    static string _last;

    public static void Main(string[] args)
    {
        var app = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5071");
        app.Lifetime.ApplicationStopping.Register(() => Environment.Exit(0));
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Post(line);
        }
        app.WaitForShutdown();
    }

    public static WebApplication Start(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.UseWebSockets();
        app.Use(async (context, next) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                await next();
                return;
            }
            _socket = await context.WebSockets.AcceptWebSocketAsync();
            var buffer = new byte[65536];
            Send(10, null, new { heartbeat_interval = 41250 });
            for (WebSocketReceiveResult received; (received = await _socket.ReceiveAsync(buffer, default)).Count > 0;)
            {
                var op = (int)JsonNode.Parse(buffer.AsSpan(0, received.Count))["op"];
                if (op == 2)
                {
                    Send(0, "READY", JsonNode.Parse(Ready));
                }
                else if (op == 1)
                {
                    Send(11, null, null);
                }
            }
        });
        app.MapMethods("/api/v10/channels/{c}/messages/{m?}", new[] { "POST", "PATCH" }, async (HttpRequest request, string m) =>
            Reply(await JsonNode.ParseAsync(request.Body), m ?? (_last = (++_id).ToString())));
        app.MapPut("/api/v10/channels/{c}/messages/{m}/reactions/{emoji}/@me", (string emoji) =>
        {
            Print("bot +" + Uri.UnescapeDataString(emoji));
            return Results.NoContent();
        });
        app.StartAsync().Wait();
        return app;
    }

    public static void Post(string line)
    {
        var parts = line.Split(' ', 2);
        string user = parts[0].StartsWith("owner") ? "10" : "11";
        if (parts[0].EndsWith(":"))
        {
            Send(0, "MESSAGE_CREATE", new { id = (++_id).ToString(), channel_id = "200", guild_id = "100", author = new { id = user, username = parts[0].TrimEnd(':') }, content = parts[1] });
        }
        else
        {
            Send(0, "MESSAGE_REACTION_ADD", new { user_id = user, channel_id = "200", guild_id = "100", message_id = _last, emoji = new { name = parts[1].TrimStart('+') } });
        }
    }

    static void Send(int op, string t, object d)
    {
        lock (sent)
        {
            _socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(new { op, t, s = ++_sequence, d }), WebSocketMessageType.Text, true, default).Wait();
        }
    }

    static object Reply(JsonNode body, string id)
    {
        string content = (string)body["content"] ?? "";
        Print($"bot: {content} {body["embeds"]?.ToJsonString()}");
        return new { id, channel_id = "200", content };
    }

    static void Print(string text)
    {
        Console.WriteLine(text);
        sent.Add(text);
    }
}
