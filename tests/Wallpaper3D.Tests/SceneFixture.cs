using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The frame loop, Messenger and AppConfigManager are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The player's scene, against the catalogue stand-in on a free loopback port. Its store is a copy of
/// stubs/wallpapers and a wallpaper "broken" whose last layer image is missing.
/// </summary>
public class SceneFixture
{
    public const string Lake = "fd39bed9-fa3e-42cf-b5b5-c71631c92f0c";

    public static readonly string Wallpapers = FindWallpapers();

    public SceneFixture()
    {
        string store = Directory.CreateTempSubdirectory().FullName;
        foreach (string folder in Directory.GetDirectories(Wallpapers))
        {
            CopyWallpaper(folder, Path.Combine(store, Path.GetFileName(folder)));
        }

        CopyWallpaper(Path.Combine(Wallpapers, Lake), Path.Combine(store, "broken"));
        File.Delete(Path.Combine(store, "broken", "2.png"));
        StartOutput = Capture(() => Player = new Player(StartServer(store)));
    }

    public Player Player { get; private set; }

    public string StartOutput { get; }

    /// <summary>
    /// A catalogue stand-in on a free port; answers its catalogue's address.
    /// </summary>
    public static string StartServer(string store)
    {
        return new WallpaperServer(store, FreePort()).Address + "wallpaper3D/getCategoryImage.do";
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void CopyWallpaper(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
    }

    /// <summary>
    /// What the console got while the action ran: the app's messages, logs and the player's answers.
    /// </summary>
    public static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return writer.ToString();
    }

    public string Run(string command)
    {
        return Capture(() => Player.Execute(command));
    }

    private static string FindWallpapers()
    {
        string folder = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(folder, "stubs", "wallpapers")))
        {
            folder = Path.GetDirectoryName(folder);
        }

        return Path.Combine(folder, "stubs", "wallpapers");
    }
}
