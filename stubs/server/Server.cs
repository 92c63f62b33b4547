// Stand-in for the servers the program talks to: the download server (downloads.example), the
// sign-in page (login.example), the ad server (ads.example) and the OIDC sign-out (oidc.tanet.edu.tw).
// It listens on 127.0.0.1 and answers HTTP proxy requests (the program runs with http_proxy pointing
// here), serving a folder tree laid out as <root>/<host>/<path>. A folder named *.zip or *.iso is
// served as that archive, packed when the server starts with the dates of its files, so that every start
// serves the same bytes; so is downloads.example/Data03/Info03.xml, the catalogue of the books under
// downloads.example/KNSHEDISC03, written with Form1's own encoding.
// Usage: server.exe <port> <root> [version, default V6]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DiscUtils.Iso9660;
using EllaLio;

static class Server
{
    static readonly Dictionary<string, byte[]> packed = new Dictionary<string, byte[]>();
    static string root;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        root = Path.GetFullPath(args[1]);
        string version = args.Length > 2 ? args[2] : "V6";

        foreach (string dir in Directory.GetDirectories(root, "*", SearchOption.AllDirectories).Where(d => d.EndsWith(".zip") || d.EndsWith(".iso")))
        {
            packed[Relative(root, dir)] = dir.EndsWith(".zip") ? Zip(dir) : Iso(dir);
        }
        packed["downloads.example/Data03/Info03.xml"] = Catalogue(version);

        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Answer(client)) { IsBackground = true }.Start();
        }
    }

    static string Relative(string from, string path)
    {
        return path.Substring(from.Length + 1).Replace('\\', '/');
    }

    static byte[] Zip(string dir)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create))
            {
                foreach (string sub in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal))
                {
                    zip.CreateEntry(Relative(dir, sub) + "/").LastWriteTime = Directory.GetLastWriteTime(sub);
                }
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    ZipArchiveEntry added = zip.CreateEntry(Relative(dir, file));
                    added.LastWriteTime = File.GetLastWriteTime(file);
                    using (Stream entry = added.Open())
                    {
                        byte[] content = File.ReadAllBytes(file);
                        entry.Write(content, 0, content.Length);
                    }
                }
            }
            return ms.ToArray();
        }
    }

    static byte[] Iso(string dir)
    {
        CDBuilder builder = new CDBuilder { UseJoliet = true, VolumeIdentifier = "BOOK" };
        BuildDirectoryMember member = null;
        foreach (string sub in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories))
        {
            (member = builder.AddDirectory(Relative(dir, sub).Replace('/', '\\'))).CreationTime = Directory.GetLastWriteTimeUtc(sub);
        }
        foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
        {
            (member = builder.AddFile(Relative(dir, file).Replace('/', '\\'), File.ReadAllBytes(file))).CreationTime = File.GetLastWriteTimeUtc(file);
        }

        // The builder stamps the root folder and the volume descriptors (sectors 16 and 17: the root's record,
        // created, modified, effective) with the time of building; they take the packed folder's time instead.
        DateTime time = Directory.GetLastWriteTimeUtc(dir);
        BuildDirectoryInfo root = member.Parent;
        while (root.Parent != root) root = root.Parent;
        root.CreationTime = time;
        using (MemoryStream ms = new MemoryStream())
        {
            builder.Build(ms);
            byte[] iso = ms.ToArray();
            byte[] recorded = { (byte)(time.Year - 1900), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second, 0 };
            byte[] stamp = Encoding.ASCII.GetBytes(time.ToString("yyyyMMddHHmmss00", CultureInfo.InvariantCulture) + "\0");
            foreach (int descriptor in new[] { 0x8000, 0x8800 })
            {
                recorded.CopyTo(iso, descriptor + 156 + 18);
                stamp.CopyTo(iso, descriptor + 813);
                stamp.CopyTo(iso, descriptor + 830);
                stamp.CopyTo(iso, descriptor + 864);
            }
            return iso;
        }
    }

    // One line a book, "public_html/KNSHEDISC03/<path>,<size>", after the version and the covers' stamp;
    // each line encrypted as GetFtpList_Xml reads it.
    static byte[] Catalogue(string version)
    {
        string books = Path.Combine(root, "downloads.example", "KNSHEDISC03");
        string covers = Path.Combine(root, "downloads.example", "Data03", "Cover.zip");
        DateTime stamp = Directory.Exists(covers) ? Directory.GetFiles(covers).Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(DateTime.MinValue).Max() : DateTime.MinValue;

        List<string> lines = new List<string> { "#version$" + version, "#image$" + stamp.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) };
        foreach (string book in Books(books).Select(p => Relative(books, p)).OrderBy(p => p, StringComparer.Ordinal))
        {
            lines.Add("public_html/KNSHEDISC03/" + book + "," + Content("downloads.example/KNSHEDISC03/" + book).Length);
        }
        return Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => Form1.aesEncrypt_normal(line, "<INFOXML_KEY>", "<INFOXML_IV>") + "\r\n")));
    }

    // The files and packed folders under dir, not what lies inside a packed folder.
    static IEnumerable<string> Books(string dir)
    {
        foreach (string file in Directory.GetFiles(dir))
        {
            yield return file;
        }
        foreach (string sub in Directory.GetDirectories(dir))
        {
            if (packed.ContainsKey(Relative(root, sub)))
            {
                yield return sub;
            }
            else
            {
                foreach (string book in Books(sub))
                {
                    yield return book;
                }
            }
        }
    }

    static byte[] Content(string path)
    {
        byte[] content;
        if (packed.TryGetValue(path, out content))
        {
            return content;
        }
        string file = Path.Combine(root, path);
        return File.Exists(file) ? File.ReadAllBytes(file) : null;
    }

    static void Answer(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            string host = "", range = null, line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                int colon = line.IndexOf(':');
                string name = line.Substring(0, colon).Trim().ToLowerInvariant(), value = line.Substring(colon + 1).Trim();
                if (name == "host") host = value;
                else if (name == "range") range = value;
            }
            if (request.Length < 3)
            {
                return;
            }

            // "GET http://host//path HTTP/1.1" from a proxy client, or "GET /path HTTP/1.1" with a Host header
            string target = request[1];
            if (target.StartsWith("http://"))
            {
                target = target.Substring(7);
                host = target.Substring(0, (target + "/").IndexOf('/'));
                target = target.Substring(host.Length);
            }
            string path = host.Split(':')[0] + "/" + string.Join("/", WebUtility.UrlDecode(target.Split('?')[0]).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            byte[] content = path.Contains("..") ? null : Content(path);

            string status = "200 OK", headers = "";
            long from = 0, to = content == null ? 0 : content.Length - 1;
            if (content == null)
            {
                status = "404 Not Found";
                content = Encoding.UTF8.GetBytes("not found");
                to = content.Length - 1;
            }
            else if (range != null && range.StartsWith("bytes="))
            {
                string[] bounds = range.Substring(6).Split('-');
                from = long.Parse(bounds[0]);
                if (bounds[1] != "") to = Math.Min(to, long.Parse(bounds[1]));
                status = from < content.Length ? "206 Partial Content" : "416 Range Not Satisfiable";
                headers = "Content-Range: bytes " + from + "-" + to + "/" + content.Length + "\r\n";
                if (from >= content.Length) from = to + 1;
            }
            long length = Math.Max(0, to - from + 1);
            string type = path.EndsWith(".html") || !Path.HasExtension(path) ? "text/html; charset=utf-8" : "application/octet-stream";
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + length + "\r\n" + headers + "Connection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            if (request[0] != "HEAD")
            {
                try
                {
                    stream.Write(content, (int)from, (int)length);
                }
                catch (IOException)
                {
                    // the client went away (a download paused or stopped)
                }
            }
        }
    }
}
