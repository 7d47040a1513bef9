namespace GalmeVex
{
    /// <summary>
    /// 逻辑事件
    /// </summary>
    public static class EventLogic
    {
        /// <summary>
        /// 开启或关闭重力感应，参数 bool
        /// </summary>
        public const string StartGravitySensor = "StartGravitySensor";

        /// <summary>
        /// 暂停陀螺仪，参数 "true" 或 "false"
        /// </summary>
        public const string PauseGravitySensor = "PauseGravitySensor";

        /// <summary>
        /// 加载壁纸，参数 id_width_height
        /// </summary>
        public const string LoadWallPaper = "LoadWallPaper";
    }
}
