/*
 * Wraps UnityWebRequest in callback-style helpers for plain GET, file download, textures,
 * AssetBundles, audio clips, multipart POST and raw PUT upload. Each public method only hands its
 * matching private coroutine to MonoBehaviourHelper.StartCoroutine, so results reach the caller
 * solely through the optional callback after the request finishes. Every coroutine disposes its
 * request at the end of a using block, and the callback runs inside that block. Failure handling
 * differs: some helpers call back with false or null, the generic texture helper reports the raw
 * result, and the AssetBundle and audio helpers only log and skip the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalmeVex;
using UnityEngine;
using UnityEngine.Networking;

public class UnityWebRequestManager
{
    /// <summary>
    /// 请求
    /// </summary>
    public static void Get(string url, Action<UnityWebRequest.Result> actionResult = null)
    {
        // The response body is dropped; only the result value reaches the callback.
        MonoBehaviourHelper.StartCoroutine(CorGet(url, actionResult));
    }

    /// <summary>
    /// 请求
    /// </summary>
    public static void Get(string url, Action<UnityWebRequest.Result, string> actionResult = null)
    {
        // Also passes downloadHandler.text, so on failure the caller gets a non-Success result
        // together with whatever body text arrived.
        MonoBehaviourHelper.StartCoroutine(CorGet(url, actionResult));
    }

    /// <summary>
    /// 根据地址下载到指定路径下的文件
    /// </summary>
    public static void DownloadFile(string url, string downloadFilePathAndName, Action<bool> actionResult = null)
    {
        // The caller gets only a bool; the downloaded bytes go to the file on disk.
        MonoBehaviourHelper.StartCoroutine(CorDownloadFile(url, downloadFilePathAndName, actionResult));
    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    public static void GetTexture(string url, Action<Texture2D> actionResult = null)
    {
        MonoBehaviourHelper.StartCoroutine(CorGetTexture(url, actionResult));
    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="actionResult">Action result.</param>
    /// <param name="index">Index .用于下载很多图片 作为下载的标记判断.</param>
    public static void GetTexture(string url, int index, Action<Texture2D, int> actionResult = null)
    {
        // The index comes back unchanged with the texture, so when many downloads run at once each
        // callback knows its slot: index 3 returns as 3 even if that download finishes first.
        MonoBehaviourHelper.StartCoroutine(CorGetTexture(url, actionResult, index));
    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="actionResult">Action result.</param>
    /// <param name="index">Index .用于下载很多图片 作为下载的标记判断.</param>
    public static void GetTexture(string url, string index, Action<Texture2D, string> actionResult = null)
    {
        MonoBehaviourHelper.StartCoroutine(CorGetTexture(url, actionResult, index));
    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="actionResult">Action result.</param>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj">传入的参数，用于标记下载下来的图片</param>
    public static void GetTexture<T>(string url, T obj, Action<UnityWebRequestArgs> actionResult = null)
    {
        // Unlike the other texture helpers, the callback gets a UnityWebRequestArgs whose objs
        // holds the texture at position 0 and obj at position 1.
        MonoBehaviourHelper.StartCoroutine(CorGetTexture(url, actionResult, obj));
    }

    /// <summary>
    /// 获取 AssetBundle 里面存储的各种资源，如预制体、图片、音频等。
    /// </summary>
    /// <param name="url"></param>
    /// <param name="actionResult"></param>
    public static void GetAssetBundle(string url, Action<AssetBundle> actionResult = null)
    {
        MonoBehaviourHelper.StartCoroutine(CorGetAssetBundle(url, actionResult));
    }

    /// <summary>
    /// 下载各种格式的音频
    /// </summary>
    /// <param name="url"></param>
    /// <param name="actionResult"></param>
    public static void GetAudioClip(string url, Action<AudioClip> actionResult = null, AudioType audioType = AudioType.WAV)
    {
        MonoBehaviourHelper.StartCoroutine(CorGetAudioClip(url, actionResult, audioType));
    }

    /// <summary>
    /// 向服务器提交数据
    /// </summary>
    /// <param name="serverURL"></param>
    /// <param name="lstformData"></param>
    public static void Post(string serverURL, List<IMultipartFormSection> lstformData, Action<UnityWebRequest> actionResult = null)
    {
        MonoBehaviourHelper.StartCoroutine(CorPost(serverURL, lstformData, actionResult));
    }

    /// <summary>
    /// 向服务器上传数据
    /// </summary>
    /// <param name="url"></param>
    /// <param name="actionResult"></param>
    public static void UploadByPut(string url, byte[] contentBytes, Action<bool> actionResult = null)
    {
        // An empty string is passed as the content type, so the octet-stream default of
        // CorUploadByPut does not apply here.
        MonoBehaviourHelper.StartCoroutine(CorUploadByPut(url, contentBytes, actionResult, ""));
    }

    #region 协程回调处理

    /// <summary>
    /// 请求
    /// </summary>
    private static IEnumerator CorGet(string url, Action<UnityWebRequest.Result> actionResult)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            // Timeout is in seconds; a request still running after 5 seconds is aborted and
            // reported through uwr.result.
            uwr.timeout = 5;

            yield return uwr.SendWebRequest();

            // Runs on every outcome, including connection and HTTP errors, so callers must compare
            // the result with Success themselves.
            if (actionResult != null) actionResult(uwr.result);
        }
    }

    /// <summary>
    /// 请求
    /// </summary>
    private static IEnumerator CorGet(string url, Action<UnityWebRequest.Result, string> actionResult)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            uwr.timeout = 5;

            yield return uwr.SendWebRequest();

            if (actionResult != null) actionResult(uwr.result, uwr.downloadHandler.text);
        }
    }

    /// <summary>
    /// 根据地址下载到指定路径下的文件
    /// </summary>
    private static IEnumerator CorDownloadFile(string url, string downloadFilePathAndName, Action<bool> actionResult)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            uwr.timeout = 30;

            DownloadHandlerFile downloadHandlerFile = new DownloadHandlerFile(downloadFilePathAndName);
            // If the transfer is aborted, for example by the 30-second timeout, the partial file
            // is deleted rather than left at the target path.
            downloadHandlerFile.removeFileOnAbort = true;
            uwr.downloadHandler = downloadHandlerFile;

            yield return uwr.SendWebRequest();

            // Network and HTTP errors both map to false; any other outcome counts as success.
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                if (actionResult != null) actionResult(false);
            }
            else
            {
                if (actionResult != null) actionResult(true);
            }
        }
    }

    /// <summary>
    /// 下载图片
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private static IEnumerator CorGetTexture(string url, Action<Texture2D> actionResult)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            // The true argument makes the texture readable, so its pixels can be accessed from
            // script after the download.
            DownloadHandlerTexture downloadTexture = new DownloadHandlerTexture(true);
            uwr.downloadHandler = downloadTexture;
            uwr.timeout = 99;

            yield return uwr.SendWebRequest();

            Texture2D tex = null;

            // The callback still runs on failure, but with a null texture, so callers must
            // null-check what they receive.
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("下载失败，请检查网络或者下载地址是否正确");
                if (actionResult != null) actionResult(tex);
            }
            else
            {
                tex = downloadTexture.texture;
                if (actionResult != null) actionResult(tex);
            }
        }
    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="actionResult">Action result.</param>
    /// <param name="index">Index .用于下载很多图片 作为下载的标记判断.</param>
    private static IEnumerator CorGetTexture(string url, Action<Texture2D, int> actionResult, int index)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            // Same flow as the overload above; only the int index is added to the callback.
            DownloadHandlerTexture downloadTexture = new DownloadHandlerTexture(true);
            uwr.downloadHandler = downloadTexture;
            uwr.timeout = 99;

            yield return uwr.SendWebRequest();

            Texture2D tex = null;

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("下载失败，请检查网络或者下载地址是否正确");
                // The caller's index is returned on both paths, paired with null on failure.
                if (actionResult != null) actionResult(tex, index);
            }
            else
            {
                tex = downloadTexture.texture;
                if (actionResult != null) actionResult(tex, index);
            }
        }
    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="actionResult">Action result.</param>
    /// <param name="index">Index .用于下载很多图片 作为下载的标记判断.</param>
    private static IEnumerator CorGetTexture(string url, Action<Texture2D, string> actionResult, string index)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            // Same flow again, with a string key in place of the int index.
            DownloadHandlerTexture downloadTexture = new DownloadHandlerTexture(true);
            uwr.downloadHandler = downloadTexture;
            uwr.timeout = 99;

            yield return uwr.SendWebRequest();

            Texture2D tex = null;

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("下载失败，请检查网络或者下载地址是否正确");
                // The string key comes back unchanged, so a null texture can still be matched to
                // its request.
                if (actionResult != null) actionResult(tex, index);
            }
            else
            {
                tex = downloadTexture.texture;
                if (actionResult != null) actionResult(tex, index);
            }
        }
    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="actionResult">Action result.</param>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj">传入的参数，用于标记下载下来的图片</param>
    private static IEnumerator CorGetTexture<T>(string url, Action<UnityWebRequestArgs> actionResult, T obj)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            DownloadHandlerTexture downloadTexture = new DownloadHandlerTexture(true);
            uwr.downloadHandler = downloadTexture;
            // This overload allows 10 seconds, while the other texture helpers allow 99.
            uwr.timeout = 10;

            yield return uwr.SendWebRequest();

            // If reading the texture or running the callback throws, the catch calls the callback
            // a second time with DataProcessingError and a null texture, so a callback that throws
            // is entered twice.
            try
            {
                // No success check happens here: on a failed request uwr.result is passed through,
                // so the caller decides by args.result, not by the texture.
                actionResult?.Invoke(new UnityWebRequestArgs(uwr.result, downloadTexture.texture, obj));
            }
            catch (Exception)
            {
                actionResult?.Invoke(new UnityWebRequestArgs(UnityWebRequest.Result.DataProcessingError, null, obj));
            }
        }
    }

    /// <summary>
    /// 获取 AssetBundle 里面存储的各种资源，如预制体、图片、音频等。
    /// </summary>
    /// <param name="url"></param>
    /// <param name="actionResult"></param>
    /// <returns></returns>
    private static IEnumerator CorGetAssetBundle(string url, Action<AssetBundle> actionResult)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            DownloadHandlerAssetBundle handler = new DownloadHandlerAssetBundle(uwr.url, uint.MaxValue);
            uwr.downloadHandler = handler;

            yield return uwr.SendWebRequest();

            // On failure only an error is logged; the callback is not invoked at all.
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.LogError("下载失败，请检查网络!");
            }
            else
            {
                // The bundle is handed over as loaded; nothing in this helper unloads it.
                if (actionResult != null) actionResult(handler.assetBundle);
            }
        }
    }

    /// <summary>
    /// 下载各种格式的音频
    /// </summary>
    /// <param name="url"></param>
    /// <param name="actionResult"></param>
    private static IEnumerator CorGetAudioClip(string url, Action<AudioClip> actionResult, AudioType audioType = AudioType.WAV)
    {
        // GetAudioClip sets up an audio download handler for the given type, WAV unless the caller
        // passes another.
        using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
        {
            yield return uwr.SendWebRequest();

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("下载失败，请检查网络，或者下载地址是否正确 ");
            }
            else
            {
                // GetContent builds the clip from the finished request; as in the AssetBundle
                // helper, a failure only logs and the callback is skipped.
                actionResult?.Invoke(DownloadHandlerAudioClip.GetContent(uwr));
            }
        }
    }

    /// <summary>
    /// 向服务器提交数据
    /// </summary>
    /// <param name="serverURL"></param>
    /// <param name="lstformData"></param>
    private static IEnumerator CorPost(string serverURL, List<IMultipartFormSection> lstformData, Action<UnityWebRequest> actionResult)
    {
        // UnityWebRequest.Post builds a multipart form body from the sections in lstformData.
        using (UnityWebRequest uwr = UnityWebRequest.Post(serverURL, lstformData))
        {
            yield return uwr.SendWebRequest();

            // The request itself is passed out, but it is disposed as soon as the callback
            // returns, so the callback must read status and response data before returning.
            actionResult?.Invoke(uwr);
        }
    }

    /// <summary>
    /// 向服务器上传数据
    /// </summary>
    /// <param name="url"></param>
    /// <param name="contentBytes"></param>
    /// <param name="actionResult"></param>
    /// <param name="contentType">指定上传文件的类型，如"text/xml"、"image/png"</param>
    private static IEnumerator CorUploadByPut(string url, byte[] contentBytes, Action<bool> actionResult, string contentType = "application/octet-stream")
    {
        // No download handler is attached, so no response body is kept; only the error state
        // decides the result.
        using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPUT))
        {
            UploadHandlerRaw uploadHandlerRaw = new UploadHandlerRaw(contentBytes);
            // Sets the Content-Type of the raw bytes; when called from UploadByPut this is the
            // empty string.
            uploadHandlerRaw.contentType = contentType;
            uwr.uploadHandler = uploadHandlerRaw;

            yield return uwr.SendWebRequest();

            // Starts as success and turns false only on a network or HTTP error, the same bool
            // rule as CorDownloadFile.
            bool b = true;
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                b = false;
            }

            if (actionResult != null) actionResult(b);
        }
    }

    #endregion
}
