// Loopback replacement for the outside web APIs: the trailer, catalogue, screening, invitation, sign-in, image and media APIs, answering from the data folder.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Servers;

record Req(string Method, string Host, string[] Seg, string Target, string Body, IQueryCollection Query,
    Dictionary<string, StringValues> Form, IHeaderDictionary Headers)
{
    public string Arg(string k) => Query.TryGetValue(k, out var v) || Form.TryGetValue(k, out v) ? v.ToString() : null;
    public bool Is(string method) => Method == method;
}

record Res(int Status, JsonNode Node = null, byte[] Bytes = null, string Type = "application/json", string Location = null);

class Invitation
{
    public string Id, From, To, Message, Room, State = "pending";
    public long Time;
}

public class Apis
{
    readonly string _root;
    readonly object _gate = new();
    readonly long _started = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    long _offset;
    readonly Dictionary<string, (string Event, long Expires)> _codes = new();
    readonly Dictionary<string, HashSet<string>> _registrations = new();
    readonly Dictionary<string, string> _tokens = new();
    readonly List<Invitation> _invitations = new();
    static readonly JsonSerializerOptions JsonOut = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public Apis(string root) => _root = root;

    public async Task Handle(HttpContext ctx)
    {
        var rq = ctx.Request;
        string body = await new StreamReader(rq.Body).ReadToEndAsync();
        var req = new Req(rq.Method, rq.Host.Host.ToLowerInvariant(), rq.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries),
            ctx.Features.Get<IHttpRequestFeature>().RawTarget, body, rq.Query,
            rq.HasFormContentType ? QueryHelpers.ParseQuery(body) : new(), rq.Headers);
        Res res;
        try
        {
            lock (_gate)
                res = (req.Host switch
                {
                    "api.jalsavex.fr" or "api-beta.jalsavex.fr" => Jalsavex(req),
                    "api.videocatalog.example" => Catalogue(req),
                    "api.movienight.example" or "api-beta.movienight.example" => MovieNight(req),
                    "api.invitations.example" => Invitations(req),
                    "api.theaterapp.example" => TokenService(req),
                    "graph.facebook.com" => Graph(req),
                    "www.facebook.com" or "m.facebook.com" => Dialog(req),
                    "media.example" => FileAt("media/" + string.Join('/', req.Seg)),
                    _ => null
                }) ?? FileAt(string.Join('/', req.Seg)) ?? Error(404, "Not found");
        }
        catch (Exception e)
        {
            res = Error(500, e.GetType().Name + ": " + e.Message);
        }
        Console.WriteLine($"{req.Method} {rq.Host}{req.Target} -> {res.Status}");
        byte[] bytes = res.Node != null ? Encoding.UTF8.GetBytes(Links(res.Node, rq.Host.Value).ToJsonString(JsonOut)) : res.Bytes ?? [];
        ctx.Response.StatusCode = res.Status;
        ctx.Response.ContentType = res.Type;
        if (res.Location != null) ctx.Response.Headers.Location = res.Location;
        ctx.Response.ContentLength = bytes.Length;
        await ctx.Response.Body.WriteAsync(bytes);
    }

    // ---- helpers ----

    static Res Json(JsonNode node, int status = 200) => new(status, node);
    /// <summary>
    /// Errors carry a plain message string under error here; the Graph API instead puts an object
    /// with message, type and code there.
    /// </summary>
    static Res Error(int status, string message) => new(status, new JsonObject { ["error"] = message });
    static Res Html(string text) => new(200, Bytes: Encoding.UTF8.GetBytes("<html><body>" + text + "</body></html>"), Type: "text/html");
    static Res Redirect(string url) => new(302, Bytes: [], Type: "text/html", Location: url);

    long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + _offset;

    JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(_root, name)));

    // Data-folder paths ("media/...", "images/...") in an answer become URLs on the host that was asked.
    static JsonNode Links(JsonNode node, string host)
    {
        if (node is JsonValue v && v.TryGetValue(out string s) && (s.StartsWith("media/") || s.StartsWith("images/")))
            return JsonValue.Create("http://" + host + "/" + s);
        if (node is JsonObject o)
            foreach (var k in o.Select(p => p.Key).ToList())
            {
                var r = Links(o[k], host);
                if (r != o[k]) o[k] = r;
            }
        if (node is JsonArray a)
            for (int i = 0; i < a.Count; i++)
            {
                var r = Links(a[i], host);
                if (r != a[i]) a[i] = r;
            }
        return node;
    }

    // A file of the data folder's media/ or images/ by its path, else an image named like the path's last part.
    Res FileAt(string rel)
    {
        string file = Path.GetFullPath(Path.Combine(_root, rel));
        if (!(rel.StartsWith("media/") || rel.StartsWith("images/")) || !file.StartsWith(_root + "/") || !File.Exists(file))
            file = Path.Combine(_root, "images", Path.GetFileName(rel));
        if (!File.Exists(file)) return null;
        byte[] bytes = File.ReadAllBytes(file);
        string type = bytes is [0x89, (byte)'P', ..] ? "image/png" : bytes is [0xFF, 0xD8, ..] ? "image/jpeg" : Path.GetExtension(file) switch
        {
            ".mp4" => "video/mp4", ".vtt" => "text/vtt", _ => "application/octet-stream"
        };
        return new Res(200, Bytes: bytes, Type: type);
    }

    // Duration in seconds from the mvhd box of an MP4 file of the data folder.
    long Mp4Seconds(string rel)
    {
        byte[] b = File.ReadAllBytes(Path.Combine(_root, rel));
        long U(int at, int n) { long x = 0; for (int i = 0; i < n; i++) x = x << 8 | b[at + i]; return x; }
        for (int p = 0; p + 8 <= b.Length;)
        {
            long size = U(p, 4);
            string type = Encoding.ASCII.GetString(b, p + 4, 4);
            if (type == "moov") { p += 8; continue; }
            if (type == "mvhd")
            {
                bool v1 = b[p + 8] == 1;
                long scale = U(p + (v1 ? 28 : 20), 4), duration = U(p + (v1 ? 32 : 24), v1 ? 8 : 4);
                return scale == 0 ? 0 : duration / scale;
            }
            if (size < 8) break;
            p += (int)size;
        }
        throw new InvalidDataException("no mvhd in " + rel);
    }

    // ---- api.jalsavex.fr: trailers, requests signed with HMAC-SHA1 ----

    Res Jalsavex(Req r)
    {
        // The trailer files that its answers link to are fetched by the player, unsigned.
        if (r.Seg is ["media", ..]) return null;
        var cfg = Load("jalsavex.json");
        if (!Signed(r, (string)cfg["app_id"], (string)cfg["secret"])) return Error(401, "Invalid signature");
        var movies = cfg["movies"].AsArray();
        if (r.Is("GET") && r.Seg is ["movies"])
        {
            int offset = int.TryParse(r.Arg("offset"), out var o) ? o : 0, count = int.TryParse(r.Arg("count"), out var c) ? c : 30;
            var fields = (r.Arg("fields") ?? "").Split(',');
            var list = new JsonArray();
            foreach (var m in movies.Skip(offset).Take(count))
            {
                var movie = m.DeepClone().AsObject();
                foreach (var f in new[] { "synopsis", "trailer", "genres" })
                    if (!fields.Contains(f)) movie.Remove(f);
                foreach (var v in TrailerVideos(movie)) v.AsObject().Remove("mp4");
                list.Add(movie);
            }
            return Json(new JsonObject { ["movies"] = list, ["total"] = movies.Count });
        }
        if (r.Is("GET") && r.Seg is ["trailers", var id])
        {
            var video = movies.SelectMany(TrailerVideos).FirstOrDefault(v => v["id"]?.ToString() == id);
            return video == null ? Error(404, "Unknown trailer") : Json(new JsonObject { ["videos"] = new JsonObject { ["mp4"] = video["mp4"].DeepClone() } });
        }
        return null;
    }

    static IEnumerable<JsonNode> TrailerVideos(JsonNode movie) =>
        (movie["trailer"] as JsonArray ?? []).SelectMany(t => t["videos"] as JsonArray ?? []);

    // The client signs "VERB\n<path?query>\n<language>\n<date>\n<body unless GET>" with the secret key.
    static bool Signed(Req r, string appId, string secret)
    {
        string date = r.Headers["X-Jalsavex-Date"], auth = r.Headers.Authorization;
        if (!DateTime.TryParseExact(date, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.GetCultureInfo("en-US"),
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var sent) || Math.Abs((DateTime.UtcNow - sent).TotalMinutes) > 15)
            return false;
        string text = r.Method + "\n" + r.Target + "\n" + r.Headers.AcceptLanguage + "\n" + date + "\n" + (r.Is("GET") ? "" : r.Body);
        using var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret));
        string expected = "JALSAVEX " + appId + ":" + Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(auth ?? ""));
    }

    // ---- api.videocatalog.example: 3D and 360 catalogues ----

    Res Catalogue(Req r) => !r.Is("GET") ? null : r.Seg switch
    {
        ["videos", "sbs"] => Json(Load("sbs.json")),
        ["360"] => Json(Load("360.json")),
        _ => null
    };

    // ---- api.movienight.example: screenings, access codes, videos, server time ----

    static readonly string[] PrivateEventFields = { "starts_in", "finishes_in", "rental_seconds", "video" };

    JsonObject Event(JsonNode e)
    {
        var o = e.DeepClone().AsObject();
        string id = o["id"].ToString();
        long start = o["starts_in"] != null ? _started + (long)o["starts_in"] : (long)o["movie_starts_at"];
        long duration = o["duration"] != null ? (long)o["duration"] : Mp4Seconds((string)o["video"]["url"]);
        o["movie_starts_at"] = start;
        o["duration"] = duration;
        o["movie_finishes_at"] = o["finishes_in"] != null ? _started + (long)o["finishes_in"] : o["movie_finishes_at"]?.DeepClone() ?? start + duration;
        o["current_registrations"] = _registrations.TryGetValue(id, out var set) ? set.Count : 0;
        return o;
    }

    JsonObject FindEvent(string id) => Load("events.json").AsArray().Where(e => e["id"].ToString() == id).Select(Event).FirstOrDefault();

    // A code counts only when an admin call issued it for this event; its expiry is fixed at first use.
    long? CodeExpiry(JsonObject e, string code)
    {
        string id = e["id"].ToString();
        if (code == null || !_codes.TryGetValue(code, out var c) || c.Event != id) return null;
        if (c.Expires == 0)
        {
            c.Expires = (string)e["event_type"] == "vod" ? Now + ((long?)e["rental_seconds"] ?? 172800) : (long)e["movie_finishes_at"];
            _codes[code] = c;
        }
        return c.Expires;
    }

    Res MovieNight(Req r)
    {
        if (r.Is("GET") && r.Seg is ["time"]) return Json(new JsonObject { ["time"] = Now });
        if (r.Is("GET") && r.Seg is ["events"])
            return Json(new JsonArray(Load("events.json").AsArray().Select(e =>
            {
                var o = Event(e);
                foreach (var f in PrivateEventFields) o.Remove(f);
                return (JsonNode)o;
            }).ToArray()));
        if (r.Is("POST") && r.Seg is ["admin", "time"])
        {
            _offset = long.Parse(r.Arg("offset") ?? "0");
            return Json(new JsonObject { ["time"] = Now, ["offset"] = _offset });
        }
        if (r.Is("POST") && r.Seg is ["admin", "codes"])
        {
            var e = FindEvent(r.Arg("event") ?? "");
            if (e == null) return Error(404, "Unknown event");
            string code = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZ", 6);
            _codes[code] = (e["id"].ToString(), 0);
            return Json(new JsonObject { ["event"] = e["id"].DeepClone(), ["code"] = code });
        }
        if (r.Seg is not ["events", var eventId, var what]) return null;
        var ev = FindEvent(eventId);
        if (ev == null) return Error(404, "Unknown event");
        if (r.Is("POST") && what == "codes")
        {
            string uuid = r.Arg("uuid") ?? "";
            var seen = _registrations.TryGetValue(eventId, out var s) ? s : _registrations[eventId] = new HashSet<string>();
            if (!seen.Contains(uuid) && ev["max_registrations"] != null && seen.Count >= (int)ev["max_registrations"])
                return Error(403, "Event full");
            var expires = CodeExpiry(ev, r.Arg("code"));
            if (expires == null) return Error(403, "Invalid code");
            seen.Add(uuid);
            return Json(new JsonObject { ["code"] = r.Arg("code"), ["expires_at"] = expires });
        }
        if (r.Is("GET") && what == "videos")
        {
            if (!new[] { "pr", "marlin", "wv", "none" }.Contains(r.Arg("drm"))) return Error(400, "Unknown drm");
            var expires = CodeExpiry(ev, r.Arg("code"));
            if (expires == null) return Error(403, "Invalid code");
            if (Now > expires) return Error(403, "Rental expired");
            var video = ev["video"].DeepClone().AsObject();
            video["expires_at"] = expires;
            return Json(video);
        }
        return null;
    }

    // ---- api.invitations.example: room invitations and their states, kept in memory ----

    Res Invitations(Req r)
    {
        if (r.Is("POST") && r.Seg is [var from, "invites"])
        {
            var to = (r.Arg("to") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (to.Length == 0 || string.IsNullOrEmpty(r.Arg("room"))) return Error(400, "An invitation needs a room and recipients");
            var ids = new JsonArray();
            foreach (var t in to.Distinct())
            {
                var inv = new Invitation { Id = (_invitations.Count + 1).ToString(), From = from, To = t, Message = r.Arg("message") ?? "", Room = r.Arg("room"), Time = Now };
                _invitations.Add(inv);
                ids.Add(inv.Id);
            }
            return Json(new JsonObject { ["message"] = "Invitation sent to " + ids.Count + " friend(s)", ["ids"] = ids });
        }
        if (r.Is("GET") && r.Seg is [var me, "notifications"])
        {
            var list = new JsonArray();
            foreach (var i in _invitations)
            {
                if (i.To == me) list.Add(Notification(i, i.Id, i.From, i.State == "pending" ? "received" : "processed"));
                if (i.From == me)
                {
                    string state = i.State == "pending" ? "sent" : i.State;
                    list.Add(Notification(i, i.Id + "-" + state, i.To, state));
                }
            }
            return Json(list);
        }
        if (r.Is("PUT") && r.Seg is [var own, "invites", var id])
        {
            var inv = _invitations.Find(i => i.Id == id && i.To == own);
            if (inv == null) return Error(404, "Unknown invitation");
            string state = r.Arg("action") switch { "accept" => "accepted", "decline" => "refused", _ => null };
            if (state == null) return Error(400, "Unknown action");
            if (inv.State != "pending") return Error(409, "Invitation already " + inv.State);
            inv.State = state;
            return Json(new JsonObject { ["message"] = "Invitation " + state, ["id"] = id });
        }
        return null;
    }

    static JsonObject Notification(Invitation i, string id, string uid, string action) => new()
    {
        ["id"] = id, ["uid"] = uid, ["message"] = i.Message, ["room"] = i.Room, ["timestamp"] = i.Time, ["action_type"] = action
    };

    // ---- Facebook sign-in stand-in: the dialog, the token service and the graph, for the users of users.json ----

    string NewToken(string userId)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        // Tokens stay valid until logout.php removes them, whatever expires_in says, whereas
        // Facebook tokens stop working once they expire.
        _tokens[token] = userId;
        return token;
    }

    Res Dialog(Req r)
    {
        if (r.Is("GET") && r.Seg is [_, "dialog", "oauth"])
        {
            string back = r.Arg("redirect_uri");
            // Only the token response type is accepted here; Facebook's dialog also offers the
            // code flow.
            if (r.Arg("response_type") != "token" || string.IsNullOrEmpty(back) || string.IsNullOrEmpty(r.Arg("client_id")))
                return Error(400, "Invalid sign-in request");
            // Signs in the first user of users.json at once, with no login page; Facebook's dialog
            // asks the person to log in and approve the app before redirecting.
            var user = Load("users.json")[0];
            // A user who declines is sent back with an error and no token, as on pressing Cancel.
            if ((bool?)user["declines"] == true) return Redirect(back + "?error=access_denied&error_reason=user_denied#_=_");
            return Redirect(back + "#access_token=" + NewToken((string)user["id"]) + "&expires_in=5183999");
        }
        if (r.Is("GET") && r.Seg is ["logout.php"])
        {
            _tokens.Remove(r.Arg("access_token") ?? "");
            return r.Arg("next") is string next ? Redirect(next) : Html("Logged out");
        }
        if (r.Is("GET") && r.Seg is [] or ["connect", "login_success.html"]) return Html("Success");
        return null;
    }

    Res TokenService(Req r)
    {
        if (!r.Is("POST") || r.Seg is not ["token"]) return null;
        if (!_tokens.TryGetValue(r.Arg("access_token") ?? "", out var userId)) return Error(401, "Invalid access token");
        return Json(new JsonObject { ["access_token"] = NewToken(userId), ["token_type"] = "bearer", ["expires_in"] = 5183944 });
    }

    Res Graph(Req r)
    {
        if (!r.Is("GET")) return null;
        var users = Load("users.json").AsArray();
        JsonNode User(string id) => users.FirstOrDefault(u => (string)u["id"] == id);
        if (r.Seg is [var pictureOf, "picture"])
            return User(pictureOf) is JsonNode pu ? FileAt((string)pu["picture"]) : Error(404, "Unknown user");
        if (!_tokens.TryGetValue(r.Arg("access_token") ?? "", out var me)) return Error(401, "Invalid access token: signed out or never given");
        var fields = (r.Arg("fields") ?? "id,name").Split(',');
        JsonObject Fields(JsonNode u)
        {
            var o = new JsonObject();
            foreach (var f in fields)
                o[f] = f switch
                {
                    "name" => u["first_name"] + " " + u["last_name"],
                    "picture" => new JsonObject { ["data"] = new JsonObject { ["url"] = "http://" + r.Host + "/" + u["id"] + "/picture" } },
                    _ => u[f]?.DeepClone()
                };
            return o;
        }
        string Who(string id) => id == "me" ? me : id;
        if (r.Seg is [var one]) return User(Who(one)) is JsonNode u1 ? Json(Fields(u1)) : Error(404, "Unknown user");
        if (r.Seg is [var of, "friends"])
        {
            if (Who(of) != me) return Error(403, "Friends of another user");
            // Lists every friend named in users.json, whereas the Graph API's friends edge lists
            // only friends who also use the app.
            var friends = (User(me)["friends"] as JsonArray ?? []).Select(f => User((string)f)).Where(u => u != null).Select(u => (JsonNode)Fields(u)).ToArray();
            return Json(new JsonObject { ["data"] = new JsonArray(friends), ["summary"] = new JsonObject { ["total_count"] = friends.Length } });
        }
        return null;
    }
}
