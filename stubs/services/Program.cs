// Stand-in for twitter.com, twitpic.com and api.ping.fm, which can't be had here. It is the HTTP
// proxy that the program is pointed at through http_proxy: plain requests come with absolute URLs,
// https ones through CONNECT, answered with a certificate for the asked host signed by a CA made at
// start. Accounts, follows, first statuses and the ping.fm user keys it takes come from data.json;
// state lives in memory.
// Usage: Services PORT DATA.json CA.pem  (listens on 127.0.0.1 only; one log line per request)
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Web;

class User
{
    public string screen_name { get; set; }
    public string name { get; set; }
    public string password { get; set; }
    public List<string> follows { get; set; } = new();
    public int id;
}

class Post
{
    public string user { get; set; }
    public string from { get; set; }
    public string to { get; set; }
    public string text { get; set; }
    public int minutes_ago { get; set; }
    public bool favorited { get; set; }
    public long reply_to { get; set; }
    public long id;
    public DateTime created;
}

class Data
{
    public List<User> users { get; set; }
    public List<Post> statuses { get; set; }
    public List<Post> direct_messages { get; set; }
    public List<string> pingfm_keys { get; set; } = new();
}

class Request
{
    public string Method, Scheme, Host, Path, Query = "", Auth;
    public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Form = new();
    public Dictionary<string, byte[]> Files = new();
    public byte[] Body = Array.Empty<byte>();
}

class Response
{
    public int Code = 200;
    public string Type = "text/xml; charset=utf-8";
    public byte[] Body = Array.Empty<byte>();
    public bool Challenge;

    public static Response Xml(string xml, int code = 200) =>
        new Response { Code = code, Body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml) };
}

static class Program
{
    static Data data;
    static long nextId;
    static readonly object gate = new();
    static readonly Dictionary<string, (byte[] bytes, string type)> pictures = new();
    static readonly Dictionary<string, List<string>> pings = new();
    static readonly Dictionary<string, X509Certificate2> hostCerts = new();
    static X509Certificate2 ca;
    static byte[] avatar;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        data = JsonSerializer.Deserialize<Data>(File.ReadAllText(args[1]));
        avatar = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[1])), "avatar.png"));
        for (int i = 0; i < data.users.Count; i++)
            data.users[i].id = i + 1;
        foreach (Post p in data.statuses.Concat(data.direct_messages))
        {
            p.id = ++nextId;
            p.created = DateTime.UtcNow.AddMinutes(-p.minutes_ago);
        }
        ca = MakeCa();
        File.WriteAllText(args[2], ca.ExportCertificatePem());
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                string tunnel = null;
                Request req;
                while ((req = ReadRequest(stream)) != null)
                {
                    if (req.Method == "CONNECT")
                    {
                        tunnel = req.Path.Split(':')[0];
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var tls = new SslStream(stream);
                        tls.AuthenticateAsServer(CertFor(tunnel), false, false);
                        stream = tls;
                        continue;
                    }
                    var uri = new Uri(tunnel != null ? "https://" + tunnel + req.Path : req.Path);
                    req.Scheme = uri.Scheme;
                    req.Host = uri.Host;
                    req.Path = uri.AbsolutePath;
                    req.Query = uri.Query;
                    ReadBody(stream, req);
                    Response res;
                    lock (gate)
                    {
                        res = Handle(req);
                    }
                    var head = new StringBuilder();
                    head.Append("HTTP/1.1 " + res.Code + " " + (res.Code == 200 ? "OK" : ((HttpStatusCode)res.Code).ToString()) + "\r\n");
                    if (res.Challenge)
                        head.Append("WWW-Authenticate: Basic realm=\"Twitter API\"\r\n");
                    head.Append("Content-Type: " + res.Type + "\r\nContent-Length: " + res.Body.Length + "\r\n\r\n");
                    Write(stream, head.ToString());
                    stream.Write(res.Body);
                    stream.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("connection error: " + ex.Message);
            }
        }
    }

    static Request ReadRequest(Stream stream)
    {
        string line = ReadLine(stream);
        if (string.IsNullOrEmpty(line))
            return null;
        string[] parts = line.Split(' ');
        var req = new Request { Method = parts[0], Path = parts[1] };
        while ((line = ReadLine(stream)) != "")
        {
            int colon = line.IndexOf(':');
            req.Headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
        }
        return req;
    }

    static string ReadLine(Stream stream)
    {
        var bytes = new List<byte>();
        int b;
        while ((b = stream.ReadByte()) >= 0 && b != '\n')
            if (b != '\r')
                bytes.Add((byte)b);
        return b < 0 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
    }

    static void ReadBody(Stream stream, Request req)
    {
        if (req.Headers.TryGetValue("Expect", out string expect) && expect.Contains("100"))
            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
        if (req.Headers.TryGetValue("Content-Length", out string length))
        {
            req.Body = new byte[int.Parse(length)];
            stream.ReadExactly(req.Body);
        }
        string type = req.Headers.GetValueOrDefault("Content-Type", "");
        if (type.StartsWith("multipart/form-data"))
            ParseMultipart(req, type.Substring(type.IndexOf("boundary=") + 9).Trim('"'));
        else
            foreach (string pair in Encoding.ASCII.GetString(req.Body).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                req.Form[HttpUtility.UrlDecode(kv[0])] = kv.Length > 1 ? HttpUtility.UrlDecode(kv[1]) : "";
            }
        if (req.Headers.TryGetValue("Authorization", out string auth) && auth.StartsWith("Basic "))
            req.Auth = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
    }

    static void ParseMultipart(Request req, string boundary)
    {
        byte[] body = req.Body;
        byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
        int pos = IndexOf(body, marker, 0);
        while (pos >= 0)
        {
            int start = pos + marker.Length + 2;
            int next = IndexOf(body, marker, start);
            if (next < 0)
                break;
            int headEnd = IndexOf(body, "\r\n\r\n"u8.ToArray(), start);
            string head = Encoding.UTF8.GetString(body, start, headEnd - start);
            byte[] content = body[(headEnd + 4)..(next - 2)];
            string name = Between(head, "name=\"", "\"");
            if (head.Contains("filename="))
            {
                req.Files[name] = content;
                req.Form[name + ".type"] = Between(head + "\r\n", "Content-Type:", "\r\n").Trim();
            }
            else
                req.Form[name] = Encoding.UTF8.GetString(content);
            pos = next;
        }
    }

    static int IndexOf(byte[] hay, byte[] needle, int from) =>
        from > hay.Length ? -1 : hay.AsSpan(from).IndexOf(needle) is int i && i >= 0 ? i + from : -1;

    static string Between(string s, string a, string b)
    {
        int i = s.IndexOf(a);
        if (i < 0)
            return "";
        i += a.Length;
        return s.Substring(i, s.IndexOf(b, i) - i);
    }

    static void Write(Stream stream, string text) => stream.Write(Encoding.ASCII.GetBytes(text));

    static void Log(Request req, string user)
    {
        var fields = req.Form.Where(f => f.Key != "password" && !f.Key.EndsWith(".type")).Select(f => f.Key + "=" + f.Value)
            .Concat(req.Files.Select(f => f.Key + "=<" + f.Value.Length + " bytes>"));
        Console.WriteLine(req.Method + " " + req.Scheme + "://" + req.Host + req.Path + req.Query
            + (user != null ? " user=" + user : "") + (req.Form.Count + req.Files.Count > 0 ? " " + string.Join(" ", fields) : ""));
    }

    static Response Handle(Request req)
    {
        User user = null;
        if (req.Auth != null)
        {
            string[] up = req.Auth.Split(':', 2);
            user = data.users.FirstOrDefault(u => u.screen_name == up[0] && u.password == up[1]);
        }
        Log(req, user?.screen_name ?? (req.Auth != null ? req.Auth.Split(':')[0] + "(wrong password)" : null));

        string path = req.Path;
        var query = HttpUtility.ParseQueryString(req.Query);
        if (req.Host == "api.ping.fm" && path == "/v1/user.post")
        {
            string key = req.Form.GetValueOrDefault("user_app_key", "");
            if (!data.pingfm_keys.Contains(key))
                return Response.Xml("<rsp status=\"FAIL\">\n  <transaction>0</transaction>\n  <method>user.post</method>\n  <message>User application key is invalid.</message>\n</rsp>");
            if (!pings.ContainsKey(key))
                pings[key] = new List<string>();
            pings[key].Add(req.Form.GetValueOrDefault("body", ""));
            return Response.Xml("<rsp status=\"OK\">\n  <transaction>" + pings.Values.Sum(l => l.Count) + "</transaction>\n  <method>user.post</method>\n</rsp>");
        }
        if (req.Host == "twitpic.com")
        {
            if (path == "/api/uploadAndPost")
            {
                User poster = data.users.FirstOrDefault(u => u.screen_name == req.Form.GetValueOrDefault("username") && u.password == req.Form.GetValueOrDefault("password"));
                if (poster == null || !req.Files.ContainsKey("media"))
                    return Response.Xml("<rsp stat=\"fail\">\n  <err code=\"1001\" msg=\"Invalid twitter username or password\" />\n</rsp>", 401);
                string media = "p" + (pictures.Count + 1);
                pictures[media] = (req.Files["media"], req.Form.GetValueOrDefault("media.type", "image/jpeg"));
                string url = "http://twitpic.com/" + media;
                Post post = AddStatus(poster, (req.Form.GetValueOrDefault("message", "") + " " + url).Trim(), 0);
                return Response.Xml("<rsp status=\"ok\">\n  <statusid>" + post.id + "</statusid>\n  <userid>" + poster.id + "</userid>\n  <mediaid>"
                    + media + "</mediaid>\n  <mediaurl>" + url + "</mediaurl>\n</rsp>");
            }
            if (path.EndsWith("-thumb.jpg") && pictures.TryGetValue(path.Substring(1, path.Length - 11), out var pic))
                return new Response { Type = pic.type, Body = pic.bytes };
            return NotFound(req);
        }
        if (req.Host != "twitter.com")
            return NotFound(req);
        if (path.StartsWith("/profile_images/"))
            return new Response { Type = "image/png", Body = avatar };
        if (user == null)
            return new Response { Code = 401, Challenge = true, Body = Response.Xml("<hash>\n  <request>" + path + "</request>\n  <error>Could not authenticate you.</error>\n</hash>").Body };

        int count = int.TryParse(query["count"], out int c) ? c : 20;
        switch (path)
        {
            case "/statuses/friends_timeline.xml":
                return Statuses(data.statuses.Where(s => s.user == user.screen_name || user.follows.Contains(s.user)), count);
            case "/statuses/replies.xml":
                return Statuses(data.statuses.Where(s => s.text.Contains("@" + user.screen_name, StringComparison.OrdinalIgnoreCase)), count);
            case "/direct_messages.xml":
                return Response.Xml("<direct-messages type=\"array\">\n" + string.Concat(data.direct_messages.Where(d => d.to == user.screen_name)
                    .OrderByDescending(d => d.id).Take(count).Select(DirectXml)) + "</direct-messages>");
            case "/statuses/update.xml":
                if (req.Method != "POST")
                    break;
                string text = req.Form.GetValueOrDefault("status", "");
                string[] words = text.Split(' ', 3);
                if (words.Length == 3 && words[0] == "D" && data.users.Any(u => u.screen_name == words[1]))
                {
                    var dm = new Post { from = user.screen_name, to = words[1], text = words[2], id = ++nextId, created = DateTime.UtcNow };
                    data.direct_messages.Add(dm);
                    return Response.Xml(DirectXml(dm));
                }
                long.TryParse(req.Form.GetValueOrDefault("in_reply_to_status_id", ""), out long replyTo);
                return Response.Xml(StatusXml(AddStatus(user, text, replyTo)));
        }
        if (path.StartsWith("/statuses/show/") && path.EndsWith(".xml"))
        {
            Post post = data.statuses.FirstOrDefault(s => "/statuses/show/" + s.id + ".xml" == path);
            return post != null ? Response.Xml(StatusXml(post)) : NotFound(req);
        }
        if (req.Method == "POST" && (path.StartsWith("/friendships/create/") || path.StartsWith("/friendships/destroy/")) && path.EndsWith(".xml"))
        {
            string name = path.Substring(path.LastIndexOf('/') + 1).Replace(".xml", "");
            User other = data.users.FirstOrDefault(u => u.screen_name == name);
            if (other == null)
                return NotFound(req);
            // Following a user who is already followed, or unfollowing one who is not followed,
            // succeeds here and returns the user; Twitter answers both with an error.
            user.follows.Remove(name);
            if (path.Contains("/create/"))
                user.follows.Add(name);
            return Response.Xml(UserXml(other, "user"));
        }
        return NotFound(req);
    }

    static Response NotFound(Request req) =>
        Response.Xml("<hash>\n  <request>" + req.Path + "</request>\n  <error>Not found</error>\n</hash>", 404);

    static Post AddStatus(User user, string text, long replyTo)
    {
        var post = new Post { user = user.screen_name, text = text, reply_to = replyTo, id = ++nextId, created = DateTime.UtcNow };
        data.statuses.Add(post);
        return post;
    }

    static Response Statuses(IEnumerable<Post> posts, int count) =>
        Response.Xml("<statuses type=\"array\">\n" + string.Concat(posts.OrderByDescending(p => p.id).Take(count).Select(StatusXml)) + "</statuses>");

    static string E(string s) => System.Security.SecurityElement.Escape(s ?? "");

    static string Date(DateTime d) => d.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", System.Globalization.CultureInfo.InvariantCulture);

    static User Find(string name) => data.users.First(u => u.screen_name == name);

    static string StatusXml(Post p)
    {
        Post replied = data.statuses.FirstOrDefault(s => s.id == p.reply_to);
        // Here the source is always web and truncated is always false, while Twitter reports the
        // name of the client that posted the status.
        return "<status>\n  <created_at>" + Date(p.created) + "</created_at>\n  <id>" + p.id + "</id>\n  <text>" + E(p.text)
            + "</text>\n  <source>web</source>\n  <truncated>false</truncated>\n  <in_reply_to_status_id>" + (replied?.id.ToString() ?? "")
            + "</in_reply_to_status_id>\n  <in_reply_to_user_id>" + (replied != null ? Find(replied.user).id.ToString() : "")
            + "</in_reply_to_user_id>\n  <favorited>" + (p.favorited ? "true" : "false") + "</favorited>\n  <in_reply_to_screen_name>"
            + (replied?.user ?? "") + "</in_reply_to_screen_name>\n" + UserXml(Find(p.user), "user") + "</status>\n";
    }

    static string DirectXml(Post d)
    {
        User from = Find(d.from), to = Find(d.to);
        return "<direct_message>\n  <id>" + d.id + "</id>\n  <sender_id>" + from.id + "</sender_id>\n  <text>" + E(d.text) + "</text>\n  <recipient_id>"
            + to.id + "</recipient_id>\n  <created_at>" + Date(d.created) + "</created_at>\n  <sender_screen_name>" + from.screen_name
            + "</sender_screen_name>\n  <recipient_screen_name>" + to.screen_name + "</recipient_screen_name>\n"
            + UserXml(from, "sender") + UserXml(to, "recipient") + "</direct_message>\n";
    }

    /// <summary>
    /// Location, description and url are always empty in this stub, and the image address is built
    /// from the screen name alone; Twitter returns each user's own profile fields.
    /// </summary>
    static string UserXml(User u, string tag) =>
        "<" + tag + ">\n  <id>" + u.id + "</id>\n  <name>" + E(u.name) + "</name>\n  <screen_name>" + u.screen_name
        + "</screen_name>\n  <location></location>\n  <description></description>\n  <profile_image_url>http://twitter.com/profile_images/"
        + u.screen_name + "/avatar_normal.png</profile_image_url>\n  <url></url>\n</" + tag + ">\n";

    static X509Certificate2 MakeCa()
    {
        RSA key = RSA.Create(2048);
        var req = new CertificateRequest("CN=ceTwit stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    static X509Certificate2 CertFor(string host)
    {
        lock (hostCerts)
        {
            if (hostCerts.TryGetValue(host, out X509Certificate2 cached))
                return cached;
            using RSA key = RSA.Create(2048);
            var req = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName(host);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            byte[] serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7f;
            using X509Certificate2 cert = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial);
            using X509Certificate2 withKey = cert.CopyWithPrivateKey(key);
            return hostCerts[host] = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
        }
    }
}
