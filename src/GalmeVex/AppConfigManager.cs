/*
 * Holds app-wide static settings and shared state for the wallpaper app: offset limits, the
 * wallpaper list request address, screen size, wallpaper data cached by key, the save folder, load
 * progress and the current selection. Init applies IsDebugMode to Unity's logger, so the flag must
 * be set before Init runs for the choice to take effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalmeVex
{
    public static class AppConfigManager
    {
        public const int MaxHorizontalOffset = 250;
        public const int MaxVerticalOffset = 200;

        public static void Init()
        {
            try
            {
                InitDebugMode();

                Debuger.Log($"AppConfigManager初始化成功");
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        private static void InitDebugMode()
        {
            // When the flag is false, the Unity logger is disabled as a whole, so Debug output of
            // every level is suppressed.
            if (IsDebugMode)
            {
                Debug.unityLogger.logEnabled = true;
            }
            else
            {
                Debug.unityLogger.logEnabled = false;
            }
        }

        /// <summary>
        /// 壁纸加载地址
        /// </summary>
        public static string UrlPullPaperList = 
            "http://api.wallpaper.example/beautify-happyimage-api/wallpaper3D/getCategoryImage.do?" +
            "productId=YOUR_PRODUCT_ID&" +
            "vestId=YOUR_VEST_ID&" +
            "channel=test&version=1&udid=1&osType=android&token=1";

        /// <summary> 高宽比 </summary>
        public static float lengthWidthRatio = 1.778f;
        /// <summary>
        /// Static initializers run once when the class is first used, so these keep that screen
        /// size unless code assigns them again.
        /// </summary>
        public static int ScreenWidth = Screen.width;
        public static int ScreenHeight = Screen.height;
        /// <summary>
        /// readonly only fixes the dictionary reference; any caller can still add, replace or
        /// remove entries.
        /// </summary>
        public static readonly Dictionary<string, Wallpaper3DData> CurWallpaper3DData = new Dictionary<string, Wallpaper3DData>();

        /// <summary>
        /// The trailing slash lets a file name be appended directly.
        /// </summary>
        public static readonly string WallPaperSavePath = Application.persistentDataPath + "/WallPaper/";

        /// <summary> 壁纸加载进度 </summary>
        public static int WallPaperLoadProgress = 0;

        public static string CurSelectWallPaperID;

        public static string ProjectName = "3D动态壁纸";

        public static bool IsDebugMode = true;
    }
}
