// Stand-in for the Unity engine: textures, sprites, asset bundles and audio clips. A bundle or clip
// only holds its bytes: Unity's bundle and audio formats are not read here.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        private readonly byte[] rgba;

        internal Texture2D(byte[] image)
        {
            ImageResult result = ImageResult.FromMemory(image, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = result.Width;
            height = result.Height;
            rgba = result.Data;
        }

        public int width { get; }

        public int height { get; }

        public byte[] EncodeToPNG()
        {
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG()
        {
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
            return stream.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    /// <summary>
    /// What a coroutine can wait on: it goes on once isDone.
    /// </summary>
    public class AsyncOperation
    {
        public virtual bool isDone => true;
    }

    public class AssetBundle : Object
    {
        internal AssetBundle(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// The stand-in's own: the bundle's bytes as they were downloaded or read.
        /// </summary>
        public byte[] bytes { get; }

        /// <summary>
        /// Reads the file from offset on.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            byte[] file = File.ReadAllBytes(path);
            return new AssetBundleCreateRequest { assetBundle = new AssetBundle(file[(int)offset..]) };
        }

        /// <summary>
        /// The stand-in reads no assets out of a bundle: the request answers no asset.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return new AssetBundleRequest();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public enum AudioType
    {
        WAV = 20
    }

    public class AudioClip : Object
    {
        internal AudioClip(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// The stand-in's own: the clip's bytes as they were downloaded.
        /// </summary>
        public byte[] bytes { get; }
    }
}
