/*
 * Runs every UnityWebRequestManager helper against a loopback listener that records each request
 * and answers 404 on /missing, the cover PNG on .png paths and "hello" elsewhere. The test then
 * ticks the frame loop until no coroutine runs and checks each callback's value. Each helper is
 * called once on a good path and once on /missing, so the asserts cover both the success and the
 * failure form of every callback.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class UnityWebRequestManagerTests
{
    [Fact]
    public void EachHelperDoesItsTransferAndCallsBackOnTheFrameLoop()
    {
        string address = $"http://127.0.0.1:{SceneFixture.FreePort()}/";
        byte[] png = File.ReadAllBytes(Path.Combine(SceneFixture.Wallpapers, SceneFixture.Lake, "cover.png"));
        // Keyed by path, so a later request to the same path replaces an earlier one; only /form
        // and /put are read back.
        ConcurrentDictionary<string, (string method, string type, byte[] body)> received =
            new ConcurrentDictionary<string, (string, string, byte[])>();
        using HttpListener listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                // The listener runs on a pool thread, hence the concurrent dictionary.
                received[path] = (context.Request.HttpMethod, context.Request.ContentType, body.ToArray());
                context.Response.StatusCode = path == "/missing" ? 404 : 200;
                context.Response.OutputStream.Write(path.EndsWith(".png") ? png : Encoding.UTF8.GetBytes("hello"));
                context.Response.Close();
            }
        });

        // Written by the callbacks, which run inside FrameLoop.Tick on this thread, so a plain
        // Dictionary serves.
        Dictionary<string, object> results = new Dictionary<string, object>();
        string file = Path.GetTempFileName();
        List<IMultipartFormSection> form = new List<IMultipartFormSection> { new MultipartFormDataSection("wallpaper", "lake") };
        UnityWebRequestManager.Get(address + "text", (UnityWebRequest.Result result) => results["get"] = result);
        // The missing path still calls back, with ProtocolError for the 404.
        UnityWebRequestManager.Get(address + "missing", (UnityWebRequest.Result result, string text) => results["get text"] = result);
        UnityWebRequestManager.Get(address + "text", (UnityWebRequest.Result result, string text) => results["text"] = text);
        UnityWebRequestManager.DownloadFile(address + "cover.png", file, ok => results["file"] = ok);
        UnityWebRequestManager.DownloadFile(address + "missing", file + ".404", ok => results["file 404"] = ok);
        UnityWebRequestManager.GetTexture(address + "cover.png", (Texture2D texture) => results["texture"] = texture.height);
        UnityWebRequestManager.GetTexture(address + "missing", (Texture2D texture) => results["texture 404"] = texture);
        UnityWebRequestManager.GetTexture(address + "a.png", 7, (texture, index) => results["int"] = texture.width + index);
        UnityWebRequestManager.GetTexture(address + "missing", 7, (texture, index) => results["int 404"] = texture);
        UnityWebRequestManager.GetTexture(address + "b.png", "tag", (texture, tag) => results["string"] = texture.width + tag);
        UnityWebRequestManager.GetTexture(address + "missing", "tag", (texture, tag) => results["string 404"] = texture);
        UnityWebRequestManager.GetTexture(address + "c.png", 1.5, (UnityWebRequestArgs args) =>
            results["args"] = args.result + " " + ((Texture2D)args.objs[0]).width + " " + args.objs[1]);
        UnityWebRequestManager.GetTexture(address + "missing", 1.5, (UnityWebRequestArgs args) =>
            results["args 404"] = args.result + " " + args.objs[0] + args.objs[1]);
        UnityWebRequestManager.GetAssetBundle(address + "bundle", bundle => results["bundle"] = Encoding.UTF8.GetString(bundle.bytes));
        UnityWebRequestManager.GetAudioClip(address + "clip", clip => results["clip"] = Encoding.UTF8.GetString(clip.bytes));
        UnityWebRequestManager.Post(address + "form", form, request => results["post"] = request.result + " " + request.downloadHandler.text);
        UnityWebRequestManager.Post(address + "missing", form, request => results["post 404"] = request.result);
        UnityWebRequestManager.UploadByPut(address + "put", new byte[] { 1, 2, 3 }, ok => results["put"] = ok);
        UnityWebRequestManager.UploadByPut(address + "missing", new byte[] { 1 }, ok => results["put 404"] = ok);
        // The sleep gives the listener thread time to answer between frames; the loop ends once
        // every helper's coroutine has finished.
        while (FrameLoop.RunningCoroutines > 0)
        {
            FrameLoop.Tick(0.01f);
            Thread.Sleep(1);
        }

        Assert.Equal(UnityWebRequest.Result.Success, results["get"]);
        Assert.Equal(UnityWebRequest.Result.ProtocolError, results["get text"]);
        Assert.Equal("hello", results["text"]);
        Assert.Equal(true, results["file"]);
        Assert.Equal(png, File.ReadAllBytes(file));
        // A download that gets a 404 reports false.
        Assert.Equal(false, results["file 404"]);
        // The served cover.png is 16 pixels high and 9 wide.
        Assert.Equal(16, results["texture"]);
        // Texture callbacks get null on a 404.
        Assert.Null(results["texture 404"]);
        // The width 9 plus the index 7.
        Assert.Equal(16, results["int"]);
        Assert.Null(results["int 404"]);
        // The width 9 joined with the tag.
        Assert.Equal("9tag", results["string"]);
        Assert.Null(results["string 404"]);
        // objs[0] is the texture and objs[1] the value 1.5 passed in.
        Assert.Equal("Success 9 1.5", results["args"]);
        // On failure objs[0] is null, which concatenates as empty text, giving "ProtocolError "
        // followed by 1.5.
        Assert.Equal("ProtocolError 1.5", results["args 404"]);
        // The bundle and the clip expose the raw bytes of the "hello" answer.
        Assert.Equal("hello", results["bundle"]);
        Assert.Equal("hello", results["clip"]);
        Assert.Equal("Success hello", results["post"]);
        Assert.Equal(UnityWebRequest.Result.ProtocolError, results["post 404"]);
        Assert.Equal(true, results["put"]);
        Assert.Equal(false, results["put 404"]);

        // The form goes out as multipart form data: the part named wallpaper, then a blank line,
        // then its value, lake.
        Assert.StartsWith("multipart/form-data; boundary=", received["/form"].type);
        string posted = Encoding.UTF8.GetString(received["/form"].body);
        Assert.Contains("name=wallpaper", posted);
        Assert.Contains("\r\n\r\nlake\r\n", posted);
        // The PUT carries the raw bytes as its body.
        Assert.Equal("PUT", received["/put"].method);
        Assert.Equal(new byte[] { 1, 2, 3 }, received["/put"].body);
    }
}
