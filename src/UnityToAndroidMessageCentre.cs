/*
 * Sends loader events to the Android side. Each method creates a Java object of one fixed helper
 * class, calls one named method on it with the string argument and discards the returned string;
 * any exception is logged instead of thrown, so callers carry on whatever the outcome.
 */
using System;
using UnityEngine;

public static class UnityToAndroidMessageCentre
{
    /// <summary>
    /// 同步壁纸加载进度
    /// </summary>
    public static void CallAndroidSetWallpaperLoadProgress(string param)
    {
        try
        {
            // Each call creates a Java object and disposes of it on return; outside Android it throws
            // and is only logged.
            using AndroidJavaObject ajl = new AndroidJavaObject("com.velletix.wallpaper.utils_.U3dMethodUtils");
            // Carries the progress as text, e.g. "75", which LoadManager sends after every
            // successful image.
            ajl.Call<string>("setWallpaperLoadProgress", param);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }


    /// <summary>
    /// 初始化加载完成
    /// </summary>
    public static void CallAndroidInitComplete(string param)
    {
        try
        {
            using AndroidJavaObject ajl = new AndroidJavaObject("com.velletix.wallpaper.utils_.U3dMethodUtils");
            // Sent by LoadManager once the catalogue has been parsed and stored.
            ajl.Call<string>("u3dInitLoaded", param);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// 拉取壁纸列表失败
    /// </summary>
    public static void CallAndroidPullWallPaperListFail(string param)
    {
        try
        {
            using AndroidJavaObject ajl = new AndroidJavaObject("com.velletix.wallpaper.utils_.U3dMethodUtils");
            ajl.Call<string>("pullWallpaperFail", param);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// 加载壁纸资源失败
    /// </summary>
    public static void CallAndroidDownloadWallPaperFail(string param)
    {
        try
        {
            using AndroidJavaObject ajl = new AndroidJavaObject("com.velletix.wallpaper.utils_.U3dMethodUtils");
            // Sent for the first failed image of a load.
            ajl.Call<string>("loadWallpaperFail", param);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }
}
