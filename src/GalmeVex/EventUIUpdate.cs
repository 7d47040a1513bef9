namespace GalmeVex
{
    /// <summary>
    /// 界面更新事件
    /// </summary>
    public static class EventUIUpdate
    {
        /// <summary>
        /// 壁纸加载进度，参数 0 到 100
        /// </summary>
        public const string UpdateLoadWallPaperProgress = "UpdateLoadWallPaperProgress";
    }
}
