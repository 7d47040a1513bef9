// Stand-in for the wallpaper catalogue API: answers getCategoryImage.do with the catalogue built from a
// store folder at that moment, and serves the store's images, on 127.0.0.1 only.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The store holds one folder per wallpaper, named by its id, with its cover (cover.png or cover.jpg),
/// its layer images and wallpaper.txt: the name on the first line, then a line per layer in order,
/// "file pixelX pixelY offsetflag".
/// </summary>
public class WallpaperServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string store;

    public WallpaperServer(string store, int port)
    {
        this.store = store;
        Address = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Address);
        listener.Start();
        Task.Run(Serve);
    }

    public string Address { get; }

    /// <summary>
    /// dotnet run --project stubs/WallpaperServer -- &lt;store folder&gt; &lt;port&gt;
    /// </summary>
    public static void Main(string[] args)
    {
        WallpaperServer server = new WallpaperServer(args[0], int.Parse(args[1]));
        Console.WriteLine("Catalogue: " + server.Address + "wallpaper3D/getCategoryImage.do");
        Thread.Sleep(Timeout.Infinite);
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        string file = Path.Combine(store, Uri.UnescapeDataString(path).TrimStart('/'));
        string extension = Path.GetExtension(file).ToLowerInvariant();
        HttpListenerResponse response = context.Response;
        try
        {
            byte[] body;
            if (path.EndsWith("getCategoryImage.do"))
            {
                body = Encoding.UTF8.GetBytes(Catalogue());
                response.ContentType = "application/json";
            }
            else if ((extension == ".png" || extension == ".jpg") && File.Exists(file))
            {
                body = File.ReadAllBytes(file);
                response.ContentType = extension == ".png" ? "image/png" : "image/jpeg";
            }
            else
            {
                body = Encoding.UTF8.GetBytes("not found");
                response.StatusCode = 404;
            }

            response.OutputStream.Write(body);
        }
        catch (Exception e)
        {
            response.StatusCode = 500;
            Console.Error.WriteLine(e.Message);
        }

        response.Close();
    }

    /// <summary>
    /// {"returnObj":{"list":[…]}}, one wallpaper a folder, with the domain set to this server.
    /// </summary>
    private string Catalogue()
    {
        var list = Directory.GetDirectories(store).OrderBy(folder => folder, StringComparer.Ordinal).Select(folder =>
        {
            string id = Path.GetFileName(folder);
            string[] lines = File.ReadAllLines(Path.Combine(folder, "wallpaper.txt"));
            var details = lines.Skip(1).Where(line => line.Trim() != "").Select((line, index) =>
            {
                string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return new
                {
                    detailUrl = id + "/" + fields[0], pixelX = fields[1], pixelY = fields[2], offsetflag = fields[3],
                    orderIndex = index
                };
            });
            string cover = Path.GetFileName(Directory.GetFiles(folder, "cover.*")[0]);
            return new { id, name = lines[0], coverUrl = id + "/" + cover, domain = Address, details };
        });
        return JsonSerializer.Serialize(new { returnObj = new { list } });
    }
}
