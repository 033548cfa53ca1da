// Stand-in for the app's web server (the pinet PHP endpoints the app posts to: pinet-account.php,
// pinet-connexion.php, pinet-account-reset.php, pinet-manuals.php, pinet-manual.php).
// Plain HTTP/1.1 with keep-alive over TcpListener on 127.0.0.1, as src/pinet.cs talks it.
// Usage: PritaDexServer.exe <port> <dataFolder>
// Data folder: accounts.json (accounts, salted SHA-256 passwords), manuals/<id>/manual.json (Title,
// SchoolYear, Discipline, AccessExpirationDate, Downloadable) beside the manual's pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Same numbers as the app's ServerResponse.ErrorCodes.
public enum ErrorCodes { Success = 0, NotActive = 1, EmailSent = 2, MissingField = 3, EmailAlreadyUsed = 4, WrongLogin = 5, UnknownEmail = 6 }

public class Account
{
    public int Id;
    public string Email, FirstName, LastName, Salt, Hash;
}

public class Response
{
    public int Status = 200;
    public string Type = "application/json; charset=UTF-8";
    public byte[] Body;
    public List<string> Cookies = new List<string>();
    public static Response Json(object o, int status = 200)
    {
        return new Response { Status = status, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)) };
    }
}

public static class Server
{
    static string dataDir;
    static List<Account> accounts = new List<Account>();
    static readonly Dictionary<string, int> tokens = new Dictionary<string, int>();
    static readonly object sync = new object();

    static string AccountsFile { get { return Path.Combine(dataDir, "accounts.json"); } }
    static string ManualsDir { get { return Path.Combine(dataDir, "manuals"); } }

    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: PritaDexServer.exe <port> <dataFolder>");
            return 2;
        }
        dataDir = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(dataDir);
        if (File.Exists(AccountsFile)) accounts = JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(AccountsFile)) ?? accounts;

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("PritaDex server listening on http://127.0.0.1:" + port + "/");
        Console.Out.Flush();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    // Serves requests on one connection until the client closes it (keep-alive).
    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            using (NetworkStream net = client.GetStream())
            {
                var input = new BufferedStream(net);
                while (true)
                {
                    string line = ReadLine(input);
                    if (line == null) return;
                    if (line.Length == 0) continue;
                    string[] request = line.Split(' ');
                    if (request.Length < 3) return;
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    while (!string.IsNullOrEmpty(line = ReadLine(input)))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    if (line == null) return;
                    headers.TryGetValue("Content-Length", out string lenText);
                    int.TryParse(lenText, out int len);
                    byte[] body = new byte[len];
                    for (int got = 0, n; got < len; got += n)
                        if ((n = input.Read(body, got, len - got)) <= 0) return;

                    Response r;
                    try { r = Handle(request[1], headers, Encoding.UTF8.GetString(body)); }
                    catch (Exception e)
                    {
                        Console.WriteLine("error: " + e);
                        r = Response.Json(new JObject(), 500);
                    }
                    Console.WriteLine(request[0] + " " + request[1] + " -> " + r.Status);

                    var head = new StringBuilder();
                    head.Append("HTTP/1.1 " + r.Status + " " + StatusText(r.Status) + "\r\n");
                    head.Append("Content-Type: " + r.Type + "\r\n");
                    head.Append("Content-Length: " + r.Body.Length + "\r\n");
                    head.Append("Connection: keep-alive\r\n");
                    foreach (string c in r.Cookies) head.Append("Set-Cookie: " + c + "\r\n");
                    head.Append("\r\n");
                    byte[] h = Encoding.ASCII.GetBytes(head.ToString());
                    net.Write(h, 0, h.Length);
                    net.Write(r.Body, 0, r.Body.Length);
                    net.Flush();
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    // One CRLF- or LF-ended ASCII line; null at end of stream.
    static string ReadLine(Stream s)
    {
        var sb = new StringBuilder();
        int b;
        while ((b = s.ReadByte()) != '\n')
        {
            if (b < 0) return sb.Length > 0 ? sb.ToString() : null;
            if (b != '\r') sb.Append((char)b);
        }
        return sb.ToString();
    }

    static string StatusText(int code)
    {
        return code == 200 ? "OK" : code == 401 ? "Unauthorized" : code == 404 ? "Not Found" : "Internal Server Error";
    }

    static Response Handle(string target, Dictionary<string, string> headers, string body)
    {
        string path = target.Split('?')[0];
        string page = path.Substring(path.LastIndexOf('/') + 1);
        var form = Parse(body, '&', true);
        headers.TryGetValue("Cookie", out string cookieText);
        var cookies = Parse(cookieText ?? "", ';', false);

        lock (sync)
        {
            switch (page)
            {
                case "pinet-account.php": return Response.Json(new { Code = (int)Register(form) });
                case "pinet-connexion.php": return Login(form);
                case "pinet-account-reset.php":
                    string email = Field(form, "email");
                    if (FindAccount(email) == null) return Response.Json(new { Code = (int)ErrorCodes.UnknownEmail });
                    Console.WriteLine("password reset mail for " + email + " (not sent)");
                    return Response.Json(new { Code = (int)ErrorCodes.EmailSent });
                case "pinet-manuals.php":
                    if (!Authorized(cookies)) return Response.Json(new JObject(), 401);
                    return Response.Json(new { Page = 1, Pages = 1, Manuals = ListManuals() });
                case "pinet-manual.php":
                    if (!Authorized(cookies)) return Response.Json(new JObject(), 401);
                    return ZipManual(Field(form, "no_manu"));
                default: return Response.Json(new JObject(), 404);
            }
        }
    }

    // "k=v<sep>k=v" into a dictionary; form values are URL-decoded ('+' is a space).
    static Dictionary<string, string> Parse(string text, char sep, bool decode)
    {
        var d = new Dictionary<string, string>();
        foreach (string part in text.Split(new[] { sep }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = part.Split(new[] { '=' }, 2);
            string k = kv[0].Trim(), v = kv.Length > 1 ? kv[1] : "";
            d[k] = decode ? Uri.UnescapeDataString(v.Replace('+', ' ')) : v.Trim();
        }
        return d;
    }

    static string Field(Dictionary<string, string> form, string name)
    {
        return form.TryGetValue(name, out string v) ? v.Trim() : "";
    }

    static Account FindAccount(string email)
    {
        return email.Length == 0 ? null : accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
    }

    static bool Authorized(Dictionary<string, string> cookies)
    {
        return cookies.TryGetValue("token", out string t) && tokens.ContainsKey(t);
    }

    static string RandomHex(int bytes)
    {
        var b = new byte[bytes];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
        return Hex(b);
    }

    static string Hex(byte[] b)
    {
        return string.Concat(b.Select(x => x.ToString("x2")));
    }

    static string HashPassword(string salt, string password)
    {
        using (var sha = SHA256.Create()) return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
    }

    static ErrorCodes Register(Dictionary<string, string> form)
    {
        string email = Field(form, "email"), first = Field(form, "firstname"), last = Field(form, "lastname");
        string password = form.TryGetValue("password", out string p) ? p : "";
        if (email == "" || password.Trim() == "" || first == "" || last == "") return ErrorCodes.MissingField;
        if (FindAccount(email) != null) return ErrorCodes.EmailAlreadyUsed;
        var a = new Account { Id = accounts.Count == 0 ? 1 : accounts.Max(x => x.Id) + 1, Email = email, FirstName = first, LastName = last, Salt = RandomHex(16) };
        a.Hash = HashPassword(a.Salt, password);
        accounts.Add(a);
        File.WriteAllText(AccountsFile, JsonConvert.SerializeObject(accounts, Formatting.Indented));
        Console.WriteLine("account " + a.Id + " created for " + email);
        return ErrorCodes.Success;
    }

    static Response Login(Dictionary<string, string> form)
    {
        Account a = FindAccount(Field(form, "login"));
        string password = form.TryGetValue("mdp", out string p) ? p : "";
        if (a == null || HashPassword(a.Salt, password) != a.Hash) return Response.Json(new { Code = (int)ErrorCodes.WrongLogin });
        string token = RandomHex(16);
        tokens[token] = a.Id;
        var r = Response.Json(new { Code = (int)ErrorCodes.Success, ReturnObject = new { a.Id, a.FirstName, a.LastName } });
        r.Cookies.Add("token=" + token + "; path=/");
        return r;
    }

    // The manuals folder's numeric sub-folders, by id, each described by its manual.json.
    static List<JObject> ListManuals()
    {
        var list = new List<JObject>();
        if (!Directory.Exists(ManualsDir)) return list;
        var ids = Directory.GetDirectories(ManualsDir).Select(Path.GetFileName)
            .Where(n => int.TryParse(n, out int number)).Select(int.Parse).OrderBy(i => i);
        foreach (int id in ids)
        {
            string file = Path.Combine(ManualsDir, id.ToString(), "manual.json");
            JObject m = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            list.Add(new JObject
            {
                ["Id"] = id,
                ["Title"] = (string)m["Title"] ?? "",
                ["SchoolYear"] = (string)m["SchoolYear"] ?? "",
                ["Discipline"] = (string)m["Discipline"] ?? "",
                ["AccessExpirationDate"] = (string)m["AccessExpirationDate"] ?? "",
                ["Downloadable"] = (bool?)m["Downloadable"] ?? true,
            });
        }
        return list;
    }

    // The manual's folder as a zip (relative paths, without manual.json).
    static Response ZipManual(string noManu)
    {
        string dir = Path.Combine(ManualsDir, noManu);
        if (!int.TryParse(noManu, out int id) || id.ToString() != noManu || !Directory.Exists(dir))
            return Response.Json(new JObject(), 404);
        var mem = new MemoryStream();
        using (var zip = new ZipArchive(mem, ZipArchiveMode.Create, true))
        {
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                string rel = f.Substring(dir.Length + 1).Replace('\\', '/');
                if (rel != "manual.json") zip.CreateEntryFromFile(f, rel);
            }
            foreach (string d in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories))
                if (!Directory.EnumerateFileSystemEntries(d).Any()) zip.CreateEntry(d.Substring(dir.Length + 1).Replace('\\', '/') + "/");
        }
        return new Response { Type = "application/zip", Body = mem.ToArray() };
    }
}
